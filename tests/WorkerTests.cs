/*
 * Tests ClusteringWorker against the sample database through the same instruction that the example
 * program uses. Run deletes any result stored under the task name, runs the worker on the test's
 * thread and records the events in the order they fire. Read then loads the stored output by task
 * name. One test checks the exact sequence of progress reports and the contents of the result.
 * Another selects only documents without terms and expects an error and nothing stored. The third
 * lists, renames and deletes a stored result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BLL.Clustering;
using DO.Clustering;
using DO.Workflows;
using Example;
using Xunit;

namespace Clustering.Tests
{
    /// <summary>
    /// Runs ClusteringWorker on the sample database (db/setup.sh), as the example program does.
    /// </summary>
    public class WorkerTests
    {
        /// <summary>
        /// Selects the id and title columns that SampleInstruction names.
        /// </summary>
        private const string AllDocs = "SELECT id, title FROM documents";

        /// <summary>
        /// Runs the worker and returns what it reported: each status percent, then "finished" or
        /// "error".
        /// </summary>
        private static List<string> Run(string sql, string taskName)
        {
            // Clearing first stops a result from an earlier run from satisfying the Read checks.
            // The Assert.Null in the no-terms test depends on this.
            ClusteringResultManager.DeleteClusteringResult(Program.ConnStr, Program.ResultTable, "task_name", "data", taskName);
            List<string> events = new List<string>();
            ClusteringWorker worker = new ClusteringWorker();
            worker.Instruction = Program.SampleInstruction(sql, taskName);
            worker.JobTicket = Guid.NewGuid();
            // Percents are stored as strings so that status reports and the finished or error
            // markers can be compared in one ordered list.
            worker.WorkerStatusChangedEvent += delegate(Guid jobTicket, Type workerType, InstructionBase instruction, string workflowName, string componentName, string message, int percent) { events.Add(percent.ToString()); };
            worker.WorkerFinishedEvent += delegate(Guid jobTicket, Type workerType, InstructionBase instruction, ResultBase output) { events.Add("finished"); };
            worker.WorkerErredEvent += delegate(Guid jobTicket, Type workerType, InstructionBase instruction, string error, bool isFatal) { events.Add("error"); };
            worker.DoWork();
            return events;
        }

        private static DocumentClusteringOutput Read(string taskName)
        {
            return ClusteringResultManager.GetClusteringOutput(Program.ConnStr, Program.ResultTable, "task_name", "data", taskName);
        }

        [Fact]
        public void WorkerClustersTheSampleAndStoresTheResult()
        {
            List<string> events = Run(AllDocs, "worker-test");
            // Status reports of 0, 5, 40, 60, 80 and 90 percent, then finished, with no error.
            // Adding or reordering any status report in the worker breaks this test.
            Assert.Equal(new[] { "0", "5", "40", "60", "80", "90", "finished" }, events);

            DocumentClusteringOutput output = Read("worker-test");
            Assert.Equal("worker-test", output.TaskName);
            // Flattening every cluster's document ids and sorting them must give exactly 1 to 12.
            // Each of those documents is in exactly one cluster, and none is missing or repeated.
            Assert.Equal(Enumerable.Range(1, 12), output.ClusteredDocs.Values.SelectMany(docs => docs).OrderBy(id => id));
            foreach (int clusterID in output.ClusteredDocs.Keys)
            {
                Assert.NotEmpty(output.ClusterLabels[clusterID]);
                Assert.True(output.ClusterDiameters.ContainsKey(clusterID));
            }
            Assert.Equal(output.AllTerms.Keys.OrderBy(id => id), output.TermWeights.Keys.OrderBy(id => id));
            // Document 13 is not among the clustered ids checked above, yet its title is present.
            // DocTitles therefore covers more documents than ClusteredDocs does.
            Assert.Equal("Untitled note", output.DocTitles[13]);
        }

        [Fact]
        public void WorkerReportsAnErrorWhenNoDocumentHasTerms()
        {
            // The NOT IN subquery keeps only documents that have no row in termdb.doc_terms.
            List<string> events = Run("SELECT id, title FROM documents WHERE id NOT IN (SELECT doc_id FROM termdb.doc_terms)", "no-terms-test");
            Assert.Contains("error", events);
            Assert.DoesNotContain("finished", events);
            // Null because Run deleted any earlier result and the failed run stored nothing.
            Assert.Null(Read("no-terms-test"));
        }

        [Fact]
        public void ResultManagerListsRenamesAndDeletesAStoredResult()
        {
            // Clearing the target name first means that the NotNull check below can only pass
            // because of the rename.
            ClusteringResultManager.DeleteClusteringResult(Program.ConnStr, Program.ResultTable, "task_name", "data", "renamed-test");
            Run(AllDocs, "rename-test");
            Assert.Contains("rename-test", ClusteringResultManager.GetClusteringResultNames(Program.ConnStr, Program.ResultTable, "task_name"));

            ClusteringResultManager.RenameClusteringResult(Program.ConnStr, Program.ResultTable, "task_name", "rename-test", "renamed-test");
            // After the rename the old name finds nothing and the new name finds the stored
            // output.
            Assert.Null(Read("rename-test"));
            Assert.NotNull(Read("renamed-test"));

            // Deleting under the new name also leaves no test data behind, since rename-test no
            // longer exists.
            ClusteringResultManager.DeleteClusteringResult(Program.ConnStr, Program.ResultTable, "task_name", "data", "renamed-test");
            Assert.DoesNotContain("renamed-test", ClusteringResultManager.GetClusteringResultNames(Program.ConnStr, Program.ResultTable, "task_name"));
        }
    }
}
