/*
 * Labels a group of documents by scoring the terms of just those documents with
 * TermWeightManager.GetTfidfScores, where each document counts as one project, then sorting the
 * scored terms and joining the leading names with spaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BLL.Clustering
{
    using DO.Clustering;
    using DO.Workflows;
    using BLL.Relations;

    public class ClusterLabelManager
    {
        public static string GetClusterLabel(List<int> includedDocIDs, Dictionary<int, Dictionary<int, int>> docTermFreqs, Dictionary<int, string> terms)
        {
            Dictionary<int, Dictionary<int, int>> projTermFreqs = new Dictionary<int, Dictionary<int, int>>();
            foreach (int docID in includedDocIDs)
            {
                // An ID missing from docTermFreqs makes the indexer throw, and a repeated ID makes
                // Add throw.
                Dictionary<int, int> termFreqs = docTermFreqs[docID];
                projTermFreqs.Add(docID, termFreqs);
            }
            Dictionary<int, double> tfidfScores = TermWeightManager.GetTfidfScores(projTermFreqs, terms);
            List<Feature> scoredTerms = new List<Feature>();
            // Only the terms found in the group have a score.
            foreach (int term in tfidfScores.Keys)
            {
                Feature w = new Feature();
                w.FeatureID = term;
                w.Name = terms[term];
                w.Weight = tfidfScores[term];
                scoredTerms.Add(w);
            }
            // The order of the names comes from Feature's own comparison.
            scoredTerms.Sort();
            StringBuilder label = new StringBuilder();
            int count = 0;
            foreach (Feature w in scoredTerms)
            {
                if (label.Length > 0) label.Append(" ");
                label.Append(w.Name);
                count++;
                // The count is checked after appending, so the label holds at most six names: the
                // sixth makes count 6, which is above 5.
                if (count > 5) break;
            }
            return label.ToString();
        }
    }
}
