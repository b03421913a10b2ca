namespace DO.Clustering
{
    /// <summary>
    /// A weighted feature (term) with its frequency. A value type, so that summing a copy's
    /// Count leaves the document's own count unchanged.
    /// </summary>
    public struct FeatureFreq
    {
        public int FeatureID { get; set; }
        public string Name { get; set; }
        public double Weight { get; set; }
        public int Count { get; set; }
    }
}
