// Stand-in for the AdMob interstitial SDK (GoogleMobileAds.Api.InterstitialAd, AdRequest): plain; no ad
// service is reachable here, so an interstitial never loads and Show does nothing.
namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class InterstitialAd
	{
		public InterstitialAd(string adUnitId) { }

		public void LoadAd(AdRequest request) { }

		public bool IsLoaded() { return false; }

		public void Show() { }
	}
}
