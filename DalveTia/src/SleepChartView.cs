using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace DalveTia
{
	/// <summary>
	/// Draws one night's sleep curve as laid out by SleepChart: the spline through the readings,
	/// markers where sleep, deep sleep, the alarm window and the end of sleep start, and the start
	/// and end times under the curve. The chart is laid out again whenever the size or the data
	/// change.
	/// </summary>
	public class SleepChartView : View
	{
		List<DbDailyMeasurement> sleepMeasurements;
		DateTime selectedDate;
		SleepChart sleepChart;

		Paint linePaint;
		Paint markerPaint;
		Paint alarmPaint;
		Paint textPaint;
		float density;

		public SleepChartView(Context context, List<DbDailyMeasurement> sleepMeasurements, DateTime selectedDate) : base(context)
		{
			this.sleepMeasurements = sleepMeasurements;
			this.selectedDate = selectedDate;

			density = Resources.DisplayMetrics.Density;

			linePaint = new Paint(PaintFlags.AntiAlias);
			linePaint.SetStyle(Paint.Style.Stroke);
			linePaint.StrokeWidth = 3 * density;
			linePaint.Color = Resources.GetColor(Resource.Color.pivotalBlue);

			markerPaint = new Paint(PaintFlags.AntiAlias);
			markerPaint.SetStyle(Paint.Style.Fill);
			markerPaint.Color = Resources.GetColor(Resource.Color.circleGreen);

			alarmPaint = new Paint();
			alarmPaint.AntiAlias = true;
			alarmPaint.SetStyle(Paint.Style.Fill);
			alarmPaint.Color = Resources.GetColor(Resource.Color.orange);

			textPaint = new Paint();
			textPaint.AntiAlias = true;
			textPaint.Color = Color.Gray;
			textPaint.TextSize = 12 * density;
			textPaint.TextAlign = Paint.Align.Center;
		}

		/// <summary>
		/// Shows another night, e.g. when the dashboard moves to another day.
		/// </summary>
		public void UpdateSleepChart(List<DbDailyMeasurement> sleepMeasurements, DateTime selectedDate)
		{
			this.sleepMeasurements = sleepMeasurements;
			this.selectedDate = selectedDate;
			sleepChart = null;
			Invalidate();
		}

		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			base.OnSizeChanged(w, h, oldw, oldh);
			sleepChart = null;
		}

		protected override void OnDraw(Canvas canvas)
		{
			base.OnDraw(canvas);

			if (Width == 0 || Height == 0)
			{
				return;
			}
			// The bottom strip is left for the time labels.
			float labelHeight = 16 * density;
			if (sleepChart == null)
			{
				sleepChart = new SleepChart(sleepMeasurements, Width, Height - labelHeight, selectedDate, 0);
			}
			// Fewer than one reading leaves the chart without knots: nothing to draw.
			if (sleepChart.knots == null || sleepChart.firstControlPoints == null || sleepChart.secondControlPoints == null)
			{
				return;
			}

			// Segment i runs from knots[i] through the i-th control points to knots[i + 1].
			var curve = new Path();
			curve.MoveTo(sleepChart.knots[0].X, sleepChart.knots[0].Y);
			int segments = Math.Min(sleepChart.firstControlPoints.Length, sleepChart.secondControlPoints.Length);
			for (int i = 0; i < segments && i + 1 < sleepChart.knots.Length && sleepChart.knots[i + 1] != null; i++)
			{
				PointF first = sleepChart.firstControlPoints[i];
				PointF second = sleepChart.secondControlPoints[i];
				PointF end = sleepChart.knots[i + 1];
				curve.CubicTo(first.X, first.Y, second.X, second.Y, end.X, end.Y);
			}
			canvas.DrawPath(curve, linePaint);

			var markers = new Path();
			AddMarker(markers, sleepChart.StartSleep);
			AddMarker(markers, sleepChart.StartDeepSleep);
			AddMarker(markers, sleepChart.EndSleep);
			canvas.DrawPath(markers, markerPaint);

			if (sleepChart.StartAlarm != null)
			{
				var alarmMarker = new Path();
				AddMarker(alarmMarker, sleepChart.StartAlarm);
				canvas.DrawPath(alarmMarker, alarmPaint);
			}

			float labelY = Height - 4 * density;
			if (!String.IsNullOrEmpty(sleepChart.StartTimeString))
			{
				canvas.DrawText(sleepChart.StartTimeString, sleepChart.knots[0].X + 20 * density, labelY, textPaint);
			}
			if (!String.IsNullOrEmpty(sleepChart.EndTimeString))
			{
				canvas.DrawText(sleepChart.EndTimeString, Width - sleepChart.knots[0].X - 20 * density, labelY, textPaint);
			}
		}

		void AddMarker(Path path, PointF point)
		{
			if (point != null)
			{
				path.AddCircle(point.X, point.Y, 4 * density, Path.Direction.Ccw);
			}
		}
	}
}
