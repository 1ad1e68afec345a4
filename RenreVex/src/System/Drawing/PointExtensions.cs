/*
 * Euclidean distance for PointD, Point and PointF, plus neighbour tests for Point and PointF. A
 * neighbour lies inside the square of half-width eps around p, or within distance eps of it.
 */
using System.Drawing;

using static System.Math;

using RenreVex.CodePlus;



namespace System.Drawing

{

    public static class PointExtensions

    {

        #region PointD

        /// <summary>

        /// 获取两个点的距离

        /// </summary>

        public static double Distance(this PointD p, PointD q)

        {

            var dX = p.X - q.X;

            var dY = p.Y - q.Y;

            return Sqrt(dX * dX + dY * dY);

        }

        #endregion

        #region Point

        /// <summary>

        /// 获取两个点的距离

        /// </summary>

        public static double Distance(this Point p, Point q)

        {

            var dX = p.X - q.X;

            var dY = p.Y - q.Y;

            return Sqrt(dX * dX + dY * dY);

        }



        /// <summary>

        /// 指定的点，是否在指定点周围eps像素内

        /// </summary>

        public static bool IsNeighborPoint(this Point p, Point q, int eps)

        {

            // Rectangle.Contains excludes the right and bottom edges, so q = p + (eps, 0) fails
            // the square but passes the distance test at exactly eps; corners such as p - (eps,
            // eps) pass the square even though they are eps√2 away.
            var rect = new Rectangle(p.X - eps, p.Y - eps, eps * 2, eps * 2);

            if (rect.Contains(q))

            {

                return true;

            }

            return p.Distance(q) <= eps;

        }
        #endregion

        #region PointF


        /// <summary>

        /// 获取两个点的距离

        /// </summary>

        public static double Distance(this PointF p, PointF q)

        {

            var dX = p.X - q.X;

            var dY = p.Y - q.Y;

            return Sqrt(dX * dX + dY * dY);

        }



        /// <summary>

        /// 指定的点，是否在指定点周围eps像素内

        /// </summary>

        public static bool IsNeighborPoint(this PointF p, PointF q, int eps)

        {

            var rect = new RectangleF(p.X - eps, p.Y - eps, eps * 2, eps * 2);

            if (rect.Contains(q))

            {

                return true;

            }

            // Here the distance must be strictly less than eps, so q = p + (eps, 0) is rejected.
            return p.Distance(q) < eps;

        }

        #endregion

    }

}
