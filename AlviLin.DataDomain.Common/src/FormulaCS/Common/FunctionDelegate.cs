/*
 * Defines a handler signature that takes function arguments and the calling cell, and returns
 * void.
 */
namespace FormulaCS.Common
{
    public delegate void FunctionDelegate(IFunctionArgs args, IExcelCaller caller);
}
