/*
 * Runs one clustering job end to end and prints what was stored. It first deletes any result
 * already stored under the task name, then builds an instruction that names the document query,
 * the term tables and the result table. It runs a ClusteringWorker on this thread, and the
 * worker's events print progress, errors and completion while it works. Afterwards it lists the
 * stored task names and reads the output back under the same task name. For each cluster it prints
 * the cluster's label, its diameter and the titles of its documents.
 */
using System;
using System.Collections.Generic;
using BLL.Clustering;
using DO.Clustering;
using DO.Workflows;

namespace Example
{
    /// <summary>
    /// Does the workflow host's part: clusters the sample documents (db/sample.sql) under the task
    /// name given as first argument and prints the stored result.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// An unset CLUSTERING_DB gives null, so the local default is used. An empty variable is
        /// not null, so it is used as it is.
        /// </summary>
        public static readonly string ConnStr = Environment.GetEnvironmentVariable("CLUSTERING_DB")
            ?? "Host=localhost;Username=clustering;Password=clustering;Database=clustering";
        /// <summary>
        /// Names the same table as OutputDB and ResultTable in SampleInstruction, joined as schema
        /// and table. Main and the tests read results back from here, so the three values must stay
        /// in step.
        /// </summary>
        public const string ResultTable = "clustering.results";

        /// <summary>
        /// Each call gives the instruction a fresh ComponentID. The field names are plain column
        /// names, so they have to match the actual schema.
        /// </summary>
        public static DocumentClusteringInstruction SampleInstruction(string sql, string taskName)
        {
            DocumentClusteringInstruction instruction = new DocumentClusteringInstruction();
            instruction.ComponentID = Guid.NewGuid();
            instruction.ConnStr = ConnStr;
            instruction.SQL = sql;
            // These must be columns returned by the sql argument; every caller selects id and
            // title.
            instruction.DocIDFieldFromSQL = "id";
            instruction.DocTitleFieldFromSQL = "title";
            instruction.TermDB = "termdb";
            instruction.TermTable = "terms";
            instruction.TermIDFieldInTermTable = "term_id";
            instruction.PhraseFieldInTermTable = "phrase";
            instruction.MappingTable = "doc_terms";
            instruction.DocIDFieldInMappingTable = "doc_id";
            instruction.TermIDFieldInMappingTable = "term_id";
            instruction.TermFreqFieldInMappingTable = "freq";
            instruction.TaskName = taskName;
            instruction.OutputDB = "clustering";
            instruction.ResultTable = "results";
            // These must equal the field names that Main and the tests pass to
            // ClusteringResultManager, or the readback will not find the stored row.
            instruction.TaskNameField = "task_name";
            instruction.DataField = "data";
            return instruction;
        }

        public static void Main(string[] args)
        {
            string taskName = args.Length > 0 ? args[0] : "demo";
            // Deleting first means that the readback at the end can only return what this run
            // stored. If the worker errs, GetClusteringOutput then gives null.
            ClusteringResultManager.DeleteClusteringResult(ConnStr, ResultTable, "task_name", "data", taskName);
            ClusteringWorker worker = new ClusteringWorker();
            worker.Instruction = SampleInstruction("SELECT id, title FROM documents", taskName);
            worker.JobTicket = Guid.NewGuid();
            worker.WorkflowName = "Example";
            worker.ComponentName = "Document clustering";
            // The anonymous delegates must match the delegate signatures exactly. Only percent and
            // message are used here.
            worker.WorkerStatusChangedEvent += delegate(Guid jobTicket, Type workerType, InstructionBase instruction, string workflowName, string componentName, string message, int percent)
            {
                Console.WriteLine("{0,3}% {1}", percent, message);
            };
            worker.WorkerErredEvent += delegate(Guid jobTicket, Type workerType, InstructionBase instruction, string error, bool isFatal)
            {
                Console.WriteLine("Error: " + error);
            };
            worker.WorkerFinishedEvent += delegate(Guid jobTicket, Type workerType, InstructionBase instruction, ResultBase output)
            {
                Console.WriteLine("Finished.");
            };
            // DoWork runs the work on this thread, so every event has fired before the lines below
            // read the stored result.
            worker.DoWork();

            Console.WriteLine("Stored tasks: " + string.Join(", ", ClusteringResultManager.GetClusteringResultNames(ConnStr, ResultTable, "task_name")));
            DocumentClusteringOutput output = ClusteringResultManager.GetClusteringOutput(ConnStr, ResultTable, "task_name", "data", taskName);
            // Null when nothing is stored under taskName, for example after the worker reported an
            // error.
            if (output == null) return;
            foreach (int clusterID in output.ClusteredDocs.Keys)
            {
                // ClusterLabels and ClusterDiameters are indexed by the same cluster ids as
                // ClusteredDocs, so a missing key would throw here.
                Console.WriteLine("Cluster {0}: {1} (diameter {2:0.###})", clusterID, output.ClusterLabels[clusterID], output.ClusterDiameters[clusterID]);
                foreach (int docID in output.ClusteredDocs[clusterID]) Console.WriteLine("    " + output.DocTitles[docID]);
            }
        }
    }
}
