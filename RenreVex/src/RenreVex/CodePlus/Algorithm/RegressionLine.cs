/*
 * Ordinary least-squares line fit. The points constructor accumulates four sums and derives slope
 * and intercept from them, and the other methods evaluate that line or its residuals. The second
 * constructor builds a line from known parameters without fitting.
 */
using System;
using System.Drawing;

namespace RenreVex.CodePlus.Algorithm
{
    /// <summary>
    /// 最小二乘法求回归直线
    /// </summary>
    public class RegressionLine
    {
        /// <summary>
        /// 直线的斜率
        /// </summary>
        public double Slope { get; }

        /// <summary>
        /// 直线的 y 轴截距
        /// </summary>
        public double Intercept { get; }


        /// <summary>
        /// 使用最小二乘法求得近似最优直线
        /// </summary>
        public RegressionLine(PointF[] points)
        {
            if (points == null || points.Length < 2)
            {
                throw new ArgumentException("Data can not be null or the number of data points must be at least 2.");
            }

            double sumX = 0, sumY = 0, sumXY = 0, sumXX = 0;
            int n = points.Length;

            foreach (var point in points)
            {
                sumX += point.X;
                sumY += point.Y;
                sumXY += point.X * point.Y;
                sumXX += point.X * point.X;
            }

            double meanX = sumX / n;
            double meanY = sumY / n;

            // Calculate the slope
            Slope = (n * sumXY - sumX * sumY) / (n * sumXX - sumX * sumX);
            // The fitted line passes through the mean point; in the example above, 3 − 2·1 gives
            // intercept 1.
            Intercept = meanY - Slope * meanX;
        }

        /// <summary>
        /// 计算平均绝对误差
        /// </summary>
        /// <param name="points">用于计算每个点到直线距离的点</param>
        public double CalcMeanAbsoluteError(PointF[] points)
        {
            double deltaSum = 0;
            foreach (var point in points)
            {
                // The residual is vertical, taken along y, not the perpendicular distance to the
                // line.
                double delta = point.Y - (Slope * point.X + Intercept);
                deltaSum += Math.Abs(delta);
            }

            deltaSum /= points.Length;
            return deltaSum;
        }
        public double CalcSumOfSquaredResiduals(PointF[] points)
        {
            double deltaSum = 0;
            foreach (var point in points)
            {
                double delta = point.Y - (Slope * point.X + Intercept);
                deltaSum += Math.Pow(delta, 2);
            }
            return deltaSum;
        }

        /// <summary>
        /// 表示一条直线
        /// </summary>
        /// <param name="slope">直线的斜率</param>
        /// <param name="intercept">直线的 y 轴截距</param>
        public RegressionLine(double slope, double intercept)
        {
            Slope = slope;
            Intercept = intercept;
        }

        public double GetY(double x)
        {
            return Slope * x + Intercept;
        }
        public double GetX(double y)
        {
            return (y - Intercept) / Slope;
        }
        public double GetAngle()
        {
            // Degrees from the x axis, in the open range −90 to 90.
            return Math.Atan(Slope) * 180 / Math.PI;
        }
    }
}
