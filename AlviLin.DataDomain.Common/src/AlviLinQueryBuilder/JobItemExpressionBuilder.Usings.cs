using AlviLin.DataDomain.Common.AlviLinQueryBuilder.Models;
using FormulaCS.Parser;
using LinqKit;

namespace AlviLin.DataDomain.Common.AlviLinQueryBuilder
{
    public partial class JobItemExpressionBuilder : ExpressionsHelper
    {
    }
}
