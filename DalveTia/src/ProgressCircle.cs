/*
 * Custom view that draws a progress ring, either as a whole circle or, when the angleStart and
 * angleEnd attributes differ, as an arc closed by a horizontal chord and a vertical segment.
 * Attributes set sizes, colours and angles at construction. OnSizeChanged then builds the bounding
 * rectangles and paints and starts an animation, and OnDraw rebuilds the arc outline on every
 * arc-mode pass. A value of 360 or more from SetProgress counts as complete: the contour takes the
 * main colour and the shape is filled rather than stroked. A nested gesture listener turns
 * horizontal flings into navigation between the main and nutrition activities.
 */
using System;
using Android.Views;
using Android.Content;
using Android.Util;
using Android.Graphics;
using Android.Animation;
using Android.Content.Res;
using Android.Views.Animations;
using Android.App;
using Android.Runtime;
using Android.Support.V4.View;
using Android.OS;
using Android.Support.V4.Widget;

namespace DalveTia
{
    public class ProgressCircle : View, View.IOnTouchListener
    {
        //Contains size of layout (not padding)
        private int layout_height;
        private int layout_width;
        /// <summary>
        /// These radii are recomputed in SetupBounds from the view width; the drawing code measures
        /// from circleBounds instead.
        /// </summary>
        private int fullRadius = 100;
        private int circleRadius = 80;
        private int barLength = 60;
        private int barWidth = 20;
        private int rimWidth = 20;
        private int textSize = 20;
        private float contourSize = 0;
        /// <summary>
        /// When false, a complete ring in arc mode is left unfilled; circle mode ignores this flag.
        /// </summary>
        private bool fillAble = true;
        /// <summary>
        /// Angles use canvas degrees, with 0 at three o'clock and values increasing clockwise.
        /// Equal values, as in these defaults, select whole-circle mode in OnDraw.
        /// </summary>
        private int startAngle = -90;
        private int endAngle = -90;

        //Padding (with defaults)
        private int paddingTop = 5;
        private int paddingBottom = 5;
        private int paddingLeft = 5;
        private int paddingRight = 5;

        //Colors
        private int barColor;
        private int contourColor;
        private int circleColor;
        private int rimColor;
        private int textColor;

        // Paints
        private Paint barPaintDarker = new Paint();
        private Paint barPaintOrigin = new Paint();
        private Paint barPaint = new Paint();
        private Paint circlePaint = new Paint();
        private Paint rimPaint = new Paint();
        private Paint textPaint = new Paint();
        private Paint contourPaint = new Paint();
        //Rectangles
        private RectF rectBounds = new RectF();
        private RectF circleBounds = new RectF();
        private RectF circleOuterContour = new RectF();
        private RectF circleInnerContour = new RectF();

        //Animation
        private int progress = 0;
        /// <summary>
        /// InitCornerY and InitWallPath rebuild these values on every arc-mode draw. wallpath is
        /// the fill outline, cornery is the chord's y, isTop tells whether the arc is in the upper
        /// half, and leftX is where the chord meets the circle.
        /// </summary>
        Path wallpath;
        int cornery;
        bool isTop;
        double leftX;

        private GestureDetectorCompat gestureDetectorCompat;

        /// <summary>
        /// The context is cast to Activity for the gesture listener, so any other context throws
        /// InvalidCastException. Attributes are parsed first so that sizes and angles are known
        /// before layout.
        /// </summary>
        public ProgressCircle (Context context , Android.Util.IAttributeSet attrs):base(context, attrs){
            ParseAttributes(context.ObtainStyledAttributes(attrs,Resource.Styleable.ProgressCircle));
            Activity act = (Activity)context;
            gestureDetectorCompat = new GestureDetectorCompat (context, new MyGestureListener (act));
        }
        /// <summary>
        /// Raw value from SetProgress, not reduced modulo 360. OnDraw reads this to size the bar
        /// and to decide on a full fill.
        /// </summary>
        int originProgress;

        /// <summary>
        /// Bounds and stroke widths depend on the final size, so they are built here rather than in
        /// the constructor. The animation then replays the current progress starting from 0.
        /// </summary>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh){
            base.OnSizeChanged(w, h, oldw, oldh);
            layout_width = w;
            layout_height = h;

            this.SetupBounds ();
            this.SetupPaints ();

            this.SetCircleAnimation (this.progress, true);
        }


        /// <summary>
        /// Multiplies by π/180, so 90 becomes about 1.5708.
        /// </summary>
        public double ConvertToRadians(double angle) {
            return  0.017453292519943295 * angle;
        }

        /// <summary>
        /// Finds the chord's y by starting at the circle centre and moving |cos(180° − span)| × r
        /// up or down. The direction depends on the arc's half and on whether the span reaches 90°.
        /// Example: start −150, end −90 and r = 100 give span 60, cos 120° = −0.5 and temp 50. The
        /// arc is in the top half with a span of at most 90, so cornery = centerY − 50.
        /// </summary>
        void InitCornerY(){
            int angleDistance = Math.Abs (endAngle - startAngle);
            float r = circleBounds.Width () / 2.0f;
            double angle = ConvertToRadians (180 - angleDistance);
            double cosA = Math.Cos (angle);
            double temp = cosA * r;
            if (temp < 0) {
                temp *= -1;
            }
            cornery = (int)circleBounds.CenterY ();
            isTop = true;
            // Canvas y grows downward, so start angles in [0, 180) lie in the lower half; any
            // other start, including negative ones, counts as top.
            if (startAngle >= 0 && startAngle < 180) {
                isTop = false;
            }
            if (isTop) {
                if (angleDistance <= 90) {
                    cornery -= (int)(temp + 0.5);
                } else {
                    cornery += (int)temp;
                }
            } else {
                if (angleDistance < 90) {
                    cornery += (int)temp;
                } else {
                    cornery -= (int)(temp + 0.5);
                }
            }

        }
        /// <summary>
        /// Traces the outline that is filled when progress is complete. It runs from the chord's
        /// crossing with the circle along the chord to the centre x, then vertically to the
        /// circle's top or bottom, then along the arc. ArcTo with forceMoveTo false joins the arc
        /// with a straight line.
        /// </summary>
        void InitWallPath(){
            InitCornerY ();
            int angleDistance =Math.Abs (endAngle - startAngle);
            //梳理轨迹
            wallpath = new Path();
            wallpath.Reset ();
            if (angleDistance == 0) {
                return;
            }
            int sweepDegree = Math.Abs (endAngle - startAngle);
            // Spans over 180 are folded, so 270 becomes 90 and the arc never covers more than half
            // the circle.
            if (sweepDegree > 180) {
                sweepDegree = 360 - sweepDegree;
            }
            float r = circleBounds.Width () / 2.0f;
            // True when the arc starts in the left half, meaning top with a start below −90, or
            // bottom with a start of 90 or more. It decides which crossing leftX uses and which
            // end the arc is traced from.
            bool isStartAngleOnZero = false;
            if (isTop && startAngle < -90) {
                isStartAngleOnZero = true;
            } else if (!isTop && startAngle >= 90) {
                isStartAngleOnZero = true;
            }

            // Gets the half-chord length by Pythagoras, then subtracts it from or adds it to the
            // centre x to get the left or right crossing. Abs after adding 0.5 makes the left case
            // positive. With r = 100, offset 50 and centre x 120, the half-chord is about 86.6 and
            // leftX is about 32.9, drawn at 32.
            leftX = Math.Sqrt (r * r - Math.Pow (cornery - circleBounds.CenterY (), 2.0f)) - (isStartAngleOnZero ? 1 : -1) * circleBounds.CenterX ();
            leftX = Math.Abs (leftX + 0.5);
            //起始点
            wallpath.MoveTo ((int)leftX, cornery);
            //右边横线
            wallpath.LineTo (circleBounds.CenterX (), cornery);
            //竖线
            wallpath.LineTo (circleBounds.CenterX (), isTop ? circleBounds.Top : circleBounds.Bottom);
            // Picks the arc direction so that the arc begins where the vertical segment ends:
            // forward from startAngle, or backward from endAngle with a negative sweep.
            if (isTop && !isStartAngleOnZero || !isTop && isStartAngleOnZero) {
                //圆弧
                wallpath.ArcTo (circleBounds, startAngle, sweepDegree, false);
            } else {
                //圆弧
                wallpath.ArcTo (circleBounds, endAngle, -sweepDegree, false);
            }

        }

        /// <summary>
        /// Draws back to front: the transparent inner fill, the rim, the outer and inner contours,
        /// and finally the bar, so the bar covers the rim.
        /// </summary>
        protected override void OnDraw(Canvas canvas){
            base.OnDraw(canvas);
            //Draw the rim
            int sweepDegree = Math.Abs (endAngle - this.startAngle);
            // Uses the same fold as InitWallPath, so the stroked arc matches the filled path.
            if (sweepDegree > 180) {
                sweepDegree = 360 - sweepDegree;
            }
            // The bar length comes from originProgress, reduced to the range 0–359.
            int pro = progress;
            pro = originProgress;
            if (pro >= 360) {
                pro = pro % 360;
            }
            // These defaults draw a whole circle; a start angle of 360 is the same point as 0.
            int startAngle = 360, sweep = 360;
            if (sweepDegree != 0) {
                InitWallPath ();
                startAngle = this.startAngle;
                sweep = sweepDegree;
            }
            if (sweepDegree != 0) {
                // Scales progress onto the visible span, so 180 with a 90° span draws 45°.
                pro = (int)(pro * sweepDegree / 360.0f);
                // The rim also strokes the chord and the vertical segment so that the arc outline
                // looks closed.
                canvas.DrawLine ((int)leftX, cornery, circleBounds.CenterX (), cornery, rimPaint);
                canvas.DrawLine (circleBounds.CenterX (), cornery, circleBounds.CenterX (), isTop ? circleBounds.Top : circleBounds.Bottom, rimPaint);
            }
            canvas.DrawArc (circleBounds, startAngle, sweep, false, circlePaint);
            canvas.DrawArc (circleBounds, startAngle, sweep, false, rimPaint);
            //外层描边
            canvas.DrawArc (circleOuterContour, startAngle, sweep, false, contourPaint);
            //内层描边
            canvas.DrawArc (circleInnerContour, startAngle, sweep, false, contourPaint);

            //Draw the bar
            if (originProgress >= 360) {
                Paint p = new Paint ();
                p.Color = barPaint.Color;
                p.AntiAlias = true;
                p.SetStyle (Paint.Style.Fill);
                if (sweepDegree != 0) {
                    if (fillAble) {
                        canvas.DrawPath (wallpath, p);
                    }
                } else {
                    canvas.DrawArc (circleBounds, startAngle, sweep, false, p);
                    canvas.DrawArc (circleBounds, startAngle, sweep, false, p);
                }
            } else {
                // Partial progress starts at the attribute angle rather than the local 360, so by
                // default the bar in circle mode starts at −90, the top.
                canvas.DrawArc (circleBounds, this.startAngle, pro, false, barPaint);
            }
        }

        /*
	 * Setup the bounds of the progress circle
	 */
        private void SetupBounds(){
            // Padding is forced to zero here, overriding the field defaults.
            paddingTop = 0;
			paddingBottom = 0;
			paddingLeft = 0;
			paddingRight = 0;
			int width = Width;
			int height = Height;

			//Rectangle of the whole layout
			rectBounds = new RectF (paddingLeft,paddingTop,width - paddingRight, height - paddingBottom);

			// The rim circle is inset by barWidth on every side, so the bar stroke centred on it
			// stays inside the view.
			circleBounds = new RectF (paddingLeft + barWidth, paddingTop + barWidth, width - paddingRight - barWidth, height - paddingBottom - barWidth);
			// The contour rectangles sit rimWidth/2 + contourSize/2 inside and outside the rim, so
			// each contour stroke lies against one edge of the rim stroke. For example, rimWidth
			// 20 and contourSize 2 give an offset of 11.
			circleInnerContour = new RectF (circleBounds.Left + rimWidth / 2.0f + contourSize / 2f, circleBounds.Top + rimWidth / 2.0f + contourSize / 2.0f, circleBounds.Right - rimWidth / 2.0f - contourSize / 2.0f, circleBounds.Bottom - rimWidth / 2.0f - contourSize / 2.0f);
			circleOuterContour = new RectF (circleBounds.Left - rimWidth / 2.0f - contourSize / 2.0f, circleBounds.Top - rimWidth / 2.0f - contourSize / 2.0f, circleBounds.Right + rimWidth / 2.0f + contourSize / 2.0f, circleBounds.Bottom + rimWidth / 2.0f + contourSize / 2.0f);
			fullRadius = (width - paddingRight - barWidth) / 2;
			circleRadius = fullRadius - barWidth + 1;
        }

        /*
	 * Setup the class paint fields
	 */
        private void SetupPaints(){

            //Progress paint is used to draw the arc for the progress
            barPaint.AntiAlias = true;
            // Only styles and widths are set here. The bar and contour colours come from the
            // setters and persist because the same Paint objects are reused.
            barPaint.SetStyle (Paint.Style.Stroke);
            barPaint.StrokeWidth = barWidth;

            barPaintDarker.AntiAlias = true;
            barPaintDarker.SetStyle (Paint.Style.Stroke);
            barPaintDarker.StrokeWidth = barWidth + 2;

            barPaintOrigin.AntiAlias = true;
            barPaintOrigin.SetStyle (Paint.Style.Stroke);
            barPaintOrigin.StrokeWidth = barWidth;

            //Rim paint is used to draw the background rim of the circle
            rimPaint.AntiAlias = true;
            rimPaint.SetStyle (Paint.Style.Stroke);
            rimPaint.StrokeWidth = rimWidth;

            //Circle paint is used to draw the inner circle background
            circlePaint.Color = Android.Graphics.Color.Transparent;
            circlePaint.AntiAlias = true;
            circlePaint.SetStyle (Paint.Style.Fill);

            contourPaint.AntiAlias = true;
            contourPaint.SetStyle (Paint.Style.Stroke);
            contourPaint.StrokeWidth = contourSize;
        }

        /**
	 * Set the attributes of this custom progress wheel to that of the xml layout
	 * @param a the attributes to set
	 */
        private void ParseAttributes(TypedArray a){

            //the width of the spinning bar
            barWidth = (int)a.GetDimension (Resource.Styleable.ProgressCircle_wheelBarWidth, barWidth);
            // Each read falls back to the field's current value, so the field initialisers act as
            // the XML defaults; only the rim colour defaults to a colour resource.
            rimWidth = (int)a.GetDimension (Resource.Styleable.ProgressCircle_wheelRimWidth, rimWidth);
            barColor = (int)a.GetColor (Resource.Styleable.ProgressCircle_wheelBarColor, barColor);
            barLength = (int)a.GetDimension (Resource.Styleable.ProgressCircle_wheelBarLength, barLength);
            rimColor = (int)a.GetColor (Resource.Styleable.ProgressCircle_wheelRimColor, Resources.GetColor (Resource.Color.GRAY_BAYFRONT).ToArgb ());
            rimPaint.Color = new Android.Graphics.Color (rimColor);
            circleColor = (int)a.GetColor (Resource.Styleable.ProgressCircle_wheelCircleColor, circleColor);
            contourColor = (int)a.GetColor (Resource.Styleable.ProgressCircle_wheelContourColor, contourColor);
            contourSize = a.GetDimension (Resource.Styleable.ProgressCircle_wheelContourSize, contourSize);
            string angleStart = a.GetString (Resource.Styleable.ProgressCircle_angleStart);
            if (!string.IsNullOrEmpty (angleStart)) {
                // int.Parse throws on a non-numeric attribute string.
                startAngle = int.Parse (angleStart);
            }
            string angleEnd = a.GetString (Resource.Styleable.ProgressCircle_angleEnd);
            if (!string.IsNullOrEmpty (angleEnd)) {
                endAngle = int.Parse (angleEnd);
            }
            // Recycle hands the TypedArray back to the system, so it must not be read after this
            // call.
            a.Recycle ();
        }

        /// <summary>
        /// Stores both the raw value and the value modulo 360; 360 or more also gives the contour
        /// the main colour. Nothing is invalidated here, so the change only shows on the next draw.
        /// Call this after SetMainColor, which resets the contour to grey.
        /// </summary>
        public void SetProgress(int i){
            originProgress = i;
            if (i >= 360) {
                this.progress = i % 360;
                this.contourPaint.Color = this.barPaintOrigin.Color;
            } else {
                this.progress = i;
                this.contourPaint.Color = Resources.GetColor (Resource.Color.GRAY_BAYFRONT);
            }
        }
        public void SetMainColor(Android.Graphics.Color mainColor)  {
            this.barPaint.Color = mainColor;
            this.barPaintOrigin.Color = mainColor;
            this.contourPaint.Color = Resources.GetColor (Resource.Color.GRAY_BAYFRONT);
        }
        public void SetRimPaintColor(Android.Graphics.Color mainColor)  {
            this.rimPaint.Color = mainColor;
        }
        public void SetContourPaintColor(Android.Graphics.Color mainColor)  {
            this.contourPaint.Color = mainColor;
        }


        /// <summary>
        /// With animate set, counts from 0 up to the current progress field over 250 ms, with each
        /// step going through AnimationValue. The value argument is used only when animate is
        /// false.
        /// </summary>
        public void SetCircleAnimation(int value, bool animate){
            if (animate) {

                var anim = ValueAnimator.OfInt(0, progress);
                anim.SetDuration(250);
                anim.Update += (sender, e) =>
                {
                    AnimationValue = (int)e.Animation.AnimatedValue;
                };
                anim.Start();

            } else {
                AnimationValue = value;
            }
        }
        // Animation
        public int AnimationValue
		{
			get
			{
				return progress;
			}
			// Every assignment invalidates the view, so each animator step causes a redraw.
			set
			{
				progress = value;
				this.Invalidate();
			}
		}

        public void SetFillAble(bool fill){
            this.fillAble = fill;
        }

        #region onTouchListener
        /// <summary>
        /// Forwards the event to the gesture detector and returns false, so the event is not
        /// consumed.
        /// </summary>
        public bool OnTouch (View v, MotionEvent e)
        {
            gestureDetectorCompat.OnTouchEvent (e);
            return false;
        }
        #endregion

        #region Gesture Listener

        /// <summary>
        /// Navigates on horizontal flings according to the exact type of the host activity;
        /// subclasses of either activity match neither branch.
        /// </summary>
        protected class MyGestureListener : GestureDetector.SimpleOnGestureListener  {
            private Activity mActivity;
            /// <summary>
            /// Compared against |velocityX| in pixels per second, so almost any fling passes.
            /// </summary>
            private const int SWIPE_THRESHOLD_VELOCITY = 2;

            public MyGestureListener(Activity context)
            {
                mActivity = context;
            }

            public override bool OnFling(MotionEvent event1, MotionEvent event2, float velocityX, float velocityY)
            {
                Android.Util.Log.Debug ("Event", "velocityX:" + velocityX + " Action:" + event1.Action + " x:" + event1.GetX () + " - Action2:" + event2.Action + " x2:" + event2.GetX());

                if (mActivity.GetType () == typeof (MainScreenActivity)) {
                    // A right-to-left fling on the main screen opens the nutrition screen; a
                    // left-to-right fling on the nutrition screen finishes it.
                    if (event2.GetX () < event1.GetX () && Math.Abs (velocityX) > SWIPE_THRESHOLD_VELOCITY) {
                        Intent intent = new Intent (mActivity, typeof(DalveTia.Activities.NutritionActivity));
                        mActivity.StartActivity (intent);
                    }
                } else if (mActivity.GetType () == typeof (DalveTia.Activities.NutritionActivity)) {
                    if (event2.GetX () > event1.GetX () && Math.Abs (velocityX) > SWIPE_THRESHOLD_VELOCITY) {
                        mActivity.Finish ();
                    }
                }

                // Returns true for every fling, including those that trigger nothing.
                return true;
            }

            public override bool OnDown(MotionEvent e)
            {
                return true;
            }
        }
        #endregion

    }
}
