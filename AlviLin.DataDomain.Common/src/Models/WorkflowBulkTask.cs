/*
 * Declares a bulk task kind of workflow item that adds no members and leaves the base class's
 * state unchanged.
 */
using AlviLin.DataDomain.Common.Models.Abstract;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    [DataContract(IsReference = true, Name = "WorkflowBulkTask")]
    public class WorkflowBulkTask:WorkflowItem
    {
        /// <summary>
        /// Default constructor for bulk task
        /// </summary>
        public WorkflowBulkTask()
        {

        }

    }
}
