/*
 * Lazily created singleton that reads MissionData.json from StreamingAssets once, on first access.
 * Each entry of the missions array becomes a MissionData, optionally carrying object links and
 * orbit data. Entries are indexed in one dictionary, by NORAD ID for satellites and by id for
 * everything else. The constructor also hooks SatellitesCollection so that it asks SatelliteExists
 * whether to add a satellite. GetIcon, GetModel and GetMissionsForObject read only this in-memory
 * dictionary.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Sky;
using MiniJSON;

/// <summary>
/// Ties a mission to a sky object string over a JD range. GetMissionsForObject compares only objID
/// and ignores the dates.
/// </summary>
public class ObjectLink {
    public string objID;
    public double startJD, endJD;
}

/// <summary>
/// Holds every orbit variant, with Kind naming which one applies. Fields absent from the JSON stay
/// at 0.
/// </summary>
public class OrbitData {
    public OrbitKind Kind { get; set; }

    public int    ParentID { get; set; }

    public double Epoch { get; set; }
    public double Period { get; set; }
    public double SemiMajorAxis { get; set; }
    public double Eccentricity { get; set; }
    public double Inclination { get; set; }
    public double AscendingNode { get; set; }
    public double ArgOfPericenter { get; set; }
    public double MeanAnomaly { get; set; }

    public double Latitude { get; set; }
    public double Longitude { get; set; }

    public double Orbit { get; set; }
}

public class MissionData {
    public OrbitData OrbitData { get; set; }
    /// <summary>
    /// RealID and the provider's dictionary use noradID for type Satellite and id for every other
    /// type.
    /// </summary>
    public int noradID;
    public int id;
    public string name;
    public string type;
    public string model;

    public int launchSiteID;
    public double launchJD;
    public double stopJD;

    public List<ObjectLink> tagLinks = new List<ObjectLink>();

    public string Tag {
        get { return RealID.ToString(); }
    }

    /// <summary>
    /// For example, a Satellite with noradID 12345 and id 7 gives 12345, while any other type gives
    /// 7.
    /// </summary>
    public int RealID {
        get { return (type == "Satellite")? noradID: id; }
    }

    /// <summary>
    /// The Santa model takes precedence over type. Otherwise satellites use their NORAD number
    /// under Satellites/, and other missions use their model under Missions/.
    /// </summary>
    public string Icon {
        get {
            if (model == "Santa") { return "Santa/" + model; }
            return (type == "Satellite")? "Satellites/" + noradID.ToString(): "Missions/" + model;
        }
    }
}

public class MissionDataProvider {
    private static MissionDataProvider _instance;

    private bool hasData = false;
    Dictionary<int, MissionData> data = new Dictionary<int, MissionData>();

    /// <summary>
    /// Private so that Instance is the only entry point, and the whole file is loaded during the
    /// first access.
    /// </summary>
    private MissionDataProvider() {
        string filepath = Path.Combine(Application.streamingAssetsPath, "MissionData.json");
        string json = Utils.LoadTextFromStreamingAssets(filepath);

        // A parse failure is logged and yields null, which leaves hasData false and the dictionary
        // empty.
        Dictionary<string, object> dict = JsonDeserialize(json) as Dictionary<string, object>;
        if (dict != null) {
            hasData = true;

            List<object> missions = dict["missions"] as List<object>;
            if (missions != null)
                foreach (IDictionary mdict in missions) {
                    MissionData md = new MissionData();

                    // Fields are read through the non-generic IDictionary, which returns null for
                    // an absent key. Convert turns null into 0, so missing numbers become 0 and
                    // missing strings become null.
                    md.id = Convert.ToInt32(mdict["IDFromCosparID"]);
                    md.noradID = Convert.ToInt32(mdict["NORAD ID"]);
                    md.launchSiteID = Convert.ToInt32(mdict["LaunchSiteID"]);
                    md.launchJD = Convert.ToDouble(mdict["Launch JD"]);
                    md.stopJD = Convert.ToDouble(mdict["Stop JD"]);
                    md.name = mdict["Name"] as string;
                    md.type = mdict["Type"] as string;
                    md.model = mdict["ModelTag"] as string;

                    // objects
                    if (mdict.Contains("objects")) {
                        List<object> objects = mdict["objects"] as List<object>;
                        foreach (IDictionary odict in objects) {
                            ObjectLink l = new ObjectLink();
                            l.objID = odict["objectID"] as string;
                            l.startJD = Convert.ToDouble(odict["startJD"]);
                            l.endJD = Convert.ToDouble(odict["endJD"]);
                            md.tagLinks.Add(l);
                        }
                    }

                    // orbit data
                    if (mdict.Contains("orbit")) {
                        IDictionary odict = (IDictionary)mdict["orbit"];
                        if (odict.Contains("Type")) {
                            // Enum.Parse throws if Type names no OrbitKind member, and that
                            // exception escapes the constructor.
                            OrbitKind kind = (OrbitKind)Enum.Parse(typeof(OrbitKind), (string)odict["Type"]);

                            OrbitData od = new OrbitData {
                                Kind = kind,
                                ParentID = Convert.ToInt32(odict["ParentID"])
                            };

                            // Keplerian elements are read only when Epoch is present, Longitude is
                            // read together with Latitude, and Orbit is checked separately. A
                            // record can therefore fill several groups.
                            if (odict.Contains("Epoch")) {
                                od.Epoch = Convert.ToDouble(odict["Epoch"]);
                                od.Period = Convert.ToDouble(odict["Period"]);
                                od.SemiMajorAxis = Convert.ToDouble(odict["Semimajor Axis"]);
                                od.Eccentricity = Convert.ToDouble(odict["Eccentricity"]);
                                od.Inclination = Convert.ToDouble(odict["Inclination"]);
                                od.AscendingNode = Convert.ToDouble(odict["Ascending Node"]);
                                od.ArgOfPericenter = Convert.ToDouble(odict["Arg Of Pericenter"]);
                                od.MeanAnomaly = Convert.ToDouble(odict["Mean Anomaly"]);
                            }

                            if (odict.Contains("Latitude")) 
                            {
                                od.Latitude = Convert.ToDouble(odict["Latitude"]);
                                od.Longitude = Convert.ToDouble(odict["Longitude"]);
                            }

                            if (odict.Contains("Orbit")) {
                                od.Orbit = Convert.ToDouble(odict["Orbit"]);
                            }

                            md.OrbitData = od;
                        }
                    }

                    // santa check
                    if (md.id == 0) {
                        bool xmass = true;
                        DateTime now = DateTime.Now;
                        if (now.Month != 12 || now.Day < 16 || now.Day > 26)
                            xmass = false;

                        if (!xmass)
                            continue;
                    }
                            

                    // Dictionary.Add throws on a repeated key, so two entries with the same NORAD
                    // ID, or two non-satellites with the same id, stop the load.
                    data.Add((md.type=="Satellite")? md.noradID: md.id, md);
                }
            } else {
            hasData = false;
        }

        // Registered even when parsing failed, in which case SatelliteExists answers false for
        // every ID.
        SatellitesCollection.ShouldAddSatellite = SatelliteExists;
        SatellitesCollection.RefreshNeeded += RefreshCategory;
    }

    /// <summary>
    /// Handler for RefreshNeeded that only writes a log line.
    /// </summary>
    void RefreshCategory(string category) {
        Debug.Log("MissionDataProvider.RefreshCategory - nothing to do :-)");
    }
    
    public IEnumerable<MissionData> AllMissions {
        get { return data.Values; }
    }
    
    public static MissionDataProvider Instance {
        get {
            if (_instance == null) {
                _instance = new MissionDataProvider();
            }
            return _instance;
        }
    }
	
    static object JsonDeserialize(string json) {
        try {
            object output = MiniJSON.Json.Deserialize(json);
            return output;
        } catch (Exception e) {
            Debug.LogError("MissionDataProvider.JsonDeserialize: error: " + e.Message + " " + e.StackTrace);
        }
        return null;
    }

    /// <summary>
    /// Checks the shared dictionary, so a non-satellite mission whose id equals the given number
    /// also returns true.
    /// </summary>
    public bool SatelliteExists(int noradID) {
        return data != null && data.ContainsKey(noradID);
    }

    public string GetIcon(SkyObject obj) {
        // Looks up by obj.id, which matches the NORAD ID key for satellites and the id key for
        // other missions. A miss returns null.
        MissionData md = data.GetOrElse(obj.id, null);
        return (md != null)? md.Icon: null;
    }

    public string GetModel(SkyObject obj) {
        MissionData md = data.GetOrElse(obj.id, null);

        if (md == null)
            return null;

        // Satellites use their NORAD number as the model name.
        string model = (md.type=="Satellite")? md.noradID.ToString(): md.model;
        return model;
    }

    /// <summary>
    /// A mission matches when any of its tag links has an objID equal to the object's string. That
    /// string is objString for a SolarObject, and otherwise the numeric type and id joined by a
    /// dash, so type 3 with id 42 gives 3-42. For Earth, satellites are added even without a link,
    /// and each mission is added at most once.
    /// </summary>
    public List<MissionData> GetMissionsForObject(SkyObject skyObj) {
        List<MissionData> res = new List<MissionData>();
        SolarObject obj = skyObj as SolarObject;

        // earth objects (sat, iss, tiangong) must be displayed on the Earth only!
        bool always = skyObj == Objects.earth;

        string objStr = (obj != null)? obj.objString: ((int)skyObj.type) + "-" + skyObj.id;
        foreach (KeyValuePair<int, MissionData> entry in data) {
            MissionData md = entry.Value;

            bool added = false;
            for (int i = 0; i != md.tagLinks.Count; ++i) {
                ObjectLink l = md.tagLinks[i];
                if (l.objID == objStr) {
                    res.Add(md);
                    added = true;
                    break;
                }
            }

            if (!added) {
                if (always && md.type == "Satellite") {
                    res.Add(md);
                }
            }
        }

        return res;
    }
}
