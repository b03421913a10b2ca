using System;
using System.Collections.Generic;
using System.Linq;
using BLL.Clustering;
using BLL.Relations.VectorDistances;
using DO.Clustering;
using Xunit;

namespace Clustering.Tests
{
    /// <summary>
    /// These tests drive the algorithm managers directly on small in-memory corpora, without a
    /// database.
    /// </summary>
    public class AlgorithmTests
    {
        /// <summary>
        /// Document ID to (term ID to frequency), from pairs of term ID and frequency per document,
        /// documents numbered from 1.
        /// </summary>
        private static Dictionary<int, Dictionary<int, int>> Docs(params int[][] docs)
        {
            Dictionary<int, Dictionary<int, int>> docTermFreqs = new Dictionary<int, Dictionary<int, int>>();
            for (int d = 0; d < docs.Length; d++)
            {
                Dictionary<int, int> termFreqs = new Dictionary<int, int>();
                // An odd-length array runs past its end, and a term ID repeated within one
                // document makes Add throw.
                for (int i = 0; i < docs[d].Length; i += 2) termFreqs.Add(docs[d][i], docs[d][i + 1]);
                docTermFreqs.Add(d + 1, termFreqs);
            }
            return docTermFreqs;
        }

        private static Dictionary<int, string> TermNames(Dictionary<int, Dictionary<int, int>> docTermFreqs)
        {
            Dictionary<int, string> terms = new Dictionary<int, string>();
            foreach (Dictionary<int, int> termFreqs in docTermFreqs.Values)
                foreach (int termID in termFreqs.Keys) terms[termID] = "t" + termID;
            return terms;
        }

        /// <summary>
        /// Weighs and measures the documents as ClusteringWorker does.
        /// </summary>
        private static Dictionary<int, Dictionary<int, double>> Measure(Dictionary<int, Dictionary<int, int>> docTermFreqs,
            out Dictionary<int, Dictionary<int, FeatureFreq>> featFreqs, out Dictionary<int, double> weights)
        {
            // Weights come first because each FeatureFreq carries its term's weight.
            weights = TermWeightManager.GetTfidfScores(docTermFreqs, TermNames(docTermFreqs));
            featFreqs = TermWeightManager.BuildFeatureFrequencies(docTermFreqs, weights);
            return DistanceManager.CalculateDocumentDistances(new WeightedFeatureSimilarityCalculator(), featFreqs);
        }

        [Fact]
        public void TermWeightsFollowTfidfAndTopTermsComeHeaviestFirst()
        {
            Dictionary<int, Dictionary<int, int>> docs = Docs(new[] { 1, 8, 7, 2 }, new[] { 1, 5, 9, 5 }, new[] { 1, 3 }, new[] { 1, 1 });
            Dictionary<int, double> weights = TermWeightManager.GetTfidfScores(docs, TermNames(docs));
            // Document 1 has 10 occurrences, 2 of them term 7, and term 7 is in 1 of 4 documents:
            // 2/10 × ln(4/1) ≈ 0.277. Term 1 is in all 4 documents, so ln(4/4) = 0.
            Assert.Equal(0.2 * Math.Log(4), weights[7], 10);
            Assert.Equal(0, weights[1]);
            Dictionary<int, Dictionary<int, FeatureFreq>> featFreqs = TermWeightManager.BuildFeatureFrequencies(docs, weights);
            // Weight is the term's corpus weight; Count is its frequency in this document.
            Assert.Equal(weights[7], featFreqs[1][7].Weight);
            Assert.Equal(2, featFreqs[1][7].Count);
            // Term 9 scores 5/10 × ln 4 ≈ 0.693, which is above term 7's 0.277.
            Assert.Equal(new List<int> { 9, 7 }, TermWeightManager.GetTopTerms(weights, 2));
        }

        [Fact]
        public void DocumentDistancesKeepTheUpperTriangleAndTermDistancesTheFullMatrix()
        {
            Dictionary<int, Dictionary<int, FeatureFreq>> featFreqs;
            Dictionary<int, double> weights;
            // Documents 1 and 2 are identical, giving distance 0. Document 3 shares no term with
            // them, giving distance 1.
            Dictionary<int, Dictionary<int, double>> dist = Measure(Docs(new[] { 1, 2, 2, 3 }, new[] { 1, 2, 2, 3 }, new[] { 3, 1 }), out featFreqs, out weights);
            Assert.Equal(0, dist[1][2], 10);
            Assert.Equal(1, dist[1][3], 10);
            // Each row holds only higher document IDs.
            Assert.Equal(new[] { 3 }, dist[2].Keys);
            Assert.Empty(dist[3]);

            // Terms 1 and 2 occur in the same documents with the same frequencies, so their
            // distance is 0. Term 3 never meets term 1, so theirs is 1.
            Dictionary<int, Dictionary<int, double>> termDist = DistanceManager.CalculateTermTermDistances(new WeightedFeatureSimilarityCalculator(), new List<int> { 1, 2, 3 }, featFreqs);
            Assert.Equal(0, termDist[2][1], 10);
            Assert.Equal(1, termDist[3][1], 10);
            Assert.Equal(new[] { 2, 3 }, termDist[1].Keys);
        }

        [Fact]
        public void ClusterDiameterIsTheLargestDistanceReadInEitherDirection()
        {
            Dictionary<int, Dictionary<int, double>> dist = new Dictionary<int, Dictionary<int, double>>
            {
                { 1, new Dictionary<int, double> { { 2, 0.2 }, { 3, 0.5 } } },
                { 2, new Dictionary<int, double> { { 3, 0.7 } } },
            };
            // The members are listed out of order. Pair 2–3 is read as [2][3] and gives the
            // largest distance, 0.7.
            Assert.Equal(0.7, DistanceManager.GetClusterDiameter(new List<int> { 3, 1, 2 }, dist));
        }

        [Fact]
        public void ClusterLabelIsTheSixBestTermsOfTheGroup()
        {
            // Document 1 gives terms 2 to 7 frequencies 7 down to 2. They fill the six places
            // ahead of terms 1 and 8 at frequency 1 and are listed heaviest first.
            Dictionary<int, Dictionary<int, int>> docs = Docs(new[] { 1, 1, 2, 7, 3, 6, 4, 5, 5, 4, 6, 3, 7, 2, 8, 1 }, new[] { 1, 1 }, new[] { 9, 1 });
            Assert.Equal("t2 t3 t4 t5 t6 t7", ClusterLabelManager.GetClusterLabel(new List<int> { 1, 2 }, docs, TermNames(docs)));
            // A group of one document with one term is labelled by that term alone.
            Assert.Equal("t9", ClusterLabelManager.GetClusterLabel(new List<int> { 3 }, docs, TermNames(docs)));
        }

        [Fact]
        public void MinSpanTreeFindsTwoSeparateGroups()
        {
            Dictionary<int, Dictionary<int, FeatureFreq>> featFreqs;
            Dictionary<int, double> weights;
            Dictionary<int, Dictionary<int, double>> dist = Measure(Docs(
                new[] { 1, 2, 2, 2, 3, 1 }, new[] { 1, 2, 2, 1, 3, 2 }, new[] { 1, 1, 2, 2, 3, 2 },
                new[] { 4, 2, 5, 2, 6, 1 }, new[] { 4, 2, 5, 1, 6, 2 }, new[] { 4, 1, 5, 2, 6, 2 }), out featFreqs, out weights);
            // Two groups with disjoint terms. Cluster IDs start at 1, and each cluster lists its
            // document IDs in ascending order.
            Dictionary<int, List<int>> clusters = MinSpanTreeClusterManager.BuildClusters(dist, featFreqs, weights);
            Assert.Equal(2, clusters.Count);
            Assert.Equal(new[] { 1, 2, 3 }, clusters[1]);
            Assert.Equal(new[] { 4, 5, 6 }, clusters[2]);

            // Documents 1 and 2 are identical, so their pair has diameter 0.
            dist = Measure(Docs(
                new[] { 1, 2, 2, 2, 3, 1 }, new[] { 1, 2, 2, 2, 3, 1 }, new[] { 1, 1, 2, 2, 3, 2 },
                new[] { 4, 2, 5, 2, 6, 1 }, new[] { 4, 2, 5, 1, 6, 2 }, new[] { 4, 1, 5, 2, 6, 2 }), out featFreqs, out weights);
            // A zero-length edge must not change the split.
            clusters = MinSpanTreeClusterManager.BuildClusters(dist, featFreqs, weights);
            Assert.Equal(2, clusters.Count);
            Assert.Equal(new[] { 1, 2, 3 }, clusters[1]);
            Assert.Equal(new[] { 4, 5, 6 }, clusters[2]);
        }

        [Fact]
        public void HierarchyJoinsPairsAndTheClustersThatJoinThem()
        {
            // Documents 1-4 share a heavy term, 5 and 6 their own terms, 5 one light term with 1-4:
            // {1,2} and {3,4} join before {5,6} forms, and a last root joins those two.
            Dictionary<int, Dictionary<int, FeatureFreq>> featFreqs;
            Dictionary<int, double> weights;
            Dictionary<int, Dictionary<int, double>> dist = Measure(Docs(
                new[] { 1, 4, 2, 1 }, new[] { 1, 4, 2, 2 }, new[] { 1, 4, 3, 1 }, new[] { 1, 4, 3, 2 },
                new[] { 1, 1, 6, 3, 7, 1 }, new[] { 6, 1, 7, 3 }), out featFreqs, out weights);
            Dictionary<int, List<int>> clusters = HierarchyClusterManager.BuildClusters(dist, featFreqs, weights);
            // There is one entry per merge: 6 documents make 5 merges. Entries that join two
            // clusters list no documents of their own.
            Assert.Equal(5, clusters.Count);
            Assert.Equal(new[] { 1, 2 }, clusters[1]);
            Assert.Equal(new[] { 3, 4 }, clusters[2]);
            Assert.Empty(clusters[3]);
            Assert.Equal(new[] { 5, 6 }, clusters[4]);
            Assert.Empty(clusters[5]);

            // 110 documents need 109 merges to end under one root.
            dist = Measure(Docs(Enumerable.Range(2, 110).Select(t => new[] { 1, 1, t, 1 }).ToArray()), out featFreqs, out weights);
            clusters = HierarchyClusterManager.BuildClusters(dist, featFreqs, weights);
            Assert.Equal(109, clusters.Count);
        }
    }
}
