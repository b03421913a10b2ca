namespace BLL.Clustering
{
    using DO.Clustering;
    using DAL.Clustering;
    using DO.Workflows;

    using System.Collections.Generic;
    using System;
    /// <summary>
    /// Static pass-through layer over ClusteringDALC; every method forwards its arguments
    /// unchanged, so table and field names are given by the caller on each call and nothing is
    /// cached between calls.
    /// </summary>
    public class ClusteringResultManager
    {
        /// <summary>
        /// Gets a list of clustering names.
        /// </summary>
        /// <param name="connName">Connection name.</param>
        /// <param name="resultTbl">Clustering results table name.</param>
        /// <param name="taskField">Field containing name tasks.</param>
        /// <returns></returns>
        public static List<String> GetClusteringResultNames(String connName, String resultTbl, String taskField)
        {
            return ClusteringDALC.ListClusteringOutputs(connName, resultTbl, taskField);
        }

        /// <summary>
        /// Retrieves a clustering output.
        /// </summary>
        /// <param name="connName">Connection name.</param>
        /// <param name="resultTbl">Clustering results table name.</param>
        /// <param name="taskField">Field containing name tasks.</param>
        /// <param name="dataField">Field containing BLOBs to be clustered.</param>
        /// <param name="taskName">The task for which results are requested.</param>
        /// <returns></returns>
        public static DocumentClusteringOutput GetClusteringOutput(String connName, String resultTbl, String taskField, String dataField, String taskName)
        {
            return ClusteringDALC.GetClusteringResult(connName, resultTbl, taskField, dataField, taskName);
        }

        /// <summary>
        /// Deletes the result set for a particular clustering task. To be done 
        /// before the clustering task must be rerun on this item.
        /// </summary>
        /// <param name="connStr">Connection string.</param>
        /// <param name="resultTbl">Clustering results table name.</param>
        /// <param name="taskField">Field containing name tasks.</param>
        /// <param name="dataField">Field containing BLOBs to be clustered.</param>
        /// <param name="taskName">The task to delete.</param>
        public static void DeleteClusteringResult(String connStr, String resultTbl, String taskField, String dataField, String taskName)
        {
            // Deletion goes by task name, so clearing it first keeps a rerun of the same task from
            // adding a second stored result under that name.
            ClusteringDALC.DeleteClusteringResult(connStr, resultTbl, taskField, dataField, taskName);
        }

        /// <summary>
        /// Renames a clustering result on the db.
        /// </summary>
        /// <param name="connStr">Connection string.</param>
        /// <param name="resultTable">Results table.</param>
        /// <param name="taskField">Field for the task names.</param>
        /// <param name="oldName">The old name to change.</param>
        /// <param name="newName">The new name to set.</param>
        public static void RenameClusteringResult(String connStr, String resultTable, String taskField, String oldName, String newName)
        {
            // Any clash between newName and an existing task name is left to the data layer;
            // nothing is checked here.
            ClusteringDALC.RenameClusteringResult(connStr, resultTable, taskField, oldName, newName);
        }
    }
}
