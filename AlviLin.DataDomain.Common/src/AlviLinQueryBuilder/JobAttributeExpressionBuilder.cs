/*
 * Keeps a user and a task Guid on a partial ExpressionsHelper subclass; the constructor sets both,
 * and public setters can replace either later.
 */
using AlviLin.DataDomain.Common.Models.Identity;
using System;

namespace AlviLin.DataDomain.Common.AlviLinQueryBuilder
{
    public partial class JobAttributeExpressionBuilder : ExpressionsHelper
    {
        public Guid CurrentTaskId { get; set; }
        public AlviLinUser CurrentUser { get; set; }


        /// <summary>
        /// Stores both arguments as given, without checking for null or Guid.Empty.
        /// </summary>
        public JobAttributeExpressionBuilder(AlviLinUser user, Guid currentTask) {
            CurrentUser = user;
            CurrentTaskId = currentTask;
        }
    }
}
