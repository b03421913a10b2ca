/*
 * Holds the stored result of one clustering task, keyed by integer ids. Document titles are keyed
 * by document id. Document ids are grouped by cluster id, and each cluster has a diameter and a
 * label. Pairwise document and term distances, per-document term frequencies, and term weights and
 * phrases are keyed by term id. The constructor assigns each argument by reference to the property
 * of the same name. ComponentID and JobTicket go to ResultBase, which exposes them read-only.
 */
using System;
using System.Collections.Generic;

namespace DO.Clustering
{
    using DO.Workflows;

    /// <summary>
    /// The result of a clustering task. The constructor's parameters carry the names of the
    /// properties, so a JSON serialiser builds it back through them.
    /// </summary>
    public class DocumentClusteringOutput : ResultBase
    {
        public DocumentClusteringOutput(Guid componentID, Guid jobTicket, string taskName,
            Dictionary<int, string> docTitles,
            Dictionary<int, List<int>> clusteredDocs,
            Dictionary<int, double> clusterDiameters,
            Dictionary<int, Dictionary<int, double>> docDocDistances,
            Dictionary<int, string> clusterLabels,
            Dictionary<int, Dictionary<int, int>> docTermFreqs,
            Dictionary<int, double> termWeights,
            Dictionary<int, string> allTerms,
            Dictionary<int, Dictionary<int, double>> termTermDistances)
            : base(componentID, jobTicket)
        {
            TaskName = taskName;
            DocTitles = docTitles;
            ClusteredDocs = clusteredDocs;
            ClusterDiameters = clusterDiameters;
            DocDocDistances = docDocDistances;
            ClusterLabels = clusterLabels;
            DocTermFreqs = docTermFreqs;
            TermWeights = termWeights;
            AllTerms = allTerms;
            TermTermDistances = termTermDistances;
        }

        public string TaskName { get; set; }
        /// <summary>
        /// Can hold documents that are in no cluster. In the sample, document 13 has a title here
        /// but appears in no ClusteredDocs list.
        /// </summary>
        public Dictionary<int, string> DocTitles { get; set; }
        public Dictionary<int, List<int>> ClusteredDocs { get; set; }
        public Dictionary<int, double> ClusterDiameters { get; set; }
        public Dictionary<int, Dictionary<int, double>> DocDocDistances { get; set; }
        public Dictionary<int, string> ClusterLabels { get; set; }
        public Dictionary<int, Dictionary<int, int>> DocTermFreqs { get; set; }
        /// <summary>
        /// The tests expect TermWeights to have exactly the same term ids as AllTerms.
        /// </summary>
        public Dictionary<int, double> TermWeights { get; set; }
        public Dictionary<int, string> AllTerms { get; set; }
        public Dictionary<int, Dictionary<int, double>> TermTermDistances { get; set; }
    }
}
