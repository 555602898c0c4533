namespace FormulaCS.Parser
{
    using System;
    using Antlr4.Runtime.Misc;
    using Antlr4.Runtime.Tree;

    /// <summary>
    /// This interface defines a complete generic visitor for a parse tree produced
    /// by <see cref="FormulaParser"/>.
    /// </summary>
    /// <typeparam name="Result">The return type of the visit operation.</typeparam>
    /// <remarks>
    /// Implement this interface to define strongly-typed visitor behavior, and
    /// to discard the <see cref="IParseTreeVisitor{Result}.VisitChildren"/>
    /// method of the <see cref="AbstractParseTreeVisitor{Result}"/> class.
    /// </remarks>
    [System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.7")]
    [CLSCompliant(false)]
    public interface IFormulaVisitor<Result> : IParseTreeVisitor<Result>
    {
        /// <summary>
        /// Visit a parse tree produced by <see cref="FormulaParser.main"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitMain([NotNull] FormulaParser.MainContext context);

        /// <summary>
        /// Visit a parse tree produced by the <c>MulDiv</c>
        /// labeled alternative in <see cref="FormulaParser.expr"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitMulDiv([NotNull] FormulaParser.MulDivContext context);

        /// <summary>
        /// Visit a parse tree produced by the <c>AddSub</c>
        /// labeled alternative in <see cref="FormulaParser.expr"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitAddSub([NotNull] FormulaParser.AddSubContext context);

        /// <summary>
        /// Visit a parse tree produced by the <c>Percentage</c>
        /// labeled alternative in <see cref="FormulaParser.expr"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitPercentage([NotNull] FormulaParser.PercentageContext context);

        /// <summary>
        /// Visit a parse tree produced by the <c>Relational</c>
        /// labeled alternative in <see cref="FormulaParser.expr"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitRelational([NotNull] FormulaParser.RelationalContext context);

        /// <summary>
        /// Visit a parse tree produced by the <c>Error</c>
        /// labeled alternative in <see cref="FormulaParser.expr"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitError([NotNull] FormulaParser.ErrorContext context);

        /// <summary>
        /// Visit a parse tree produced by the <c>String</c>
        /// labeled alternative in <see cref="FormulaParser.expr"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitString([NotNull] FormulaParser.StringContext context);

        /// <summary>
        /// Visit a parse tree produced by the <c>Range</c>
        /// labeled alternative in <see cref="FormulaParser.expr"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitRange([NotNull] FormulaParser.RangeContext context);

        /// <summary>
        /// Visit a parse tree produced by the <c>Unary</c>
        /// labeled alternative in <see cref="FormulaParser.expr"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitUnary([NotNull] FormulaParser.UnaryContext context);

        /// <summary>
        /// Visit a parse tree produced by the <c>CellRef</c>
        /// labeled alternative in <see cref="FormulaParser.expr"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitCellRef([NotNull] FormulaParser.CellRefContext context);

        /// <summary>
        /// Visit a parse tree produced by the <c>Name</c>
        /// labeled alternative in <see cref="FormulaParser.expr"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitName([NotNull] FormulaParser.NameContext context);

        /// <summary>
        /// Visit a parse tree produced by the <c>Function</c>
        /// labeled alternative in <see cref="FormulaParser.expr"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitFunction([NotNull] FormulaParser.FunctionContext context);

        /// <summary>
        /// Visit a parse tree produced by the <c>Parenthesis</c>
        /// labeled alternative in <see cref="FormulaParser.expr"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitParenthesis([NotNull] FormulaParser.ParenthesisContext context);

        /// <summary>
        /// Visit a parse tree produced by the <c>Number</c>
        /// labeled alternative in <see cref="FormulaParser.expr"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitNumber([NotNull] FormulaParser.NumberContext context);

        /// <summary>
        /// Visit a parse tree produced by the <c>Concatenate</c>
        /// labeled alternative in <see cref="FormulaParser.expr"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitConcatenate([NotNull] FormulaParser.ConcatenateContext context);

        /// <summary>
        /// Visit a parse tree produced by the <c>Pow</c>
        /// labeled alternative in <see cref="FormulaParser.expr"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitPow([NotNull] FormulaParser.PowContext context);

        /// <summary>
        /// Visit a parse tree produced by the <c>Equality</c>
        /// labeled alternative in <see cref="FormulaParser.expr"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitEquality([NotNull] FormulaParser.EqualityContext context);

        /// <summary>
        /// Visit a parse tree produced by the <c>Boolean</c>
        /// labeled alternative in <see cref="FormulaParser.expr"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitBoolean([NotNull] FormulaParser.BooleanContext context);
    }
}
