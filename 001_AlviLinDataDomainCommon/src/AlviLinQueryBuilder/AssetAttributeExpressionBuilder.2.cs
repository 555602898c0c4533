namespace AlviLin.DataDomain.Common.AlviLinQueryBuilder
{
	public partial class AssetAttributeExpressionBuilder:ExpressionsHelper
	{
	}
}
