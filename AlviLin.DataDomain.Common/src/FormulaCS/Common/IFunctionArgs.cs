namespace FormulaCS.Common
{
    /// <summary>
    /// Defines the interface of a function argument
    /// </summary>
    public interface IFunctionArgs
    {
        /// <summary>
        /// Parameters
        /// </summary>
        IExpression[] Parameters { get; set; }

        /// <summary>
        /// Indicate that the result set
        /// </summary>
        bool HasResult { get; }

        /// <summary>
        /// The result of the function
        /// </summary>
        object Result { get; set; }
    }
}
