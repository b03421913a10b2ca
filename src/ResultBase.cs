using System;

namespace DO.Workflows
{
    /// <summary>
    /// Base of the results that a worker hands back to its workflow.
    /// </summary>
    public abstract class ResultBase
    {
        protected ResultBase(Guid componentID, Guid jobTicket)
        {
            ComponentID = componentID;
            JobTicket = jobTicket;
        }

        public Guid ComponentID { get; private set; }
        public Guid JobTicket { get; private set; }
    }
}
