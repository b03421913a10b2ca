using System;
using DO.Workflows;

namespace BLL.Workflows
{
    public delegate void WorkerFinished(Guid jobTicket, Type workerType, InstructionBase instruction, ResultBase output);

    public delegate void WorkerHasError(Guid jobTicket, Type workerType, InstructionBase instruction, string error, bool isFatal);

    public delegate void WorkerStatusChanged(Guid jobTicket, Type workerType, InstructionBase instruction, string workflowName, string componentName, string message, int percent);

    /// <summary>
    /// A workflow step: the host sets the instruction and the job's names, subscribes to the
    /// events and calls DoWork.
    /// </summary>
    public abstract class WorkerBase
    {
        public Guid JobTicket { get; set; }
        public string WorkflowName { get; set; }
        public string ComponentName { get; set; }

        public abstract InstructionBase Instruction { get; set; }
        public abstract ResultBase Output { get; }
        public abstract Type ComponentType { get; }
        public abstract Type InstructionType { get; }

        public abstract event WorkerFinished WorkerFinishedEvent;
        public abstract event WorkerHasError WorkerErredEvent;
        public abstract event WorkerStatusChanged WorkerStatusChangedEvent;

        /// <summary>
        /// Runs the work on the caller's thread.
        /// </summary>
        public void DoWork()
        {
            StartWork();
        }

        protected abstract void StartWork();
    }
}
