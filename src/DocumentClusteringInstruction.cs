namespace DO.Clustering
{
    using DO.Workflows;

    /// <summary>
    /// Where ClusteringWorker reads the documents and their indexed terms, and where it stores
    /// the result. A "DB" is the schema that holds the tables.
    /// </summary>
    public class DocumentClusteringInstruction : InstructionBase
    {
        public string ConnStr { get; set; }
        public string SQL { get; set; }
        public string DocIDFieldFromSQL { get; set; }
        public string DocTitleFieldFromSQL { get; set; }
        public string TermDB { get; set; }
        public string TermTable { get; set; }
        public string TermIDFieldInTermTable { get; set; }
        public string PhraseFieldInTermTable { get; set; }
        public string MappingTable { get; set; }
        public string DocIDFieldInMappingTable { get; set; }
        public string TermIDFieldInMappingTable { get; set; }
        public string TermFreqFieldInMappingTable { get; set; }
        public string TaskName { get; set; }
        public string OutputDB { get; set; }
        public string ResultTable { get; set; }
        public string TaskNameField { get; set; }
        public string DataField { get; set; }
    }
}
