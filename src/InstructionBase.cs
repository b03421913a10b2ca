using System;

namespace DO.Workflows
{
    /// <summary>
    /// Base of the instructions that a workflow component hands to its worker.
    /// </summary>
    public abstract class InstructionBase
    {
        public Guid ComponentID { get; set; }
    }
}
