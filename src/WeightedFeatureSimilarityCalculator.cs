using System;
using System.Collections.Generic;
using DO.Clustering;

namespace BLL.Relations.VectorDistances
{
    /// <summary>
    /// Distance between two weighted feature vectors: 1 minus their cosine similarity, each
    /// feature counting Weight * Count. Identical vectors give 0, vectors with no shared feature 1.
    /// </summary>
    public class WeightedFeatureSimilarityCalculator
    {
        public double CalculateDistance(Dictionary<int, FeatureFreq> freqs1, Dictionary<int, FeatureFreq> freqs2, out Dictionary<int, int> termMatching)
        {
            return CalculateDistance(freqs1, freqs2, null, false, 0, out termMatching);
        }

        /// <summary>
        /// With useTermWeights, a feature's weight comes from termWeights where that holds it.
        /// termMatching gets each shared feature with the smaller of its two counts; fewer than
        /// minMatches shared features give distance 1.
        /// </summary>
        public double CalculateDistance(Dictionary<int, FeatureFreq> freqs1, Dictionary<int, FeatureFreq> freqs2,
            Dictionary<int, double> termWeights, bool useTermWeights, int minMatches, out Dictionary<int, int> termMatching)
        {
            termMatching = new Dictionary<int, int>();
            double dot = 0, norm1 = 0, norm2 = 0;
            foreach (FeatureFreq f1 in freqs1.Values)
            {
                double v1 = Value(f1, termWeights, useTermWeights);
                norm1 += v1 * v1;
                FeatureFreq f2;
                if (freqs2.TryGetValue(f1.FeatureID, out f2))
                {
                    dot += v1 * Value(f2, termWeights, useTermWeights);
                    termMatching.Add(f1.FeatureID, Math.Min(f1.Count, f2.Count));
                }
            }
            foreach (FeatureFreq f2 in freqs2.Values)
            {
                double v2 = Value(f2, termWeights, useTermWeights);
                norm2 += v2 * v2;
            }
            if (termMatching.Count < minMatches) return 1;
            return 1 - dot / Math.Sqrt(norm1 * norm2);
        }

        private static double Value(FeatureFreq f, Dictionary<int, double> termWeights, bool useTermWeights)
        {
            double weight = useTermWeights && termWeights.ContainsKey(f.FeatureID) ? termWeights[f.FeatureID] : f.Weight;
            return weight * f.Count;
        }
    }
}
