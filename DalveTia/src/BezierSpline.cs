using System;
using Android.Graphics;

namespace DalveTia
{
  /// <summary>
	/// http://www.codeproject.com/Tips/485867/Creating-Smooth-Curves-Using-Bezier-Splines
	/// The following algorithm will find a smooth interpolating Bezier spline through the given points:
	///Set up a tridiagonal system that can be solved for the unknown values p1,i. The system also depends on the known values p0,i and p3,i.
	///Solve the tridiagonal system for values of the unknown quantities p1,i.
	///From the above results, obtain values for the remaining unknown quantities p2,i.
	///From p0,i, p1,i, p2,i, p3,i, write, for i = 0,1, ... ,n - 1, the Bezier cubic
	/// </summary>
  public static class BezierSpline
	{
		/// <summary>
		/// Returns one first and one second control point per segment, so both arrays hold
		/// knots.Length - 1 entries. Segment i is drawn from knots[i] through firstControlPoints[i]
		/// and secondControlPoints[i] to knots[i + 1].
		/// </summary>
		public static void GetCurveControlPoints(PointF[] knots, out PointF[] firstControlPoints, out PointF[] secondControlPoints)
		{

			if (knots == null) {
				throw new ArgumentNullException ("knots");
			}
			int n = knots.Length - 1;
			if (n < 1) {
				throw new ArgumentException ("At least two knot points required", "knots");
			}
			// The control points sit at one and two thirds of the line. For example, knots (0,0)
			// and (3,6) give (1,2) and (2,4).
			if (n == 1) { 
				// Special case: Bezier curve should be a straight line.
				firstControlPoints = new PointF[1];
				// PointF is a class, so array slots start null and each one needs its own
				// instance.
				firstControlPoints[0] = new PointF();
				// 3P1 = 2P0 + P3
				firstControlPoints [0].X = (2 * knots [0].X + knots [1].X)/3f;
				firstControlPoints [0].Y = (2 * knots [0].Y + knots [1].Y)/3f;

				secondControlPoints = new PointF[1];
				secondControlPoints[0] = new PointF();
				// P2 = 2P1 – P0
				secondControlPoints[0].X = 2 * firstControlPoints[0].X - knots[0].X;
				secondControlPoints[0].Y = 2 * firstControlPoints[0].Y - knots[0].Y;
				return;
			}
			double [] rhs = new double[n];
			// Calculate first Bezier control points
			// Right hand side vector
			for (int i = 1; i < n - 1; i++) {
				rhs [i] = 4 * knots [i].X + 2 * knots [i + 1].X;
			}
			// Special case: First segment
			rhs [0] = knots [0].X + 2 * knots [1].X;
			// Special case: Last segment
			rhs [n - 1] = (8 * knots [n - 1].X + knots [n].X) / 2.0;
			double [] x = GetFirstControlPoints (rhs);

			// Calculate the Y values of the first Bezier control points
			// Right hand side vector
			for (int i = 1; i < n - 1; i++) {
				rhs [i] = 4 * knots [i].Y + 2 * knots [i + 1].Y;
			}
			// Special case: First segment
			rhs[0] = knots[0].Y + 2 * knots[1].Y;
			// Special case: Last segment
			rhs[n - 1] = (8 * knots[n - 1].Y + knots[n].Y) / 2.0;

			// rhs is refilled for the Y pass. Every entry is rewritten and the solver returns a new
			// array, so reusing rhs leaves x untouched.
			double[] y = GetFirstControlPoints (rhs);
			// Fill output arrays.
			firstControlPoints = new PointF[n];
			secondControlPoints = new PointF[n];

			for (int i = 0; i < n; i++) {
				// First control point
				firstControlPoints [i] = new PointF((float) x[i], (float) y[i]);
				// Second control point
				if (i < n - 1) {
					// For the slope to stay smooth at knot i + 1, this point mirrors the next
					// segment's first control point through that knot.
					secondControlPoints [i] = new PointF((float) (2 * knots [i + 1].X - x [i + 1]), (float) (2 * knots [i + 1].Y - y [i + 1]));
				} else {
					secondControlPoints [i] = new PointF((float) ((knots [n].X + x [n - 1]) / 2 ), (float) ((knots [n].Y + y [n - 1]) / 2 ));
				}
			}
		}

		/// <summary>
		/// Solves a tridiagonal system for one of coordinates (x or y) of first Bezier control points.
		///The following algorithm will solve it:
		///Solving the system of equations manually for a curve with N sections will requires you to solve for 3N unknowns.
		///Since all equations are linear (ax + b), the most natural way to solve the entire thing would be using Matrix methods.
		///But there's a tri-diagonal matrix solution that runs in O(n) time which I find easiest to implement, and will illustrate.
		///The idea is to write one of the unknowns (a, b) or (c, d) in terms of known variables (using the rest of the equations).
		///Here I write b and d in terms of a (call this B and D), which transforms every equation into the form 
		///a = B*a + C*c + D or a = B*a + C'*c + D'
		/// </summary>
		/// <param name="rhs">Right hand side vector.</param>
		private static double[] GetFirstControlPoints(double[] rhs)
		{
			int n = rhs.Length;
			double[] x = new double[n]; // Solution vector.
			double[] tmp = new double[n]; // Temp workspace.

			double b = 2.0;
			x[0] = rhs[0] / b;
			for (int i = 1; i < n; i++) { // Decomposition and forward substitution.
				tmp[i] = 1 / b;
				// The main diagonal is 2 on the first row, 4 inside and 3.5 on the last, and the
				// off-diagonals are 1. tmp[i] keeps the elimination factor that back substitution
				// reuses.
				b = (i < n - 1 ? 4.0 : 3.5) - tmp[i];
				x[i] = (rhs[i] - x[i - 1]) / b;
			}
			for (int i = 1; i < n; i++) {
				x[n - i - 1] -= tmp[n - i] * x[n - i]; // Backsubstitution.
			}
			return x;
		}
  }
}
