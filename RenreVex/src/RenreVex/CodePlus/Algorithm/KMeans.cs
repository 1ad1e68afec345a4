/*
 * Partitions points into k groups by iterative refinement. Centroids start as randomly picked
 * input points, and each point is assigned to its nearest centroid. Each centroid then moves to
 * the mean of its group, and assignment repeats until no centroid changes. The returned list holds
 * k groups in centroid-index order. Because the start is random, repeated calls on the same input
 * can give different groups.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;


namespace RenreVex.CodePlus.Algorithm
{
    public static class KMeans
    {
        public static List<List<PointD>> Cluster(PointD[] points, int k)
        {
            if (points == null || !points.Any())
            {
                throw new ArgumentException("待聚类的 Point 数组不能为空。", nameof(points));
            }
            if (k < 2)
            {
                throw new ArgumentException("KMeans 算法的聚类的个数 ≥ 2", nameof(k));
            }

            Random random = new Random();
            // Step 1: 随机选择 K 个初始质心
            PointD[] centroids = new PointD[k];
            for (int i = 0; i < k; i++)
            {
                // Picks are independent, so one point can seed more than one centroid.
                centroids[i] = points[random.Next(points.Length)];
            }

            // Step 2: 迭代计算质心
            List<PointD>[] clusters = new List<PointD>[k];
            for (int i = 0; i < k; i++)
            {
                clusters[i] = new List<PointD>();
            }

            foreach (var point in points)
            {
                int clusterIndex = 0;
                double minDistance = System.Drawing.PointExtensions.Distance(point, centroids[0]);
                for (int i = 1; i < k; i++)
                {
                    double distance = System.Drawing.PointExtensions.Distance(point, centroids[i]);
                    // The strict comparison sends a point equidistant from several centroids to
                    // the lowest index.
                    if (distance < minDistance)
                    {
                        clusterIndex = i;
                        minDistance = distance;
                    }
                }
                clusters[clusterIndex].Add(point);
            }

            // The loop stops on the first pass where every recomputed centroid equals the previous
            // one exactly.
            bool centroidMoved = true;
            while (centroidMoved)
            {
                centroidMoved = false;

                // Step 3: 更新质心
                for (int i = 0; i < k; i++)
                {
                    var newCentroid = Centroid(clusters[i]);
                    if (!newCentroid.Equals(centroids[i]))
                    {
                        centroids[i] = newCentroid;
                        centroidMoved = true;
                    }
                }

                if (centroidMoved)
                {
                    for (int i = 0; i < k; i++)
                    {
                        // Groups are emptied and rebuilt from scratch, so each pass reflects only
                        // the current centroids.
                        clusters[i].Clear();
                    }

                    foreach (var point in points)
                    {
                        int clusterIndex = 0;
                        double minDistance = System.Drawing.PointExtensions.Distance(point, centroids[0]);
                        for (int i = 1; i < k; i++)
                        {
                            double distance = System.Drawing.PointExtensions.Distance(point, centroids[i]);
                            if (distance < minDistance)
                            {
                                clusterIndex = i;
                                minDistance = distance;
                            }
                        }
                        clusters[clusterIndex].Add(point);
                    }
                }
            }

            // Step 4: 返回最终的聚类结果（每个簇的数据点集合）
            List<List<PointD>> clusterResult = new List<List<PointD>>();
            for (int i = 0; i < k; i++)
            {
                clusterResult.Add(clusters[i]);
            }

            return clusterResult;
        }

        /// <summary>
        /// Arithmetic mean of the group; for (0,0), (2,0) and (4,6) it is (2,2).
        /// </summary>
        private static PointD Centroid(List<PointD> points)
        {
            double sumX = 0;
            double sumY = 0;
            foreach (var point in points)
            {
                sumX += point.X;
                sumY += point.Y;
            }
            double centroidX = sumX / points.Count;
            double centroidY = sumY / points.Count;
            return new PointD(centroidX, centroidY);
        }
    }
}
