/*
 * Density-based clustering of integer points that returns one label per input index: 0 marks
 * noise, and 1, 2 and so on mark clusters in the order they are found. Cluster seeds a cluster at
 * each unvisited point with at least minPts neighbors. ExpandCluster grows that cluster through
 * the shared labels array, calling GetNeighbors for each point it reaches.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace RenreVex.CodePlus.Algorithm
{
    public class DBScan
    {
        public static int[] Cluster(Point[] points, int minPts, int eps)
        {
            int n = points.Length;
            int[] labels = new int[n];
            int clusterId = 0;

            for (int i = 0; i < n; i++)
            {
                // -1 means unvisited; every entry is later replaced by 0 or a cluster id.
                labels[i] = -1; // 初始化点为未访问
            }

            for (int i = 0; i < n; i++)
            {
                Point p = points[i];
                if (labels[i] == -1) // 如果该点未被访问过
                {
                    List<Point> neighbors = GetNeighbors(points, p, eps);

                    if (neighbors.Count < minPts) // 如果邻域内点的数量小于最小值，则为噪声点
                    {
                        labels[i] = 0; // 标记为噪声点
                    }
                    else // 否则，开始扩展簇
                    {
                        clusterId++; // 创建新的簇
                        labels[i] = clusterId; // 标记该点属于当前簇
                        ExpandCluster(points, labels, p, neighbors, clusterId, eps, minPts);
                    }
                }
            }

            return labels;
        }

        public static void ExpandCluster(Point[] points, int[] labels, Point p, List<Point> neighbors, int clusterId, int eps, int minPts)
        {
            // Count is read again on each pass, so neighbors appended below are visited in the
            // same loop and the cluster grows outward.
            for (int i = 0; i < neighbors.Count; i++)
            {
                Point q = neighbors[i];
                // Points are mapped back to indices by value, and IndexOf returns the first equal
                // point; the inner loop below copies the label to later duplicates that are still
                // unvisited or noise.
                int index = Array.IndexOf(points, q);

                if (labels[index] == -1)
                {
                    labels[index] = clusterId; // 将未访问过的邻居点标记为当前簇

                    List<Point> newNeighbors = GetNeighbors(points, q, eps);
                    // Only a point with at least minPts neighbors extends the frontier; other
                    // points join as border points.
                    if (newNeighbors.Count >= minPts)
                    {
                        neighbors.AddRange(newNeighbors); // 将新的邻居点加入到扩展的邻域列表中
                    }
                }
                else if (labels[index] == 0)
                {
                    // A point first marked as noise is reachable from a dense point here, so it
                    // joins as a border point without extending the cluster.
                    labels[index] = clusterId; // 将噪声点标记为当前簇
                }

                for (int j = index + 1; j < points.Length; j++)
                {
                    if (points[j] == q && labels[j] <= 0)
                    {
                        labels[j] = labels[index];
                    }
                }
            }
        }

        public static List<Point> GetNeighbors(Point[] points, Point p, int eps)
        {
            List<Point> neighbors = new List<Point>();
            for (int i = 0; i < points.Length; i++)
            {
                Point q = points[i];
                if (p.IsNeighborPoint(q, eps))
                {
                    neighbors.Add(q);
                }
            }
            return neighbors;
        }

        public static double Distance(Point p, Point q)
        {
            int distX = p.X - q.X;
            int distY = p.Y - q.Y;
            // Euclidean distance; the squares are computed in int before the square root.
            return Math.Sqrt(distX * distX + distY * distY);
        }
    }
}
