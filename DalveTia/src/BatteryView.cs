/*
 * Draws a battery icon: an outline polygon scaled by screen density, with a colored fill whose
 * color and width follow a stored battery level. Every constructor calls Initialize, which sets
 * the shared density factor and builds the border path and paint once. OnDraw then reads the level
 * on each draw, picks a fill color and shape, builds the fill path with the same density factor,
 * and paints the fill before the border.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace DalveTia
{
    public class BatteryView : View
    {

        /// <summary>
        /// Outline in design units: a rounded body with a terminal nub on the right between x 205
        /// and 220. The last point repeats the first to close the shape.
        /// </summary>
        private readonly Android.Graphics.PointF[] _points = {
                     new Android.Graphics.PointF(28, 15),
                     new Android.Graphics.PointF(202, 15),
                     new Android.Graphics.PointF(205, 18),
                     new Android.Graphics.PointF(205, 32),
                     new Android.Graphics.PointF(208, 35),
                     new Android.Graphics.PointF(217, 35),
                     new Android.Graphics.PointF(220, 38),
                     new Android.Graphics.PointF(220, 87),
                     new Android.Graphics.PointF(217, 90),
                     new Android.Graphics.PointF(208, 90),
                     new Android.Graphics.PointF(205, 93),
                     new Android.Graphics.PointF(205, 107),
                     new Android.Graphics.PointF(202, 110),
                     new Android.Graphics.PointF(28, 110),
                     new Android.Graphics.PointF(25, 108),
                     new Android.Graphics.PointF(25, 18),
                     new Android.Graphics.PointF(28, 15)
        };

        private Path pathBorder;
        private Paint paintBorder;



        private float batteryPercent = 0;

        private Path pathFill;
        private Paint paintFill;
        /// <summary>
        /// Fill polygon, rebuilt on each draw that has a positive level.
        /// </summary>
        private Android.Graphics.PointF[] _points2;
        
        public BatteryView(Context context) : base(context)
        {
            Initialize();
        }

        public BatteryView(Context context, IAttributeSet attrs)  : base(context,attrs)
        {
            Initialize();
        }

        public BatteryView(Context context, IAttributeSet attrs ,int defStyle) :base(context,attrs,defStyle)

        {
            Initialize();
        }

        private void Initialize()
        {
            // Dividing by 3 makes a density of 3 draw the points at their listed size; a density
            // of 1.5 gives a factor of 0.5. OnDraw reads this field too, so Initialize must run
            // before any draw.
            density = Resources.DisplayMetrics.Density/3;
           
            pathBorder = new Path();
            pathBorder.MoveTo(_points[0].X*density, _points[0].Y*density);

            for (var i = 1; i < _points.Length; i++)
                pathBorder.LineTo(_points[i].X*density, _points[i].Y*density);

            paintBorder = new Paint();
            paintBorder.Color = new Android.Graphics.Color(200, 200, 205);
            paintBorder.SetStyle(Paint.Style.Stroke);
            // Stroke width scales with the same factor, giving a 4-pixel line at density 3.
            paintBorder.StrokeWidth = 4*density;
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            // With no devices the icon is shown as full, which also selects the grey color below.
            if (GlobalBundle.loginReturn.User.Devices.Count <= 0)
            {
                batteryPercent = 100;
            }

            else
            {
                // A null or empty stored level counts as 0, so only the outline is drawn.
                batteryPercent = UserDefaultsHelper.GetBatteryLevel() != null && UserDefaultsHelper.GetBatteryLevel() != string.Empty ? (float)Convert.ToDouble(UserDefaultsHelper.GetBatteryLevel()) : 0;

            }
                if (batteryPercent > 0)
            {
              
                paintFill = new Paint();
                paintFill.Color = new Android.Graphics.Color(76, 217, 100);

                // These checks run in order and each later match replaces the paint. At 100 the
                // fill is grey, under 65 it is orange, and under 35 it is red, because the red
                // check runs last. For example, a level of 30 matches both checks and ends red.
                // Levels from 65 up to 99 keep the green set above.
                if (batteryPercent == 100)
                {
                    paintFill = new Paint();
                    paintFill.Color = new Android.Graphics.Color(128, 128, 128);
                }

                if (batteryPercent < 65)
                {
                    paintFill = new Paint();
                    paintFill.Color = new Android.Graphics.Color(255, 140, 0);
                }

                if (batteryPercent < 35)
                {
                    paintFill = new Paint();
                    paintFill.Color = new Android.Graphics.Color(255, 45, 85);
                }

                paintFill.SetStyle(Paint.Style.Fill);

			    // Above 93 the fill follows the outline shape, nub included, inset by a few units.
			    if (batteryPercent > 93)
                {
                    _points2 = new[] 
                    {
                    new PointF(32, 19),
                    new PointF(198, 19),
                    new PointF(201, 22),
                    new PointF(201, 37),
                    new PointF(205, 39),
                    new PointF(213, 39),
                    new PointF(216, 42),
                    new PointF(216, 83),
                    new PointF(212, 86),
                    new PointF(204, 86),
                    new PointF(201, 89),
                    new PointF(201, 103),
                    new PointF(198, 106),
                    new PointF(32, 106),
                    new PointF(28, 102),
                    new PointF(28, 22),
                    new PointF(32, 19) };
                }
                else
                {

                    
                    // The right edge moves linearly from 30 at 0% to 201 at 100%. For example, 50%
                    // gives 30 + 171 × 0.5 = 115.5.
                    var x1 = 30.0f + (201.0f - 30.0f) * batteryPercent / 100.0f;
                    _points2 = new[] {
                     new PointF(30, 20),
                     new PointF(x1, 20),
                     new PointF(x1, 105),
                     new PointF(30, 105),
                     new PointF(30, 20)
                    }; 
                    
                }


                pathFill = new Path();
                pathFill.MoveTo(_points2[0].X * density, _points2[0].Y * density);

                for (var i = 1; i < _points2.Length; i++)
                    pathFill.LineTo(_points2[i].X * density, _points2[i].Y * density);

                pathFill = new Path();
                pathFill.MoveTo(_points2[0].X * density, _points2[0].Y * density);

                for (var i = 1; i < _points2.Length; i++)
                    pathFill.LineTo(_points2[i].X * density, _points2[i].Y * density);



                // The fill is drawn first so the border stroke stays on top of it.
                canvas.DrawPath(pathFill, paintFill);
                canvas.DrawPath(pathBorder, paintBorder);


              }
              else
            {
                // With a level of 0 or below, only the outline is drawn.
                canvas.DrawPath(pathBorder, paintBorder);
            }
        

           
         
        }
       float density;
       /// <summary>
       /// The paths use fixed, density-scaled coordinates, so the view's size does not change the
       /// drawing.
       /// </summary>
       protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
       {
           base.OnSizeChanged(w, h, oldw, oldh);
       }

        
    }
}
