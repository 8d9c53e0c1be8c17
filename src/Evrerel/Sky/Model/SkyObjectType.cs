namespace Evrerel.Sky {
    // The numbers are stored: calendar "type" values, link "typeId" values and the "type-id" strings
    // of MissionData.json and calendar events. CaptionsScript indexes tables of 12 by them, so every
    // type that gets a caption stays below 12. Eclipse shares the Moon's caption style.
    public enum SkyObjectType {
        NONE = -1,
        None = -1,
        Star = 0,
        Constellation = 1,
        Planet = 2,
        Moon = 3,
        Eclipse = 3,
        Sun = 4,
        DSO = 5,
        DeepSpace = 5,
        Meteor = 6,
        MeteorShower = 6,
        Satellite = 7,
        Mission = 8,
        Asteroid = 9,
        Dwarf = 10,
        Comet = 11
    }

    // Stored as the hasModel column of PlanetObject and EllipticalObject.
    public enum ModelType {
        None = 0,
        Default = 1,
        Custom = 2,
        Emissive = 3
    }
}
