using System.Text;
using Xunit;
using Expression = LDSymbolic.Form1.Expression;
using Term = LDSymbolic.Form1.Term;

namespace LDSymbolic.Tests
{
    /// <summary>The rules of Term and Expression that the derivations rest on.</summary>
    public class TermTests
    {
        public TermTests()
        {
            // The hash table is prepared before any Term is built, since tests compare term
            // hashes.
            Form1.prepareCryptTable();
        }

        static string Print(Term t)
        {
            var sb = new StringBuilder();
            t.Print(sb);
            return sb.ToString();
        }

        [Fact]
        public void CoefficientIsReducedWithItsSignOnTheNumerator()
        {
            // 6/-8 reduces to -3/4, with the sign on f1.
            Term t = new Term(6, -8, "x11");
            Assert.Equal(-3, t.f1);
            Assert.Equal(4, t.f2);
            Assert.Equal("-3/4*x11", Print(t));
            // -3/4 times -1 times 2 gives +3/2.
            Assert.Equal("+3/2*x11", Print(new Term(t, -1) * 2));
            // A term without names prints no "*".
            Assert.Equal("+5", Print(new Term(10, 2)));
        }

        [Fact]
        public void LikeTermsMergeWhateverTheOrderOfTheirNames()
        {
            // Names are sorted, so both terms get one key and 1/2+1/3 merges to 5/6.
            Term a = new Term(1, 2, "y12", "x11"), b = new Term(1, 3, "x11", "y12");
            Assert.Equal(a.str, b.str);
            Assert.Equal(a.hash, b.hash);
            Expression e = new Expression() + a + b + new Term(1, 1, "d2");
            Assert.Equal("+1*d2+5/6*x11*y12", e.Print());
            // A sum that reaches zero removes the term.
            e = e - new Term(5, 6, "x11", "y12") - new Term(1, 1, "d2");
            Assert.Empty(e.terms);
            Assert.Equal("0", e.Print());
        }

        [Fact]
        public void ProductMultipliesCoefficientsAndAddsPowers()
        {
            // Repeated names become powers, leaving d2, x11 and y11.
            Assert.Equal(3, new Term(1, 1, "d2", "x11", "y11", "x11", "y11").symbols.Count);
            Term p = new Term(2, 3, "x11", "y12") * new Term(3, 4, "x11", "d2");
            // 2/3*3/4 = 1/2, and x11 reaches power 2.
            Assert.Equal("+1/2*d2*x11^2*y12", Print(p));
            Assert.Equal(2, p.symbols["x11"]);
            // (x+y)(x-y): the xy products cancel.
            Expression e = (new Expression() + new Term(1, 1, "x") + new Term(1, 1, "y")) * (new Expression() + new Term(1, 1, "x") - new Term(1, 1, "y"));
            Assert.Equal("+1*x^2-1*y^2", e.Print());
        }

        [Fact]
        public void ReplaceRenamesOneSymbolInACopy()
        {
            Term t = new Term(1, 2, "c", "cd", "x11");
            // Renaming c to cd merges it into cd^2, and t itself stays unchanged.
            Term r = t.Replace("c", "cd");
            Assert.Equal("+1/2*cd^2*x11", Print(r));
            Assert.Equal("+1/2*c*cd*x11", Print(t));
            Assert.Equal(Form1.HashString("cd^2*x11"), r.hash);
            // Renaming an absent name leaves the key as it was.
            Assert.Equal(t.str, t.Replace("d", "d2").str);
        }

        [Fact]
        public void SplitTurnsDIntoD2AndCdAndCIntoC2AndCd()
        {
            Expression e = new Expression() + new Term(1, 1, "d", "x11") + new Term(1, 2, "c", "x11") + new Term(1, 3, "y11");
            // The cd coefficient is 1 from d plus 1/2 from c, which gives 3/2.
            Assert.Equal("+1/2*c2*x11+3/2*cd*x11+1*d2*x11+1/3*y11", e.Split().Print());
        }
    }
}
