/*
 * Holds a clustering outcome: the grouped points plus any points set aside as noise.
 */
using System.Linq;

namespace RenreVex.CodePlus.Algorithm.Clusters
{
    public class ClusterResult<TPoint> where TPoint : struct
    {
        public ClusterResult() { }

        /// <summary>
        /// Passing no noise array stores null in place of the empty default; HasNoisyPoint treats
        /// null like an empty array.
        /// </summary>
        public ClusterResult(TPoint[][] pointGroup, TPoint[] noisyPoints = null)
        {
            PointGroup = pointGroup;
            NoisyPoints = noisyPoints;
        }

        public bool HasNoisyPoint
        {
            get
            {
                TPoint[] noisyPoints = NoisyPoints;
                return noisyPoints != null && noisyPoints.Any();
            }
        }

        public TPoint[][] PointGroup { get; internal set; }

        public TPoint[] NoisyPoints { get; internal set; } = new TPoint[0];
    }
}
