/*
 * Reads documents and their term frequencies from PostgreSQL and stores, lists, reads back,
 * deletes and renames clustering outputs kept as JSON bytes. Each method opens its own connection,
 * runs one statement and disposes it before returning, so no connection or state is shared between
 * calls. The document IDs from GetDocIDTitlesFromSQL are what GetDocTermFreqs takes.
 * SaveClusteringOutput writes into the table qualified by outputDB, while the list, read, delete
 * and rename methods use resultTbl exactly as passed.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Npgsql;

namespace DAL.Clustering
{
    using DO.Clustering;

    /// <summary>
    /// Data access on PostgreSQL. A "DB" of the instruction is a schema; table and field names
    /// come from the caller and go into the SQL text, every value goes as a parameter.
    /// </summary>
    public static class ClusteringDALC
    {
        /// <summary>
        /// Runs the given SQL and returns document ID to title.
        /// </summary>
        public static Dictionary<int, string> GetDocIDTitlesFromSQL(string connStr, string sql, string docIDField, string docTitleField)
        {
            Dictionary<int, string> docIDTitles = new Dictionary<int, string>();
            using (NpgsqlConnection conn = new NpgsqlConnection(connStr))
            {
                conn.Open();
                using (NpgsqlCommand cmd = new NpgsqlCommand(sql, conn))
                using (NpgsqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Dictionary.Add throws on a repeated document ID, so the caller's SQL
                        // must return each ID once. Convert.ToInt32 throws on a NULL ID.
                        docIDTitles.Add(Convert.ToInt32(reader[docIDField]), Convert.ToString(reader[docTitleField]));
                    }
                }
            }
            return docIDTitles;
        }

        /// <summary>
        /// Returns document ID to (term ID to frequency) for the given documents, and fills terms
        /// with term ID to phrase. A document without terms gets no entry.
        /// </summary>
        public static Dictionary<int, Dictionary<int, int>> GetDocTermFreqs(string connStr, string termDB, string termTable,
            string termIDFieldInTermTable, string phraseField, string mappingTable, string docIDField, string termIDField,
            string termFreqField, List<int> docIDs, ref Dictionary<int, string> terms)
        {
            Dictionary<int, Dictionary<int, int>> docTermFreqs = new Dictionary<int, Dictionary<int, int>>();
            // One schema ({4}) qualifies both tables. With docIDField "doc_id" the filter reads
            // "m.doc_id = ANY(@docIDs)", which matches the whole ID list in a single query.
            string sql = string.Format("SELECT m.{0}, m.{1}, m.{2}, t.{3} FROM {4}.{5} m JOIN {4}.{6} t ON t.{7} = m.{1} WHERE m.{0} = ANY(@docIDs)",
                docIDField, termIDField, termFreqField, phraseField, termDB, mappingTable, termTable, termIDFieldInTermTable);
            using (NpgsqlConnection conn = new NpgsqlConnection(connStr))
            {
                conn.Open();
                using (NpgsqlCommand cmd = new NpgsqlCommand(sql, conn))
                {
                    // The list goes as an integer array parameter. An empty list matches no rows
                    // and gives an empty result.
                    cmd.Parameters.AddWithValue("docIDs", docIDs.ToArray());
                    using (NpgsqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int docID = Convert.ToInt32(reader[0]);
                            int termID = Convert.ToInt32(reader[1]);
                            // An inner dictionary is created only on a document's first row, which
                            // is why a document without terms gets no entry.
                            if (!docTermFreqs.ContainsKey(docID)) docTermFreqs.Add(docID, new Dictionary<int, int>());
                            // The indexer is used rather than Add, so a repeated (document, term)
                            // row overwrites the earlier frequency instead of throwing.
                            docTermFreqs[docID][termID] = Convert.ToInt32(reader[2]);
                            // The caller's dictionary is filled in place and must not be null. A
                            // term that appears in many documents just rewrites the same phrase.
                            terms[termID] = Convert.ToString(reader[3]);
                        }
                    }
                }
            }
            return docTermFreqs;
        }

        /// <summary>
        /// Stores the output, serialised to JSON, under its task name.
        /// </summary>
        public static void SaveClusteringOutput(DocumentClusteringOutput output, string connStr, string outputDB,
            string resultTable, string taskNameField, string dataField)
        {
            // Execute binds values by position, so TaskName becomes @p0 and the JSON bytes @p1.
            // Being a plain INSERT, this does not update an existing row with the same task name.
            Execute(connStr, string.Format("INSERT INTO {0}.{1} ({2}, {3}) VALUES (@p0, @p1)", outputDB, resultTable, taskNameField, dataField),
                output.TaskName, JsonSerializer.SerializeToUtf8Bytes(output));
        }

        public static List<string> ListClusteringOutputs(string connStr, string resultTbl, string taskField)
        {
            List<string> taskNames = new List<string>();
            using (NpgsqlConnection conn = new NpgsqlConnection(connStr))
            {
                conn.Open();
                // Names come back sorted by the database's ordering of the task field. GetString
                // throws if a task name is NULL.
                using (NpgsqlCommand cmd = new NpgsqlCommand(string.Format("SELECT {0} FROM {1} ORDER BY {0}", taskField, resultTbl), conn))
                using (NpgsqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read()) taskNames.Add(reader.GetString(0));
                }
            }
            return taskNames;
        }

        /// <summary>
        /// Reads back the stored output of a task, or null when there is none.
        /// </summary>
        public static DocumentClusteringOutput GetClusteringResult(string connStr, string resultTbl, string taskField, string dataField, string taskName)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(connStr))
            {
                conn.Open();
                using (NpgsqlCommand cmd = new NpgsqlCommand(string.Format("SELECT {0} FROM {1} WHERE {2} = @p0", dataField, resultTbl, taskField), conn))
                {
                    cmd.Parameters.AddWithValue("p0", taskName);
                    // ExecuteScalar yields null when no row matches. The as-cast also turns a NULL
                    // column (DBNull) into null. If several rows share the name, only the first
                    // row returned is read.
                    byte[] data = cmd.ExecuteScalar() as byte[];
                    // Reverses the System.Text.Json serialisation done in SaveClusteringOutput.
                    return data == null ? null : JsonSerializer.Deserialize<DocumentClusteringOutput>(data);
                }
            }
        }

        public static void DeleteClusteringResult(string connStr, string resultTbl, string taskField, string dataField, string taskName)
        {
            // Deletes every row carrying that task name.
            Execute(connStr, string.Format("DELETE FROM {0} WHERE {1} = @p0", resultTbl, taskField), taskName);
        }

        public static void RenameClusteringResult(string connStr, string resultTable, string taskField, string oldName, string newName)
        {
            // The new name is passed first because it fills @p0 (the SET value), and the old name
            // fills @p1 (the WHERE value). Every row with the old name is renamed.
            Execute(connStr, string.Format("UPDATE {0} SET {1} = @p0 WHERE {1} = @p1", resultTable, taskField), newName, oldName);
        }

        /// <summary>
        /// Runs a statement with its values as parameters @p0, @p1, ...
        /// </summary>
        private static void Execute(string connStr, string sql, params object[] values)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(connStr))
            {
                conn.Open();
                using (NpgsqlCommand cmd = new NpgsqlCommand(sql, conn))
                {
                    // Placeholder names come from the argument positions. For example, values
                    // ("a", bytes) bind p0 = "a" and p1 = bytes, so the argument order must match
                    // the @p numbers in the SQL.
                    for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("p" + i, values[i]);
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
