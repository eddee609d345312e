// Stand-in for the closed Bezier spline helper (namespace ovp) that StomaDialog draws the stoma
// trace with; the library is not available, so this file is compiled into the app instead.
using System.Windows;

namespace ovp
{
    /// <summary>
    /// Control points of the smooth (C2) closed cubic Bezier curve through a set of knots. Segment
    /// i runs from knot i-1 to knot i through firstControlPoints[i-1] and
    /// secondControlPoints[i]; the closing segment runs from the last knot to knot 0 through
    /// firstControlPoints[n-1] and secondControlPoints[0].
    /// </summary>
    public static class ClosedBezierSpline
    {
        public static void GetCurveControlPoints(Point[] knots, out Point[] firstControlPoints, out Point[] secondControlPoints)
        {
            int n = knots.Length;
            firstControlPoints = new Point[n];
            secondControlPoints = new Point[n];
            if (n < 3)
            {
                // Two knots or fewer: the curve is the straight line through them.
                for (int i = 0; i < n; i++)
                    firstControlPoints[i] = secondControlPoints[i] = knots[i];
                return;
            }

            // Equal first and second derivatives at every knot give, for each i (indices modulo n):
            // F[i-1] + 4 F[i] + F[i+1] = 4 K[i] + 2 K[i+1], and S[i] = 2 K[i] - F[i].
            double[] x = SolveCyclic(n, i => 4 * knots[i].X + 2 * knots[(i + 1) % n].X);
            double[] y = SolveCyclic(n, i => 4 * knots[i].Y + 2 * knots[(i + 1) % n].Y);
            for (int i = 0; i < n; i++)
            {
                firstControlPoints[i] = new Point(x[i], y[i]);
                secondControlPoints[i] = new Point(2 * knots[i].X - x[i], 2 * knots[i].Y - y[i]);
            }
        }

        /// <summary>
        /// Solves the cyclic system with 4 on the diagonal and 1 beside it (corners included) by
        /// Gaussian elimination; the matrix is diagonally dominant, so no pivoting is needed.
        /// </summary>
        static double[] SolveCyclic(int n, System.Func<int, double> rhs)
        {
            double[,] a = new double[n, n + 1];
            for (int i = 0; i < n; i++)
            {
                a[i, (i + n - 1) % n] += 1;
                a[i, i] += 4;
                a[i, (i + 1) % n] += 1;
                a[i, n] = rhs(i);
            }
            for (int c = 0; c < n; c++)
                for (int r = c + 1; r < n; r++)
                {
                    double f = a[r, c] / a[c, c];
                    for (int k = c; k <= n; k++)
                        a[r, k] -= f * a[c, k];
                }
            double[] result = new double[n];
            for (int r = n - 1; r >= 0; r--)
            {
                double s = a[r, n];
                for (int k = r + 1; k < n; k++)
                    s -= a[r, k] * result[k];
                result[r] = s / a[r, r];
            }
            return result;
        }
    }
}
