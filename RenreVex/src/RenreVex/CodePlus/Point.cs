/*
 * An immutable generic coordinate pair. Equals treats two points as equal only when their exact
 * runtime types match and both coordinates compare equal. GetHashCode mixes both coordinates, so
 * equal points share a hash.
 */
using System;

namespace RenreVex.CodePlus

{

    /// <summary>

    /// 坐标点

    /// </summary>

    public class Point<T> where T : struct, IComparable, IFormattable, IConvertible

    {

        public T X { get; }

        public T Y { get; }

        public Point(T x, T y)

        {

            this.X = x;

            this.Y = y;

        }

        public override bool Equals(object obj)

        {

            if (obj == null || this.GetType() != obj.GetType())

            {

                return false;

            }

            var point = (Point<T>)obj;

            if (this.X.Equals(point.X))

            {

                return this.Y.Equals(point.Y);

            }

            return false;

        }

        public override int GetHashCode()

        {

            // 17 * 31 folds to the constant 527, so the hash is (527 + hash(X)) * 31 + hash(Y).
            return (unchecked(17 * 31) + X.GetHashCode()) * 31 + Y.GetHashCode();

        }

    }

}
