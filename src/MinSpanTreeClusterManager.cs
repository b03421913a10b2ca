/*
 * Groups documents into flat clusters by walking document pairs from nearest to farthest and
 * handing each document to Grow the first time it appears. Grow scores a grouping with an entropy
 * built from each cluster's (size - 1) / diameter. It places the document either by extending the
 * cluster whose score rises most or by pairing it with its closest orphan. The move is kept only
 * if the global entropy rises; otherwise the document becomes an orphan. The cluster map and
 * orphan list are shared and changed in place across calls, so arrival order shapes the result,
 * and leftover orphans end as single-document clusters.
 */
namespace BLL.Clustering
{
    using DO.Workflows;
    using DO.Clustering;
    using System.Collections.Generic;
    using System.Diagnostics;
    /// <summary>
    /// Implements hierarchical clustering using the Minimum Spanning Tree method.
    /// </summary>
    public class MinSpanTreeClusterManager
    {
        /// <summary>
        /// Builds the clusters using the MST algorithm.
        /// </summary>
        /// <param name="entityDistances">Calculated distances between entities.</param>
        /// <param name="docFeatFreqs">Frequencies per feature per document.</param>
        /// <param name="termWeights">Weights per term.</param>
        /// <returns></returns>
        public static Dictionary<int, List<int>> BuildClusters(Dictionary<int, Dictionary<int, double>> entityDistances,
            Dictionary<int, Dictionary<int, FeatureFreq>> docFeatFreqs, Dictionary<int, double> termWeights)
        {
            // totalDocs is the count used to scale entropy, and it comes from the frequency map,
            // not from entityDistances.
            int totalDocs = docFeatFreqs.Count;
            List<int> usedDocs = new List<int>();
            List<int> orphanDocs = new List<int>();
            Dictionary<int, List<int>> clusteredDocs = new Dictionary<int, List<int>>();
            // Pairs are grouped by exact distance value, so only identical doubles share a bucket;
            // sorting the keys ascending puts the nearest pairs first.
            Dictionary<double, List<string>> docPairsByDistance = IndexDocPairsByDistance(entityDistances);
            List<double> distances = new List<double>();
            distances.AddRange(docPairsByDistance.Keys);
            distances.Sort();
            foreach (double dist in distances)
            {
                List<string> idPairs = docPairsByDistance[dist];
                // Each document goes to Grow only once, at the first and shortest pair it appears
                // in, and usedDocs skips later pairs that contain it. Grow's boolean result is not
                // needed, because Grow records rejected documents in orphanDocs itself.
                foreach (string pair in idPairs)
                {
                  string[] ids =   pair.Split(new char[] { ':' });
                  int id1 = int.Parse(ids[0]);
                  int id2 = int.Parse(ids[1]);
                  if (!usedDocs.Contains(id1))
                  {
                      Grow(clusteredDocs, entityDistances, orphanDocs, totalDocs, id1);
                      usedDocs.Add(id1);
                  }
                  if (!usedDocs.Contains(id2))
                  {
                      Grow(clusteredDocs, entityDistances, orphanDocs, totalDocs, id2);
                      usedDocs.Add(id2);
                  }
              }
            }
            // Orphans become singleton clusters with consecutive new IDs. A document that appears
            // in no pair, such as the only document when there is one, ends in no cluster at all.
            if (orphanDocs.Count > 0)
            {
                foreach (int orphanDocID in orphanDocs)
                {
                    List<int> clusterDocs = new List<int>();
                    clusterDocs.Add(orphanDocID);
                    int nextID = NextClusterID(clusteredDocs);
                    clusteredDocs.Add(nextID, clusterDocs);
                }
            }
            return clusteredDocs;
        }

        /// <summary>
        /// Reverses the document distances for ordering by distance.
        /// </summary>
        /// <param name="entityDistances">Calculated distances between entities.</param>
        /// <returns></returns>
        private static Dictionary<double, List<string>> IndexDocPairsByDistance(Dictionary<int, Dictionary<int, double>> entityDistances)
        {
            Dictionary<double, List<string>> indexedDocs = new Dictionary<double, List<string>>();
            List<int> docIDs = new List<int>();
            docIDs.AddRange(entityDistances.Keys);
            // Reads entityDistances[a][b] only for a before b in key order, which matches the
            // upper triangle from DistanceManager.CalculateDocumentDistances; a map of any other
            // shape makes this lookup throw KeyNotFoundException.
            for (int i = 0; i < docIDs.Count; i++)
            {
                int docID1 = docIDs[i];
                for (int j = i + 1; j < docIDs.Count; j++)
                {
                    int docID2 = docIDs[j];
                    // The smaller ID is written first, so docs 9 and 4 give "4:9", and
                    // BuildClusters splits the key back on the colon.
                    string key = string.Format("{0}:{1}", docID1, docID2);
                    if (docID2 < docID1) key = string.Format("{0}:{1}", docID2, docID1);
                    double dist = entityDistances[docID1][docID2];
                    if (indexedDocs.ContainsKey(dist))
                    {
                        List<string> dupdocs = indexedDocs[dist];
                        dupdocs.Add(key);
                        indexedDocs[dist] = dupdocs;
                    }
                    else
                    {
                        List<string> dupdocs = new List<string>();
                        dupdocs.Add(key);
                        indexedDocs.Add(dist, dupdocs);
                    }
                }
            }
            return indexedDocs;
        }

        /// <summary>
        /// Calculates entropy.
        /// </summary>
        /// <param name="existingClusters">Existing clusters.</param>
        /// <param name="entityDistances">Calculated distances between entities.</param>
        /// <param name="totalDocs">Total document count.</param>
        /// <returns></returns>
        private static double GetEntropy(Dictionary<int, List<int>> existingClusters, Dictionary<int, Dictionary<int, double>> entityDistances, int totalDocs)
        {
            // Sums each cluster's (size - 1) / diameter, then scales the sum by the share of all
            // documents that are clustered and divides by the cluster count. Clusters of 2 docs
            // (diameter 0.5) and 3 docs (diameter 1.0), with 10 docs in total, give (2 + 2) * 5 /
            // 10 / 2 = 1.0.
            double entropy = 0.0;
            int clusteredDocCount = 0;
            foreach (int clusterID in existingClusters.Keys)
            {
                List<int> clusterDocs = existingClusters[clusterID];
                clusteredDocCount += clusterDocs.Count;
                double diameter = DistanceManager.GetClusterDiameter(existingClusters[clusterID], entityDistances);
                entropy = entropy + GetClusterEntropy(clusterDocs.Count, diameter);
            }
            // With no clusters this is 0 / 0, which is NaN for doubles. Every comparison with NaN
            // is false, so Grow always keeps the first cluster it forms.
            entropy = entropy * clusteredDocCount / totalDocs / existingClusters.Count;
            return entropy;
        }

        /// <summary>
        /// A cluster's share of the entropy: (size - 1) / diameter. A cluster of identical
        /// documents (diameter 0) scores 0, so that its infinity does not outweigh every change.
        /// </summary>
        private static double GetClusterEntropy(int docCount, double diameter)
        {
            return diameter > 0 ? (docCount - 1) / diameter : 0;
        }

        /// <summary>
        /// Grows the MST cluster set with a new document using the entropy method to test if it
        /// should be included in existing clusters or a new cluster or be left out.
        /// </summary>
        /// <param name="existingClusters">Existing clusters build by this MST clustering manager.</param>
        /// <param name="entityDistances">Calculated distances between entities.</param>
        /// <param name="orphanDocIDs">Documents not included in any cluster.</param>
        /// <param name="totalDocCount">Count of total documents.</param>
        /// <param name="newDocID">The document ID to test.</param>
        /// <returns></returns>
        private static bool Grow(Dictionary<int, List<int>> existingClusters, Dictionary<int, Dictionary<int, double>> entityDistances, List<int> orphanDocIDs, int totalDocCount, int newDocID)
        {
            // Baseline for the final accept-or-revert test on the whole grouping.
            double oldEntropy = GetEntropy(existingClusters, entityDistances, totalDocCount);
            double newClusterEntropy = 0.0;
            int orphanDocID = 0;
            // Scores a pairing of the new document with each orphan as 1 / distance and keeps the
            // closest orphan. A zero or unstored distance gives a diameter of 0 and a score of
            // positive infinity, which beats any expansion. With no orphans, newClusterEntropy
            // stays 0 and the pairing branch cannot be chosen.
            foreach (int unclusteredID in orphanDocIDs)
            {
                List<int> tmpTestDocs = new List<int>();
                tmpTestDocs.Add(unclusteredID);
                tmpTestDocs.Add(newDocID);
                double expansionDiameter = DistanceManager.GetClusterDiameter(tmpTestDocs, entityDistances);
                double orphanEntropy = (1.0 / expansionDiameter);
                if (orphanEntropy > newClusterEntropy)
                {
                    newClusterEntropy = orphanEntropy;
                    orphanDocID = unclusteredID;
                }
            }
            double expandEntropy = 0.0;
            int expandID = 0;
            // For each cluster, measures how much its own (size - 1) / diameter rises when the
            // document is added, and records only a rise above 0. A 2-doc cluster with diameter
            // 0.5 scores 2; if the new doc raises the diameter to 0.8 the cluster scores 2.5, a
            // change of 0.5.
            foreach (int clusterID in existingClusters.Keys)
            {
                List<int> clusterDocs = new List<int>();
                // The rise is measured on a copy, so the stored cluster list is untouched while
                // testing.
                clusterDocs.AddRange(existingClusters[clusterID]);
                double beforeDiameter = DistanceManager.GetClusterDiameter(clusterDocs, entityDistances);
                double entropyBefore = GetClusterEntropy(clusterDocs.Count, beforeDiameter);
                clusterDocs.Add(newDocID);
                Debug.Assert(!existingClusters[clusterID].Contains(newDocID));
                double afterDiameter = DistanceManager.GetClusterDiameter(clusterDocs, entityDistances);
                double entropyAfter = GetClusterEntropy(clusterDocs.Count, afterDiameter);
                double change = entropyAfter - entropyBefore;
                if (change > expandEntropy)
                {
                    expandEntropy = change;
                    expandID = clusterID;
                }
            }

            // When a positive expansion gain exactly equals a positive pairing score, neither
            // branch matches, and the final else makes the document an orphan.
            if (expandEntropy > 0 && expandEntropy > newClusterEntropy)
            {
                if (!existingClusters.ContainsKey(expandID))
                {
                    orphanDocIDs.Add(newDocID);
                    return false;
                }
                else
                {
                    // This is the list stored in existingClusters, so Add changes the cluster in
                    // place. Remove below undoes it when the global entropy does not strictly
                    // rise.
                    List<int> expClusterDocs = existingClusters[expandID];
                    expClusterDocs.Add(newDocID);
                    existingClusters[expandID] = expClusterDocs;
                    double newEntropy = GetEntropy(existingClusters, entityDistances, totalDocCount);
                    if (newEntropy <= oldEntropy)
                    {
                        expClusterDocs.Remove(newDocID);
                        existingClusters[expandID] = expClusterDocs;
                        orphanDocIDs.Add(newDocID);
                        return false;
                    }
                    return true;
                }
            }
            else if (newClusterEntropy > 0 && newClusterEntropy > expandEntropy)
            {
                if (!orphanDocIDs.Contains(orphanDocID))
                {
                    orphanDocIDs.Add(newDocID);
                    return false;
                }
                else
                {
                    // The trial pair cluster gets a fresh ID and is dropped again if the global
                    // entropy does not strictly rise. On success the partner leaves the orphan
                    // list, and the new document is never added to it.
                    int newClusterID = NextClusterID(existingClusters);
                    List<int> clusterDocs = new List<int>();
                    clusterDocs.Add(orphanDocID);
                    clusterDocs.Add(newDocID);
                    existingClusters.Add(newClusterID, clusterDocs);

                    double newEntropy = GetEntropy(existingClusters, entityDistances, totalDocCount);
                    if (newEntropy <= oldEntropy)
                    {
                        existingClusters.Remove(newClusterID);
                        orphanDocIDs.Add(newDocID);
                        return false;
                    }
                    else
                    {
                        orphanDocIDs.Remove(orphanDocID);
                        return true;
                    }
                }
            }
            else
            {
                orphanDocIDs.Add(newDocID);
                return false;
            }
        }

        /// <summary>
        /// Gets the next available cluster ID.
        /// </summary>
        /// <param name="clusteredDocs">Existing clusters.</param>
        /// <returns></returns>
        private static int NextClusterID(Dictionary<int, List<int>> clusteredDocs)
        {
            // Starting from 0 makes the first ID 1 and ignores negative keys; keys {1, 3} give 4.
            int maxId = 0;
            foreach (int id in clusteredDocs.Keys)
            {
                if (id > maxId) maxId = id;
            }
            return ++maxId;
        }
    }
}
