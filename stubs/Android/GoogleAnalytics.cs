// Stand-in for the Google Analytics tracker (Android.Gms.Analytics) behind GARegisterScreenHit: records each screen
// hit (tracking id and screen name) in ActivityThread.Hits, where the device prints it.
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Android.Gms.Analytics
{
	public class GoogleAnalytics : Java.Lang.Object
	{
		private static readonly GoogleAnalytics _instance = new GoogleAnalytics();

		public static GoogleAnalytics GetInstance(Context context) => _instance;

		public Tracker NewTracker(string trackingId) => new Tracker(trackingId);
	}

	public class Tracker : Java.Lang.Object
	{
		private readonly string _trackingId;
		private string _screenName;

		internal Tracker(string trackingId)
		{
			_trackingId = trackingId;
		}

		public void SetScreenName(string screenName) => _screenName = screenName;

		public void Send(IDictionary<string, string> hit) => ActivityThread.Hits.Add(_trackingId + " " + _screenName);
	}

	public static class HitBuilders
	{
		public class ScreenViewBuilder : Java.Lang.Object
		{
			public IDictionary<string, string> Build() => new Dictionary<string, string>();
		}
	}
}
