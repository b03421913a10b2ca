namespace DO.Clustering
{
    /// <summary>
    /// The workflow component that runs ClusteringWorker.
    /// </summary>
    public class DocumentClusteringComponent
    {
    }
}
