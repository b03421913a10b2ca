using System;
using System.Collections.Generic;

namespace BLL.Clustering
{
    using DO.Clustering;

    /// <summary>
    /// Scores each term by summing its relative frequency over the projects and multiplying by
    /// ln(project count / projects containing it).
    /// </summary>
    public class TermWeightManager
    {
        /// <summary>
        /// Returns the Tf-Idf Scores of all project terms in the given projects
        /// </summary>
        public static Dictionary<int, double> GetTfidfScores(Dictionary<int, Dictionary<int, int>> projTermFreqs, Dictionary<int, string> terms)
        { 
            //Obtain the TfIdf scores
            Dictionary<int, double> tfidfs = new Dictionary<int,double>();
            foreach (int term in terms.Keys) 
            { 
                //Obtain the the number of projects where the term appears in
                int projWithTermCount = 0;
                // Accumulates the term's share of each containing project's words, not raw counts.
                double totalTermFreq = 0;
                foreach(int projID in projTermFreqs.Keys)  
                {
                    Dictionary<int, int> termFreqs = projTermFreqs[projID];
                    if (termFreqs.ContainsKey(term))
                    {
                        projWithTermCount++;
                        /*project level*/
                        int totalWordsInProject = 0;
                        // The project's total word count is recomputed for every term that appears
                        // in it.
                        foreach (int tf in termFreqs.Values) totalWordsInProject += tf;
                        totalTermFreq += ((double)termFreqs[term] / totalWordsInProject);
                    }                                               
                }

                // Example: 4 projects, the term appears in 1 of them as 2 of its 10 words, giving
                // 0.2 * ln(4) ≈ 0.277. A term found in every project scores 0; a term found in
                // none is no project term and gets no score.
                if (projWithTermCount == 0) continue;
                double idf = Math.Log((double)projTermFreqs.Count / projWithTermCount);
                tfidfs.Add(term, totalTermFreq * idf);
            }

            return tfidfs;
        }

        /// <summary>
        /// Returns the weighted term frequencies of each document
        /// </summary>
        public static Dictionary<int, Dictionary<int, FeatureFreq>> BuildFeatureFrequencies(Dictionary<int, Dictionary<int, int>> docTermFreqs, Dictionary<int, double> termWeights)
        {
            Dictionary<int, Dictionary<int, FeatureFreq>> featureFreqs = new Dictionary<int, Dictionary<int, FeatureFreq>>();
            foreach (int docID in docTermFreqs.Keys)
            {
                Dictionary<int, FeatureFreq> termFreq = new Dictionary<int,FeatureFreq>();
                foreach (int termID in docTermFreqs[docID].Keys) {
                    FeatureFreq f = new FeatureFreq();
                    f.FeatureID = termID;
                    // Terms without a weight count with weight 1, so they are not dropped.
                    f.Weight = termWeights.ContainsKey(termID) ? termWeights[termID] : 1;
                    f.Count = docTermFreqs[docID][termID];
                    termFreq.Add(termID, f);
                }
                featureFreqs.Add(docID, termFreq);
            }

            return featureFreqs;
        }

        public static List<int> GetTopTerms(Dictionary<int, double> termWeights, int top)
        {
            List<Feature> list = new List<Feature>();
            foreach (int termID in termWeights.Keys) {
                Feature f = new Feature();
                f.FeatureID = termID;
                f.Weight = termWeights[termID];
                list.Add(f);
            }
            // The order comes from Feature's own comparison; topTerms keeps that order.
            list.Sort();
            List<int> topTerms = new List<int>();
            foreach (Feature f in list) {
                topTerms.Add(f.FeatureID);
                // A top of 0 or less still returns one term when the list is not empty.
                if (topTerms.Count >= top) break;
            }

            return topTerms;
        }
    }
}
