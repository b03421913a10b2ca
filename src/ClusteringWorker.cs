/*
 * Runs one document-clustering job end to end. It reads document IDs and titles through a SQL
 * query, loads per-document term frequencies for those IDs, weights the terms by TF-IDF, computes
 * pairwise document distances, groups the documents with the minimum-spanning-tree manager and
 * saves the assembled output. _Terms, _TermWeights and _DocFeatFreqs are filled by the early steps
 * and read by every later one (weighting, distances, labels, term-term distances), so the steps
 * must keep this order. Progress, completion and failure are reported through the three worker
 * events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BLL.Workflows;
using DO.Workflows;
using DO.Clustering;
using BLL.Relations.VectorDistances;
using DAL.Clustering;

namespace BLL.Clustering
{
    public class ClusteringWorker : WorkerBase
    {
        /// <summary>
        /// The setter casts to DocumentClusteringInstruction, so assigning any other instruction
        /// type throws InvalidCastException at assignment rather than later in StartWork.
        /// </summary>
        public override InstructionBase Instruction { get { return _Instruction; } set { _Instruction = (DocumentClusteringInstruction)value; } }

        /// <summary>
        /// Returns null until StartWork has created the output object.
        /// </summary>
        public override ResultBase Output { get { return _Output; } }

        public override Type ComponentType
        {
            get { return typeof(DocumentClusteringComponent); }
        }

        public override Type InstructionType
        {
            get { return typeof(DocumentClusteringInstruction); }
        }

        private DocumentClusteringInstruction _Instruction;
        private Dictionary<int, string> _Terms;
        private Dictionary<int, Dictionary<int, FeatureFreq>> _DocFeatFreqs;
        private Dictionary<int, double> _TermWeights;
        private Dictionary<int, Dictionary<int, double>> _DocDocDistances;
        private DocumentClusteringOutput _Output;
        public override event WorkerFinished WorkerFinishedEvent;
        public override event WorkerHasError WorkerErredEvent;
        public override event WorkerStatusChanged WorkerStatusChangedEvent;

        /// <summary>
        /// Everything runs inside one try block, so any exception is reported through
        /// WorkerErredEvent instead of escaping. That includes the one thrown when no term
        /// frequencies come back. WorkerFinishedEvent fires only after every step, the save
        /// included, has completed. Each event is raised only when it has subscribers.
        /// </summary>
        protected override void StartWork()
        {
            try
            {
                // Passed by ref into GetDocTermFreqs, which supplies the term ID map that
                // weighting, labels and AllTerms use afterwards.
                _Terms = new Dictionary<int, string>();
                if (WorkerStatusChangedEvent != null) WorkerStatusChangedEvent(JobTicket, this.GetType(), Instruction, WorkflowName, ComponentName, "Retrieving doc IDs...", 0);
                Dictionary<int, string> docIDtitles = ClusteringDALC.GetDocIDTitlesFromSQL(_Instruction.ConnStr, _Instruction.SQL, _Instruction.DocIDFieldFromSQL, _Instruction.DocTitleFieldFromSQL);
                List<int> docIDs = new List<int>();
                // Only the keys of the query result restrict the term load; the titles go straight
                // into the output.
                docIDs.AddRange(docIDtitles.Keys);
                if (WorkerStatusChangedEvent != null) WorkerStatusChangedEvent(JobTicket, this.GetType(), Instruction, WorkflowName, ComponentName, "Get indexed terms from DB...", 5);
                Dictionary<int, Dictionary<int, int>> docTermFreqs = ClusteringDALC.GetDocTermFreqs(_Instruction.ConnStr,
                    _Instruction.TermDB, _Instruction.TermTable,
                    _Instruction.TermIDFieldInTermTable,
                    _Instruction.PhraseFieldInTermTable,
                    _Instruction.MappingTable,
                    _Instruction.DocIDFieldInMappingTable,
                    _Instruction.TermIDFieldInMappingTable,
                    _Instruction.TermFreqFieldInMappingTable, docIDs, ref _Terms);

                // Every slot starts as an empty dictionary, so any slot not assigned below still
                // holds an empty collection rather than null.
                _Output = new DocumentClusteringOutput(Instruction.ComponentID, JobTicket, _Instruction.TaskName,
                    new Dictionary<int, string>(), new Dictionary<int, List<int>>(),
                    new Dictionary<int, double>(),
                    new Dictionary<int, Dictionary<int, double>>(),
                    new Dictionary<int, string>(),
                    new Dictionary<int, Dictionary<int, int>>(),
                    new Dictionary<int, double>(),
                    new Dictionary<int, string>(),
                    new Dictionary<int, Dictionary<int, double>>()
                    );
                _Output.DocTitles = docIDtitles;
                _Output.DocTermFreqs = docTermFreqs;
                // An empty frequency map throws, so nothing is weighted, clustered or saved. The
                // failure reaches subscribers only through WorkerErredEvent.
                if (docTermFreqs.Count > 0)
                {
                    if (WorkerStatusChangedEvent != null) WorkerStatusChangedEvent(JobTicket, this.GetType(), Instruction, WorkflowName, ComponentName, "Calculating term weights...", 40);
                    _TermWeights = TermWeightManager.GetTfidfScores(docTermFreqs, _Terms);
                    _DocFeatFreqs = TermWeightManager.BuildFeatureFrequencies(docTermFreqs, _TermWeights);

                    // One calculator instance serves both the document-document and the term-term
                    // distance calculations.
                    WeightedFeatureSimilarityCalculator calc = new WeightedFeatureSimilarityCalculator();

                    if (WorkerStatusChangedEvent != null) WorkerStatusChangedEvent(JobTicket, this.GetType(), Instruction, WorkflowName, ComponentName, "Calculating document distances...", 60);
                    _DocDocDistances = DistanceManager.CalculateDocumentDistances(calc, _DocFeatFreqs);
                    if (WorkerStatusChangedEvent != null) WorkerStatusChangedEvent(JobTicket, this.GetType(), Instruction, WorkflowName, ComponentName, "Clustering documents...", 80);
                    Dictionary<int, List<int>> clusteredDocs = MinSpanTreeClusterManager.BuildClusters(_DocDocDistances, _DocFeatFreqs, _TermWeights);
                    _Output.ClusteredDocs = clusteredDocs;
                    Dictionary<int, double> clusterDiameters = new Dictionary<int, double>();
                    Dictionary<int, string> clusterLabels = new Dictionary<int, string>();
                    // Each cluster's diameter is taken from the same distance table the clusters
                    // were built from. Its label comes from the raw term frequencies rather than
                    // the TF-IDF weights.
                    foreach (int clusterID in clusteredDocs.Keys)
                    {
                        double diameter = DistanceManager.GetClusterDiameter(clusteredDocs[clusterID], _DocDocDistances);
                        clusterDiameters.Add(clusterID, diameter);
                        string clusterLabel = ClusterLabelManager.GetClusterLabel(clusteredDocs[clusterID], docTermFreqs, _Terms);
                        clusterLabels.Add(clusterID, clusterLabel);
                    }
                    _Output.ClusterDiameters = clusterDiameters;
                    _Output.ClusterLabels = clusterLabels;
                    _Output.AllTerms = _Terms;
                    _Output.TermWeights = _TermWeights;
                    _Output.DocDocDistances = _DocDocDistances;

                    // Term-term distances cover only the terms GetTopTerms picks from the weights
                    // with a count of 10, not the whole vocabulary.
                    List<int> topTerms = TermWeightManager.GetTopTerms(_TermWeights, 10);
                    _Output.TermTermDistances = DistanceManager.CalculateTermTermDistances(calc, topTerms, _DocFeatFreqs);

                    if (WorkerStatusChangedEvent != null) WorkerStatusChangedEvent(JobTicket, this.GetType(), Instruction, WorkflowName, ComponentName, "Saving clustering output...", 90);
                    // The save comes before the finished event, so a save failure is reported as
                    // an error even though the output object is complete.
                    ClusteringDALC.SaveClusteringOutput(_Output, _Instruction.ConnStr,
                        _Instruction.OutputDB, _Instruction.ResultTable, _Instruction.TaskNameField, _Instruction.DataField);
                }
                else
                {
                    throw new Exception("Unable to get project abstracts");
                }
                if (WorkerFinishedEvent != null) WorkerFinishedEvent(JobTicket, this.GetType(), Instruction, Output);
            }
            catch (Exception ex)
            {
                // ex.ToString() passes the full exception text, stack trace included, to
                // subscribers.
                if (WorkerErredEvent != null) WorkerErredEvent(JobTicket, this.GetType(), Instruction, ex.ToString(), true);
            }
        }
    }
}
