// Stands in for the FormulaCS formula library: a hand-written recursive-descent parser that builds the
// parse-tree contexts IFormulaVisitor names (precedence low to high: = <>, < > <= >=, &, + -, * /, ^, %, unary).
using System;
using System.Collections.Generic;
using System.Globalization;
using Antlr4.Runtime;
using Antlr4.Runtime.Tree;
using FormulaCS.Common;

namespace FormulaCS.Parser
{
    public class FormulaParser
    {
        public const int NUMBER = 1, STRING = 2, NAME = 3, ERROR = 4, OP = 5, EOF = -1;

        private readonly List<IToken> tokens;
        private int pos;

        /// <summary>
        /// Tokenizes the formula text itself, unlike an ANTLR-generated parser, which is built over
        /// the token stream of a separate lexer.
        /// </summary>
        public FormulaParser(string formula) { tokens = Tokenize(formula ?? ""); }

        /// <summary>main: '='? expr EOF. Throws FormatException on a malformed formula.</summary>
        public MainContext main()
        {
            var main = new MainContext();
            if (Is("=")) Take(main);
            Add(main, Equality());
            if (Peek.Type != EOF) throw Fail();
            return main;
        }

        public class ExprContext : ParserRuleContext
        {
            public IToken op;
            public ExprContext[] expr() => GetRuleContexts<ExprContext>();
            public ExprContext expr(int i) => GetRuleContext<ExprContext>(i);
        }
        public class MainContext : ParserRuleContext
        {
            public ExprContext expr() => GetRuleContext<ExprContext>(0);
            public override T Accept<T>(IParseTreeVisitor<T> v) => v is IFormulaVisitor<T> f ? f.VisitMain(this) : v.VisitChildren(this);
        }
        public class EqualityContext : ExprContext { public override T Accept<T>(IParseTreeVisitor<T> v) => v is IFormulaVisitor<T> f ? f.VisitEquality(this) : v.VisitChildren(this); }
        public class RelationalContext : ExprContext { public override T Accept<T>(IParseTreeVisitor<T> v) => v is IFormulaVisitor<T> f ? f.VisitRelational(this) : v.VisitChildren(this); }
        public class ConcatenateContext : ExprContext { public override T Accept<T>(IParseTreeVisitor<T> v) => v is IFormulaVisitor<T> f ? f.VisitConcatenate(this) : v.VisitChildren(this); }
        public class AddSubContext : ExprContext { public override T Accept<T>(IParseTreeVisitor<T> v) => v is IFormulaVisitor<T> f ? f.VisitAddSub(this) : v.VisitChildren(this); }
        public class MulDivContext : ExprContext { public override T Accept<T>(IParseTreeVisitor<T> v) => v is IFormulaVisitor<T> f ? f.VisitMulDiv(this) : v.VisitChildren(this); }
        public class PowContext : ExprContext { public override T Accept<T>(IParseTreeVisitor<T> v) => v is IFormulaVisitor<T> f ? f.VisitPow(this) : v.VisitChildren(this); }
        public class PercentageContext : ExprContext { public override T Accept<T>(IParseTreeVisitor<T> v) => v is IFormulaVisitor<T> f ? f.VisitPercentage(this) : v.VisitChildren(this); }
        public class UnaryContext : ExprContext { public override T Accept<T>(IParseTreeVisitor<T> v) => v is IFormulaVisitor<T> f ? f.VisitUnary(this) : v.VisitChildren(this); }
        public class ParenthesisContext : ExprContext { public override T Accept<T>(IParseTreeVisitor<T> v) => v is IFormulaVisitor<T> f ? f.VisitParenthesis(this) : v.VisitChildren(this); }
        public class NumberContext : ExprContext { public override T Accept<T>(IParseTreeVisitor<T> v) => v is IFormulaVisitor<T> f ? f.VisitNumber(this) : v.VisitChildren(this); }
        public class StringContext : ExprContext { public override T Accept<T>(IParseTreeVisitor<T> v) => v is IFormulaVisitor<T> f ? f.VisitString(this) : v.VisitChildren(this); }
        public class BooleanContext : ExprContext { public override T Accept<T>(IParseTreeVisitor<T> v) => v is IFormulaVisitor<T> f ? f.VisitBoolean(this) : v.VisitChildren(this); }
        public class ErrorContext : ExprContext { public override T Accept<T>(IParseTreeVisitor<T> v) => v is IFormulaVisitor<T> f ? f.VisitError(this) : v.VisitChildren(this); }
        public class CellRefContext : ExprContext { public override T Accept<T>(IParseTreeVisitor<T> v) => v is IFormulaVisitor<T> f ? f.VisitCellRef(this) : v.VisitChildren(this); }
        public class RangeContext : ExprContext { public override T Accept<T>(IParseTreeVisitor<T> v) => v is IFormulaVisitor<T> f ? f.VisitRange(this) : v.VisitChildren(this); }
        public class NameContext : ExprContext { public override T Accept<T>(IParseTreeVisitor<T> v) => v is IFormulaVisitor<T> f ? f.VisitName(this) : v.VisitChildren(this); }
        public class FunctionContext : ExprContext
        {
            public string Name => op.Text;
            public override T Accept<T>(IParseTreeVisitor<T> v) => v is IFormulaVisitor<T> f ? f.VisitFunction(this) : v.VisitChildren(this);
        }

        private ExprContext Equality() => Binary(Relational, () => new EqualityContext(), "=", "<>");
        private ExprContext Relational() => Binary(Concatenate, () => new RelationalContext(), "<", ">", "<=", ">=");
        private ExprContext Concatenate() => Binary(AddSub, () => new ConcatenateContext(), "&");
        private ExprContext AddSub() => Binary(MulDiv, () => new AddSubContext(), "+", "-");
        private ExprContext MulDiv() => Binary(Pow, () => new MulDivContext(), "*", "/");
        private ExprContext Pow() => Binary(Percentage, () => new PowContext(), "^");

        private ExprContext Binary(Func<ExprContext> operand, Func<ExprContext> make, params string[] ops)
        {
            var left = operand();
            while (Peek.Type == OP && Array.IndexOf(ops, Peek.Text) >= 0)
            {
                var node = make();
                Add(node, left);
                node.op = Take(node);
                Add(node, operand());
                left = node;
            }
            return left;
        }

        private ExprContext Percentage()
        {
            var e = Unary();
            while (Is("%"))
            {
                var node = new PercentageContext();
                Add(node, e);
                node.op = Take(node);
                e = node;
            }
            return e;
        }

        private ExprContext Unary()
        {
            if (!Is("-") && !Is("+")) return Primary();
            var node = new UnaryContext();
            node.op = Take(node);
            Add(node, Unary());
            return node;
        }

        private ExprContext Primary()
        {
            var t = Peek;
            ExprContext node;
            if (t.Type == NUMBER) node = new NumberContext();
            else if (t.Type == STRING) node = new StringContext();
            else if (t.Type == ERROR) node = new ErrorContext();
            else if (Is("("))
            {
                node = new ParenthesisContext();
                Take(node);
                Add(node, Equality());
                Expect(node, ")");
                return node;
            }
            else if (t.Type != NAME) throw Fail();
            else if (tokens[pos + 1].Text == "(")
            {
                var call = new FunctionContext();
                call.op = Take(call);
                Take(call);
                if (!Is(")"))
                {
                    Add(call, Equality());
                    while (Is(",")) { Take(call); Add(call, Equality()); }
                }
                Expect(call, ")");
                return call;
            }
            else if (IsCell(t.Text) && tokens[pos + 1].Text == ":")
            {
                node = new RangeContext();
                node.op = Take(node);
                Take(node);
                if (Peek.Type != NAME || !IsCell(Peek.Text)) throw Fail();
                Take(node);
                return node;
            }
            else if (IsCell(t.Text)) node = new CellRefContext();
            else if (t.Text.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || t.Text.Equals("FALSE", StringComparison.OrdinalIgnoreCase))
                node = new BooleanContext();
            else node = new NameContext();
            node.op = Take(node);
            return node;
        }

        private static bool IsCell(string s)
        {
            int i = 0;
            while (i < s.Length && char.IsLetter(s[i])) i++;
            int letters = i;
            while (i < s.Length && char.IsDigit(s[i])) i++;
            return letters > 0 && letters <= 3 && i > letters && i == s.Length;
        }

        private IToken Peek => tokens[pos];
        private bool Is(string op) => Peek.Type == OP && Peek.Text == op;
        private FormatException Fail() => new FormatException(Peek.Type == EOF
            ? "Unexpected end of formula" : string.Format("Unexpected '{0}' at {1}", Peek.Text, Peek.StartIndex));

        private IToken Take(ParserRuleContext parent)
        {
            var t = tokens[pos++];
            parent.AddChild(new TerminalNodeImpl(t) { Parent = parent });
            return t;
        }

        private void Expect(ParserRuleContext parent, string op)
        {
            if (!Is(op)) throw Fail();
            Take(parent);
        }

        private static void Add(ParserRuleContext parent, ParserRuleContext child)
        {
            child.Parent = parent;
            parent.AddChild(child);
        }

        private static List<IToken> Tokenize(string s)
        {
            var list = new List<IToken>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                int start = i, type;
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                {
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < s.Length && (s[i] == 'e' || s[i] == 'E'))
                    {
                        int j = i + 1;
                        if (j < s.Length && (s[j] == '+' || s[j] == '-')) j++;
                        if (j < s.Length && char.IsDigit(s[j])) { i = j; while (i < s.Length && char.IsDigit(s[i])) i++; }
                    }
                    type = NUMBER;
                    if (!double.TryParse(s.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                        throw new FormatException(string.Format("Bad number at {0}", start));
                }
                else if (c == '"')
                {
                    i++;
                    while (true)
                    {
                        if (i >= s.Length) throw new FormatException("Unterminated string");
                        if (s[i] == '"' && (i + 1 >= s.Length || s[i + 1] != '"')) { i++; break; }
                        i += s[i] == '"' ? 2 : 1;
                    }
                    type = STRING;
                }
                else if (c == '#')
                {
                    i++;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '/')) i++;
                    if (i < s.Length && (s[i] == '!' || s[i] == '?')) i++;
                    if (ErrorValue.Parse(s.Substring(start, i - start)) == null)
                        throw new FormatException(string.Format("Unknown error value at {0}", start));
                    type = ERROR;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '.')) i++;
                    type = NAME;
                }
                else
                {
                    i += (c == '<' || c == '>') && i + 1 < s.Length && (s[i + 1] == '=' || (c == '<' && s[i + 1] == '>')) ? 2 : 1;
                    if ("+-*/^%&=<>(),:".IndexOf(c) < 0 && i - start == 1) throw new FormatException(string.Format("Unexpected '{0}' at {1}", c, start));
                    type = OP;
                }
                list.Add(new CommonToken(type, s.Substring(start, i - start)) { StartIndex = start, StopIndex = i - 1 });
            }
            list.Add(new CommonToken(EOF, "<EOF>") { StartIndex = s.Length, StopIndex = s.Length - 1 });
            return list;
        }
    }
}
