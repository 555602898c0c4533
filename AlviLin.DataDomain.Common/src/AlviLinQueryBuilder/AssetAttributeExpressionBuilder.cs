/*
 * Carries the user and task identifier for an expression builder that extends ExpressionsHelper,
 * set together by the constructor.
 */
using AlviLin.DataDomain.Common.Models.Identity;
using System;

namespace AlviLin.DataDomain.Common.AlviLinQueryBuilder
{
    public partial class AssetAttributeExpressionBuilder : ExpressionsHelper
    {
        public Guid CurrentTaskId
        {
            get;

            set ;
        }

        public AlviLinUser CurrentUser
        {
            get;
            set;
        }

        /// <summary>
        /// The user is stored without a null check, and both properties stay publicly settable
        /// after construction.
        /// </summary>
        public AssetAttributeExpressionBuilder(AlviLinUser user, Guid currentTask)
        {
            this.CurrentUser = user;
            this.CurrentTaskId = currentTask;
        }
    }
}
