// Stand-in for Microcharts.Droid's ChartView: holds a Microcharts chart; the screen dump shows each entry's label and value label.
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Microcharts.Droid
{
	public class ChartView : View
	{
		public ChartView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public Chart Chart { get; set; }

		public override string Describe() => Chart?.Entries == null ? null : "chart " + string.Join(", ", Chart.Entries.Select(e => $"{e.Label} {e.ValueLabel}"));
	}
}
