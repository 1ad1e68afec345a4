/*
 * Smooths a polyline by repeated corner cutting. The public method validates and clamps its inputs
 * and maps tension to a cutting distance. It then passes the point list through SmoothChaikin once
 * per iteration, each pass taking the previous pass's output, and the first and last points
 * survive every pass.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace RenreVex.CodePlus.Algorithm
{
    public class Chaikin
    {
        /// <summary>
        /// 查金平滑曲线
        /// </summary>
        /// <param name="points">控制点</param>
        /// <param name="tension">张力：0 ~ 1</param>
        /// <param name="iterationCount">迭代次数，最少为1</param>
        /// <returns>曲线的坐标点集合</returns>
        public static List<Point> SmoothCurveChaikin(Point[] points, float tension = 0.5f, byte iterationCount = 1)
        {
            if (points == null || points.Length < 3)
            {
                throw new System.ArgumentException("至少需要3个坐标点。", nameof(points));
            }

            // A zero count is raised to 1, so at least one pass runs; each pass turns n points
            // into 2n, so 3 points become 6, then 12.
            iterationCount = System.Math.Max(iterationCount, (byte)1);
            tension = System.Math.Max(tension, 0);
            tension = System.Math.Min(tension, 1);

            // Clamped tension gives a cut between 0.05 and 0.45 of each segment; tension 0.5 gives
            // 0.25.
            double cuttingDist = 0.05 + tension * 0.4;
            List<Point> prList = points.ToList();

            for (int i = 1; i <= iterationCount; i++)
            {
                prList = SmoothChaikin(prList, cuttingDist);
            }
            return prList;
        }

        private static List<Point> SmoothChaikin(List<Point> points, double cuttingDist)
        {
            Point p0, p1;
            List<Point> prList = new List<Point> { points[0] };
            for (int i = 0; i < points.Count - 1; i++)
            {
                // p0 lies cuttingDist along the segment from points[i], and p1 lies the same
                // distance back from points[i + 1]; for (0,0) to (100,0) at 0.25 these are (25,0)
                // and (75,0), rounded to whole pixels.
                p0 = new Point((int)System.Math.Round((1 - cuttingDist) * points[i].X + cuttingDist * points[i + 1].X),
                    (int)System.Math.Round((1 - cuttingDist) * points[i].Y + cuttingDist * points[i + 1].Y));
                p1 = new Point((int)System.Math.Round(cuttingDist * points[i].X + (1 - cuttingDist) * points[i + 1].X),
                    (int)System.Math.Round(cuttingDist * points[i].Y + (1 - cuttingDist) * points[i + 1].Y));
                prList.Add(p0);
                prList.Add(p1);
            }
            prList.Add(points.Last());
            return prList;
        }
    }
}
