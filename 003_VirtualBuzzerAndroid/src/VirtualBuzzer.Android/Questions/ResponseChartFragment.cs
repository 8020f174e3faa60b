/*
 * Shows a live response chart. The view is bound once to the helper's chart object, Update hands a
 * response summary to the helper, and each ChartUpdated event redraws the view on the UI thread.
 * The handler is attached in OnViewCreated and detached in OnDestroyView.
 */
using Android.OS;
using Android.Views;
using CYTEVIO.Client.Shared.Helpers;
using CYTEVIO.DataTypes;
using Microcharts;
using Microcharts.Droid;

namespace VirtualBuzzer.Android.Questions
{
	class ResponseChartFragment : BaseFragment
	{
		private readonly ResponseChartHelper _chartHelper = new ResponseChartHelper();
		private ChartView _chartView;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_response_chart, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			_chartView = view.FindViewById<ChartView>(Resource.Id.chart_view);
			_chartView.Chart = _chartHelper.Chart;
			_chartHelper.ChartUpdated += ChartHelper_ChartUpdated;

			base.OnViewCreated(view, savedInstanceState);
		}

		public override void OnDestroyView()
		{
			_chartHelper.ChartUpdated -= ChartHelper_ChartUpdated;

			base.OnDestroyView();
		}

		public void Update(ResponseSummary responseSummary)
		{
			_chartHelper.StartUpdating(responseSummary);
		}

		private void ChartHelper_ChartUpdated(object sender, Chart chart)
		{
			// Activity is null once the fragment is detached, so a late update is dropped instead
			// of throwing.
			Activity?.RunOnUiThread(() => _chartView.Invalidate());
		}
	}
}
