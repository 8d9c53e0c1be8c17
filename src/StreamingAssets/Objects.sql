-- The sky objects database. ObjectsDB builds the SQLite file Objects.db from this text at its
-- first open (and again whenever the text changes). Units: radius in km, angles in degrees, ra in
-- hours, dec in degrees, star distances in parsecs, times as Julian dates, small-body semi-major axes
-- and pericentre distances in AU, their periods in years; mission orbits: semi-major axis in AU,
-- period in days. Object types are SkyObjectType numbers (Asteroid 9, Dwarf 10, Comet 11).
BEGIN;

CREATE TABLE PlanetObject (id INTEGER PRIMARY KEY, parentID INTEGER, name TEXT, radius REAL, selectable INTEGER,
    hasMissions INTEGER, hasModel INTEGER, fakeRadiusScale REAL, fakeOrbitScale REAL, fakeGlobalScale REAL);
CREATE TABLE EllipticalObject (id INTEGER PRIMARY KEY, type INTEGER, name TEXT, radius REAL, hasModel INTEGER,
    hasTexture INTEGER, albedo REAL, fakeRadiusScale REAL, epoch REAL, period REAL, semiMajorAxis REAL,
    eccentricity REAL, inclination REAL, ascendingNode REAL, argOfPericenter REAL, meanAnomaly REAL,
    meanMotion REAL, pericenterDistance REAL, timeOfPericenter REAL);
CREATE TABLE OrbitMissionObject (id INTEGER, parent INTEGER, name TEXT, modelTag TEXT, launchSiteID INTEGER,
    launchTime REAL, epoch REAL, period REAL, semiMajorAxis REAL, eccentricity REAL, inclination REAL,
    ascendingNode REAL, argOfPericenter REAL, meanAnomaly REAL, PRIMARY KEY (id, parent));
CREATE TABLE LandingMissionObject (id INTEGER, parent INTEGER, name TEXT, modelTag TEXT, launchSiteID INTEGER,
    launchTime REAL, latitude REAL, longitude REAL, PRIMARY KEY (id, parent));
CREATE TABLE PassingMissionObject (id INTEGER, parent INTEGER, name TEXT, modelTag TEXT, launchSiteID INTEGER,
    launchTime REAL, latitude REAL, longitude REAL, orbit REAL, PRIMARY KEY (id, parent));
CREATE TABLE MissionModel (id INTEGER, orbit TEXT, modelTag TEXT, PRIMARY KEY (id, orbit));
CREATE TABLE Star (id INTEGER PRIMARY KEY, name TEXT, ra REAL, dec REAL, magnitude REAL, distance REAL,
    constellation TEXT, bv REAL, spectralType TEXT, HR INTEGER, HIP INTEGER, HD INTEGER);
CREATE INDEX Star_HR ON Star (HR);
CREATE INDEX Star_HIP ON Star (HIP);
CREATE INDEX Star_HD ON Star (HD);
CREATE TABLE Constellation (id INTEGER PRIMARY KEY, name TEXT, ra REAL, dec REAL, distance REAL, constellation TEXT,
    latinName TEXT, numberOfStars INTEGER, scale REAL, imageRa REAL, imageDec REAL, angle REAL, model TEXT);
CREATE TABLE StarPair (constellation TEXT, star1 INTEGER, star2 INTEGER);
CREATE TABLE Meteor (id INTEGER PRIMARY KEY, name TEXT, ra REAL, dec REAL, magnitude REAL, distance REAL,
    constellation TEXT, speed REAL, rating INTEGER, startDay INTEGER, finishDay INTEGER, peakDay INTEGER);
CREATE TABLE DeepSpaceObject (id INTEGER PRIMARY KEY, name TEXT, ra REAL, dec REAL, magnitude REAL, distance REAL,
    constellation TEXT, dimension REAL, angle REAL, axisX REAL, axisY REAL, axisZ REAL, MinPixelSize REAL);
CREATE TABLE DSOGalaxyInfo (id INTEGER PRIMARY KEY, type TEXT);
CREATE TABLE DSOGlobularInfo (id INTEGER PRIMARY KEY, concentration REAL, concentrationIndex INTEGER);
CREATE TABLE DSONebulaInfo (id INTEGER PRIMARY KEY, fade REAL, scale REAL, angle REAL, axisX REAL, axisY REAL,
    axisZ REAL, ra REAL, dec REAL);
CREATE TABLE InteriorObject (name TEXT, parentID INTEGER, layer INTEGER, radius REAL, angle REAL);
CREATE TABLE SatelliteObject (id INTEGER PRIMARY KEY, modelTag TEXT, icon TEXT, magnitude REAL,
    rotX REAL, rotY REAL, rotZ REAL, rotW REAL);

-- The Sun, planets and moons, parents first. 9 is the barycentre of the Pluto system, around which Pluto (91) and Charon (92) move, with no parent (its parentID its own, as the Sun's), so the zoom out from Pluto passes it straight to the solar stage; 10 is the hypothesised ninth planet (Ninth): radius 3.7 Earth radii for its 10 Earth masses (Linder and Mordasini 2016), its orbit in PrimaryPlanets.
-- The orrery's factors (fakeRadiusScale: radius, fakeOrbitScale: a moon's orbit, fakeGlobalScale: a planet's orbit around the Sun) make one model for what CameraManager frames in orrery mode: a planet's stage reaches 7.5 x its outermost moon's orbit (37 x its radius if it has none, Pluto 8 times that), the Sun's stage that then frames the planet's orbit 3.6-6.7 x its aphelion, and the solar stage 5000-20000 (from Pluto, straight after its own stage, 9000-20000).
-- So the Sun keeps its real size (109 Earth radii); the planets' semi-major axes lie at even steps, 300 + 62 (n - 1) Earth radii from the Sun (Mercury n = 1 to Neptune 8, the Pluto barycentre 9), Neptune's aphelion at 741 (6.7 x 741 < 5000); each planet's stage ends two thirds of the way from its perihelion to the Sun's surface, which sets its outermost moon's orbit or, without moons, its radius.
-- A planet's radius is about half its innermost moon's orbit (Saturn's 0.4, outside its rings): Jupiter and Saturn keep their real size and their moons spread from there to the limit as their orbits to the power 1/3 and 1/5; Nereid, whose orbit reaches 27 times Triton's, is the outermost on a factor of its own. A moon's radius is under 0.07 of its orbit, so its own stage (37 radii) out beyond the moon ends within 1 + 37 x 0.07 = 3.6 x its orbit from the planet, inside its planet's stage that frames its orbit (from 3.6 x). Ninth, kept out of the orrery, has its perihelion at the next step (858).
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (0, 0, 'Sun', 696340.0, 1, 1, 3, 1.0, 1.0, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (1, 0, 'Mercury', 2439.7, 1, 1, 3, 5.0, 1.0, 0.033);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (2, 0, 'Venus', 6051.8, 1, 1, 3, 4.5, 1.0, 0.0213);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (3, 0, 'Earth', 6371.0, 1, 1, 3, 11.0, 1.0, 0.0181);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (31, 3, 'Moon', 1737.4, 1, 1, 3, 6.0, 0.42, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (4, 0, 'Mars', 3389.5, 1, 1, 3, 10.0, 1.0, 0.0136);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (41, 4, 'Phobos', 11.27, 1, 0, 2, 300.0, 8.0, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (42, 4, 'Deimos', 6.2, 1, 0, 2, 300.0, 8.0, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (5, 0, 'Jupiter', 69911.0, 1, 1, 3, 1.0, 1.0, 0.00449);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (51, 5, 'Callisto', 2410.3, 1, 0, 3, 5.0, 0.123, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (52, 5, 'Ganymede', 2634.1, 1, 0, 3, 5.0, 0.179, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (53, 5, 'Europa', 1560.8, 1, 0, 3, 5.0, 0.242, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (54, 5, 'Io', 1821.6, 1, 0, 3, 5.0, 0.33, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (6, 0, 'Saturn', 58232.0, 1, 1, 3, 1.0, 1.0, 0.00272);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (61, 6, 'Hyperion', 135.0, 1, 0, 2, 5.0, 0.143, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (62, 6, 'Iapetus', 734.5, 1, 0, 3, 5.0, 0.0713, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (63, 6, 'Titan', 2574.7, 1, 1, 3, 5.0, 0.168, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (64, 6, 'Rhea', 763.8, 1, 0, 3, 5.0, 0.338, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (65, 6, 'Dione', 561.4, 1, 0, 3, 5.0, 0.441, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (66, 6, 'Tethys', 531.1, 1, 0, 3, 5.0, 0.539, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (67, 6, 'Enceladus', 252.1, 1, 0, 3, 5.0, 0.638, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (68, 6, 'Mimas', 198.2, 1, 0, 3, 5.0, 0.77, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (7, 0, 'Uranus', 25362.0, 1, 0, 3, 1.25, 1.0, 0.00149);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (71, 7, 'Oberon', 761.4, 1, 0, 3, 10.0, 0.5, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (72, 7, 'Titania', 788.4, 1, 0, 3, 10.0, 0.5, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (73, 7, 'Umbriel', 584.7, 1, 0, 3, 10.0, 0.5, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (74, 7, 'Ariel', 578.9, 1, 0, 3, 10.0, 0.5, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (75, 7, 'Miranda', 235.8, 1, 0, 3, 10.0, 0.5, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (8, 0, 'Neptune', 24622.0, 1, 1, 3, 1.25, 1.0, 0.00104);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (81, 8, 'Triton', 1353.4, 1, 0, 3, 10.0, 0.85, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (82, 8, 'Larissa', 97.0, 1, 0, 2, 10.0, 0.85, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (83, 8, 'Proteus', 210.0, 1, 0, 2, 10.0, 0.85, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (84, 8, 'Nereid', 170.0, 1, 0, 2, 10.0, 0.0356, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (9, 9, 'PlutoBarycenter', 0.0, 0, 0, 0, 1.0, 1.0, 0.000859);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (10, 0, 'Ninth', 23600.0, 1, 0, 3, 1.25, 1.0, 0.00013);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (91, 9, 'Pluto', 1188.3, 1, 0, 3, 5.0, 5.0, 1.0);
INSERT INTO PlanetObject (id, parentID, name, radius, selectable, hasMissions, hasModel, fakeRadiusScale, fakeOrbitScale, fakeGlobalScale) VALUES (92, 9, 'Charon', 606.0, 1, 0, 3, 5.0, 5.0, 1.0);

-- Dwarf planets, asteroids and comets. Ids: 2000000 + the minor planet number, 1000000 + a comet number. Elements: a, e, i, node and perihelion argument published values rounded; asteroid mean anomalies for the epoch JD 2460000.5 approximate; comets at their perihelion passage.
INSERT INTO EllipticalObject (id, type, name, radius, hasModel, hasTexture, albedo, fakeRadiusScale, epoch, period, semiMajorAxis, eccentricity, inclination, ascendingNode, argOfPericenter, meanAnomaly, meanMotion, pericenterDistance, timeOfPericenter) VALUES (2000001, 10, 'Ceres', 469.7, 2, 1, 0.09, 0.0, 2460000.5, 4.604, 2.7675, 0.0785, 10.588, 80.255, 73.42, 17.1, 0.214078, 2.55025, NULL);
INSERT INTO EllipticalObject (id, type, name, radius, hasModel, hasTexture, albedo, fakeRadiusScale, epoch, period, semiMajorAxis, eccentricity, inclination, ascendingNode, argOfPericenter, meanAnomaly, meanMotion, pericenterDistance, timeOfPericenter) VALUES (2136199, 10, 'Eris', 1163.0, 1, 0, 0.96, 0.0, 2460000.5, 559.0116, 67.86, 0.4361, 44.04, 35.95, 151.64, 205.9, 0.001763, 38.26625, NULL);
INSERT INTO EllipticalObject (id, type, name, radius, hasModel, hasTexture, albedo, fakeRadiusScale, epoch, period, semiMajorAxis, eccentricity, inclination, ascendingNode, argOfPericenter, meanAnomaly, meanMotion, pericenterDistance, timeOfPericenter) VALUES (2136472, 10, 'Makemake', 715.0, 1, 0, 0.81, 0.0, 2460000.5, 306.2063, 45.43, 0.161, 28.98, 79.62, 294.8, 165.5, 0.003219, 38.11577, NULL);
INSERT INTO EllipticalObject (id, type, name, radius, hasModel, hasTexture, albedo, fakeRadiusScale, epoch, period, semiMajorAxis, eccentricity, inclination, ascendingNode, argOfPericenter, meanAnomaly, meanMotion, pericenterDistance, timeOfPericenter) VALUES (2136108, 10, 'Haumea', 780.0, 1, 0, 0.8, 0.0, 2460000.5, 283.151, 43.12, 0.195, 28.21, 121.8, 240.0, 218.2, 0.003481, 34.7116, NULL);
INSERT INTO EllipticalObject (id, type, name, radius, hasModel, hasTexture, albedo, fakeRadiusScale, epoch, period, semiMajorAxis, eccentricity, inclination, ascendingNode, argOfPericenter, meanAnomaly, meanMotion, pericenterDistance, timeOfPericenter) VALUES (2000002, 9, 'Pallas', 256.0, 1, 0, 0.159, 0.0, 2460000.5, 4.6102, 2.77, 0.2303, 34.93, 172.9, 310.9, 24.0, 0.213789, 2.13207, NULL);
INSERT INTO EllipticalObject (id, type, name, radius, hasModel, hasTexture, albedo, fakeRadiusScale, epoch, period, semiMajorAxis, eccentricity, inclination, ascendingNode, argOfPericenter, meanAnomaly, meanMotion, pericenterDistance, timeOfPericenter) VALUES (2000003, 9, 'Juno', 127.0, 1, 0, 0.238, 0.0, 2460000.5, 4.3594, 2.6686, 0.2569, 12.99, 169.85, 247.9, 43.0, 0.226089, 1.98304, NULL);
INSERT INTO EllipticalObject (id, type, name, radius, hasModel, hasTexture, albedo, fakeRadiusScale, epoch, period, semiMajorAxis, eccentricity, inclination, ascendingNode, argOfPericenter, meanAnomaly, meanMotion, pericenterDistance, timeOfPericenter) VALUES (2000004, 9, 'Vesta', 262.7, 2, 1, 0.423, 0.0, 2460000.5, 3.629, 2.3615, 0.0887, 7.142, 103.71, 151.66, 46.0, 0.271595, 2.15203, NULL);
INSERT INTO EllipticalObject (id, type, name, radius, hasModel, hasTexture, albedo, fakeRadiusScale, epoch, period, semiMajorAxis, eccentricity, inclination, ascendingNode, argOfPericenter, meanAnomaly, meanMotion, pericenterDistance, timeOfPericenter) VALUES (2000021, 9, 'Lutetia', 49.0, 1, 0, 0.19, 0.0, 2460000.5, 3.799, 2.4347, 0.1642, 3.064, 80.87, 250.1, 102.0, 0.259439, 2.03492, NULL);
INSERT INTO EllipticalObject (id, type, name, radius, hasModel, hasTexture, albedo, fakeRadiusScale, epoch, period, semiMajorAxis, eccentricity, inclination, ascendingNode, argOfPericenter, meanAnomaly, meanMotion, pericenterDistance, timeOfPericenter) VALUES (2000243, 9, 'Ida', 15.7, 1, 0, 0.24, 0.0, 2460000.5, 4.8392, 2.861, 0.043, 1.132, 324.0, 110.9, 167.0, 0.20367, 2.73798, NULL);
INSERT INTO EllipticalObject (id, type, name, radius, hasModel, hasTexture, albedo, fakeRadiusScale, epoch, period, semiMajorAxis, eccentricity, inclination, ascendingNode, argOfPericenter, meanAnomaly, meanMotion, pericenterDistance, timeOfPericenter) VALUES (2000433, 9, 'Eros', 8.4, 2, 0, 0.25, 0.0, 2460000.5, 1.7605, 1.458, 0.2227, 10.829, 304.3, 178.88, 117.0, 0.559845, 1.1333, NULL);
INSERT INTO EllipticalObject (id, type, name, radius, hasModel, hasTexture, albedo, fakeRadiusScale, epoch, period, semiMajorAxis, eccentricity, inclination, ascendingNode, argOfPericenter, meanAnomaly, meanMotion, pericenterDistance, timeOfPericenter) VALUES (2000951, 9, 'Gaspra', 6.1, 1, 0, 0.22, 0.0, 2460000.5, 3.2854, 2.21, 0.1735, 4.106, 253.2, 129.5, 10.0, 0.299996, 1.82656, NULL);
INSERT INTO EllipticalObject (id, type, name, radius, hasModel, hasTexture, albedo, fakeRadiusScale, epoch, period, semiMajorAxis, eccentricity, inclination, ascendingNode, argOfPericenter, meanAnomaly, meanMotion, pericenterDistance, timeOfPericenter) VALUES (2025143, 9, 'Itokawa', 0.165, 2, 0, 0.53, 0.0, 2460000.5, 1.5236, 1.3241, 0.2801, 1.621, 69.08, 162.82, 248.0, 0.646879, 0.95322, NULL);
INSERT INTO EllipticalObject (id, type, name, radius, hasModel, hasTexture, albedo, fakeRadiusScale, epoch, period, semiMajorAxis, eccentricity, inclination, ascendingNode, argOfPericenter, meanAnomaly, meanMotion, pericenterDistance, timeOfPericenter) VALUES (2101955, 9, 'Bennu', 0.245, 2, 0, 0.044, 0.0, 2460000.5, 1.1955, 1.1264, 0.2037, 6.035, 2.061, 66.22, 101.0, 0.824451, 0.89695, NULL);
INSERT INTO EllipticalObject (id, type, name, radius, hasModel, hasTexture, albedo, fakeRadiusScale, epoch, period, semiMajorAxis, eccentricity, inclination, ascendingNode, argOfPericenter, meanAnomaly, meanMotion, pericenterDistance, timeOfPericenter) VALUES (2162173, 9, 'Ryugu', 0.448, 2, 0, 0.045, 0.0, 2460000.5, 1.2975, 1.1896, 0.1911, 5.866, 251.29, 211.61, 232.0, 0.759631, 0.96227, NULL);
INSERT INTO EllipticalObject (id, type, name, radius, hasModel, hasTexture, albedo, fakeRadiusScale, epoch, period, semiMajorAxis, eccentricity, inclination, ascendingNode, argOfPericenter, meanAnomaly, meanMotion, pericenterDistance, timeOfPericenter) VALUES (1000012, 11, 'Halley', 5.5, 2, 0, 0.04, 0.0, 2446470.9583, 75.3048, 17.8326, 0.96714, 162.262, 58.42, 111.332, 0.0, 0.0130882, 0.58598, 2446470.9583);
INSERT INTO EllipticalObject (id, type, name, radius, hasModel, hasTexture, albedo, fakeRadiusScale, epoch, period, semiMajorAxis, eccentricity, inclination, ascendingNode, argOfPericenter, meanAnomaly, meanMotion, pericenterDistance, timeOfPericenter) VALUES (1000036, 11, 'Hale-Bopp', 30.0, 1, 0, 0.04, 0.0, 2450539.625, 2540.2024, 186.1711, 0.99509, 89.43, 282.47, 130.59, 0.0, 0.000388, 0.9141, 2450539.625);
INSERT INTO EllipticalObject (id, type, name, radius, hasModel, hasTexture, albedo, fakeRadiusScale, epoch, period, semiMajorAxis, eccentricity, inclination, ascendingNode, argOfPericenter, meanAnomaly, meanMotion, pericenterDistance, timeOfPericenter) VALUES (1000041, 11, 'Encke', 2.4, 1, 0, 0.04, 0.0, 2460240.2083, 3.2561, 2.1969, 0.8471, 11.78, 334.57, 186.55, 0.0, 0.3026915, 0.3359, 2460240.2083);
INSERT INTO EllipticalObject (id, type, name, radius, hasModel, hasTexture, albedo, fakeRadiusScale, epoch, period, semiMajorAxis, eccentricity, inclination, ascendingNode, argOfPericenter, meanAnomaly, meanMotion, pericenterDistance, timeOfPericenter) VALUES (1000093, 11, 'Churyumov-Gerasimenko', 2.0, 2, 0, 0.04, 0.0, 2459520.5, 6.4261, 3.4565, 0.6497, 3.87, 36.33, 22.13, 0.0, 0.1533754, 1.2108, 2459520.5);
INSERT INTO EllipticalObject (id, type, name, radius, hasModel, hasTexture, albedo, fakeRadiusScale, epoch, period, semiMajorAxis, eccentricity, inclination, ascendingNode, argOfPericenter, meanAnomaly, meanMotion, pericenterDistance, timeOfPericenter) VALUES (1000032, 11, 'Giacobini-Zinner', 1.0, 1, 0, 0.04, 0.0, 2458371.7917, 6.7908, 3.586, 0.7106, 31.99, 195.4, 172.84, 0.0, 0.1451381, 1.0378, 2458371.7917);
INSERT INTO EllipticalObject (id, type, name, radius, hasModel, hasTexture, albedo, fakeRadiusScale, epoch, period, semiMajorAxis, eccentricity, inclination, ascendingNode, argOfPericenter, meanAnomaly, meanMotion, pericenterDistance, timeOfPericenter) VALUES (1000109, 11, 'Swift-Tuttle', 13.0, 1, 0, 0.04, 0.0, 2448968.7917, 133.1361, 26.0734, 0.9632, 113.45, 139.38, 152.98, 0.0, 0.007403, 0.9595, 2448968.7917);

-- Orbiters by parent body. Ids follow the COSPAR designation (year, launch, piece).
INSERT INTO OrbitMissionObject (id, parent, name, modelTag, launchSiteID, launchTime, epoch, period, semiMajorAxis, eccentricity, inclination, ascendingNode, argOfPericenter, meanAnomaly) VALUES (201104001, 5, 'Juno', 'Juno', 2, 2455779.184, 2457574.5, 53.5, 0.0273399613, 0.9812, 90.0, 0.0, 0.0, 0.0);
INSERT INTO OrbitMissionObject (id, parent, name, modelTag, launchSiteID, launchTime, epoch, period, semiMajorAxis, eccentricity, inclination, ascendingNode, argOfPericenter, meanAnomaly) VALUES (198903302, 2, 'Magellan', 'Magellan', 3, 2447651.2819, 2448113.5, 0.1355, 6.99876e-05, 0.39, 85.5, 0.0, 0.0, 0.0);
INSERT INTO OrbitMissionObject (id, parent, name, modelTag, launchSiteID, launchTime, epoch, period, semiMajorAxis, eccentricity, inclination, ascendingNode, argOfPericenter, meanAnomaly) VALUES (201904201, 31, 'Chandrayaan-2', 'Chandrayaan2', 8, 2458686.884, 2458728.5, 0.0826, 1.22796e-05, 0.001, 90.0, 0.0, 0.0, 0.0);

-- Landers: latitude and longitude on the parent body.
INSERT INTO LandingMissionObject (id, parent, name, modelTag, launchSiteID, launchTime, latitude, longitude) VALUES (201810301, 31, 'Chang''e 4', 'Change4', 10, 2458460.266, -45.4446, 177.5991);
INSERT INTO LandingMissionObject (id, parent, name, modelTag, launchSiteID, launchTime, latitude, longitude) VALUES (197808601, 2, 'Venera 12', 'Venera', 1, 2443765.6007, -7.0, 294.0);
INSERT INTO LandingMissionObject (id, parent, name, modelTag, launchSiteID, launchTime, latitude, longitude) VALUES (198201001, 2, 'Venera 13', 'Venera', 1, 2444907.7528, -7.5, 303.0);
INSERT INTO LandingMissionObject (id, parent, name, modelTag, launchSiteID, launchTime, latitude, longitude) VALUES (198202201, 2, 'Venera 14', 'Venera', 1, 2444912.7299, -13.25, 310.0);

-- Fly-bys: the point of closest approach above the parent (latitude, longitude) at orbit parent radii from its centre.
INSERT INTO PassingMissionObject (id, parent, name, modelTag, launchSiteID, launchTime, latitude, longitude, orbit) VALUES (196407701, 4, 'Mariner 4', 'Mariner4', 2, 2438728.0986, -50.0, 175.0, 3.9);
INSERT INTO PassingMissionObject (id, parent, name, modelTag, launchSiteID, launchTime, latitude, longitude, orbit) VALUES (197310801, 1, 'Mariner 10', 'Mariner10', 2, 2441989.7396, 0.0, 0.0, 1.29);
INSERT INTO PassingMissionObject (id, parent, name, modelTag, launchSiteID, launchTime, latitude, longitude, orbit) VALUES (197201201, 5, 'Pioneer 10', 'Pioneer', 2, 2441379.5757, -26.0, 0.0, 2.86);
INSERT INTO PassingMissionObject (id, parent, name, modelTag, launchSiteID, launchTime, latitude, longitude, orbit) VALUES (197707601, 8, 'Voyager 2', 'Voyager', 2, 2443376.1035, 78.0, 0.0, 1.2);

-- The model shown on a particular arc of a mission (by orbit name); otherwise the mission row's modelTag.
INSERT INTO MissionModel (id, orbit, modelTag) VALUES (201104001, 'Juno launch', 'AtlasV');
INSERT INTO MissionModel (id, orbit, modelTag) VALUES (200302201, 'Mars Express launch', 'Soyuz');
INSERT INTO MissionModel (id, orbit, modelTag) VALUES (201904201, 'Chandrayaan-2 launch', 'GSLV');

-- The brightest stars and the stars of the constellation figures, by HR number (Yale Bright Star Catalogue) with their HIP and HD numbers; name is the Bayer letter, the proper name is localized as name_hr<HR>.
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (2491, 'α', 6.75247, -16.71611, -1.46, 2.64, 'CanisMajor', 0.0, 'A1V', 2491, 32349, 48915);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (2326, 'α', 6.39919, -52.69556, -0.74, 95.0, 'Carina', 0.15, 'A9II', 2326, 30438, 45348);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (5340, 'α', 14.26103, 19.1825, -0.05, 11.26, 'Bootes', 1.23, 'K1.5III', 5340, 69673, 124897);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (7001, 'α', 18.61564, 38.78361, 0.03, 7.68, 'Lyra', 0.0, 'A0V', 7001, 91262, 172167);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (1708, 'α', 5.27817, 45.99806, 0.08, 13.1, 'Auriga', 0.8, 'G3III', 1708, 24608, 34029);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (1713, 'β', 5.24231, -8.20167, 0.13, 264.0, 'Orion', -0.03, 'B8Ia', 1713, 24436, 34085);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (2943, 'α', 7.65503, 5.225, 0.34, 3.51, 'CanisMinor', 0.42, 'F5IV-V', 2943, 37279, 61421);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (472, 'α', 1.62856, -57.23667, 0.46, 42.7, 'Eridanus', -0.16, 'B6Vep', 472, 7588, 10144);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (2061, 'α', 5.91953, 7.40694, 0.5, 168.0, 'Orion', 1.85, 'M1-2Ia-Iab', 2061, 27989, 39801);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (5267, 'β', 14.06372, -60.37306, 0.61, 120.0, 'Centaurus', -0.23, 'B1III', 5267, 68702, 122451);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (7557, 'α', 19.84639, 8.86833, 0.77, 5.13, 'Aquila', 0.22, 'A7V', 7557, 97649, 187642);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (4730, 'α', 12.44331, -63.09917, 0.76, 99.0, 'Crux', -0.24, 'B0.5IV', 4730, 60718, 108248);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (1457, 'α', 4.59867, 16.50917, 0.86, 20.0, 'Taurus', 1.54, 'K5III', 1457, 21421, 29139);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (6134, 'α', 16.49014, -26.43194, 0.96, 170.0, 'Scorpius', 1.83, 'M1.5Iab', 6134, 80763, 148478);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (5056, 'α', 13.41989, -11.16139, 0.97, 77.0, 'Virgo', -0.23, 'B1III-IV', 5056, 65474, 116658);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (2990, 'β', 7.75525, 28.02611, 1.14, 10.36, 'Gemini', 1.0, 'K0III', 2990, 37826, 62509);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (8728, 'α', 22.96083, -29.62222, 1.16, 7.7, 'PiscisAustrinus', 0.09, 'A3V', 8728, 113368, 216956);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (7924, 'α', 20.69053, 45.28028, 1.25, 802.0, 'Cygnus', 0.09, 'A2Ia', 7924, 102098, 197345);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (4853, 'β', 12.79536, -59.68861, 1.25, 85.0, 'Crux', -0.23, 'B0.5III', 4853, 62434, 111123);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (3982, 'α', 10.13953, 11.96722, 1.35, 24.3, 'Leo', -0.11, 'B8IVn', 3982, 49669, 87901);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (2891, 'α', 7.57667, 31.88833, 1.58, 15.6, 'Gemini', 0.03, 'A1V', 2891, 36850, 60178);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (4763, 'γ', 12.51944, -57.11333, 1.59, 27.0, 'Crux', 1.59, 'M3.5III', 4763, 61084, 108903);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (1790, 'γ', 5.41886, 6.34972, 1.64, 77.0, 'Orion', -0.22, 'B2III', 1790, 25336, 35468);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (1903, 'ε', 5.60356, -1.20194, 1.69, 600.0, 'Orion', -0.18, 'B0Ia', 1903, 26311, 37128);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (1948, 'ζ', 5.67931, -1.94278, 1.77, 226.0, 'Orion', -0.21, 'O9.5Ib', 1948, 26727, 37742);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (4905, 'ε', 12.90047, 55.95972, 1.77, 25.3, 'UrsaMajor', -0.02, 'A0p', 4905, 62956, 112185);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (4301, 'α', 11.06214, 61.75083, 1.79, 37.7, 'UrsaMajor', 1.07, 'K0III', 4301, 54061, 95689);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (5191, 'η', 13.79233, 49.31333, 1.86, 31.9, 'UrsaMajor', -0.19, 'B3V', 5191, 67301, 120315);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (424, 'α', 2.53031, 89.26417, 1.98, 133.0, 'UrsaMinor', 0.6, 'F7Ib', 424, 11767, 8890);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (2004, 'κ', 5.79594, -9.66972, 2.06, 200.0, 'Orion', -0.17, 'B0.5Ia', 2004, 27366, 38771);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (1852, 'δ', 5.53344, -0.29917, 2.25, 212.0, 'Orion', -0.22, 'O9.5II', 1852, 25930, 36486);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (5054, 'ζ', 13.39875, 54.92528, 2.23, 26.3, 'UrsaMajor', 0.02, 'A2V', 5054, 65378, 116656);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (168, 'α', 0.67511, 56.53722, 2.24, 70.0, 'Cassiopeia', 1.17, 'K0IIIa', 168, 3179, 3712);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (21, 'β', 0.15297, 59.14972, 2.28, 16.8, 'Cassiopeia', 0.34, 'F2III', 21, 746, 432);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (4295, 'β', 11.03069, 56.3825, 2.37, 24.4, 'UrsaMajor', -0.02, 'A1V', 4295, 53910, 95418);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (4554, 'γ', 11.89717, 53.69472, 2.44, 25.5, 'UrsaMajor', 0.0, 'A0Ve', 4554, 58001, 103287);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (264, 'γ', 0.94514, 60.71667, 2.47, 168.0, 'Cassiopeia', -0.15, 'B0.5IVe', 264, 4427, 5394);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (403, 'δ', 1.43028, 60.23528, 2.68, 30.5, 'Cassiopeia', 0.13, 'A5IV', 403, 6686, 8538);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (4656, 'δ', 12.25242, -58.74889, 2.79, 105.0, 'Crux', -0.23, 'B2IV', 4656, 59747, 106490);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (7178, 'γ', 18.98239, 32.68944, 3.24, 190.0, 'Lyra', -0.05, 'B9III', 7178, 93194, 176437);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (4660, 'δ', 12.25711, 57.0325, 3.31, 24.7, 'UrsaMajor', 0.08, 'A3V', 4660, 59774, 106591);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (542, 'ε', 1.90658, 63.67, 3.37, 125.0, 'Cassiopeia', -0.15, 'B3III', 542, 8886, 11415);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (1879, 'λ', 5.58564, 9.93417, 3.33, 336.0, 'Orion', -0.18, 'O8III', 1879, 26207, 36861);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (7106, 'β', 18.83467, 33.36278, 3.52, 294.0, 'Lyra', 0.0, 'B8II-IIIep', 7106, 92420, 174638);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (7139, 'δ²', 18.90842, 36.89861, 4.3, 274.0, 'Lyra', 1.68, 'M4II', 7139, 92791, 175588);
INSERT INTO Star (id, name, ra, dec, magnitude, distance, constellation, bv, spectralType, HR, HIP, HD) VALUES (7056, 'ζ¹', 18.74622, 37.605, 4.36, 47.0, 'Lyra', 0.19, 'Am', 7056, 91971, 173648);

-- Constellations: centre, preferred view direction and the figure drawn from StarPair.
INSERT INTO Constellation (id, name, ra, dec, distance, constellation, latinName, numberOfStars, scale, imageRa, imageDec, angle, model) VALUES (1, 'Orion', 5.5, 5.0, 0.0, 'Orion', 'Orion', 8, 1.0, 5.5, 3.0, 0.0, 'Orion');
INSERT INTO Constellation (id, name, ra, dec, distance, constellation, latinName, numberOfStars, scale, imageRa, imageDec, angle, model) VALUES (2, 'UrsaMajor', 11.3, 50.0, 0.0, 'UrsaMajor', 'Ursa Major', 7, 1.2, 12.2, 56.0, 0.0, 'UrsaMajor');
INSERT INTO Constellation (id, name, ra, dec, distance, constellation, latinName, numberOfStars, scale, imageRa, imageDec, angle, model) VALUES (3, 'Cassiopeia', 1.0, 60.0, 0.0, 'Cassiopeia', 'Cassiopeia', 5, 0.8, 1.0, 61.0, 0.0, 'Cassiopeia');
INSERT INTO Constellation (id, name, ra, dec, distance, constellation, latinName, numberOfStars, scale, imageRa, imageDec, angle, model) VALUES (4, 'Crux', 12.45, -60.0, 0.0, 'Crux', 'Crux', 4, 0.5, 12.45, -60.0, 0.0, 'Crux');
INSERT INTO Constellation (id, name, ra, dec, distance, constellation, latinName, numberOfStars, scale, imageRa, imageDec, angle, model) VALUES (5, 'Lyra', 18.85, 36.0, 0.0, 'Lyra', 'Lyra', 5, 0.5, 18.85, 36.0, 0.0, 'Lyra');

-- Lines of the constellation figures, as pairs of star ids (HR).
INSERT INTO StarPair (constellation, star1, star2) VALUES ('Orion', 2061, 1879);
INSERT INTO StarPair (constellation, star1, star2) VALUES ('Orion', 1879, 1790);
INSERT INTO StarPair (constellation, star1, star2) VALUES ('Orion', 2061, 1948);
INSERT INTO StarPair (constellation, star1, star2) VALUES ('Orion', 1790, 1852);
INSERT INTO StarPair (constellation, star1, star2) VALUES ('Orion', 1852, 1903);
INSERT INTO StarPair (constellation, star1, star2) VALUES ('Orion', 1903, 1948);
INSERT INTO StarPair (constellation, star1, star2) VALUES ('Orion', 1948, 2004);
INSERT INTO StarPair (constellation, star1, star2) VALUES ('Orion', 1852, 1713);
INSERT INTO StarPair (constellation, star1, star2) VALUES ('UrsaMajor', 4301, 4295);
INSERT INTO StarPair (constellation, star1, star2) VALUES ('UrsaMajor', 4295, 4554);
INSERT INTO StarPair (constellation, star1, star2) VALUES ('UrsaMajor', 4554, 4660);
INSERT INTO StarPair (constellation, star1, star2) VALUES ('UrsaMajor', 4660, 4301);
INSERT INTO StarPair (constellation, star1, star2) VALUES ('UrsaMajor', 4660, 4905);
INSERT INTO StarPair (constellation, star1, star2) VALUES ('UrsaMajor', 4905, 5054);
INSERT INTO StarPair (constellation, star1, star2) VALUES ('UrsaMajor', 5054, 5191);
INSERT INTO StarPair (constellation, star1, star2) VALUES ('Cassiopeia', 21, 168);
INSERT INTO StarPair (constellation, star1, star2) VALUES ('Cassiopeia', 168, 264);
INSERT INTO StarPair (constellation, star1, star2) VALUES ('Cassiopeia', 264, 403);
INSERT INTO StarPair (constellation, star1, star2) VALUES ('Cassiopeia', 403, 542);
INSERT INTO StarPair (constellation, star1, star2) VALUES ('Crux', 4730, 4763);
INSERT INTO StarPair (constellation, star1, star2) VALUES ('Crux', 4853, 4656);
INSERT INTO StarPair (constellation, star1, star2) VALUES ('Lyra', 7001, 7056);
INSERT INTO StarPair (constellation, star1, star2) VALUES ('Lyra', 7056, 7106);
INSERT INTO StarPair (constellation, star1, star2) VALUES ('Lyra', 7106, 7178);
INSERT INTO StarPair (constellation, star1, star2) VALUES ('Lyra', 7178, 7139);
INSERT INTO StarPair (constellation, star1, star2) VALUES ('Lyra', 7139, 7056);

-- Meteor showers: radiant, entry speed in km/s, rating 1-5 and active days as offsets from 1 January.
INSERT INTO Meteor (id, name, ra, dec, magnitude, distance, constellation, speed, rating, startDay, finishDay, peakDay) VALUES (1, 'Lyrids', 18.07, 34.0, 0.0, 0.0, 'Lyra', 49.0, 3, 105, 114, 111);
INSERT INTO Meteor (id, name, ra, dec, magnitude, distance, constellation, speed, rating, startDay, finishDay, peakDay) VALUES (2, 'EtaAquariids', 22.5, -1.0, 0.0, 0.0, 'Aquarius', 66.0, 3, 108, 147, 125);
INSERT INTO Meteor (id, name, ra, dec, magnitude, distance, constellation, speed, rating, startDay, finishDay, peakDay) VALUES (3, 'Perseids', 3.2, 58.0, 0.0, 0.0, 'Perseus', 59.0, 5, 197, 235, 223);
INSERT INTO Meteor (id, name, ra, dec, magnitude, distance, constellation, speed, rating, startDay, finishDay, peakDay) VALUES (4, 'Orionids', 6.33, 16.0, 0.0, 0.0, 'Orion', 66.0, 4, 274, 310, 293);
INSERT INTO Meteor (id, name, ra, dec, magnitude, distance, constellation, speed, rating, startDay, finishDay, peakDay) VALUES (5, 'Leonids', 10.13, 22.0, 0.0, 0.0, 'Leo', 71.0, 3, 309, 333, 320);
INSERT INTO Meteor (id, name, ra, dec, magnitude, distance, constellation, speed, rating, startDay, finishDay, peakDay) VALUES (6, 'Geminids', 7.47, 32.0, 0.0, 0.0, 'Gemini', 35.0, 5, 337, 350, 347);

-- Deep-sky objects by Messier number: dimension is the angular size in degrees, distance in parsecs.
INSERT INTO DeepSpaceObject (id, name, ra, dec, magnitude, distance, constellation, dimension, angle, axisX, axisY, axisZ, MinPixelSize) VALUES (1, 'M1', 5.57553, 22.01444, 8.4, 2000.0, 'Taurus', 0.12, 0.0, 0.0, 1.0, 0.0, 4.0);
INSERT INTO DeepSpaceObject (id, name, ra, dec, magnitude, distance, constellation, dimension, angle, axisX, axisY, axisZ, MinPixelSize) VALUES (13, 'M13', 16.69478, 36.45972, 5.8, 6800.0, 'Hercules', 0.33, 0.0, 0.0, 1.0, 0.0, 4.0);
INSERT INTO DeepSpaceObject (id, name, ra, dec, magnitude, distance, constellation, dimension, angle, axisX, axisY, axisZ, MinPixelSize) VALUES (22, 'M22', 18.60664, -23.90472, 5.1, 3200.0, 'Sagittarius', 0.53, 0.0, 0.0, 1.0, 0.0, 4.0);
INSERT INTO DeepSpaceObject (id, name, ra, dec, magnitude, distance, constellation, dimension, angle, axisX, axisY, axisZ, MinPixelSize) VALUES (31, 'M31', 0.71231, 41.26917, 3.44, 778000.0, 'Andromeda', 3.17, 35.0, 1.0, 0.0, 0.0, 6.0);
INSERT INTO DeepSpaceObject (id, name, ra, dec, magnitude, distance, constellation, dimension, angle, axisX, axisY, axisZ, MinPixelSize) VALUES (33, 'M33', 1.56414, 30.66028, 5.72, 840000.0, 'Triangulum', 1.2, 23.0, 1.0, 0.0, 0.0, 4.0);
INSERT INTO DeepSpaceObject (id, name, ra, dec, magnitude, distance, constellation, dimension, angle, axisX, axisY, axisZ, MinPixelSize) VALUES (42, 'M42', 5.58814, -5.39111, 4.0, 412.0, 'Orion', 1.4, 0.0, 0.0, 1.0, 0.0, 6.0);
INSERT INTO DeepSpaceObject (id, name, ra, dec, magnitude, distance, constellation, dimension, angle, axisX, axisY, axisZ, MinPixelSize) VALUES (51, 'M51', 13.49797, 47.19528, 8.4, 8600000.0, 'CanesVenatici', 0.19, 0.0, 0.0, 1.0, 0.0, 4.0);
INSERT INTO DeepSpaceObject (id, name, ra, dec, magnitude, distance, constellation, dimension, angle, axisX, axisY, axisZ, MinPixelSize) VALUES (87, 'M87', 12.51372, 12.39111, 8.6, 16400000.0, 'Virgo', 0.12, 0.0, 0.0, 1.0, 0.0, 4.0);

-- Galaxies and their Hubble type.
INSERT INTO DSOGalaxyInfo (id, type) VALUES (31, 'Sb');
INSERT INTO DSOGalaxyInfo (id, type) VALUES (33, 'Sc');
INSERT INTO DSOGalaxyInfo (id, type) VALUES (51, 'Sc');
INSERT INTO DSOGalaxyInfo (id, type) VALUES (87, 'E0');

-- Globular clusters: King concentration and Shapley-Sawyer class.
INSERT INTO DSOGlobularInfo (id, concentration, concentrationIndex) VALUES (13, 1.53, 5);
INSERT INTO DSOGlobularInfo (id, concentration, concentrationIndex) VALUES (22, 1.38, 7);

-- Nebulae: the orientation of their model.
INSERT INTO DSONebulaInfo (id, fade, scale, angle, axisX, axisY, axisZ, ra, dec) VALUES (1, 1.0, 1.0, 0.0, 0.0, 1.0, 0.0, 5.57553, 22.01444);
INSERT INTO DSONebulaInfo (id, fade, scale, angle, axisX, axisY, axisZ, ra, dec) VALUES (42, 1.0, 1.0, 0.0, 0.0, 1.0, 0.0, 5.58814, -5.39111);

-- Interior layers, innermost first; radius as a fraction of the body radius.
INSERT INTO InteriorObject (name, parentID, layer, radius, angle) VALUES ('Core', 0, 0, 0.25, 0.0);
INSERT INTO InteriorObject (name, parentID, layer, radius, angle) VALUES ('RadiativeZone', 0, 1, 0.7, 40.0);
INSERT INTO InteriorObject (name, parentID, layer, radius, angle) VALUES ('ConvectiveZone', 0, 2, 1.0, 60.0);
INSERT INTO InteriorObject (name, parentID, layer, radius, angle) VALUES ('InnerCore', 3, 0, 0.19, 0.0);
INSERT INTO InteriorObject (name, parentID, layer, radius, angle) VALUES ('OuterCore', 3, 1, 0.55, 30.0);
INSERT INTO InteriorObject (name, parentID, layer, radius, angle) VALUES ('Mantle', 3, 2, 0.995, 45.0);
INSERT INTO InteriorObject (name, parentID, layer, radius, angle) VALUES ('Crust', 3, 3, 1.0, 60.0);
INSERT INTO InteriorObject (name, parentID, layer, radius, angle) VALUES ('Core', 31, 0, 0.2, 0.0);
INSERT INTO InteriorObject (name, parentID, layer, radius, angle) VALUES ('Mantle', 31, 1, 0.98, 40.0);
INSERT INTO InteriorObject (name, parentID, layer, radius, angle) VALUES ('Crust', 31, 2, 1.0, 60.0);
INSERT INTO InteriorObject (name, parentID, layer, radius, angle) VALUES ('Core', 4, 0, 0.54, 0.0);
INSERT INTO InteriorObject (name, parentID, layer, radius, angle) VALUES ('Mantle', 4, 1, 0.985, 40.0);
INSERT INTO InteriorObject (name, parentID, layer, radius, angle) VALUES ('Crust', 4, 2, 1.0, 60.0);
INSERT INTO InteriorObject (name, parentID, layer, radius, angle) VALUES ('Core', 5, 0, 0.1, 0.0);
INSERT INTO InteriorObject (name, parentID, layer, radius, angle) VALUES ('MetallicHydrogen', 5, 1, 0.8, 40.0);
INSERT INTO InteriorObject (name, parentID, layer, radius, angle) VALUES ('MolecularHydrogen', 5, 2, 1.0, 60.0);

-- Earth satellites by NORAD id: model, icon, standard magnitude and the model's base rotation.
INSERT INTO SatelliteObject (id, modelTag, icon, magnitude, rotX, rotY, rotZ, rotW) VALUES (25544, 'ISS', 'ISS', -1.8, 0.0, 0.0, 0.0, 1.0);
INSERT INTO SatelliteObject (id, modelTag, icon, magnitude, rotX, rotY, rotZ, rotW) VALUES (48274, 'CSS', 'CSS', -0.5, 0.0, 0.0, 0.0, 1.0);
INSERT INTO SatelliteObject (id, modelTag, icon, magnitude, rotX, rotY, rotZ, rotW) VALUES (20580, 'HST', 'HST', 2.2, 0.0, 0.0, 0.0, 1.0);
INSERT INTO SatelliteObject (id, modelTag, icon, magnitude, rotX, rotY, rotZ, rotW) VALUES (33591, 'NOAA', 'NOAA', 5.0, 0.0, 0.0, 0.0, 1.0);
INSERT INTO SatelliteObject (id, modelTag, icon, magnitude, rotX, rotY, rotZ, rotW) VALUES (41866, 'GOES', 'GOES', 10.0, 0.0, 0.0, 0.0, 1.0);
INSERT INTO SatelliteObject (id, modelTag, icon, magnitude, rotX, rotY, rotZ, rotW) VALUES (24876, 'GPS', 'GPS', 7.0, 0.0, 0.0, 0.0, 1.0);

COMMIT;
