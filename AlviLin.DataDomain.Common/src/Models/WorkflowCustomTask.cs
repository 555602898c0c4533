/*
 * Declares a custom task kind of workflow item with no members of its own beyond its base.
 */
using AlviLin.DataDomain.Common.Models.Abstract;
using System.Runtime.Serialization;

namespace AlviLin.DataDomain.Common.Models
{
    [DataContract(IsReference = true, Name = "WorkflowCustomTask")]
    public class WorkflowCustomTask:WorkflowItem
    {
        public WorkflowCustomTask()
        {
           
        }
      
    }
}
