using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace DalveTia
{
	/// <summary>
	/// A TextView whose text size is a maximum: the text is drawn at that size, or smaller until
	/// the single line fits the view's width. NutritionActivity uses it for the "x / y" values.
	/// </summary>
	public class AutoSizeTextView : TextView
	{
		/// <summary>
		/// Smallest size, in pixels, the text is shrunk to.
		/// </summary>
		const float MinTextSize = 8f;

		float maxTextSize;
		readonly Paint measurePaint = new Paint();

		public AutoSizeTextView(Context context) : base(context)
		{
		}

		public AutoSizeTextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		/// <summary>
		/// Sets the largest size in density-independent pixels (multiplied by DisplayMetrics.Density,
		/// without the user's font scale), and fits the current text.
		/// </summary>
		public void SetTextSize(float size)
		{
			maxTextSize = size * Resources.DisplayMetrics.Density;
			FitText(Width);
		}

		public void SetText(string text)
		{
			Text = text;
			FitText(Width);
		}

		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			base.OnSizeChanged(w, h, oldw, oldh);
			if (w != oldw)
			{
				FitText(w);
			}
		}

		/// <summary>
		/// Steps down one pixel at a time from the largest size. Before a largest size was set the
		/// size is left as it is; before the view has a width (or with no text) the largest size is used.
		/// </summary>
		void FitText(int viewWidth)
		{
			if (maxTextSize <= 0)
			{
				return;
			}
			float availableWidth = viewWidth - PaddingLeft - PaddingRight;
			float size = maxTextSize;
			if (availableWidth > 0 && !String.IsNullOrEmpty(Text))
			{
				measurePaint.TextSize = size;
				while (size > MinTextSize && measurePaint.MeasureText(Text) > availableWidth)
				{
					size -= 1f;
					measurePaint.TextSize = size;
				}
			}
			base.SetTextSize(ComplexUnitType.Px, size);
		}
	}
}
