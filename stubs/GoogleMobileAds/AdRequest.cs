// Stand-in for the Google Mobile Ads Unity plugin (GoogleMobileAds.Api.AdRequest, headless): an empty request.
namespace GoogleMobileAds.Api {
    public class AdRequest {
        AdRequest() {
        }

        public class Builder {
            public AdRequest Build() {
                return new AdRequest();
            }
        }
    }
}
