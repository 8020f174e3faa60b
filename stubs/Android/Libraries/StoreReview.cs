// Stand-in for Plugin.StoreReview: opening the store's review page is a log line on the screen dump.
using Android.StandIn;

namespace Plugin.StoreReview
{
	public class CrossStoreReview
	{
		public static CrossStoreReview Current { get; } = new CrossStoreReview();

		/// <summary>
		/// Opens no page; it only logs the id.
		/// </summary>
		public void OpenStoreReviewPage(string appId) => Device.Log("store review page " + appId);
	}
}
