namespace Evrerel.SolarWalk
{
	/// <summary>
	/// Kind of a calendar event, for its icon and type checks (CalendarEventType.TypeByID).
	/// </summary>
	public enum EventType
	{
		Custom,
		NewMoon,
		FullMoon,
		FirstQuarterMoon,
		LastQuarterMoon,
		LunarEclipse,
		PenumbralLunarEclipse,
		PartialLunarEclipse,
		SolarEclipse,
		TotalSolarEclipse,
		HybridSolarEclipse,
		AnnularSolarEclipse,
		Equinox,
		Solstice,
		MeteorShower,
		Occultation,
		Opposition,
		ClosestApproach,
		Conjunction,
		Elongation,
		Perihelion,
		MoonAtApogee,
		MoonAtPerigee,
		AstronautBirthday,
		AstronomerBirthday,
		InternationalAstronomyHolidays,
		Anniversary,
		SpacecraftLaunch,
		OrbitInsertion,
		SpacecraftFlyby,
		SpacecraftLanding,
		SpacecraftLastContact,
		SpacecraftFailure,
		NewInvestigationDone,
		Discovery,
		NewPhotoReleased,
	}

	/// <summary>
	/// Row kind of an infographics page.
	/// </summary>
	public enum InfographicsItemType
	{
		Text,
		Image,
	}

	/// <summary>
	/// The app's resource names (only aliased by its users).
	/// </summary>
	public static class SolarWalkResources
	{
	}
}
