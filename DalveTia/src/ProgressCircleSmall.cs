/*
 * Custom view that draws a circular progress ring, with progress measured in degrees. Values above
 * 360 count full laps, and the wrapped remainder is drawn as the arc. Attributes from the
 * ProgressCircle styleable set widths, colors and a value-only mode. OnSizeChanged computes
 * bounds, sets up the paints and replays the animation to the current progress. SetProgress stores
 * both the raw and the wrapped value. OnDraw then picks one of three styles: a manual-weight
 * outlined band, a scale-weight ring, or a default ring that darkens with each lap.
 */
using System;
using Android.Animation;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using DalveTia;

namespace DalveTia
{
    public class ProgressCircleSmall : View
    {
        /// <summary>
        /// Recomputed in SetupBounds from the view width and barWidth.
        /// </summary>
        private int fullRadius = 100;
        private int circleRadius = 80;
        private int barLength = 60;
        private int barWidth = 20;
		/// <summary>
		/// Attribute value kept so SetBarPaintWidthForManualWeight can restore barWidth after
		/// thinning it.
		/// </summary>
		private int orgBarWidth = 20;
        private int rimWidth = 20;
        private int textSize = 20;

        private int paddingTop = 5;
        private int paddingBottom = 5;
        private int paddingLeft = 5;
        private int paddingRight = 5;

        private int layout_height;
        private int layout_width;

        private float contourSize;

        private int barColor;
        private int contourColor;
        private int circleColor;
        private int rimColor;
        private int textColor;

        /// <summary>
        /// Set from the drawValueOnly attribute. When true, the background circle, rim and contours
        /// are skipped, and the circle bounds move out so the bar reaches the view edge.
        /// </summary>
        private bool needDrawValueOnly;

        private Paint barPaintDarker = new Paint();
        private Paint barPaintOrigin = new Paint();
        private Paint barPaint = new Paint();
        private Paint circlePaint = new Paint();
        private Paint rimPaint = new Paint();
        private Paint textPaint = new Paint();
        private Paint contourPaint = new Paint();
        private RectF rectBounds = new RectF();
        private RectF circleBounds = new RectF();
        private RectF circleOuterContour = new RectF();
        private RectF circleInnerContour = new RectF();

        /// <summary>
        /// Both flags stay false until SetBarPaintWidthForManualWeight is called; while both are
        /// false, OnDraw uses the lap-darkening style.
        /// </summary>
        private bool flagWeightManual = false;
        private bool flagWeightScale = false;

        public ProgressCircleSmall(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.ProgressCircle);
            ParseAttributes(a);
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh) 
        {
            base.OnSizeChanged(w,h,oldw,oldh);
            this.layout_width = w;
            this.layout_height = h;
            // Bar stroke widths come from barWidth in SetupPaints. The animation then runs again
            // from 0 to the current wrapped progress on every resize.
            this.SetupBounds();
            this.SetupPaints();
            this.SetCircleAnimation(this.progress, true);
        }

        /// <summary>
        /// Manual mode divides barWidth by 3 with a minimum of 1, then sets the stroke to a third
        /// of that. For example, 20 becomes 6 and the stroke becomes 2. A second call with true
        /// thins it again, to 2 with a stroke of 1. The non-manual branch restores only barWidth;
        /// the stroke width changes at the next SetupPaints.
        /// </summary>
        public void SetBarPaintWidthForManualWeight(bool isManual)
        {
            this.flagWeightManual = isManual;   
            this.flagWeightScale = !flagWeightManual;

            if (isManual)
			{
				this.barWidth = Math.Max(1, this.barWidth / 3);
				this.barPaint.StrokeWidth = Math.Max(1, this.barWidth / 3);
			}
			else
				this.barWidth = this.orgBarWidth;
        }

        /// <summary>
        /// progress is the wrapped arc in degrees that gets drawn; originProgress keeps the raw
        /// value, which tells how many laps are complete.
        /// </summary>
        private int progress = 0;
        int originProgress = 0;

        protected override void OnDraw(Canvas canvas) 
        {
			if (!this.needDrawValueOnly)
			{
				// A start of 360 with a sweep of 360 draws a full circle.
				canvas.DrawArc(circleBounds, 360, 360, false, this.circlePaint);
				canvas.DrawArc(circleBounds, 360, 360, false, this.rimPaint);

				canvas.DrawArc(circleOuterContour, 360, 360, false, this.contourPaint);
				canvas.DrawArc(circleInnerContour, 360, 360, false, this.contourPaint);
			}

            // Strictly above 360 means at least one lap is complete. A value of exactly 360 takes
            // the other branch, which draws a full arc.
            if (this.originProgress > 360)
            {
				
				if(this.flagWeightManual)
				{
					progress = 360;

					var paddingValue = 4;
					var paddingValue2 = 2;

					var circleBounds3 = new RectF (this.circleBounds.Left + paddingValue, this.circleBounds.Top + paddingValue, 
						this.circleBounds.Right - paddingValue, this.circleBounds.Bottom - paddingValue);

					var circleBounds4 = new RectF (this.circleBounds.Left - paddingValue2, this.circleBounds.Top - paddingValue2, 
						this.circleBounds.Right + paddingValue2, this.circleBounds.Bottom + paddingValue2);

					// Two full circles, 4 px inside and 2 px outside the ring path, outline the
					// completed lap.
					canvas.DrawArc(circleBounds3, 360, 360, false, barPaint);
					canvas.DrawArc(circleBounds4, 360, 360, false, barPaint);
					
					// Remainder for the partial lap; for example, 450 gives 90.
					progress = this.originProgress % 360;


					paddingValue = 5;
					paddingValue2 = 1;

					var circleBounds1 = new RectF (this.circleBounds.Left + paddingValue, this.circleBounds.Top + paddingValue, 
						this.circleBounds.Right - paddingValue, this.circleBounds.Bottom - paddingValue);

					var circleBounds2 = new RectF (this.circleBounds.Left - paddingValue2, this.circleBounds.Top - paddingValue2, 
						this.circleBounds.Right + paddingValue2, this.circleBounds.Bottom + paddingValue2);

					// The inner arc runs clockwise from the top by progress, the outer arc comes
					// back, and a line returns to the top. This gives an outlined band whose
					// length matches the remainder.
					var path = new Path ();
					path.AddArc(circleBounds1, -90, progress);

					// Add the semi-circle in the opposite direction
					path.ArcTo(circleBounds2, progress - 90, -progress, false);

					// At an exact multiple of 360 the remainder is 0, so no closing line is drawn.
					if (this.progress > 0) {
						// Close the path to draw the return line
						path.LineTo(circleBounds1.CenterX(), circleBounds1.Top);
					}

					canvas.DrawPath(path, barPaint);
				}
                else if (this.flagWeightScale)
                {
                    // Scale mode draws the full lap ring and then the remainder arc over it with
                    // the same paint.
                    canvas.DrawArc(circleBounds, -90, 360, false, barPaint);

                    progress = this.originProgress % 360;

                    canvas.DrawArc(circleBounds, -90, progress, false, barPaint);
                }
                else
                {
					// Whole laps completed; for example, 800 gives 2. The bar color is darkened
					// once per lap, and the arc uses one shade darker than that.
					var count = this.originProgress / 360;

					barPaint.Color = barPaintOrigin.Color;

					for (int i = 0; i < count; i++)
					{
						barPaint.Color = BitmapHelper.GetDarkerColor(barPaint.Color);
					}

					barPaintDarker.Color = barPaint.Color;
					barPaintDarker.Color = BitmapHelper.GetDarkerColor(barPaintDarker.Color);

					if (!this.needDrawValueOnly)
						canvas.DrawArc(circleBounds, -90, 360, false, barPaint);

					// barPaintDarker is 2 px wider than the bar, so the arc covers the ring edges
					// beneath it.
					canvas.DrawArc(circleBounds, -90, progress, false, barPaintDarker);

					// The base color is restored so the next draw darkens from the same starting
					// point.
					barPaint.Color = barPaintOrigin.Color;
                }
				
            }
			else
			{
				// Below one lap, manual mode draws the same band path with 4 px and 2 px offsets.
				if(this.flagWeightManual)
				{
					var path = new Path ();

					var paddingValue = 4;
					var paddingValue2 = 2;

					var circleBounds1 = new RectF (this.circleBounds.Left + paddingValue, this.circleBounds.Top + paddingValue, 
						this.circleBounds.Right - paddingValue, this.circleBounds.Bottom - paddingValue);

					path.AddArc(circleBounds1, -90, this.progress);

					var circleBounds2 = new RectF (this.circleBounds.Left - paddingValue2, this.circleBounds.Top - paddingValue2, 
						this.circleBounds.Right + paddingValue2, this.circleBounds.Bottom + paddingValue2);

					// Add the semi-circle in the opposite direction
					path.ArcTo(circleBounds2, this.progress - 90, -this.progress, false);

					if (this.progress > 0) {
						// Close the path to draw the return line
						path.LineTo(circleBounds1.CenterX(), circleBounds1.Top);
					}

					canvas.DrawPath(path, barPaint);
				}
				else
               		canvas.DrawArc(circleBounds, -90, this.progress, false, barPaint);
			}

            base.OnDraw(canvas);
        }
        /// <summary>
        /// Padding is forced to 0, and the view's current Width and Height are used. For a width of
        /// 200 and barWidth 20, the normal bounds run from 20 to 180, and value-only bounds run
        /// from 10 to 190 so the stroke touches the edge. The contours sit half the rim plus half
        /// the contour width from the circle path; with rim 20 and contour 2, that is 11 px inward
        /// and 11 px outward.
        /// </summary>
        private void SetupBounds()
        {
            var minValue = Math.Min(layout_width, layout_height);

            paddingTop = 0;
            paddingBottom = 0;
            paddingLeft = 0;
            paddingRight = 0;

            var width = Width;
            var height = Height;

            this.rectBounds = new RectF(paddingLeft, paddingTop, width-paddingRight, height-paddingBottom);

			if(this.needDrawValueOnly)
			{
	            this.circleBounds = new RectF(barWidth / 2, barWidth / 2, 
	                width - barWidth / 2, height - barWidth / 2);
			}
			else
			{
				this.circleBounds = new RectF(paddingLeft + barWidth, paddingTop + barWidth, 
					width-paddingRight - barWidth, height-paddingBottom - barWidth);
			}

            this.circleInnerContour = new RectF(circleBounds.Left + rimWidth/2f + contourSize/2, 
                circleBounds.Top + rimWidth/2f + contourSize/2, circleBounds.Right - rimWidth/2f-contourSize/2, 
                circleBounds.Bottom - rimWidth/2f-contourSize/2);

            this.circleOuterContour = new RectF(circleBounds.Left - rimWidth/2f - contourSize/2, 
                circleBounds.Top - rimWidth/2f - contourSize/2,circleBounds.Right + rimWidth/2f+contourSize/2,
                circleBounds.Bottom + rimWidth/2f+contourSize/2);

            // With width 200 and barWidth 20, fullRadius is (200 − 20) / 2 = 90 and circleRadius
            // is 90 − 20 + 1 = 71.
            fullRadius = (width-paddingRight-barWidth)/2;
            circleRadius = fullRadius - barWidth + 1;
        }

        /// <summary>
        /// Only stroke settings are applied here. The bar colors come from SetMainColor, and the
        /// rim color comes from a resource.
        /// </summary>
        private void SetupPaints()
        {
            barPaint.AntiAlias = true;
            barPaint.SetStyle(Paint.Style.Stroke);
            barPaint.StrokeWidth = barWidth;

            barPaintDarker.AntiAlias = true;
            barPaintDarker.SetStyle(Paint.Style.Stroke);
            barPaintDarker.StrokeWidth = barWidth + 2;

            barPaintOrigin.AntiAlias = true;
            barPaintOrigin.SetStyle(Paint.Style.Stroke);
            barPaintOrigin.StrokeWidth = barWidth;

            rimPaint.Color = Resources.GetColor(Resource.Color.round_progress_border);
            rimPaint.AntiAlias = true;
            rimPaint.SetStyle(Paint.Style.Stroke);
            rimPaint.StrokeWidth = rimWidth;

            circlePaint.Color = Color.Transparent;
            circlePaint.AntiAlias = true;
            circlePaint.SetStyle(Paint.Style.Fill);

            contourPaint.AntiAlias = true;
            contourPaint.SetStyle(Paint.Style.Stroke);
            contourPaint.StrokeWidth = contourSize;
        }

        /// <summary>
        /// Each attribute falls back to the field's current value when it is absent. orgBarWidth is
        /// captured right after barWidth is read.
        /// </summary>
        private void ParseAttributes(TypedArray a) 
        {
			barWidth = (int) a.GetDimension (Resource.Styleable.ProgressCircle_wheelBarWidth, barWidth);
			orgBarWidth = barWidth;
			rimWidth = (int) a.GetDimension (Resource.Styleable.ProgressCircle_wheelRimWidth, rimWidth);
            barColor = (int)a.GetColor(Resource.Styleable.ProgressCircle_wheelBarColor, barColor);
            barLength = (int) a.GetDimension (Resource.Styleable.ProgressCircle_wheelBarLength,barLength);
            rimColor = (int)a.GetColor(Resource.Styleable.ProgressCircle_wheelRimColor, rimColor);
            circleColor = (int)a.GetColor(Resource.Styleable.ProgressCircle_wheelCircleColor, circleColor);
            contourColor = (int) a.GetColor(Resource.Styleable.ProgressCircle_wheelContourColor, contourColor);
            contourSize = a.GetDimension (Resource.Styleable.ProgressCircle_wheelContourSize, contourSize);

            var drawValueString = a.GetString(Resource.Styleable.ProgressCircle_drawValueOnly);
            // Only the exact string "true" turns value-only mode on. Any other non-empty string
            // turns it off, and a missing attribute leaves it false.
            if (!string.IsNullOrEmpty(drawValueString))
            {
                this.needDrawValueOnly = drawValueString == "true" ? true : false;
            }

            // The TypedArray is recycled last, after every read.
            a.Recycle ();
        }

        /// <summary>
        /// Nothing is invalidated here, so the view redraws at its next invalidation. Values over
        /// 360 are stored wrapped, and the contour takes the bar's base color.
        /// </summary>
        public void SetProgress(int i)
        {
            this.originProgress = i;
            if (i > 360)
            {
                this.progress = i % 360;            
                contourPaint.Color = barPaintOrigin.Color; 
            }
            else
                this.progress = i;
        }

        /// <summary>
        /// Starts an animation to a full circle. At 700 ms it clears the ring and animates again.
        /// At 2000 ms it clears the ring, and at 4000 ms it clears it once more.
        /// </summary>
        public void SetProgressFlash()
        {
            this.originProgress = 360;

            SetCircleAnimation(this.originProgress, true);

            PostDelayed(() =>
                {
                    this.originProgress = 0;
                    this.progress = 0;
                    Invalidate();
                    this.originProgress = 360;
                    SetCircleAnimation(this.originProgress, true);

                }, 700);

            PostDelayed(() =>
            {
                this.originProgress = 0;
                this.progress = 0;
                Invalidate();

                PostDelayed(() =>
                    {
                        this.originProgress = 0;
                        this.progress = 0;
                        Invalidate();
                    }, 2000);

            }, 2000);
            
            
        }

        /// <summary>
        /// Both bar paints get the color, so lap darkening starts from it. The contour goes back to
        /// the border color until SetProgress is called with a value over 360.
        /// </summary>
        public void SetMainColor(Color mainColor)
        {
            barPaint.Color = mainColor;
            barPaintOrigin.Color = mainColor;

            contourPaint.Color = Resources.GetColor(Resource.Color.round_progress_border);
        }

        /// <summary>
        /// The setter calls PostInvalidate, which queues a redraw and can be called from off the UI
        /// thread.
        /// </summary>
        public int AnimationValue 
        {
            get { return this.progress; }
            set {
                this.progress = value;
                this.PostInvalidate();
            }
        }

        /// <summary>
        /// Without animation the value is applied at once. Otherwise a 500 ms ValueAnimator runs
        /// from 0 to the value and feeds each frame into AnimationValue. originProgress is left
        /// unchanged.
        /// </summary>
        public void SetCircleAnimation(int value, bool animate)
        {
            if (animate == false)
            {
                this.AnimationValue = value;
                return;
            }

            var animation = ValueAnimator.OfInt(new[] { 0, value });
            animation.SetDuration(500);
            animation.Update += (sender, e) => { this.AnimationValue = (int) e.Animation.AnimatedValue; };
            animation.Start();
        }
            
    }
}
