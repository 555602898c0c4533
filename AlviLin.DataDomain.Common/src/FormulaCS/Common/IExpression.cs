namespace FormulaCS.Common
{
    /// <summary>
    /// Defines an interface that can evaluate expression and return values
    /// </summary>
    public interface IExpression
    {
        /// <summary>
        /// Returns the value of the expression as an untyped object.
        /// </summary>
        object Evaluate();
    }
}
