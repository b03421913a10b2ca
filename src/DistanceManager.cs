/*
 * Computes distances with a WeightedFeatureSimilarityCalculator over per-feature frequency maps,
 * at three levels: document to document, cluster to document and cluster to cluster, and term to
 * term. Document distances are stored once per pair, in an upper triangle keyed by the input's
 * enumeration order, so readers such as GetClusterDiameter look a pair up in both orientations.
 * UpdateClusterDistances pools the counts of every document under a cluster, including those under
 * child clusters found through GetDocsForCluster. It then writes fresh entries into the caller's
 * maps in place. Term distances come from transposing the document map, so that each term becomes
 * a vector over documents.
 */
namespace BLL.Clustering
{
    using DO.Clustering;

    using BLL.Relations.VectorDistances;

    using System.Collections.Generic;
    using DO.Workflows;
    using System;

   /// <summary>
    /// Manages distance calculations.
    /// </summary>
    public class DistanceManager
    {
        /// <summary>
        /// Calculates the distances between documents.
        /// </summary>
        /// <param name="distanceCalc">The distance calculator.</param>
        /// <param name="docTermFreqs">The document term frequencies.</param>
        /// <returns></returns>
        public static Dictionary<int, Dictionary<int, double>> CalculateDocumentDistances(
            WeightedFeatureSimilarityCalculator distanceCalc,
            Dictionary<int, Dictionary<int, FeatureFreq>> docTermFreqs)
        {
            // For documents enumerated as 5, 2, 9 the result is {5:{2,9}, 2:{9}, 9:{}}, which
            // holds n(n-1)/2 distances. Each pair is stored once, under whichever ID came first,
            // and the last document maps to an empty dictionary.
            Dictionary<int, Dictionary<int, double>> docDocDist = new Dictionary<int, Dictionary<int, double>>();
            List<int> docIDs = new List<int>();
            // Copying the keys into a list fixes one order, so index j > i visits each unordered
            // pair exactly once.
            docIDs.AddRange(docTermFreqs.Keys);
            for (int i = 0; i < docIDs.Count; i++)
            {
                int docID1 = docIDs[i];
                Dictionary<int, FeatureFreq> docTermFreq1 = docTermFreqs[docID1];
                Dictionary<int, double> docDocDist1 = new Dictionary<int, double>();
                for (int j = i + 1; j < docIDs.Count; j++)
                {
                    int docID2 = docIDs[j];
                    Dictionary<int, FeatureFreq> docTermFreq2 = docTermFreqs[docID2];
                    Dictionary<int, int> ignored;
                    // The term-matching output of this overload is not needed here.
                    double dist = distanceCalc.CalculateDistance(docTermFreq1, docTermFreq2, out ignored);
                    docDocDist1.Add(docID2, dist);
                }
                docDocDist.Add(docID1, docDocDist1);
            }
            return docDocDist;
        }
       
        /// <summary>
        /// Updates cluster distances after a new cluster is added.
        /// </summary>
        /// <param name="calc">Distance calculator.</param>
        /// <param name="newClusterID">The ID of the new cluster.</param>
        /// <param name="docFeatFreqs">Frequencies for each feature for each document.</param>
        /// <param name="termWeights">Weights for each term.</param>
        /// <param name="clusterDocDistances">Cluster-to-document distances.</param>
        /// <param name="clusterClusterDistances">Cluster-to-cluster distance map.</param>
        /// <param name="clusterResult">Cluster hierarchy.</param>
        /// <param name="remainingDocIDs">Document IDs of documents still to be grouped.</param>
        /// <param name="clusterTerms">Terms that contribute to each existing category cluster.</param>
        public static void UpdateClusterDistances(
            WeightedFeatureSimilarityCalculator calc, 
            int newClusterID, 
            Dictionary<int, Dictionary<int, FeatureFreq>> docFeatFreqs,
            Dictionary<int, double> termWeights,
            Dictionary<int, Dictionary<int, double>> clusterDocDistances, 
            Dictionary<int, Dictionary<int, double>> clusterClusterDistances,
            Dictionary<int, Cluster> clusterResult, 
            List<int> remainingDocIDs, 
            Dictionary<int, List<int>> clusterTerms)
        {
            // accumulate the term frequencies of the new cluster's documents
            Dictionary<int, FeatureFreq> cumulativeFreqs = new Dictionary<int, FeatureFreq>();
            // Documents come from the new cluster and all its descendants. Each doc ID must be a
            // key of docFeatFreqs, or the lookup below throws KeyNotFoundException.
            List<int> docs = GetDocsForCluster(newClusterID, clusterResult);
            foreach (int docID in docs)
            {
                Dictionary<int, FeatureFreq> docFreqs = docFeatFreqs[docID];
                foreach (int termID in docFreqs.Keys)
                {
                    if (cumulativeFreqs.ContainsKey(termID))
                    {
                        FeatureFreq ff = cumulativeFreqs[termID];
                        // FeatureFreq is a struct, so only the accumulated copy changes, not the
                        // document's own count.
                        ff.Count += docFreqs[termID].Count;
                        cumulativeFreqs[termID] = ff;
                    }
                    else
                    {
                        // The first document seen for a term supplies the whole FeatureFreq,
                        // including its weight, ID and name, and later documents only add to its
                        // Count; counts 2 and 3 for one term across two documents pool to 5.
                        cumulativeFreqs.Add(termID, docFreqs[termID]);
                    }
                }

            }
            // Have to recalculate the cluster-document distances 
            foreach (int docID in remainingDocIDs)
            {
                 // Each remaining document is compared with the pooled vector of the new cluster,
                 // using the term weights and the fixed arguments true and 0.
                 Dictionary<int, FeatureFreq> docFreqs = docFeatFreqs[docID];
 
                 Dictionary<int, int> termMatching;
                 double distance = calc.CalculateDistance(cumulativeFreqs, docFreqs, termWeights, true, 0, out termMatching);
                // Existing entries are overwritten rather than duplicated, so a second call for
                // the same cluster ID refreshes its distances. If remainingDocIDs is empty, no
                // entry for newClusterID is created.
                if (clusterDocDistances.ContainsKey(newClusterID))
                {
                    Dictionary<int, double> docDistances = clusterDocDistances[newClusterID];
                    if (docDistances.ContainsKey(docID))
                        docDistances[docID] = distance;
                    else docDistances.Add(docID, distance);
                    clusterDocDistances[newClusterID] = docDistances;
                }
                else
                {
                    Dictionary<int, double> docDistances = new Dictionary<int, double>();
                    docDistances.Add(docID, distance);
                    clusterDocDistances.Add(newClusterID, docDistances);
                }
            }
            // Every other cluster keyed in clusterTerms gets a distance to the new cluster, and
            // skipping the new cluster keeps a self-distance out of the map.
            foreach (int clusterID in clusterTerms.Keys)
            {
                if (clusterID != newClusterID)
                {
                    // The other cluster's pooled frequencies are rebuilt from its documents on
                    // each call, the same way as for the new cluster.
                    Dictionary<int, FeatureFreq> clusterFreqs = new Dictionary<int, FeatureFreq>();
                    foreach (int docID in GetDocsForCluster(clusterID, clusterResult))
                    {
                        Dictionary<int, FeatureFreq> docFreqs = docFeatFreqs[docID];
                        foreach (int termID in docFreqs.Keys)
                        {
                            if (clusterFreqs.ContainsKey(termID))
                            {
                                FeatureFreq ff = clusterFreqs[termID];
                                ff.Count += docFreqs[termID].Count;
                                clusterFreqs[termID] = ff;
                            }
                            else
                            {
                                clusterFreqs.Add(termID, docFreqs[termID]);
                            }
                        }

                    }
                    Dictionary<int, int> termMatching;
                    double distance=calc.CalculateDistance(cumulativeFreqs, clusterFreqs, termWeights, true, 0, out termMatching);


                    // The distance is stored under the existing cluster's ID, with the new cluster
                    // as the inner key. Adding cluster 12 while clusters 3 and 7 exist writes
                    // [3][12] and [7][12], so a lookup keyed first by 12 finds nothing.
                    if (clusterClusterDistances.ContainsKey(clusterID))
                    {
                        Dictionary<int, double> clusDistances = clusterClusterDistances[clusterID];
                        if (clusDistances.ContainsKey(newClusterID))
                            clusDistances[newClusterID] = distance;
                        else clusDistances.Add(newClusterID, distance);
                        clusterClusterDistances[clusterID] = clusDistances;
                    }
                    else
                    {
                        Dictionary<int, double> clusDistances = new Dictionary<int, double>();
                        clusDistances.Add(newClusterID, distance);
                        clusterClusterDistances.Add(clusterID, clusDistances);
                    }
                }
            }

        }


        /// <summary>
        /// Gets the cluster diameter.
        /// </summary>
        /// <param name="includedDocIDs">Doc IDS included in the cluster.</param>
        /// <param name="entityDistances">Calculated distances between entities.</param>
        /// <returns></returns>
        public static double GetClusterDiameter(List<int> includedDocIDs, Dictionary<int, Dictionary<int, double>> entityDistances)
        {
            // The diameter is the largest pairwise distance among the listed documents, and each
            // pair is tried as [a][b] and then as [b][a]; pairs found in neither are ignored. With
            // d(1,2)=0.4, d(1,3)=0.7 and d(2,3)=0.5 the result is 0.7. Fewer than two documents,
            // or no stored pairs, give 0.
            double diameter = 0.0;
            for (int i = 0; i < includedDocIDs.Count; i++)
            {
                int docID1 = includedDocIDs[i];
                for (int j = i + 1; j < includedDocIDs.Count; j++)
                {
                    int docID2 = includedDocIDs[j];
                    if (entityDistances.ContainsKey(docID1) && entityDistances[docID1].ContainsKey(docID2) && entityDistances[docID1][docID2] > diameter)
                        diameter = entityDistances[docID1][docID2];
                    else if (entityDistances.ContainsKey(docID2) && entityDistances[docID2].ContainsKey(docID1) && entityDistances[docID2][docID1] > diameter)
                        diameter = entityDistances[docID2][docID1];
                }
            }
            return diameter;

        }
      
        /// <summary>
        /// Gets document IDs associated with a category cluster.
        /// </summary>
        /// <param name="clusterID">The category cluster ID.</param>
        /// <param name="clusterResult">The category cluster result.</param>
        /// <returns></returns>
        private static List<int> GetDocsForCluster(int clusterID, Dictionary<int, Cluster> clusterResult)
        {
            // Throws KeyNotFoundException if this ID, or any child ID reached through recursion,
            // is not in clusterResult.
            Cluster clus = clusterResult[clusterID];
            List<int> docIDList = new List<int>();
            // The cluster's own DocIDs are copied as they are. Only documents pulled in from
            // children are de-duplicated, through a linear Contains check, so the cost grows
            // quadratically with the number of documents.
            if (clus.DocIDs != null && clus.DocIDs.Count > 0) docIDList.AddRange(clus.DocIDs);
            if (clus.ChildClusterIDs != null && clus.ChildClusterIDs.Count > 0)
            {
                foreach (int childClusterID in clus.ChildClusterIDs)
                {
                    // The recursion collects documents from the whole subtree, not only from
                    // direct children.
                    List<int> childDocIDs = GetDocsForCluster(childClusterID, clusterResult);
                    foreach (int childDocID in childDocIDs)
                    {
                        if (!docIDList.Contains(childDocID)) docIDList.Add(childDocID);
                    }
                }
            }
            return docIDList;
        }

        /// <summary>
        /// Calculates the term-term distances using Similarity calculator.
        /// </summary>
        /// <param name="distanceCalc">The similarity calculator.</param>
        /// <param name="topTermIDs">The top term IDs.</param>
        /// <param name="docTermFreqs">The document term frequencies.</param>
        /// <returns></returns>
        public static Dictionary<int, Dictionary<int, double>> CalculateTermTermDistances(
            WeightedFeatureSimilarityCalculator distanceCalc,
            List<int> topTermIDs,
            Dictionary<int, Dictionary<int, FeatureFreq>> docTermFreqs)
        {
            Dictionary<int, Dictionary<int, double>> termTermDist = new Dictionary<int, Dictionary<int, double>>();
            Dictionary<int, Dictionary<int, FeatureFreq>> termTfByDoc = new Dictionary<int, Dictionary<int, FeatureFreq>>();
            // Each top term becomes a vector over the documents that contain it: FeatureID holds
            // the document ID, and Count and Weight come from that document's entry for the term.
            // Term 7 with count 3 in doc 1 and count 1 in doc 4 becomes {1:(3), 4:(1)}. A term
            // found in no document gets an empty vector, and a repeated ID in topTermIDs makes Add
            // throw.
            foreach (int termID1 in topTermIDs)
            {
                Dictionary<int, FeatureFreq> termFreqs = new Dictionary<int, FeatureFreq>();
                foreach (int docID in docTermFreqs.Keys)
                {
                    if (docTermFreqs[docID].ContainsKey(termID1))
                    {
                        FeatureFreq tf = new FeatureFreq();

                       tf.Count = docTermFreqs[docID][termID1].Count;
                        tf.FeatureID = docID;
                        tf.Name = null;
                        tf.Weight = docTermFreqs[docID][termID1].Weight;
                        termFreqs.Add(docID, tf);
                    }
                }
                termTfByDoc.Add(termID1, termFreqs);
            }


            // This matrix is full, unlike the document one: both [a][b] and [b][a] are computed,
            // so each unordered pair costs two calculator calls, and only the diagonal is left
            // out.
            for (int i = 0; i < topTermIDs.Count; i++)
            {
                int termID1 = topTermIDs[i];
                Dictionary<int, FeatureFreq> docTermFreq1 = termTfByDoc[termID1];
                Dictionary<int, double> termTermDist1 = new Dictionary<int, double>();
                for (int j = 0; j < topTermIDs.Count; j++)
                {
                    int termID2 = topTermIDs[j];
                    if (termID1 == termID2) continue;
                    Dictionary<int, FeatureFreq> docTermFreq2 = termTfByDoc[termID2];
                    Dictionary<int, int> termMatching;
                    double dist = distanceCalc.CalculateDistance(docTermFreq1, docTermFreq2, out termMatching);
                    termTermDist1.Add(termID2, dist);
                }
                termTermDist.Add(termID1, termTermDist1);
            }
            return termTermDist;
        }
    }
}
