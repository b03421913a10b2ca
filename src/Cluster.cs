using System.Collections.Generic;

namespace DO.Clustering
{
    /// <summary>
    /// A node of the cluster hierarchy: its own documents, its child clusters and the distance
    /// at which it was formed.
    /// </summary>
    public class Cluster
    {
        public int ClusterID { get; set; }
        public List<int> DocIDs { get; set; }
        public List<int> ChildClusterIDs { get; set; }
        public double Distance { get; set; }
        public Dictionary<int, double> SupportiveTermWeights { get; set; }
    }
}
