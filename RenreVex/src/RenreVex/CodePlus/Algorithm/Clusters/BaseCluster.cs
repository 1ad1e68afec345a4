/*
 * Contract for clustering algorithms that split struct points into a ClusterResult.
 */
namespace RenreVex.CodePlus.Algorithm.Clusters
{
    public  abstract class BaseCluster<TPoint> where TPoint : struct
    {
        public abstract ClusterResult<TPoint> Cluster(TPoint[] points);
    }
}
