namespace FormulaCS.Common.Interfaces
{
    using System.Collections.Generic;

    /// <summary>
    /// Describes the range expander
    /// </summary>
    public interface IRangeExpander
    {
        /// <summary>
        /// Method to expand a string
        /// </summary>
        /// <param name="range">The range</param>
        /// <returns>A string</returns>
        string Expand(string range);

        /// <summary>
        /// Method to expand a string into a list
        /// </summary>
        /// <param name="range">The range</param>
        /// <returns>A list of strings</returns>
        List<string> ExpandList(string range);
    }
}
