/*
 * Runs ExpressionParser.CalculateExpression on three kinds of formula and compares the string it
 * returns; a formula that can't be parsed returns "#VALUE!".
 */
using AlviLin.DataDomain.Common.Helpers;
using Xunit;

namespace AlviLin.Tests
{
    public class FormulaTests
    {
        private readonly ExpressionParser parser = new ExpressionParser();

        [Fact]
        public void NestedStandardFunctionsAndOperators()
        {
            // MAX is 4 and "ab" equals "AB", so the result is ROUND(5 * 2^2 - 3, 0): ^ is applied
            // before *, giving 20 - 3 = 17.
            Assert.Equal("17", parser.CalculateExpression(
                "IF(AND(MAX(1, 4, 2) >= 4, \"a\" & \"b\" = \"AB\"), ROUND(SUM(2, 3) * 2 ^ 2 - 10% * 30, 0), -1)"));
        }

        [Fact]
        public void CustomAbsIntFloat()
        {
            // This is 7 only if int truncates toward zero; flooring -7.9 would give -8, so 8.
            Assert.Equal("7", parser.CalculateExpression("abs(int(\"-7.9\"))"));
            Assert.Equal("5", parser.CalculateExpression("float(\"2.5\") * 2"));
            // beyond Int32 and printed without a "."
            Assert.Equal("10000000000", parser.CalculateExpression("abs(-1E10)"));
        }

        [Fact]
        public void MalformedFormulaGivesErrorValue()
        {
            Assert.Equal("#VALUE!", parser.CalculateExpression("SUM(1, 2"));
        }
    }
}
