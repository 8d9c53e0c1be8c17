/*
 * Runs a recurring sale on premium through one singleton Instance. Init takes the host's callbacks
 * (may show, eligible, buy, price), reads the cached configuration, refreshes and creates a
 * persistent OfferTimer. It then starts a download that, on success, reloads the configuration and
 * refreshes again. Refresh runs at Init and then each second from the timer. Once the last period
 * and the pause have passed, it writes the current Julian date under StartKey, and it raises
 * OfferActiveChanged whenever IsOfferActive flips. IsOfferActive is worked out from the stored
 * start on every read, so a running offer lasts across restarts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Evrerel;
using Evrerel.Network;
using MiniJSON;
using UnityEngine;

/// <summary>
/// Limited-time offer: a sale price on premium for a period (one day unless the configuration
/// says otherwise), offered to users who can buy it, again after a pause. The configuration is
/// downloaded from url/appId into persistentDataPath/LimitedTimeOffer.json:
/// {"enabled": true, "baseProductId": .., "saleProductId": .., "periodDays": 1, "intervalDays": 7,
///  "places": ["MENU", "TOPBAR", "SEARCH"]}.
/// The running offer's start (a Julian date) is kept in PlayerPrefs.
/// </summary>
public class LimitedTimeOfferEngine {
    public const string ConfigFileName = "LimitedTimeOffer.json";
    public const string StartKey = "LTO_StartJD";

    static LimitedTimeOfferEngine instance;

    /// <summary>PlayerPrefs keys of older offers, cleared at Init.</summary>
    public static List<string> idsToRemove = new List<string>();

    public static LimitedTimeOfferEngine Instance {
        get {
            if (instance == null)
                instance = new LimitedTimeOfferEngine();
            return instance;
        }
    }

    public event Action OfferActiveChanged;
    public event Action LimitedOfferAccepted;

    public string ApplicationIdentifier { get; private set; }

    /// <summary>
    /// Both return false until Init replaces them, so before Init no offer starts or shows.
    /// </summary>
    Func<bool> canShow = () => false;
    Func<bool> isEligible = () => false;
    Action<string> buy;
    Func<string, string> price;

    bool enabled;
    string baseProductId = StoreManager.UnlockPremiumID;
    string saleProductId = StoreManager.UnlockPremiumSaleID;
    double periodDays = 1;
    double intervalDays = 7;
    List<string> places = new List<string> { "MENU", "TOPBAR", "SEARCH" };
    bool wasActive;
    OfferTimer timer;

    public static void Init(string appId, string url, Func<bool> canShow, Func<bool> isEligible, Action<string> buyProduct, Func<string, string> priceForProduct) {
        // The keys are blanked with an empty string, not deleted.
        foreach (var key in idsToRemove)
            PlayerPrefs.SetString(key, string.Empty);
        var engine = Instance;
        engine.ApplicationIdentifier = appId;
        engine.canShow = canShow;
        engine.isEligible = isEligible;
        engine.buy = buyProduct;
        engine.price = priceForProduct;
        engine.LoadConfig();
        engine.Refresh();
        // Created only once; a later Init just rewires the callbacks and the configuration.
        if (engine.timer == null) {
            var go = new GameObject("LimitedTimeOfferTimer");
            UnityEngine.Object.DontDestroyOnLoad(go);
            engine.timer = go.AddComponent<OfferTimer>();
        }
        string path = ConfigPath;
        // With url "base/" and appId "app" the file comes from "base/app"; after a failed download
        // the cached values stay.
        DownloadFile.Load(new Uri(url.TrimEnd('/') + "/" + appId), path, status => {
            if (status == DownloadFile.DownloadStatus.NoError) {
                engine.LoadConfig();
                engine.Refresh();
            }
        }, false);
    }

    static string ConfigPath {
        get { return Path.Combine(Application.persistentDataPath, ConfigFileName); }
    }

    void LoadConfig() {
        try {
            if (!File.Exists(ConfigPath))
                return;
            var d = Json.Deserialize(File.ReadAllText(ConfigPath)) as Dictionary<string, object>;
            if (d == null)
                return;
            object v;
            enabled = d.TryGetValue("enabled", out v) && v is bool && (bool)v;
            if (d.TryGetValue("baseProductId", out v) && v is string)
                baseProductId = (string)v;
            if (d.TryGetValue("saleProductId", out v) && v is string)
                saleProductId = (string)v;
            if (d.TryGetValue("periodDays", out v))
                periodDays = Convert.ToDouble(v, CultureInfo.InvariantCulture);
            if (d.TryGetValue("intervalDays", out v))
                intervalDays = Convert.ToDouble(v, CultureInfo.InvariantCulture);
            if (d.TryGetValue("places", out v) && v is List<object>) {
                places = new List<string>();
                // Items that are not strings become null entries.
                foreach (var p in (List<object>)v)
                    places.Add(p as string);
            }
        } catch (Exception e) {
            Debug.LogError("LimitedTimeOfferEngine: bad configuration: " + e.Message);
        }
    }

    /// <summary>Julian date the current (or last) offer started; 0 when none has run.</summary>
    public double CurrentOfferStartJD {
        get {
            double jd;
            // Text that does not parse reads as 0, the same as no offer having run.
            return double.TryParse(PlayerPrefs.GetString(StartKey, "0"), NumberStyles.Float, CultureInfo.InvariantCulture, out jd) ? jd : 0;
        }
        // "R" keeps the whole double; PlayerPrefs.SetFloat would keep only a single-precision
        // float, in which a Julian date in the millions is exact to only about a quarter of a day.
        private set { PlayerPrefs.SetString(StartKey, value.ToString("R", CultureInfo.InvariantCulture)); }
    }

    public bool IsOfferActive {
        get {
            if (!enabled || !isEligible())
                return false;
            double start = CurrentOfferStartJD;
            double now = TimeUtils.GetNowJD();
            // With periodDays 1 and start S, the offer is active from S up to, but not including,
            // S + 1.
            return start > 0 && now >= start && now < start + periodDays;
        }
    }

    public string BasePrice {
        get { return price != null ? price(baseProductId) : null; }
    }

    public string SalePrice {
        get { return price != null ? price(saleProductId) : null; }
    }

    public bool ShouldShowInterfaceElement(string place) {
        return IsOfferActive && places.Contains(place);
    }

    public void BuyProductWithSale() {
        if (!IsOfferActive)
            return;
        if (buy != null)
            buy(saleProductId);
        if (LimitedOfferAccepted != null)
            LimitedOfferAccepted();
    }

    /// <summary>
    /// Starts a new offer when none ran within the interval and the user can take it, and
    /// reports when the offer starts or runs out. Run at Init and then every second.
    /// </summary>
    public void Refresh() {
        if (enabled && !IsOfferActive && canShow() && isEligible()) {
            double now = TimeUtils.GetNowJD();
            double start = CurrentOfferStartJD;
            // A start of 0 or less means no offer has run. With periodDays 1 and intervalDays 7,
            // an offer started at S ends at S + 1 and the next may start at S + 8.
            if (start <= 0 || now >= start + periodDays + intervalDays)
                CurrentOfferStartJD = now;
        }
        bool active = IsOfferActive;
        // wasActive starts false, so the first Refresh that finds an offer running raises the
        // event.
        if (active != wasActive) {
            wasActive = active;
            if (OfferActiveChanged != null)
                OfferActiveChanged();
        }
    }

    class OfferTimer : MonoBehaviour {
        float next;

        void Update() {
            // realtimeSinceStartup ignores Time.timeScale, so the checks go on while the game is
            // paused.
            if (Time.realtimeSinceStartup < next)
                return;
            next = Time.realtimeSinceStartup + 1;
            Instance.Refresh();
        }
    }
}
