using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace DalveTia
{
    /// <summary>
    /// Draws a fixed two-segment curve from (10, 20) to (500, 100), both in pixels of the view,
    /// regardless of the view's size.
    /// </summary>
    public class Bezier: View
    {
        private int w = 200, h = 300;

        public Bezier(Context context, IAttributeSet attrs) : base (context, attrs)
        {
        }
        protected override void OnDraw(Canvas canvas)
        {
            // Both paints have the same stroke width; blue is drawn last, so it lies over the
            // black stroke.
            Paint paint01 = new Paint();
            paint01.AntiAlias = true;
            paint01.SetStyle(Paint.Style.Stroke);
            paint01.StrokeWidth = 10;
            paint01.Color = Color.Blue;
            Paint paint02 = new Paint();
            paint02.AntiAlias = true;
            paint02.SetStyle(Paint.Style.Stroke);
            paint02.StrokeWidth = 10;
            paint02.Color = Color.Black;
            var path1 = new Path();
            Point mPoint = new Point();
            Point mPointa = new Point(10, 20);
            Point mPointb = new Point(500, 100);

            /*Quadratic Bezier curve requires 3 points: Start, End, Middle
            * The bezier curve has two ends, A and b, the middle point C*/
            mPoint.Set(((mPointa.X + mPointb.X) / 2), ((mPointa.Y + mPointb.Y) / 2));
            // Splits the curve at the midpoint C = ((10+500)/2, (20+100)/2) = (255, 60).
            path1.Reset();
            path1.MoveTo(mPointa.X,mPointa.Y); //starting point a
            // The control point keeps A's Y, so the curve leaves A horizontally; integer division
            // gives control (132, 20).
            path1.QuadTo(((mPointa.X+mPoint.X)/2), mPointa.Y, mPoint.X, mPoint.Y);
            /*Quadratic curve of bezier means there's always another end(Point b)
            * So connect an additional quad with Point B always running through it*/
            path1.QuadTo(((mPoint.X+mPointb.X)/2), mPointb.Y, mPointb.X, mPointb.Y);
            canvas.DrawPath(path1, paint02);
            canvas.DrawPath(path1, paint01);
        }
        private Path drawCurve(Canvas canvas, Paint paint,PointF mPointA, PointF mPointB)
        {
            Path path01 = new Path();
            // Integer arithmetic with w = 200 and h = 300 gives a start of (196, 30).
            path01.MoveTo(63 * w / 64, h / 10);
            path01.QuadTo(mPointA.X,mPointA.Y,mPointB.X,mPointB.Y);
            return path01;
        }
    }
}
