using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace LDSymbolic.Tests
{
    /// <summary>Each job of the toolbar window, clicked as a user would.</summary>
    public class WindowTests
    {
        [Fact]
        public void CheckButtonsListTheMatchingPatterns()
        {
            using (var w = new Window())
            {
                w.Set("textBox1", "1≡2");
                Assert.Equal("1 1/1\r\n", w.Click("toolStripButton3"));
                // 1 and 3 are copies in one individual: the H_1≡H_3≍H_2 half of pattern 2 and
                // the H_1≍H_3～H_2 half of pattern 7 do not place them so.
                w.Set("textBox1", "1≍3");
                Assert.Equal("2 1/2\r\n3 1/1\r\n4 1/1\r\n7 1/2\r\n", w.Click("toolStripButton2"));
                foreach (var text in new[] { "1～2,3～4", "1～2, 3～4" })
                {
                    w.Set("textBox1", text);
                    Assert.Equal("11 2/2\r\n12 4/4\r\n14 4/4\r\n16 2/2\r\n18 4/4\r\n20 1/1\r\n", w.Click("toolStripButton1"));
                }
                // No condition rules a pattern out.
                w.Set("textBox1", "");
                Assert.Equal("1 1/1\r\n2 1/1\r\n3 1/1\r\n", w.Click("toolStripButton3"));
            }
        }

        static double[][] Table(string text, int columns)
        {
            var lines = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("Generation\tE(r2)\tVar(r2)\tE(r2d)\tVar(r2d)", lines[0]);
            return lines.Skip(1).Select(l => l.Split('\t').Select(o => double.Parse(o, CultureInfo.InvariantCulture)).ToArray())
                .Where(r => r.Length == columns).ToArray();
        }

        [Fact]
        public void SimulateR2GivesTheTableForEverySampledGeneration()
        {
            using (var w = new Window())
            {
                w.Set("toolStripTextBox4", "20");
                var rows = Table(w.Click("toolStripButton4"), 5);
                Assert.Equal(new double[] { 2, 4, 6, 8, 10 }, rows.Select(r => r[0]));
                // Founders all distinct: LD builds up by drift, r2d above r2.
                Assert.All(rows, r => Assert.InRange(r[1], 1E-4, 0.5));
                Assert.True(rows.Last()[1] > rows.First()[1]);
                Assert.All(rows, r => Assert.True(r[3] > r[1]));
                // DH with 25 females and 10 males: each male takes two or three females.
                w.Set("toolStripTextBox1", "25");
                w.Set("toolStripTextBox3", "10");
                ((ToolStripComboBox)w.Item("toolStripComboBox1")).SelectedIndex = 4;
                Assert.Equal(new double[] { 2, 4, 6, 8, 10 }, Table(w.Click("toolStripButton4"), 5).Select(r => r[0]));
            }
        }

        [Fact]
        public void SimulateR2FromAlleleProportionsStartsInFullLd()
        {
            using (var w = new Window())
            {
                w.Set("toolStripTextBox4", "20");
                var rows = Table(w.Click("toolStripButton12"), 5);
                Assert.Equal(5, rows.Length);
                // The two loci start as copies of each other (r2 = 1); recombination wears it down.
                Assert.All(rows, r => Assert.InRange(r[1], 0.05, 1.0));
                Assert.True(rows.Last()[1] < rows.First()[1]);
            }
        }

        /// <summary>Clicks button with MS 1, F = M = 5, v 4, c 0.1, 6 generations, 2400 replicates of 10
        /// locus pairs, and checks the 13 coefficients against GetOmega^6 · X0.</summary>
        static void AssertAgreesWithGetOmega(string button, Matrix<double> X0)
        {
            using (var w = new Window())
            {
                foreach (var (box, text) in new[] { ("toolStripTextBox1", "5"), ("toolStripTextBox3", "5"), ("toolStripTextBox4", "2400"), ("toolStripTextBox6", "6") })
                    w.Set(box, text);
                var values = w.Click(button).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
                    .Skip(7).Select(l => double.Parse(l.Split('=')[1], CultureInfo.InvariantCulture)).ToArray();
                Assert.Equal(13, values.Length);
                var omega = Matrix<double>.Build.DenseOfArray((double[,])w.Call("GetOmega", 1, 10.0, 4.0, 1.0, 0.1));
                var X = X0;
                for (int i = 0; i < 6; i++) { X = omega * X; }
                // The standard error stays under 0.0016 here (measured over repeated runs).
                for (int i = 0; i < 13; i++) { Assert.InRange(values[i] - X[i, 0], -0.006, 0.006); }
            }
        }

        [Fact]
        public void IdentityCoefficientsAgreeWithGetOmega()
        {
            AssertAgreesWithGetOmega("toolStripButton16", Form1.VecOne);
        }

        [Fact]
        public void IdentityCoefficientsFromAlleleProportionsAgreeWithGetOmega()
        {
            // Proportions 1,3 over 40 copies: copies 0-9 carry allele 0 at both loci, the rest
            // allele 1, so individual 2 holds two of each. Theta1 = 8/120 (its differing ordered
            // pairs), Theta2 = (2·10·30 − 8)/1440; the rest counted the same way.
            AssertAgreesWithGetOmega("toolStripButton17", Matrix<double>.Build.DenseOfColumnArrays(new[] {
                1 / 15.0, 37 / 90.0, 34 / 90.0, 1 / 30.0, 37 / 180.0, 1 / 30.0, 31 / 90.0, 0, 107 / 540.0, 7 / 270.0, 13 / 90.0, 1 / 15.0, 1 / 30.0 }));
        }

        [Fact]
        public void DeriveButtonsShowWhatEachDerivationGives()
        {
            using (var w = new Window())
            {
                // Every cell of theta's table cancels against its set average.
                Assert.Equal("g[i,j] cells left after the corrections: none", w.Click("toolStripButton11"));
                var gamma = w.Click("toolStripButton9");
                Assert.StartsWith("a =\r\n+1/256*c*x11*x12*y11*y12\r\n+1/512*c*x11*x12*y11*y21\r\n", gamma);
                Assert.Contains("\r\n\r\nb =\r\n+", gamma);
                var gamma12 = w.Click("toolStripButton10");
                Assert.StartsWith("left_expression =\r\n+1/16000*c2*x11*x12*y11*y12\r\n+3/32000*c2*x11*x12*y11*y13\r\n", gamma12);
            }
        }
    }
}
