// Stand-in for the BarChart component (BarChart.BarChartView, BarModel): keeps its bars; draws nothing; the host's
// screen text lists them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace BarChart
{
	public partial class BarChartView : View
	{
		IEnumerable<BarModel> itemsSource = Array.Empty<BarModel>();

		public BarChartView(Context context) : base(context)
		{
		}

		public BarChartView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public float BarWidth { get; set; }
		public float BarOffset { get; set; }
		public Color LegendColor { get; set; }
		public float LegendFontSize { get; set; }
		public float MaximumValue { get; set; }

		public IEnumerable<BarModel> ItemsSource
		{
			get => itemsSource;
			set {
				itemsSource = value ?? Array.Empty<BarModel>();
				Invalidate();
			}
		}

		protected override string ScreenState
		{
			get {
				var bars = itemsSource.ToList();
				var groups = bars.GroupBy(b => b.GroupIndex).Select(g =>
					(g.First().GroupHeader is string h && h.Length > 0 ? h + ":" : "") + string.Join(",", g.Select(b => b.Value.ToString("0.##"))));
				return $"bars={bars.Count} [{string.Join(" | ", groups)}]";
			}
		}
	}

	public partial class BarModel
	{
		public float Value { get; set; }
		public Color Color { get; set; }
		public int GroupIndex { get; set; }
		public string GroupHeader { get; set; }
		public string Legend { get; set; }
	}
}
