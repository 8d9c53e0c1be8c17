namespace Evrerel.Sky {
    /// <summary>
    /// Trajectory kind of a mission, read by name from MissionData.json ("orbit"/"Type").
    /// </summary>
    public enum OrbitKind {
        Santa, Sputnik, Vostok, Geocentric, LRO, Apollo, MoonLander, Artemis,
        VenusExpress, VenusPassing, VenusOrbiter, Vega, VenusProbe, VenusLander, Akatsuki,
        Viking, MarsOrbiter, MarsLander, Mangalyaan, Pathfinder, PlanetExpress, PlanetOrbiter,
        Far, Ulysses, Cassini, SplineLander, Galileo, Heliocentric, Lagrange, ICE, Genesis,
        Dawn, Rosetta, Philae, Hayabusa, Osiris, Shoemaker, Orbiting, Passing, Stationary
    }
}
