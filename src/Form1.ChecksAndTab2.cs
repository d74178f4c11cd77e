/*
 * Toolbar handlers in this part of the form run a check or a symbolic derivation and write the
 * resulting text into textBox2. The three check buttons pass textBox1's text to CheckTheta,
 * CheckGamma or CheckDelta. The derive handler takes no input text and picks its derivation from
 * the clicked button's Tag. GetTab2 shares no state with the handlers and returns a fresh 13-by-4
 * table of coefficients computed from n and v.
 */
using System;
using System.Windows.Forms;

namespace LDSymbolic
{
    public partial class Form1 : Form
    {
        private void toolStripButton3_Click(object sender, EventArgs e) //проверка theta
        {
            textBox2.Text = CheckTheta(textBox1.Text);
        }

        private void toolStripButton2_Click(object sender, EventArgs e) //проверка gamma
        {
            textBox2.Text = CheckGamma(textBox1.Text);
        }

        private void toolStripButton1_Click(object sender, EventArgs e) //проверка delta
        {
            textBox2.Text = CheckDelta(textBox1.Text);
        }

        /// <summary>
        /// Buttons 11, 9 and 10 run the derivation their Tag names (0 theta, 1 gamma, 2 gamma12)
        /// and show what it gives, an expression one term a line (a text box lays out lines of
        /// many thousand characters very slowly).
        /// </summary>
        private void toolStripButtonDerive_Click(object sender, EventArgs e)
        {
            // Both start empty and are passed by ref, so DeriveGamma and DeriveGamma12 can fill or
            // replace them; the theta case uses neither.
            Expression a = new Expression(), b = new Expression();
            // Every '+' or '-' in the printed text starts a new line, wherever it occurs in the
            // string.
            Func<Expression, string> lines = x => x.Print().Replace("+", "\r\n+").Replace("-", "\r\n-");
            // Tag is unboxed straight to int, so a Tag of any other type throws
            // InvalidCastException, and a value outside 0 to 2 leaves textBox2 unchanged.
            switch ((int)((ToolStripButton)sender).Tag)
            {
                case 0:
                    string cells = DeriveTheta();
                    // An empty result from DeriveTheta is shown as "none" rather than as a blank
                    // after the colon.
                    textBox2.Text = "g[i,j] cells left after the corrections: " + (cells.Length > 0 ? cells : "none");
                    break;
                case 1: DeriveGamma(ref a, ref b); textBox2.Text = "a =" + lines(a) + "\r\n\r\nb =" + lines(b); break;
                // DeriveGamma12 receives b as well, but only a is displayed.
                case 2: DeriveGamma12(ref a, ref b); textBox2.Text = "left_expression =" + lines(a); break;
            }
        }

        /// <summary>
        /// Each entry is a closed form in n and v divided by n cubed and, in many cells, by a power
        /// of v; with double arithmetic, n or v equal to zero yields infinities or NaN instead of
        /// an exception. Example with n = 2, v = 2: Tab2[7,0] = 1·1·1 / (8·4) = 0.03125, and
        /// Tab2[10,0] = (−1)(0)(1) / 8 = 0.
        /// </summary>
        private double[,] GetTab2(double n, double v)
        {
            double[,] Tab2 = new double[13, 4];

            // The powers are computed once and reused across all 52 formulas.
            double n3 = n * n * n;
            double v2 = v * v;
            double v3 = v * v * v;

            Tab2[0, 0] = (v - 1) * (2 + n * v * (n * v - 2)) / (n3 * v3);
            Tab2[0, 1] = 2 * (n - 1) * (n - 1) * (v - 1) / (n3 * v);
            Tab2[0, 2] = 2 * (v - 1) / (n3 * v3);
            Tab2[0, 3] = 2 * (n - 1) * (n - 1) * (v - 1) / (n3 * v);

            Tab2[1, 0] = (n - 1) * (2 + n * v * (n * v - 2)) / (n3 * v2);
            Tab2[1, 1] = (n - 1) * (2 + (n - 2) * n) / n3;
            Tab2[1, 2] = 2 * (n - 1) / (n3 * v2);
            Tab2[1, 3] = 2 * (n - 1) / n3;

            Tab2[2, 0] = -2 * (n - 1) * (v - 1) * (n * v - 2) / (n3 * v2);
            Tab2[2, 1] = 2 * (n - 1) * (2 + (n - 2) * n) * (v - 1) / n3;
            Tab2[2, 2] = 4 * (n - 1) * (v - 1) / (n3 * v2);
            Tab2[2, 3] = 4 * (n - 1) * (v - 1) / n3;

            Tab2[3, 0] = -4 * (n - 1) * (v - 1) * (n * v - 2) / (n3 * v2);
            Tab2[3, 1] = -8 * (n - 1) * (n - 1) * (v - 1) / n3;
            Tab2[3, 2] = 8 * (n - 1) * (v - 1) / (n3 * v2);
            Tab2[3, 3] = -8 * (n - 1) * (n - 1) * (v - 1) / n3;

            Tab2[4, 0] = -2 * (n - 2) * (n - 1) * (n * v - 2) / (n3 * v);
            Tab2[4, 1] = -2 * (n - 2) * (n - 2) * (n - 1) * v / n3;
            Tab2[4, 2] = 4 * (n - 2) * (n - 1) / (n3 * v);
            Tab2[4, 3] = 4 * (n - 2) * (n - 1) * v / n3;

            Tab2[5, 0] = -2 * (v - 2) * (v - 1) * (n * v - 2) / (n3 * v3);
            Tab2[5, 1] = 4 * (n - 1) * (n - 1) * (v - 2) * (v - 1) / (n3 * v);
            Tab2[5, 2] = 4 * (v - 2) * (v - 1) / (n3 * v3);
            Tab2[5, 3] = 4 * (n - 1) * (n - 1) * (v - 2) * (v - 1) / (n3 * v);

            Tab2[6, 0] = 2 * (n - 1) * (v - 1) * (v - 1) / (n3 * v2);
            Tab2[6, 1] = (n - 1) * (2 + (n - 2) * n) * (v - 1) * (v - 1) / n3;
            Tab2[6, 2] = 2 * (n - 1) * (v - 1) * (v - 1) / (n3 * v2);
            Tab2[6, 3] = 2 * (n - 1) * (v - 1) * (v - 1) / n3;

            Tab2[7, 0] = (n - 1) * (v - 1) * (v - 1) / (n3 * v2);
            Tab2[7, 1] = (n - 1) * (v - 1) * (v - 1) / n3;
            Tab2[7, 2] = (n - 1) * (v - 1) * (v - 1) / (n3 * v2);
            Tab2[7, 3] = (n - 1) * (n - 1) * (n - 1) * (v - 1) * (v - 1) / n3;

            Tab2[8, 0] = 4 * (n - 2) * (n - 1) * (v - 1) / (n3 * v);
            Tab2[8, 1] = -2 * (n - 2) * (n - 2) * (n - 1) * (v - 1) * v / n3;
            Tab2[8, 2] = 4 * (n - 2) * (n - 1) * (v - 1) / (n3 * v);
            Tab2[8, 3] = 4 * (n - 2) * (n - 1) * (v - 1) * v / n3;

            Tab2[9, 0] = 2 * (n - 2) * (n - 1) * (v - 1) / (n3 * v);
            Tab2[9, 1] = 2 * (n - 2) * (n - 1) * (v - 1) * v / n3;
            Tab2[9, 2] = 2 * (n - 2) * (n - 1) * (v - 1) / (n3 * v);
            Tab2[9, 3] = -2 * (n - 2) * (n - 1) * (n - 1) * (v - 1) * v / n3;

            // Row 10 carries the factor (n−3)(n−2)(n−1), so all four of its cells are zero when n
            // is 1, 2 or 3.
            Tab2[10, 0] = (n - 3) * (n - 2) * (n - 1) / n3;
            Tab2[10, 1] = (n - 3) * (n - 2) * (n - 1) * v2 / n3;
            Tab2[10, 2] = (n - 3) * (n - 2) * (n - 1) / n3;
            Tab2[10, 3] = (n - 3) * (n - 2) * (n - 1) * v2 / n3;

            // Row 11 carries the factor (v−3)(v−2)(v−1), so all four of its cells are zero when v
            // is 1, 2 or 3.
            Tab2[11, 0] = (v - 3) * (v - 2) * (v - 1) / (n3 * v3);
            Tab2[11, 1] = (n - 1) * (n - 1) * (v - 3) * (v - 2) * (v - 1) / (n3 * v);
            Tab2[11, 2] = (v - 3) * (v - 2) * (v - 1) / (n3 * v3);
            Tab2[11, 3] = (n - 1) * (n - 1) * (v - 3) * (v - 2) * (v - 1) / (n3 * v);

            Tab2[12, 0] = 4 * (n - 1) * (v - 2) * (v - 1) / (n3 * v2);
            Tab2[12, 1] = -4 * (n - 1) * (n - 1) * (v - 2) * (v - 1) / n3;
            Tab2[12, 2] = 4 * (n - 1) * (v - 2) * (v - 1) / (n3 * v2);
            Tab2[12, 3] = -4 * (n - 1) * (n - 1) * (v - 2) * (v - 1) / n3;

            return Tab2;
        }
    }
}
