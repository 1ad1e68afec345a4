/*
 * A mutable pair of double coordinates. Equals needs another boxed PointD and compares X, then Y,
 * with double.Equals, so two NaN coordinates count as equal, and 0.0 equals -0.0.
 */
using System;

namespace RenreVex.CodePlus

{

    /// <summary>

    /// 坐标点

    /// </summary>

    // ReSharper disable once InconsistentNaming

    public struct PointD

    {

        public PointD(double x, double y)

        {

            X = x;

            Y = y;

        }



        public double X { get; set; }



        public double Y { get; set; }



        public override bool Equals(object obj)

        {

            if (obj == null || this.GetType() != obj.GetType())

            {

                return false;

            }

            var point = (PointD)obj;

            if (X.Equals(point.X))

            {

                return Y.Equals(point.Y);

            }

            return false;

        }

    }

}
