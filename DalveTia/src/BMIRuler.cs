/*
 * Draws a horizontal BMI scale as five coloured segments (under, healthy, over, obese, extreme),
 * each with a label inside and a boundary value below it, and puts a pencil bitmap at the spot
 * that matches the current BMI. SetBmiValue stores the value and asks for a redraw. OnDraw then
 * calls Initialize to work out padding, bar size, text sizes and paints from the canvas size and
 * resources. It draws the segments left to right, and finally calls CalculateXPencil to place the
 * pencil. All geometry lives in fields that Initialize rewrites on every draw, so the field
 * initial values only matter until the first draw.
 */
using System;
using Android.Content;
using Android.Gms.Analytics;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Math = System.Math;

namespace DalveTia
{
	public class BMIRuler : View
	{
		/// <summary>
		/// Decoded again from the bmi_pencil drawable on every Initialize call; its width-to-height
		/// ratio sets both the padding and the drawn pencil width.
		/// </summary>
		private Bitmap iconPencil;
		private float bmiValue;
		/// <summary>
		/// Horizontal centre of the pencil in canvas pixels, written by CalculateXPencil and then
		/// clamped in OnDraw.
		/// </summary>
		private float xPenAxis;

		private Paint paint = new Paint();
		private Paint linePaint = new Paint();
		private Paint headerTextPaint = new Paint(PaintFlags.AntiAlias);
		private Paint footerTextPaint = new Paint(PaintFlags.AntiAlias);

		/// <summary>
		/// Overwritten by Initialize as canvas width minus padding on both sides.
		/// </summary>
		private int barWidth = 550;
		private int barHeight = 120;

		/// <summary>
		/// These five fractions add up to exactly 1.000 (0.146+0.197+0.177+0.277+0.203), so the
		/// segments laid end to end span exactly barWidth.
		/// </summary>
		private float underBarWidth = 0.146f;
		private float healthyBarWidth = 0.197f;
		private float overBarWidth = 0.177f;
		private float obeseBarWidth = 0.277f;
		private float extremeBarWidth = 0.203f;

		// pencil part compare to the whole
		private float penHeightPercent = 0.74f; // in percent
		/// <summary>
		/// Both text sizes are replaced from dimension resources in Initialize.
		/// </summary>
		private float footerTextSize = 16;
		private float headerTextSize = 12;
		/// <summary>
		/// Recomputed in Initialize as half the drawn pencil width plus 1, so a pencil centred on
		/// the bar's first or last pixel still fits on the canvas.
		/// </summary>
		private float padding = 5; // in pixel
		private float sectionLineHeight = 10; // in pixel

		protected BMIRuler(IntPtr javaReference, JniHandleOwnership transfer)
		: base(javaReference, transfer)
		{
		}
	
		public BMIRuler(Context context) : base(context)
		{
		}

		public BMIRuler(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public BMIRuler(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}

		public BMIRuler(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
		{
		}

		/// <summary>
		/// Only stores the value; the pencil position is worked out at draw time, after Invalidate
		/// schedules a redraw.
		/// </summary>
		public void SetBmiValue(float bmiValue)
		{
			this.bmiValue = bmiValue;
			Invalidate();
		}

		/// <summary>
		/// Maps BMI to a position by linear interpolation inside the segment it falls in, with
		/// bounds 18.5, 25, 30 and 40. Values above 40 are capped at 50 by Math.Min. For example,
		/// with barWidth 500 and BMI 22, under spans 73 px and healthy 98.5 px, so x = 73 +
		/// (3.5/6.5)*98.5 ≈ 126.0, plus padding. A BMI of 0 or below lands at or left of the bar
		/// start, and OnDraw's clamp then catches it.
		/// </summary>
		private void CalculateXPencil()
		{
			xPenAxis = 0;
			if (bmiValue <= 18.5)
				xPenAxis = (bmiValue/18.5f)*(underBarWidth*barWidth);
			else if (bmiValue <= 25)
				xPenAxis = underBarWidth*barWidth + ((bmiValue - 18.5f)/6.5f)*(healthyBarWidth*barWidth);
			else if (bmiValue <= 30)
				xPenAxis = (underBarWidth + healthyBarWidth)*barWidth + ((bmiValue - 25)/5)*(overBarWidth*barWidth);
			else if (bmiValue <= 40)
				xPenAxis = (underBarWidth + healthyBarWidth + overBarWidth)*barWidth +
				           ((bmiValue - 30f)/10f)*(obeseBarWidth*barWidth);
			else xPenAxis = (underBarWidth + healthyBarWidth + overBarWidth + obeseBarWidth)*barWidth +
				Math.Min(bmiValue - 40f, 10f)/10f*(extremeBarWidth*barWidth);

			// Converts from bar-relative to canvas coordinates, because the bar starts at padding.
			xPenAxis = xPenAxis + padding;
		}

		/// <summary>
		/// Layout depends on the canvas size, so it is recomputed on each draw and not once at
		/// construction.
		/// </summary>
		private void Initialize(float width, float height)
		{
			iconPencil = BitmapFactory.DecodeResource(Resources, Resource.Drawable.bmi_pencil);
			// Width of the pencil when scaled to penHeightPercent of the bar height. It reads
			// barHeight before that field is recomputed below, so on the first draw it uses the
			// initial 120.
			float padOfPencil = (iconPencil.Width*penHeightPercent*barHeight/iconPencil.Height);
			padding = padOfPencil/2 + 1;
			barWidth = (int) (width - 2*padding);

			footerTextSize = Resources.GetDimension(Resource.Dimension.bmi_footer_text_size);
			headerTextSize = Resources.GetDimension(Resource.Dimension.bmi_header_text_size);
			// Leaves the lower quarter of the height free and takes off the footer text, tick line
			// and padding. For example, height 200, footer 16, tick 10 and padding 20 give 150 −
			// 26 − 40 = 84.
			barHeight = (int) (height*0.75 - (footerTextSize + sectionLineHeight) - 2*padding);

			linePaint.StrokeWidth = 3;
			linePaint.Color = Color.Black;
			linePaint.SetStyle(Paint.Style.Stroke);

			headerTextPaint.SetStyle(Paint.Style.FillAndStroke);
			headerTextPaint.TextSize = headerTextSize;
			headerTextPaint.Color = Color.White;
			headerTextPaint.TextAlign = Paint.Align.Center;

			footerTextPaint.SetStyle(Paint.Style.FillAndStroke);
			footerTextPaint.TextSize = footerTextSize;
			footerTextPaint.Color = Resources.GetColor(Resource.Color.violet_color);
			footerTextPaint.TextAlign = Paint.Align.Center;
		}

		/// <summary>
		/// Each segment repeats one pattern: fill the rect, draw the header name centred in white,
		/// and then move xSoFar right by the segment width. Every segment except the first also
		/// gets a tick below its left edge, and every segment except the last gets a footer value
		/// under its right edge.
		/// </summary>
		protected override void OnDraw(Canvas canvas)
		{
			base.OnDraw(canvas);

			Initialize(canvas.Width, canvas.Height);
			// I apologize for hard code
			float xSoFar = padding;
			float ySoFar = padding;
			// Baseline for the boundary values, one footer text height below the bottom of the
			// tick lines.
			float labelYSoFar = ySoFar + barHeight + sectionLineHeight + footerTextSize;

			RectF barRect = new RectF(xSoFar, ySoFar, xSoFar + underBarWidth*barWidth, ySoFar + barHeight);
			paint.SetStyle(Paint.Style.Fill);
			paint.Color = Resources.GetColor(Resource.Color.blue_color);
			canvas.DrawRect(barRect, paint);
			// Header baseline sits 5 px plus one text height below the bar top; with centre
			// alignment, x is the segment midpoint.
			canvas.DrawText("Under", xSoFar + (underBarWidth*barWidth)/2, ySoFar + headerTextSize + 5, headerTextPaint);
			canvas.DrawText("18.5", xSoFar + (underBarWidth*barWidth), labelYSoFar, footerTextPaint);

			xSoFar += underBarWidth*barWidth;

			barRect = new RectF(xSoFar, ySoFar, xSoFar + healthyBarWidth*barWidth, ySoFar + barHeight);
			paint.Color = Resources.GetColor(Resource.Color.green_color);
			canvas.DrawRect(barRect, paint);
			canvas.DrawLine(xSoFar, ySoFar + barHeight, xSoFar, ySoFar + barHeight + sectionLineHeight, linePaint);
			canvas.DrawText("Healthy", xSoFar + (healthyBarWidth*barWidth)/2, ySoFar + headerTextSize + 5, headerTextPaint);
			canvas.DrawText("25", xSoFar + (healthyBarWidth*barWidth), labelYSoFar, footerTextPaint);

			xSoFar += healthyBarWidth*barWidth;

			barRect = new RectF(xSoFar, ySoFar, xSoFar + overBarWidth*barWidth, ySoFar + barHeight);
			paint.Color = Resources.GetColor(Resource.Color.yellow_color);
			canvas.DrawRect(barRect, paint);
			canvas.DrawLine(xSoFar, ySoFar + barHeight, xSoFar, ySoFar + barHeight + sectionLineHeight, linePaint);
			canvas.DrawText("Over", xSoFar + (overBarWidth*barWidth)/2, ySoFar + headerTextSize + 5, headerTextPaint);
			canvas.DrawText("30", xSoFar + (overBarWidth*barWidth), labelYSoFar, footerTextPaint);

			xSoFar += overBarWidth*barWidth;

			barRect = new RectF(xSoFar, ySoFar, xSoFar + obeseBarWidth*barWidth, ySoFar + barHeight);
			paint.Color = Color.Orange;
			canvas.DrawRect(barRect, paint);
			canvas.DrawLine(xSoFar, ySoFar + barHeight, xSoFar, ySoFar + barHeight + sectionLineHeight, linePaint);
			canvas.DrawText("Obese", xSoFar + (obeseBarWidth*barWidth)/2, ySoFar + headerTextSize + 5, headerTextPaint);
			canvas.DrawText("40", xSoFar + (obeseBarWidth*barWidth), labelYSoFar, footerTextPaint);

			xSoFar += obeseBarWidth*barWidth;

			barRect = new RectF(xSoFar, ySoFar, xSoFar + extremeBarWidth*barWidth, ySoFar + barHeight);
			paint.Color = Resources.GetColor(Resource.Color.red_color);
			canvas.DrawRect(barRect, paint);
			canvas.DrawLine(xSoFar, ySoFar + barHeight, xSoFar, ySoFar + barHeight + sectionLineHeight, linePaint);
			canvas.DrawText("Extreme", xSoFar + (extremeBarWidth*barWidth)/2, ySoFar + headerTextSize + 5, headerTextPaint);

			xSoFar += extremeBarWidth*barWidth;

			// bottom line
			canvas.DrawLine(padding, ySoFar + barHeight, xSoFar, ySoFar + barHeight, linePaint);

			CalculateXPencil();
			Rect originRect = new Rect(0, 0, iconPencil.Width, iconPencil.Height);
			// The pencil's bottom lines up with the bottom of the tick lines, and its height is
			// penHeightPercent of the bar height. Its width keeps the bitmap's aspect ratio.
			float newYTop = ySoFar + barHeight + sectionLineHeight - penHeightPercent*barHeight;
			float penWidth = iconPencil.Width*penHeightPercent*barHeight/iconPencil.Height;
			// adjust so that the pen won't go outside the canvas
			if (xPenAxis + penWidth/2 > canvas.Width)
				xPenAxis = barWidth - penWidth/2 - 1;
			if (xPenAxis - penWidth/2 < 0)
				xPenAxis = penWidth/2 + 1;
			// The whole source bitmap (originRect) is scaled into this destination rect.
			RectF barDes = new RectF(xPenAxis - penWidth/2, newYTop, xPenAxis + penWidth/2, ySoFar + barHeight + sectionLineHeight);
			canvas.DrawBitmap(iconPencil, originRect, barDes, paint);
		}
	}
}
