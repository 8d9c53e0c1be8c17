/*
 * Keeps one lazily opened, read-only SQLite connection and answers typed queries for the sky
 * objects through it. Open either reuses the file whose user_version matches the hash of the SQL
 * text, or deletes and rebuilds it; a failed build deletes the partial file and throws. Every
 * query goes through Connection, so the first query pays for any build.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evrerel.MathLib;
using SQLite;
using UnityEngine;

namespace Evrerel.Sky {
    // The object database. It ships as SQL text (StreamingAssets/Objects.sql); at first open the
    // SQLite file Objects.db is built from it under persistentDataPath (temporaryCachePath when that
    // is not set), and rebuilt when the text changes (its hash is kept as the user_version).
    public static class ObjectsDB {
        public const string DatabaseName = "Objects.db";
        public const string SourceName = "Objects.sql";

        // Elliptical bodies inserted, updated and removed by RequestUpdates.
        public static Action<List<EllipticalObject>, List<EllipticalObject>, List<EllipticalObject>> OnUpdateEllipticals;

        /// <summary>
        /// Null until the first query and again after Close.
        /// </summary>
        private static SQLiteConnection connection;

        private static SQLiteConnection Connection {
            get {
                if (connection == null)
                    connection = Open();
                return connection;
            }
        }

        private static SQLiteConnection Open() {
            // The whole text is read and hashed on every open, even when the existing file is
            // reused.
            string sql = Utils.LoadTextFromStreamingAssets(Path.Combine(Application.streamingAssetsPath, SourceName));
            int version = Hash(sql);
            string folder = !string.IsNullOrEmpty(Application.persistentDataPath) ? Application.persistentDataPath : Application.temporaryCachePath;
            string path = Path.Combine(folder, DatabaseName);

            if (File.Exists(path)) {
                // Opened read-only just to compare versions; a mismatch closes it and deletes the
                // file before the rebuild.
                SQLiteConnection existing = new SQLiteConnection(path, SQLiteOpenFlags.ReadOnly);
                if (existing.ExecuteScalar<int>("PRAGMA user_version") == version)
                    return existing;
                existing.Close();
                File.Delete(path);
            }

            // Makes sure the folder exists before SQLite creates the file.
            Directory.CreateDirectory(folder);
            SQLiteConnection build = new SQLiteConnection(path);
            // sqlite3_exec runs every statement of the script in a single call.
            SQLite3.Result result = (SQLite3.Result)SQLitePCL.raw.sqlite3_exec(build.Handle, sql);
            if (result != SQLite3.Result.OK) {
                string message = SQLitePCL.raw.sqlite3_errmsg(build.Handle).utf8_to_string();
                build.Close();
                // Deleting the partial file makes the next open rebuild from scratch instead of
                // finding a half-built database.
                File.Delete(path);
                throw SQLiteException.New(result, "ObjectsDB: " + SourceName + ": " + message);
            }
            // The version is written only after the script succeeds; an interrupted build leaves
            // user_version at its old value, 0 for a new file, so the next open sees a mismatch
            // unless the hash itself is 0.
            build.Execute("PRAGMA user_version = " + version);
            build.Close();
            // All queries use this read-only connection; the build connection was closed first,
            // which releases the file.
            return new SQLiteConnection(path, SQLiteOpenFlags.ReadOnly);
        }

        // FNV-1a of the text, kept positive.
        private static int Hash(string text) {
            uint h = 2166136261;
            foreach (char c in text) {
                // Works on UTF-16 char values rather than bytes, so the result differs from
                // byte-wise FNV-1a over the UTF-8 text.
                h ^= c;
                // uint multiplication wraps modulo 2^32 in the default unchecked context.
                h *= 16777619;
            }
            // Clearing the top bit keeps the value in 0..2^31-1, so it fits an int user_version
            // without going negative.
            return (int)(h & 0x7fffffff);
        }

        // Closes the connection; the next query opens (and if needed rebuilds) the database again.
        public static void Close() {
            if (connection != null) {
                connection.Close();
                connection = null;
            }
        }

        // Parents come before their moons (SolarConstructor needs that order).
        public static List<PlanetObject> PlanetObject() {
            // ORDER BY rowid returns rows in the order the SQL script inserted them.
            return Connection.Query<PlanetObject>("SELECT * FROM PlanetObject ORDER BY rowid");
        }

        public static List<EllipticalObject> EllipticalObjects() {
            return Connection.Query<EllipticalObject>("SELECT * FROM EllipticalObject ORDER BY rowid");
        }

        public static EllipticalObject GetElliptical(int id) {
            // FirstOrDefault gives null when no row has the id.
            return Connection.Query<EllipticalObject>("SELECT * FROM EllipticalObject WHERE id = ?", id).FirstOrDefault();
        }

        public static List<OrbitMissionObject> OrbitMissionObjectsByPlanet(SolarObject planet) {
            // The mission queries match the parent column against the planet's id.
            return Connection.Query<OrbitMissionObject>("SELECT * FROM OrbitMissionObject WHERE parent = ? ORDER BY rowid", planet.id);
        }

        public static List<LandingMissionObject> LandingMissionObjectsByPlanet(SolarObject planet) {
            return Connection.Query<LandingMissionObject>("SELECT * FROM LandingMissionObject WHERE parent = ? ORDER BY rowid", planet.id);
        }

        public static List<PassingMissionObject> PassingMissionObjectsByPlanet(SolarObject planet) {
            return Connection.Query<PassingMissionObject>("SELECT * FROM PassingMissionObject WHERE parent = ? ORDER BY rowid", planet.id);
        }

        // The model of a mission for its orbit at the time (by orbit name), else the mission's own.
        public static string MissionModelTag(int id, SolarOrbit orbit) {
            if (orbit != null) {
                string tag = Connection.ExecuteScalar<string>("SELECT modelTag FROM MissionModel WHERE id = ? AND orbit = ?", id, orbit.name);
                // A null tag, from a missing row or a null column, falls through to the mission's
                // own model.
                if (tag != null)
                    return tag;
            }
            // LIMIT 1 applies to the whole UNION ALL, so only one tag comes back even if the id is
            // in several tables; the result is null when no table has it.
            return Connection.ExecuteScalar<string>(
                "SELECT modelTag FROM OrbitMissionObject WHERE id = ? UNION ALL " +
                "SELECT modelTag FROM LandingMissionObject WHERE id = ? UNION ALL " +
                "SELECT modelTag FROM PassingMissionObject WHERE id = ? LIMIT 1", id, id, id);
        }

        public static List<Star> Stars() {
            // Lower magnitude comes first, so the brightest stars lead the list.
            return Connection.Query<Star>("SELECT * FROM Star ORDER BY magnitude");
        }

        public static List<Constellation> Constellations() {
            return Connection.Query<Constellation>("SELECT * FROM Constellation ORDER BY rowid");
        }

        public static List<Meteor> Meteors() {
            return Connection.Query<Meteor>("SELECT * FROM Meteor ORDER BY rowid");
        }

        public static List<DeepSpaceObject> DeepSpaceObjects() {
            return Connection.Query<DeepSpaceObject>("SELECT * FROM DeepSpaceObject ORDER BY rowid");
        }

        // The figure of a constellation: its stars (vertices) and the lines between them (arcs).
        public static Graph<Star> GetStarsPairs(Constellation constellation) {
            // Each star is fetched once, because UNION removes ids shared by several pairs.
            List<Star> stars = Connection.Query<Star>(
                "SELECT * FROM Star WHERE id IN (SELECT star1 FROM StarPair WHERE constellation = ? " +
                "UNION SELECT star2 FROM StarPair WHERE constellation = ?)", constellation.tag, constellation.tag);
            Dictionary<int, Star> byId = new Dictionary<int, Star>();
            Graph<Star> graph = new Graph<Star>();
            foreach (Star star in stars) {
                byId[star.id] = star;
                graph.vertices.Add(star);
            }
            foreach (StarPair pair in Connection.Query<StarPair>("SELECT * FROM StarPair WHERE constellation = ? ORDER BY rowid", constellation.tag)) {
                // Both ends are looked up in byId, so a pair naming a star that is missing from
                // Star throws KeyNotFoundException.
                graph.arcs.Add(new KeyValuePair<Star, Star>(byId[pair.star1], byId[pair.star2]));
            }
            return graph;
        }

        public static List<InteriorObject> GetInteriorObjectsBySolarObject(SolarObject solarObject) {
            return Connection.Query<InteriorObject>("SELECT * FROM InteriorObject WHERE parentID = ? ORDER BY layer", solarObject.id);
        }

        public static DSOGalaxyInfo GetDSOGalaxyInfo(int id) {
            return Connection.Query<DSOGalaxyInfo>("SELECT * FROM DSOGalaxyInfo WHERE id = ?", id).FirstOrDefault();
        }

        public static DSOGlobularInfo GetDSOGlobularInfo(int id) {
            return Connection.Query<DSOGlobularInfo>("SELECT * FROM DSOGlobularInfo WHERE id = ?", id).FirstOrDefault();
        }

        public static DSONebulaInfo GetDSONebulaInfo(int id) {
            return Connection.Query<DSONebulaInfo>("SELECT * FROM DSONebulaInfo WHERE id = ?", id).FirstOrDefault();
        }

        public static SatelliteObject GetSatellite(int id) {
            return Connection.Query<SatelliteObject>("SELECT * FROM SatelliteObject WHERE id = ?", id).FirstOrDefault();
        }

        public static string GetSatelliteIcon(int id) {
            return Connection.ExecuteScalar<string>("SELECT icon FROM SatelliteObject WHERE id = ?", id);
        }

        // The standard magnitude of a satellite; 99.9 when unknown.
        public static float? GetSatelliteMagnitude(int id) {
            SatelliteObject satellite = GetSatellite(id);
            // The default applies only when the satellite has no row.
            return satellite != null ? satellite.magnitude : SatelliteSolarObject.DEFAULT_STD_MAGNITUDE;
        }

        /// <summary>
        /// The property names match the StarPair columns, which is how sqlite-net maps rows to this
        /// class.
        /// </summary>
        private class StarPair {
            public string constellation { get; set; }
            public int star1 { get; set; }
            public int star2 { get; set; }
        }
    }
}
