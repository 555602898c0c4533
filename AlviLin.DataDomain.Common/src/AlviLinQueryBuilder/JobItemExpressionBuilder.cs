/*
 * Keeps the user and task identifier passed to the constructor in public, settable properties of
 * this partial builder.
 */
using System;
using AlviLin.DataDomain.Common.Models.Identity;

namespace AlviLin.DataDomain.Common.AlviLinQueryBuilder
{
    public partial class JobItemExpressionBuilder : ExpressionsHelper
    {
        public Guid CurrentTaskId { get; set; }
        public AlviLinUser CurrentUser { get; set; }
        /// <summary>
        /// Neither argument is checked, so null or empty values are stored as given.
        /// </summary>
        public JobItemExpressionBuilder(AlviLinUser user, Guid currentTask)
        {
            CurrentUser = user;
            CurrentTaskId = currentTask;
        }
    }
}
