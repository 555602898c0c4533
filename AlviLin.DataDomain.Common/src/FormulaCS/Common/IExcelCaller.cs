/*
 * Identifies a calling cell by read-only sheet name, row and column.
 */
namespace FormulaCS.Common
{
    public interface IExcelCaller
    {
        string Sheet { get; }
        int Row { get; }
        int Column { get; }
    }
}
