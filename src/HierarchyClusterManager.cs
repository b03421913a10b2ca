/*
 * Groups documents bottom-up into a cluster hierarchy from a table of pairwise document distances.
 * BuildClusters repeatedly calls Grow, which scans three kinds of candidate pair (two unclustered
 * documents, a document and a root cluster, two root clusters) and hands the closest one to the
 * matching Merge method. Each merge creates a Cluster with the next free ID and records its term
 * union in clusterTerms. It then has DistanceManager refresh the cluster distance tables and
 * updates the remaining-document and root lists that the next Grow scans. Documents never merged
 * become one-document clusters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DO.Clustering;
using BLL.Relations.VectorDistances;

namespace BLL.Clustering
{
    /// <summary>
    /// Holds no fields; every call works only on collections it creates or receives.
    /// </summary>
    public class HierarchyClusterManager
    {
        /// <summary>
        /// Returns every cluster created, intermediate levels included, keyed by cluster ID. DocIDs
        /// holds only the documents attached at that node. A parent of two clusters therefore maps
        /// to an empty list, and a parent of a document and a cluster maps to that one document.
        /// Children, distances and term weights are not returned. Only documents that are keys of
        /// entityDistances take part, and an empty table gives an empty result.
        /// </summary>
        public static Dictionary<int, List<int>> BuildClusters(
            Dictionary<int, Dictionary<int, double>> entityDistances,
            Dictionary<int, Dictionary<int, FeatureFreq>> docFeatFreqs,
            Dictionary<int, double> termWeights)
        {
            List<int> remainingDocIDs = new List<int>();
            List<int> rootClusterIDs = new List<int>();
            remainingDocIDs.AddRange(entityDistances.Keys);
            Dictionary<int, List<int>> clusterTerms = new Dictionary<int, List<int>>();//cluster ID - term ID

            Dictionary<int, Cluster> clusterResult = new Dictionary<int, Cluster>();//cluster info
            Dictionary<int, Dictionary<int, double>> clusterDocDistances = new Dictionary<int, Dictionary<int, double>>();//cluster-doc distance
            Dictionary<int, Dictionary<int, double>> clusterClusterDistances = new Dictionary<int, Dictionary<int, double>>();//between-cluster distance

            int i = 0;
            WeightedFeatureSimilarityCalculator calc = new WeightedFeatureSimilarityCalculator();
            // Runs until every document is clustered and the roots are joined into one. With a
            // single input document no pair exists, so after two rounds the limit below ends the
            // loop.
            while (remainingDocIDs.Count > 0 || rootClusterIDs.Count > 1)
            {
                Grow(calc, remainingDocIDs, entityDistances, docFeatFreqs, termWeights, clusterDocDistances, clusterClusterDistances, rootClusterIDs, clusterTerms, clusterResult);
                i++;
                // Each round merges at most one pair and n documents need n - 1 merges, so a
                // limit of one round per document stops only a loop that finds nothing to join;
                // its leftover documents fall through to the singletons below.
                if (i > entityDistances.Count) break;
            }

            // Each leftover document gets its own cluster with Distance 0 and no supportive terms,
            // numbered after the highest existing ID.
            foreach (int docID in remainingDocIDs)
            {
                int nextClusterID = NextClusterID(clusterResult);
                Cluster c = new Cluster();
                c.ChildClusterIDs = new List<int>();
                c.ClusterID = nextClusterID;
                c.Distance = 0;
                c.DocIDs = new List<int>();
                c.DocIDs.Add(docID);
                c.SupportiveTermWeights = new Dictionary<int, double>();
                clusterResult.Add(nextClusterID, c);
            }

            Dictionary<int, List<int>> clusters = new Dictionary<int, List<int>>();
            foreach (int clusterID in clusterResult.Keys)
            {
                // Each entry reuses the cluster's own DocIDs list rather than a copy.
                clusters.Add(clusterID, clusterResult[clusterID].DocIDs);
            }
            return clusters;
        }

        /// <summary>
        /// Finds the single closest candidate pair and merges it. Scans run document pairs first,
        /// then document-cluster pairs, then cluster pairs, each accepting only a strictly smaller
        /// distance. On a tie the pair found earliest wins, so document pairs beat clusters at
        /// equal distance.
        /// </summary>
        private static void Grow(WeightedFeatureSimilarityCalculator calc, List<int> remainingDocIDs,
            Dictionary<int, Dictionary<int, double>> entityDistances,
            Dictionary<int, Dictionary<int, FeatureFreq>> docFeatFreqs,
            Dictionary<int, double> termWeights,
            Dictionary<int, Dictionary<int, double>> clusterDocDistances,
            Dictionary<int, Dictionary<int, double>> clusterClusterDistances,
            List<int> rootClusterIDs,
            Dictionary<int, List<int>> clusterTerms,
            Dictionary<int, Cluster> clusterResult)
        {
            double minDistance = double.PositiveInfinity;
            // An ID of 0 doubles as the "no pair found" marker checked before merging.
            int cluster1ID = 0;
            int cluster2ID = 0;
            bool isCluster1 = false;
            bool isCluster2 = false;

            //for merging documents
            foreach (int docID1 in remainingDocIDs)
            {
                foreach (int docID2 in remainingDocIDs)
                {
                    if (docID1 == docID2) continue;
                    // A pair with no stored distance in either direction counts as 1. So any two
                    // remaining documents always yield a finite candidate, and a merge still
                    // happens when the table is sparse.
                    double distance = 1;
                    if (entityDistances.ContainsKey(docID1) && entityDistances[docID1].ContainsKey(docID2))
                    {
                        distance = entityDistances[docID1][docID2];
                    }
                    // When both directions are stored, this lookup overwrites the first, so
                    // entityDistances[docID2][docID1] is the value used; each unordered pair is
                    // visited twice with roles swapped.
                    if (entityDistances.ContainsKey(docID2) && entityDistances[docID2].ContainsKey(docID1))
                    {
                        distance = entityDistances[docID2][docID1];
                    }
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        cluster1ID = docID1;
                        cluster2ID = docID2;
                        isCluster1 = false;
                        isCluster2 = false;
                    }
                }
            }

            //for merging docs to clusters
            foreach (int docID in remainingDocIDs)
            {
                // Only clusters in rootClusterIDs are candidates. Clusters already absorbed into a
                // parent are ignored even though their distance entries remain.
                foreach (int clusterID in rootClusterIDs)
                {
                    // Unlike document pairs, a document-cluster pair with no stored distance is
                    // skipped rather than given a default.
                    if (clusterDocDistances.ContainsKey(clusterID) && clusterDocDistances[clusterID].ContainsKey(docID))
                    {
                        double distance = clusterDocDistances[clusterID][docID];
                        if (distance < minDistance)
                        {
                            minDistance = distance;
                            cluster1ID = docID;
                            isCluster1 = false;
                            cluster2ID = clusterID;
                            isCluster2 = true;
                        }
                    }
                }
            }

            //for merging clusters
            foreach (int clusterID1 in rootClusterIDs)
            {
                foreach (int clusterID2 in rootClusterIDs)
                {
                    if (clusterID1 == clusterID2) continue;
                    // The [clusterID1][clusterID2] entry is preferred, and the reverse entry is
                    // read only when it is missing, so cluster distances may be stored in one
                    // direction only.
                    if (clusterClusterDistances.ContainsKey(clusterID1) && clusterClusterDistances[clusterID1].ContainsKey(clusterID2))
                    {
                        double distance = clusterClusterDistances[clusterID1][clusterID2];
                        if (distance < minDistance)
                        {
                            minDistance = distance;
                            cluster1ID = clusterID1;
                            isCluster1 = true;
                            cluster2ID = clusterID2;
                            isCluster2 = true;
                        }
                    }
                    else
                    {
                        if (clusterClusterDistances.ContainsKey(clusterID2) && clusterClusterDistances[clusterID2].ContainsKey(clusterID1))
                        {
                            double distance = clusterClusterDistances[clusterID2][clusterID1];
                            if (distance < minDistance)
                            {
                                minDistance = distance;
                                cluster1ID = clusterID1;
                                isCluster1 = true;
                                cluster2ID = clusterID2;
                                isCluster2 = true;
                            }
                        }
                    }
                }
            }

            // Needs a finite distance and positive IDs, so a document whose ID is 0 or below is
            // never merged and ends up as a singleton.
            if (minDistance < double.PositiveInfinity && cluster1ID > 0 && cluster2ID > 0)
            {
                if (isCluster1 && isCluster2)
                {
                    MergeClusterPair(calc, cluster1ID, cluster2ID, minDistance, docFeatFreqs, termWeights, clusterDocDistances, clusterClusterDistances, remainingDocIDs, rootClusterIDs, clusterResult, clusterTerms);
                }
                else if ((!isCluster1) && (!isCluster2))
                {
                    MergeDocPair(calc, cluster1ID, cluster2ID, minDistance, docFeatFreqs, termWeights, clusterDocDistances, clusterClusterDistances, remainingDocIDs, clusterTerms, clusterResult, rootClusterIDs);
                }
                else if ((isCluster1) && (!isCluster2))
                {
                    MergeDocAndCluster(calc, cluster2ID, cluster1ID, minDistance, docFeatFreqs, termWeights, clusterDocDistances, clusterClusterDistances, remainingDocIDs, clusterTerms, clusterResult, rootClusterIDs);
                }
                else
                {
                    // A document-cluster match leaves the document in cluster1ID and the cluster
                    // in cluster2ID, the argument order MergeDocAndCluster expects.
                    MergeDocAndCluster(calc, cluster1ID, cluster2ID, minDistance, docFeatFreqs, termWeights, clusterDocDistances, clusterClusterDistances, remainingDocIDs, clusterTerms, clusterResult, rootClusterIDs);
                }
            }
        }

        /// <summary>
        /// Joins two unclustered documents into a new root cluster. Both IDs must be keys of
        /// docFeatFreqs, otherwise the lookups throw KeyNotFoundException. The merge distance is
        /// stored halved: a pair at 0.8 gets Distance 0.4.
        /// </summary>
        private static void MergeDocPair(WeightedFeatureSimilarityCalculator calc, int docID1, int docID2, double distance,
            Dictionary<int, Dictionary<int, FeatureFreq>> docFeatFreqs,
            Dictionary<int, double> termWeights,
            Dictionary<int, Dictionary<int, double>> clusterDocDistances,
            Dictionary<int, Dictionary<int, double>> clusterClusterDistances,
            List<int> remainingDocIDs,
            Dictionary<int, List<int>> clusterTerms,
            Dictionary<int, Cluster> clusterResult,
            List<int> rootClusterIDs)
        {
            remainingDocIDs.Remove(docID1);
            remainingDocIDs.Remove(docID2);
            int nextClusterID = NextClusterID(clusterResult);
            // The term union keeps doc1's terms first, then appends doc2's unseen ones;
            // List.Contains makes this quadratic in the number of terms.
            List<int> terms = new List<int>();
            Dictionary<int, FeatureFreq> termFreqs = docFeatFreqs[docID1];
            terms.AddRange(termFreqs.Keys);
            Dictionary<int, FeatureFreq> termFreqs2 = docFeatFreqs[docID2];
            foreach (int termID in termFreqs2.Keys)
            {
                if (!terms.Contains(termID))
                {
                    terms.Add(termID);
                }
            }
            clusterTerms.Add(nextClusterID, terms);
            distance /= 2;
            Cluster c = new Cluster();
            c.ClusterID = nextClusterID;
            c.DocIDs = new List<int>();
            c.DocIDs.Add(docID1);
            c.DocIDs.Add(docID2);
            c.Distance = distance;
            c.SupportiveTermWeights = new Dictionary<int, double>();
            // Only terms present in both documents get a supportive weight: Weight times Count
            // from each side, summed. Weight 0.5 with count 2 plus weight 0.5 with count 4 gives 1
            // + 2 = 3.
            foreach (int termID in terms)
            {
                if (termFreqs.ContainsKey(termID) && termFreqs2.ContainsKey(termID))
                {
                    double weight = (termFreqs[termID].Weight * termFreqs[termID].Count) + (termFreqs2[termID].Count * termFreqs2[termID].Weight);
                    c.SupportiveTermWeights.Add(termID, weight);
                }
            }
            // The new cluster is in clusterResult and clusterTerms before UpdateClusterDistances
            // receives those dictionaries.
            clusterResult.Add(nextClusterID, c);
            DistanceManager.UpdateClusterDistances(calc, nextClusterID, docFeatFreqs, termWeights, clusterDocDistances, clusterClusterDistances, clusterResult, remainingDocIDs, clusterTerms);
            if (!rootClusterIDs.Contains(nextClusterID)) rootClusterIDs.Add(nextClusterID);
        }

        /// <summary>
        /// Joins two root clusters under a new parent that holds no documents directly, only the
        /// two child IDs. Both IDs need clusterTerms entries, which every earlier merge creates.
        /// remainingDocIDs is not changed, only passed on to the distance update.
        /// </summary>
        private static void MergeClusterPair(WeightedFeatureSimilarityCalculator calc, int clusterID1, int clusterID2, double distance,
            Dictionary<int, Dictionary<int, FeatureFreq>> docFeatFreqs,
            Dictionary<int, double> termWeights,
            Dictionary<int, Dictionary<int, double>> clusterDocDistances,
            Dictionary<int, Dictionary<int, double>> clusterClusterDistances,
            List<int> remainingDocIDs,
            List<int> rootClusterIDs,
            Dictionary<int, Cluster> clusterResult, Dictionary<int, List<int>> clusterTerms)
        {
            int nextClusterID = NextClusterID(clusterResult);
            List<int> terms = new List<int>();
            List<int> clusterTerms1 = clusterTerms[clusterID1];
            terms.AddRange(clusterTerms1);
            List<int> clusterTerms2 = clusterTerms[clusterID2];
            foreach (int termID in clusterTerms2)
            {
                if (!terms.Contains(termID))
                {
                    terms.Add(termID);
                }
            }
            clusterTerms.Add(nextClusterID, terms);
            distance /= 2;
            Cluster c = new Cluster();
            c.ClusterID = nextClusterID;
            c.DocIDs = new List<int>();
            c.ChildClusterIDs = new List<int>();
            c.ChildClusterIDs.Add(clusterID1);
            c.ChildClusterIDs.Add(clusterID2);
            c.Distance = distance;
            c.SupportiveTermWeights = new Dictionary<int, double>();
            foreach (int termID in terms)
            {
                if (clusterTerms1.Contains(termID) && clusterTerms2.Contains(termID))
                {
                    // Shared terms get a flat weight of 2, since cluster term lists hold only IDs
                    // and carry no counts or weights.
                    double weight = 2;
                    c.SupportiveTermWeights.Add(termID, weight);
                }
            }
            clusterResult.Add(nextClusterID, c);
            DistanceManager.UpdateClusterDistances(calc, nextClusterID, docFeatFreqs, termWeights, clusterDocDistances, clusterClusterDistances, clusterResult, remainingDocIDs, clusterTerms);
            // The parent replaces its two children in the root list after the distance update, so
            // the next Grow scan sees only the parent.
            rootClusterIDs.Remove(clusterID1);
            rootClusterIDs.Remove(clusterID2);
            rootClusterIDs.Add(nextClusterID);
        }

        /// <summary>
        /// Attaches one unclustered document to a root cluster through a new parent whose DocIDs
        /// holds the document and whose only child is that cluster. The number of roots stays the
        /// same.
        /// </summary>
        private static void MergeDocAndCluster(WeightedFeatureSimilarityCalculator calc, int docID, int childClusterID, double distance,
            Dictionary<int, Dictionary<int, FeatureFreq>> docFeatFreqs,
            Dictionary<int, double> termWeights,
            Dictionary<int, Dictionary<int, double>> clusterDocDistances,
            Dictionary<int, Dictionary<int, double>> clusterClusterDistances,
            List<int> remainingDocIDs,
            Dictionary<int, List<int>> clusterTerms,
            Dictionary<int, Cluster> clusterResult,
            List<int> rootClusterIDs)
        {
            remainingDocIDs.Remove(docID);
            int nextClusterID = NextClusterID(clusterResult);
            List<int> terms = new List<int>();
            Dictionary<int, FeatureFreq> termFreqs = docFeatFreqs[docID];
            terms.AddRange(termFreqs.Keys);
            List<int> childClusterTerms = clusterTerms[childClusterID];
            foreach (int termID in childClusterTerms)
            {
                if (!terms.Contains(termID))
                {
                    terms.Add(termID);
                }
            }
            clusterTerms.Add(nextClusterID, terms);
            distance /= 2;
            Cluster c = new Cluster();
            c.ClusterID = nextClusterID;
            c.DocIDs = new List<int>();
            c.DocIDs.Add(docID);
            c.ChildClusterIDs = new List<int>();
            c.ChildClusterIDs.Add(childClusterID);
            c.Distance = distance;
            c.SupportiveTermWeights = new Dictionary<int, double>();
            // A term shared by the document and the child cluster scores the document's Count
            // times Weight plus 1 for the cluster side: count 3 and weight 0.4 give 2.2.
            foreach (int termID in terms)
            {
                if (termFreqs.ContainsKey(termID) && childClusterTerms.Contains(termID))
                {
                    double weight = (termFreqs[termID].Count * termFreqs[termID].Weight) + 1;
                    c.SupportiveTermWeights.Add(termID, weight);
                }
            }
            clusterResult.Add(nextClusterID, c);
            DistanceManager.UpdateClusterDistances(calc, nextClusterID, docFeatFreqs, termWeights, clusterDocDistances, clusterClusterDistances, clusterResult, remainingDocIDs, clusterTerms);
            rootClusterIDs.Remove(childClusterID);
            rootClusterIDs.Add(nextClusterID);
        }

        /// <summary>
        /// Returns one more than the largest key, or 1 when empty: keys {1, 2, 5} give 6. Clusters
        /// are never removed from clusterResult, so IDs keep rising and are not reused. Each call
        /// scans every key.
        /// </summary>
        private static int NextClusterID(Dictionary<int, Cluster> clusterResult)
        {
            int max = 0;
            if (clusterResult.Count > 0)
            {
                foreach (int clusterID in clusterResult.Keys)
                {
                    if (clusterID > max) max = clusterID;
                }
            }
            return max + 1;
        }
    }
}
