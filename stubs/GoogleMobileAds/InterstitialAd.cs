// Stand-in for the Google Mobile Ads Unity plugin (GoogleMobileAds.Api.InterstitialAd, headless): loads at once; Show logs and closes the ad.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api {
    public class InterstitialAd {
        bool loaded;

        public InterstitialAd(string adUnitId) {
        }

        public event EventHandler<EventArgs> OnAdClosed;

        public void LoadAd(AdRequest request) {
            loaded = true;
        }

        public bool IsLoaded() {
            return loaded;
        }

        public void Show() {
            loaded = false;
            Debug.Log("ads: show interstitial");
            if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty);
        }
    }
}
