using System;

namespace DO.Clustering
{
    /// <summary>
    /// A weighted feature (term). Sorting a list of features puts the heaviest Weight first.
    /// </summary>
    public class Feature : IComparable<Feature>
    {
        public int FeatureID { get; set; }
        public string Name { get; set; }
        public double Weight { get; set; }

        public int CompareTo(Feature other)
        {
            return other.Weight.CompareTo(Weight);
        }
    }
}
