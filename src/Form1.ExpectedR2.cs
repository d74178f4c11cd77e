/*
 * Builds a 13 by 13 coefficient matrix from Ne, v, c and f, using a separate block of closed-form
 * entries for each MS from 0 to 4. Getd2Exact applies that matrix again and again to a 13-entry
 * start column. Between passes it rescales the column to a largest magnitude of 1 and squares the
 * matrix, and it stops once the column no longer changes. Getd2 then takes the dot products of the
 * settled column with two Tab2 columns chosen by type and divides one by the other. The methods
 * are static and keep no state between calls; they read only their arguments and the VecOne
 * fallback.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MathNet.Numerics.LinearAlgebra;
namespace LDSymbolic
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Returns a new 13 by 13 array whose entries are rational expressions in Ne, v and c, plus
        /// f for MS 3 and 4 only. Getd2Exact multiplies this matrix by a 13-row column, so entry
        /// [i, j] multiplies element j of the column when element i is formed. No input is checked.
        /// Denominators hold Ne, v and v - 1, and, depending on MS, also Ne - 1, v - 3 and 1 + f. A
        /// zero in any of them gives infinity or NaN under double arithmetic, not an exception.
        /// </summary>
        private static double[,] GetOmega(int MS, double Ne, double v, double f, double c)
        {
            // The powers are computed once and reused by every branch; each is a plain product, so
            // Ne = 10 gives N2 = 100 and N3 = 1000, and v = 2 gives v2 = 4 and v3 = 8. Only the MS
            // 3 and 4 branches read f2, and only rows 0 and 1 read c2, but all of them are
            // computed whatever MS is.
            double c2 = c * c;
            double N2 = Ne * Ne;
            double N3 = N2 * Ne;
            double v2 = v * v;
            double v3 = v2 * v;
            double f2 = f * f;

            // A new double array starts with every element 0, so the explicit zero assignments
            // below repeat that value. An MS outside 0 to 4 matches no branch and returns the
            // all-zero matrix. Each branch assigns all 169 entries, and the tests compare one int
            // with distinct values, so at most one branch runs.
            double[,] output = new double[13, 13];

            // This branch has only three distinct rows: rows 0 and 1 share one set of formulas,
            // rows 2 to 5 a second and rows 6 to 12 a third. Multiplying by a column therefore
            // gives at most three distinct values, repeated within those groups, and the matrix
            // has rank at most 3. Rows 1, 4 and 10 here also appear unchanged in MS 1 and MS 2.
            if (MS == 0)
            {
                // The numerator is (v - 1)^2 (1 - 2c) + c^2 (v^2 - 2v + 2), over Ne (v - 1) v.
                // Worked: c = 0, v = 2, Ne = 10 gives numerator 1 and denominator 20, so 0.05. The
                // v and (v - 1) factors make v = 0 and v = 1 divisions by zero.
                output[0, 0] = ((-1 + v) * (-1 + v) - 2 * c * ((-1 + v) * (-1 + v)) + c2 * (2 - 2 * v + v2)) / (Ne * (-1 + v) * v);
                // This is (1 - c)^2 (Ne - 1) / Ne: c = 0 and Ne = 10 give 0.9, and it is 0 at c =
                // 1 or Ne = 1. In every branch, columns 3, 4, 7, 8, 9, 10 and 12 of rows 0 and 1
                // are zero, so these rows read only elements 0, 1, 2, 5, 6 and 11 of the column.
                output[0, 1] = (-1 + c) * (-1 + c) * (-1 + Ne) / Ne;
                // This equals 2c (1 - c)(Ne - 1) / Ne. It vanishes at c = 0 and c = 1; c = 0.5 and
                // Ne = 10 give 2 * 0.5 * 0.5 * 0.9 = 0.45.
                output[0, 2] = -(2 * (-1 + c) * c * (-1 + Ne) / Ne);
                output[0, 3] = 0;
                output[0, 4] = 0;
                // The factor (1 + c (v - 2) - v) is (1 - v) + c (v - 2), and the separate (v - 2)
                // factor zeroes the entry at v = 2. Worked: c = 0.5, v = 3, Ne = 10 gives the
                // factor -1.5, so -(1 * -1.5 * 1 / 60) = 0.025.
                output[0, 5] = -(2 * c * (1 + c * (-2 + v) - v) * (-2 + v) / (Ne * (-1 + v) * v));
                // Columns 1, 2 and 6 are (1 - c)^2, 2c (1 - c) and c^2, each times (Ne - 1) / Ne.
                // They therefore add to exactly (Ne - 1) / Ne for any c, which is 0.9 at Ne = 10.
                output[0, 6] = c2 * (-1 + Ne) / Ne;
                output[0, 7] = 0;
                output[0, 8] = 0;
                output[0, 9] = 0;
                output[0, 10] = 0;
                // The expression 6 - 5v + v^2 factors as (v - 2)(v - 3), so this entry is zero at
                // v = 2 and v = 3. With c = 1, v = 4, Ne = 10 it is 1 * 2 / (10 * 3 * 4) = 1/60.
                output[0, 11] = c2 * (6 - 5 * v + v2) / (Ne * (-1 + v) * v);
                output[0, 12] = 0;
                // Row 1 uses the row 0 formulas. The same row 1 formulas recur unchanged in all
                // five branches, so element 1 of the product never depends on MS.
                output[1, 0] = ((-1 + v) * (-1 + v) - 2 * c * ((-1 + v) * (-1 + v)) + c2 * (2 - 2 * v + v2)) / (Ne * (-1 + v) * v);
                output[1, 1] = (-1 + c) * (-1 + c) * (-1 + Ne) / Ne;
                output[1, 2] = -(2 * (-1 + c) * c * (-1 + Ne) / Ne);
                output[1, 3] = 0;
                output[1, 4] = 0;
                output[1, 5] = -(2 * c * (1 + c * (-2 + v) - v) * (-2 + v) / (Ne * (-1 + v) * v));
                output[1, 6] = c2 * (-1 + Ne) / Ne;
                output[1, 7] = 0;
                output[1, 8] = 0;
                output[1, 9] = 0;
                output[1, 10] = 0;
                output[1, 11] = c2 * (6 - 5 * v + v2) / (Ne * (-1 + v) * v);
                output[1, 12] = 0;
                // Rows 2 to 5 share one set of formulas in this branch, scaled by 1 / Ne^2 with v
                // or v^2 below, so v = 0 is a division by zero throughout. The term (-1 - c (v -
                // 2) + v) is the negation of the factor used in column 2. For c = 0 and v = 3 it
                // is 2, making the entry 2 / (9 Ne^2).
                output[2, 0] = (-1 - c * (-2 + v) + v) / (N2 * v2);
                output[2, 1] = -((-1 + c) * (-1 + Ne) / (N2 * v));
                output[2, 2] = -((-1 + Ne) * (1 + c * (-2 + v) - v) / (N2 * v));
                output[2, 3] = -(2 * (-1 + Ne) * (1 + c * (-2 + v) - v) / (N2 * v));
                // The product (Ne - 2)(Ne - 1) zeroes columns 4 and 8 of these rows at Ne = 1 and
                // Ne = 2. At Ne = 10 with c = 0 this entry is -((-1) * 8 * 9 / 100) = 0.72.
                output[2, 4] = -((-1 + c) * (-2 + Ne) * (-1 + Ne) / N2);
                output[2, 5] = -((1 + c * (-4 + v) - v) * (-2 + v) / (N2 * v2));
                output[2, 6] = c * (-1 + Ne) * (-1 + v) / (N2 * v);
                output[2, 7] = 0;
                output[2, 8] = c * (-2 + Ne) * (-1 + Ne) / N2;
                output[2, 9] = 0;
                output[2, 10] = 0;
                // The factors (v - 3)(v - 2) zero column 11 at v = 2 and v = 3. At v = 4, c = 1,
                // Ne = 10 the entry is 1 * 2 / (100 * 16) = 0.00125.
                output[2, 11] = c * (-3 + v) * (-2 + v) / (N2 * v2);
                output[2, 12] = 2 * c * (-1 + Ne) * (-2 + v) / (N2 * v);
                output[3, 0] = (-1 - c * (-2 + v) + v) / (N2 * v2);
                output[3, 1] = -((-1 + c) * (-1 + Ne) / (N2 * v));
                output[3, 2] = -((-1 + Ne) * (1 + c * (-2 + v) - v) / (N2 * v));
                output[3, 3] = -(2 * (-1 + Ne) * (1 + c * (-2 + v) - v) / (N2 * v));
                output[3, 4] = -((-1 + c) * (-2 + Ne) * (-1 + Ne) / N2);
                output[3, 5] = -((1 + c * (-4 + v) - v) * (-2 + v) / (N2 * v2));
                output[3, 6] = c * (-1 + Ne) * (-1 + v) / (N2 * v);
                output[3, 7] = 0;
                output[3, 8] = c * (-2 + Ne) * (-1 + Ne) / N2;
                output[3, 9] = 0;
                output[3, 10] = 0;
                output[3, 11] = c * (-3 + v) * (-2 + v) / (N2 * v2);
                output[3, 12] = 2 * c * (-1 + Ne) * (-2 + v) / (N2 * v);
                output[4, 0] = (-1 - c * (-2 + v) + v) / (N2 * v2);
                output[4, 1] = -((-1 + c) * (-1 + Ne) / (N2 * v));
                output[4, 2] = -((-1 + Ne) * (1 + c * (-2 + v) - v) / (N2 * v));
                output[4, 3] = -(2 * (-1 + Ne) * (1 + c * (-2 + v) - v) / (N2 * v));
                output[4, 4] = -((-1 + c) * (-2 + Ne) * (-1 + Ne) / N2);
                output[4, 5] = -((1 + c * (-4 + v) - v) * (-2 + v) / (N2 * v2));
                output[4, 6] = c * (-1 + Ne) * (-1 + v) / (N2 * v);
                output[4, 7] = 0;
                output[4, 8] = c * (-2 + Ne) * (-1 + Ne) / N2;
                output[4, 9] = 0;
                output[4, 10] = 0;
                output[4, 11] = c * (-3 + v) * (-2 + v) / (N2 * v2);
                output[4, 12] = 2 * c * (-1 + Ne) * (-2 + v) / (N2 * v);
                output[5, 0] = (-1 - c * (-2 + v) + v) / (N2 * v2);
                output[5, 1] = -((-1 + c) * (-1 + Ne) / (N2 * v));
                output[5, 2] = -((-1 + Ne) * (1 + c * (-2 + v) - v) / (N2 * v));
                output[5, 3] = -(2 * (-1 + Ne) * (1 + c * (-2 + v) - v) / (N2 * v));
                output[5, 4] = -((-1 + c) * (-2 + Ne) * (-1 + Ne) / N2);
                output[5, 5] = -((1 + c * (-4 + v) - v) * (-2 + v) / (N2 * v2));
                output[5, 6] = c * (-1 + Ne) * (-1 + v) / (N2 * v);
                output[5, 7] = 0;
                output[5, 8] = c * (-2 + Ne) * (-1 + Ne) / N2;
                output[5, 9] = 0;
                output[5, 10] = 0;
                output[5, 11] = c * (-3 + v) * (-2 + v) / (N2 * v2);
                output[5, 12] = 2 * c * (-1 + Ne) * (-2 + v) / (N2 * v);
                // Rows 6 to 12 share one set of formulas in this branch, none involving c, with 1
                // / Ne^3 scaling. These rows are identical in MS 0; the same formulas also form
                // row 10 of MS 1 and MS 2.
                output[6, 0] = 2 * (-1 + v) / (N3 * v3);
                output[6, 1] = 2 * (-1 + Ne) / (N3 * v2);
                output[6, 2] = 4 * (-1 + Ne) * (-1 + v) / (N3 * v2);
                output[6, 3] = 8 * (-1 + Ne) * (-1 + v) / (N3 * v2);
                output[6, 4] = 4 * (-2 + Ne) * (-1 + Ne) / (N3 * v);
                output[6, 5] = 4 * (-2 + v) * (-1 + v) / (N3 * v3);
                // In these rows column 6 is exactly twice column 7: 2 (Ne - 1)(v - 1)^2 against
                // (Ne - 1)(v - 1)^2, both over Ne^3 v^2. In the same way column 3 is twice column
                // 2, and column 8 is twice column 9.
                output[6, 6] = 2 * (-1 + Ne) * ((-1 + v) * (-1 + v)) / (N3 * v2);
                output[6, 7] = (-1 + Ne) * ((-1 + v) * (-1 + v)) / (N3 * v2);
                output[6, 8] = 4 * (-2 + Ne) * (-1 + Ne) * (-1 + v) / (N3 * v);
                output[6, 9] = 2 * (-2 + Ne) * (-1 + Ne) * (-1 + v) / (N3 * v);
                // The value (Ne - 1)(Ne - 2)(Ne - 3) / Ne^3 depends on Ne alone. Ne = 10 gives 9 *
                // 8 * 7 / 1000 = 0.504, and it is 0 for Ne = 1, 2 or 3.
                output[6, 10] = (-3 + Ne) * (-2 + Ne) * (-1 + Ne) / N3;
                // The value (v - 1)(v - 2)(v - 3) / v^3 depends on v alone. v = 4 gives 3 * 2 * 1
                // / 64 = 0.09375, and it is 0 at v = 1, 2 or 3.
                output[6, 11] = (-3 + v) * (-2 + v) * (-1 + v) / (N3 * v3);
                output[6, 12] = 4 * (-1 + Ne) * (-2 + v) * (-1 + v) / (N3 * v2);
                output[7, 0] = 2 * (-1 + v) / (N3 * v3);
                output[7, 1] = 2 * (-1 + Ne) / (N3 * v2);
                output[7, 2] = 4 * (-1 + Ne) * (-1 + v) / (N3 * v2);
                output[7, 3] = 8 * (-1 + Ne) * (-1 + v) / (N3 * v2);
                output[7, 4] = 4 * (-2 + Ne) * (-1 + Ne) / (N3 * v);
                output[7, 5] = 4 * (-2 + v) * (-1 + v) / (N3 * v3);
                output[7, 6] = 2 * (-1 + Ne) * ((-1 + v) * (-1 + v)) / (N3 * v2);
                output[7, 7] = (-1 + Ne) * ((-1 + v) * (-1 + v)) / (N3 * v2);
                output[7, 8] = 4 * (-2 + Ne) * (-1 + Ne) * (-1 + v) / (N3 * v);
                output[7, 9] = 2 * (-2 + Ne) * (-1 + Ne) * (-1 + v) / (N3 * v);
                output[7, 10] = (-3 + Ne) * (-2 + Ne) * (-1 + Ne) / N3;
                output[7, 11] = (-3 + v) * (-2 + v) * (-1 + v) / (N3 * v3);
                output[7, 12] = 4 * (-1 + Ne) * (-2 + v) * (-1 + v) / (N3 * v2);
                output[8, 0] = 2 * (-1 + v) / (N3 * v3);
                output[8, 1] = 2 * (-1 + Ne) / (N3 * v2);
                output[8, 2] = 4 * (-1 + Ne) * (-1 + v) / (N3 * v2);
                output[8, 3] = 8 * (-1 + Ne) * (-1 + v) / (N3 * v2);
                output[8, 4] = 4 * (-2 + Ne) * (-1 + Ne) / (N3 * v);
                output[8, 5] = 4 * (-2 + v) * (-1 + v) / (N3 * v3);
                output[8, 6] = 2 * (-1 + Ne) * ((-1 + v) * (-1 + v)) / (N3 * v2);
                output[8, 7] = (-1 + Ne) * ((-1 + v) * (-1 + v)) / (N3 * v2);
                output[8, 8] = 4 * (-2 + Ne) * (-1 + Ne) * (-1 + v) / (N3 * v);
                output[8, 9] = 2 * (-2 + Ne) * (-1 + Ne) * (-1 + v) / (N3 * v);
                output[8, 10] = (-3 + Ne) * (-2 + Ne) * (-1 + Ne) / N3;
                output[8, 11] = (-3 + v) * (-2 + v) * (-1 + v) / (N3 * v3);
                output[8, 12] = 4 * (-1 + Ne) * (-2 + v) * (-1 + v) / (N3 * v2);
                output[9, 0] = 2 * (-1 + v) / (N3 * v3);
                output[9, 1] = 2 * (-1 + Ne) / (N3 * v2);
                output[9, 2] = 4 * (-1 + Ne) * (-1 + v) / (N3 * v2);
                output[9, 3] = 8 * (-1 + Ne) * (-1 + v) / (N3 * v2);
                output[9, 4] = 4 * (-2 + Ne) * (-1 + Ne) / (N3 * v);
                output[9, 5] = 4 * (-2 + v) * (-1 + v) / (N3 * v3);
                output[9, 6] = 2 * (-1 + Ne) * ((-1 + v) * (-1 + v)) / (N3 * v2);
                output[9, 7] = (-1 + Ne) * ((-1 + v) * (-1 + v)) / (N3 * v2);
                output[9, 8] = 4 * (-2 + Ne) * (-1 + Ne) * (-1 + v) / (N3 * v);
                output[9, 9] = 2 * (-2 + Ne) * (-1 + Ne) * (-1 + v) / (N3 * v);
                output[9, 10] = (-3 + Ne) * (-2 + Ne) * (-1 + Ne) / N3;
                output[9, 11] = (-3 + v) * (-2 + v) * (-1 + v) / (N3 * v3);
                output[9, 12] = 4 * (-1 + Ne) * (-2 + v) * (-1 + v) / (N3 * v2);
                output[10, 0] = 2 * (-1 + v) / (N3 * v3);
                output[10, 1] = 2 * (-1 + Ne) / (N3 * v2);
                output[10, 2] = 4 * (-1 + Ne) * (-1 + v) / (N3 * v2);
                output[10, 3] = 8 * (-1 + Ne) * (-1 + v) / (N3 * v2);
                output[10, 4] = 4 * (-2 + Ne) * (-1 + Ne) / (N3 * v);
                output[10, 5] = 4 * (-2 + v) * (-1 + v) / (N3 * v3);
                output[10, 6] = 2 * (-1 + Ne) * ((-1 + v) * (-1 + v)) / (N3 * v2);
                output[10, 7] = (-1 + Ne) * ((-1 + v) * (-1 + v)) / (N3 * v2);
                output[10, 8] = 4 * (-2 + Ne) * (-1 + Ne) * (-1 + v) / (N3 * v);
                output[10, 9] = 2 * (-2 + Ne) * (-1 + Ne) * (-1 + v) / (N3 * v);
                output[10, 10] = (-3 + Ne) * (-2 + Ne) * (-1 + Ne) / N3;
                output[10, 11] = (-3 + v) * (-2 + v) * (-1 + v) / (N3 * v3);
                output[10, 12] = 4 * (-1 + Ne) * (-2 + v) * (-1 + v) / (N3 * v2);
                output[11, 0] = 2 * (-1 + v) / (N3 * v3);
                output[11, 1] = 2 * (-1 + Ne) / (N3 * v2);
                output[11, 2] = 4 * (-1 + Ne) * (-1 + v) / (N3 * v2);
                output[11, 3] = 8 * (-1 + Ne) * (-1 + v) / (N3 * v2);
                output[11, 4] = 4 * (-2 + Ne) * (-1 + Ne) / (N3 * v);
                output[11, 5] = 4 * (-2 + v) * (-1 + v) / (N3 * v3);
                output[11, 6] = 2 * (-1 + Ne) * ((-1 + v) * (-1 + v)) / (N3 * v2);
                output[11, 7] = (-1 + Ne) * ((-1 + v) * (-1 + v)) / (N3 * v2);
                output[11, 8] = 4 * (-2 + Ne) * (-1 + Ne) * (-1 + v) / (N3 * v);
                output[11, 9] = 2 * (-2 + Ne) * (-1 + Ne) * (-1 + v) / (N3 * v);
                output[11, 10] = (-3 + Ne) * (-2 + Ne) * (-1 + Ne) / N3;
                output[11, 11] = (-3 + v) * (-2 + v) * (-1 + v) / (N3 * v3);
                output[11, 12] = 4 * (-1 + Ne) * (-2 + v) * (-1 + v) / (N3 * v2);
                output[12, 0] = 2 * (-1 + v) / (N3 * v3);
                output[12, 1] = 2 * (-1 + Ne) / (N3 * v2);
                output[12, 2] = 4 * (-1 + Ne) * (-1 + v) / (N3 * v2);
                output[12, 3] = 8 * (-1 + Ne) * (-1 + v) / (N3 * v2);
                output[12, 4] = 4 * (-2 + Ne) * (-1 + Ne) / (N3 * v);
                output[12, 5] = 4 * (-2 + v) * (-1 + v) / (N3 * v3);
                output[12, 6] = 2 * (-1 + Ne) * ((-1 + v) * (-1 + v)) / (N3 * v2);
                output[12, 7] = (-1 + Ne) * ((-1 + v) * (-1 + v)) / (N3 * v2);
                output[12, 8] = 4 * (-2 + Ne) * (-1 + Ne) * (-1 + v) / (N3 * v);
                output[12, 9] = 2 * (-2 + Ne) * (-1 + Ne) * (-1 + v) / (N3 * v);
                output[12, 10] = (-3 + Ne) * (-2 + Ne) * (-1 + Ne) / N3;
                output[12, 11] = (-3 + v) * (-2 + v) * (-1 + v) / (N3 * v3);
                output[12, 12] = 4 * (-1 + Ne) * (-2 + v) * (-1 + v) / (N3 * v2);
            }

            // In this branch rows 1, 4 and 10 repeat the MS 0 formulas, and the other rows are
            // specific to MS 1. Several denominators carry (v - 1)^2 or (v - 1)^3, and row 11
            // carries (v - 3), so v = 1 and v = 3 yield infinite or NaN entries. Ne = 0 and v = 0
            // are divisions by zero here too.
            if (MS == 1)
            {
                // This reads as ((1 - c)^2 (v - 2)(v - 1) + K / Ne) / (2 (v - 1)^2), where K is
                // the MS 0 row 0 numerator. Worked: c = 0, v = 2, Ne = 10 gives (0 + 1/10) / 2 =
                // 0.05, the same number MS 0 gives there. Away from v = 2 the first term no longer
                // vanishes.
                output[0, 0] = ((-1 + c) * (-1 + c) * (-2 + v) * (-1 + v) + ((-1 + v) * (-1 + v) - 2 * c * ((-1 + v) * (-1 + v)) + c2 * (2 - 2 * v + v2)) / Ne) / (2 * ((-1 + v) * (-1 + v)));
                // Columns 1, 2 and 6 of this row are the MS 0 values multiplied by v / (2 (v -
                // 1)). That factor is 1 at v = 2 and 0.75 at v = 3.
                output[0, 1] = (-1 + c) * (-1 + c) * (-1 + Ne) * v / (2 * Ne * (-1 + v));
                output[0, 2] = -((-1 + c) * c * (-1 + Ne) * v / (Ne * (-1 + v)));
                output[0, 3] = 0;
                output[0, 4] = 0;
                // Here Ne enters the inner factor -(1 + Ne)(v - 1) + c (-2 + Ne (v - 1) + v) as
                // well as the denominator. Worked: c = 1, v = 3, Ne = 10 gives an inner value of
                // -22 + 21 = -1, so the entry is -(1 * 1 * -1) / (10 * 4) = 0.025.
                output[0, 5] = -(c * (-2 + v) * (-(1 + Ne) * (-1 + v) + c * (-2 + Ne * (-1 + v) + v)) / (Ne * ((-1 + v) * (-1 + v))));
                output[0, 6] = c2 * (-1 + Ne) * v / (2 * Ne * (-1 + v));
                output[0, 7] = 0;
                output[0, 8] = 0;
                output[0, 9] = 0;
                output[0, 10] = 0;
                output[0, 11] = c2 * (-2 + v) * (-3 + Ne * (-1 + v) + v) / (2 * Ne * ((-1 + v) * (-1 + v)));
                output[0, 12] = 0;
                // Row 1 is the shared formula set, identical to MS 0 rows 0 and 1.
                output[1, 0] = ((-1 + v) * (-1 + v) - 2 * c * ((-1 + v) * (-1 + v)) + c2 * (2 - 2 * v + v2)) / (Ne * (-1 + v) * v);
                output[1, 1] = (-1 + c) * (-1 + c) * (-1 + Ne) / Ne;
                output[1, 2] = -(2 * (-1 + c) * c * (-1 + Ne) / Ne);
                output[1, 3] = 0;
                output[1, 4] = 0;
                output[1, 5] = -(2 * c * (1 + c * (-2 + v) - v) * (-2 + v) / (Ne * (-1 + v) * v));
                output[1, 6] = c2 * (-1 + Ne) / Ne;
                output[1, 7] = 0;
                output[1, 8] = 0;
                output[1, 9] = 0;
                output[1, 10] = 0;
                output[1, 11] = c2 * (6 - 5 * v + v2) / (Ne * (-1 + v) * v);
                output[1, 12] = 0;
                // In this branch rows 2 and 3 differ from each other and from row 4, and Ne
                // appears inside numerator factors such as (1 + Ne - v). Worked: c = 0, v = 2, Ne
                // = 10 leaves (v - 1)^2 = 1 over 2 * 100 * 1 * 2 = 400, so 0.0025.
                output[2, 0] = (c * (1 + Ne - v) * (-2 + v) + (-1 + v) * (-1 + v)) / (2 * N2 * ((-1 + v) * (-1 + v)) * v);
                output[2, 1] = -((-1 + c) * (-1 + Ne) / (2 * N2 * (-1 + v)));
                output[2, 2] = -((-1 + Ne) * (1 - Ne * (-2 + v) + c * (1 + Ne) * (-2 + v) - v) / (2 * N2 * (-1 + v)));
                output[2, 3] = -((-1 + Ne) * (1 + c * (-2 + v) - v) / (N2 * (-1 + v)));
                output[2, 4] = -((-1 + c) * (-2 + Ne) * (-1 + Ne) * v / (2 * N2 * (-1 + v)));
                output[2, 5] = -((-2 + v) * (-(-1 + v) * (-1 + Ne * (-2 + v) + v) + c * (4 - 5 * v + v2 + Ne * (6 - 5 * v + v2))) / (2 * N2 * ((-1 + v) * (-1 + v)) * v));
                output[2, 6] = c * (-1 + Ne) * (-1 + Ne * (-2 + v) + v) / (2 * N2 * (-1 + v));
                output[2, 7] = 0;
                output[2, 8] = c * (-2 + Ne) * (-1 + Ne) * v / (2 * N2 * (-1 + v));
                output[2, 9] = 0;
                output[2, 10] = 0;
                output[2, 11] = c * (-3 + v) * (-2 + v) * (-1 + Ne * (-2 + v) + v) / (2 * N2 * ((-1 + v) * (-1 + v)) * v);
                output[2, 12] = c * (-1 + Ne) * (-2 + v) / (N2 * (-1 + v));
                // At c = 0, v = 2, Ne = 10 this entry is also 1 / 400 = 0.0025, matching row 2 at
                // that point. At v = 3 the Ne (v - 2) term separates them: row 3 gives 12 / 1200 =
                // 0.01, against 4 / 2400 for row 2.
                output[3, 0] = (-1 + Ne * (-2 + v) - c * (1 + Ne) * (-2 + v) + v) / (2 * N2 * (-1 + v) * v);
                output[3, 1] = -((-1 + c) * (-1 + Ne) / (2 * N2 * (-1 + v)));
                output[3, 2] = -((-1 + Ne) * (1 + c * (-2 + v) - v) / (2 * N2 * (-1 + v)));
                output[3, 3] = -((-1 + Ne) * (2 - Ne * (-2 + v) + c * (2 + Ne) * (-2 + v) - 2 * v) / (2 * N2 * (-1 + v)));
                output[3, 4] = -((-1 + c) * (-2 + Ne) * (-1 + Ne) * v / (2 * N2 * (-1 + v)));
                output[3, 5] = -((1 + c * (1 + Ne) * (-4 + v) - Ne * (-2 + v) - v) * (-2 + v) / (2 * N2 * (-1 + v) * v));
                // Column 6 of row 3 reduces to c (Ne - 1) / (2 Ne^2), with no v at all. c = 1 and
                // Ne = 10 give 9 / 200 = 0.045.
                output[3, 6] = c * (-1 + Ne) / (2 * N2);
                output[3, 7] = 0;
                output[3, 8] = c * (-2 + Ne) * (-1 + Ne) * v / (2 * N2 * (-1 + v));
                output[3, 9] = 0;
                output[3, 10] = 0;
                output[3, 11] = c * (1 + Ne) * (-3 + v) * (-2 + v) / (2 * N2 * (-1 + v) * v);
                // The expression (-2 + Ne + N2) is (Ne + 2)(Ne - 1), which is 108 at Ne = 10.
                output[3, 12] = c * (-2 + Ne + N2) * (-2 + v) / (2 * N2 * (-1 + v));
                // Row 4 repeats the shared MS 0 formulas for rows 2 to 5.
                output[4, 0] = (-1 - c * (-2 + v) + v) / (N2 * v2);
                output[4, 1] = -((-1 + c) * (-1 + Ne) / (N2 * v));
                output[4, 2] = -((-1 + Ne) * (1 + c * (-2 + v) - v) / (N2 * v));
                output[4, 3] = -(2 * (-1 + Ne) * (1 + c * (-2 + v) - v) / (N2 * v));
                output[4, 4] = -((-1 + c) * (-2 + Ne) * (-1 + Ne) / N2);
                output[4, 5] = -((1 + c * (-4 + v) - v) * (-2 + v) / (N2 * v2));
                output[4, 6] = c * (-1 + Ne) * (-1 + v) / (N2 * v);
                output[4, 7] = 0;
                output[4, 8] = c * (-2 + Ne) * (-1 + Ne) / N2;
                output[4, 9] = 0;
                output[4, 10] = 0;
                output[4, 11] = c * (-3 + v) * (-2 + v) / (N2 * v2);
                output[4, 12] = 2 * c * (-1 + Ne) * (-2 + v) / (N2 * v);
                // Row 5 is zero in columns 1, 4 and 7 to 10. Its other entries divide by Ne times
                // (v - 1) or (v - 1)^2. Worked for column 0: c = 0, v = 2, Ne = 10 gives (-2 + 4)
                // / 40 = 0.05.
                output[5, 0] = (-2 + 3 * c + 2 * v - 2 * c * v) / (4 * Ne * ((-1 + v) * (-1 + v)));
                output[5, 1] = 0;
                output[5, 2] = -((-1 + c) * (-1 + Ne) * v / (4 * Ne * (-1 + v)));
                output[5, 3] = -((-1 + c) * (-1 + Ne) * v / (2 * Ne * (-1 + v)));
                output[5, 4] = 0;
                // Worked: c = 0, v = 2, Ne = 10 makes the c term vanish and leaves (10 * -2 + 0) *
                // 1 = -20, over 40, so -0.5.
                output[5, 5] = ((Ne * (-4 + v) + 3 * (-2 + v)) * (-1 + v) - c * (14 - 15 * v + 3 * v2 + Ne * (4 - 5 * v + v2))) / (4 * Ne * ((-1 + v) * (-1 + v)));
                output[5, 6] = c * (-1 + Ne) * v / (4 * Ne * (-1 + v));
                output[5, 7] = 0;
                output[5, 8] = 0;
                output[5, 9] = 0;
                output[5, 10] = 0;
                output[5, 11] = c * (12 - 13 * v + 3 * v2 + Ne * (4 - 5 * v + v2)) / (4 * Ne * ((-1 + v) * (-1 + v)));
                output[5, 12] = c * (-1 + Ne) * v / (2 * Ne * (-1 + v));
                // Rows 6 and 7 of this branch divide by up to (v - 1)^3 and Ne^3. They reuse the
                // factor (-1 + Ne (v - 2) + v), which is Ne (v - 2) + (v - 1). Worked: v = 2, Ne =
                // 10 gives numerator 0 + 2 + 0 = 2 over 4 * 1000 * 1 * 2, so 0.00025.
                output[6, 0] = (N2 * ((-2 + v) * (-2 + v)) + 2 * ((-1 + v) * (-1 + v)) + 2 * Ne * (2 - 3 * v + v2)) / (4 * N3 * ((-1 + v) * (-1 + v) * (-1 + v)) * v);
                output[6, 1] = (-1 + Ne) / (2 * N3 * ((-1 + v) * (-1 + v)));
                output[6, 2] = (-1 + Ne) * (Ne * (-2 + v) + 2 * (-1 + v)) / (2 * N3 * ((-1 + v) * (-1 + v)));
                output[6, 3] = (-1 + Ne) * (Ne * (-2 + v) + 2 * (-1 + v)) / (N3 * ((-1 + v) * (-1 + v)));
                output[6, 4] = (-2 + Ne) * (-1 + Ne) * v / (N3 * ((-1 + v) * (-1 + v)));
                output[6, 5] = (-2 + v) * (N2 * ((-2 + v) * (-2 + v)) + 2 * ((-1 + v) * (-1 + v)) + 3 * Ne * (2 - 3 * v + v2)) / (2 * N3 * ((-1 + v) * (-1 + v) * (-1 + v)) * v);
                output[6, 6] = (-1 + Ne) * (N2 * ((-2 + v) * (-2 + v)) + 2 * ((-1 + v) * (-1 + v)) + 2 * Ne * (2 - 3 * v + v2)) / (4 * N3 * ((-1 + v) * (-1 + v)));
                // This entry is (Ne - 1) / (4 Ne^3) with no v; Ne = 10 gives 9 / 4000 = 0.00225.
                output[6, 7] = (-1 + Ne) / (4 * N3);
                output[6, 8] = (2 - 3 * Ne + N2) * (Ne * (-2 + v) + 2 * (-1 + v)) * v / (2 * N3 * ((-1 + v) * (-1 + v)));
                output[6, 9] = (-2 + Ne) * (-1 + Ne) * v / (2 * N3 * (-1 + v));
                output[6, 10] = (-3 + Ne) * (-2 + Ne) * (-1 + Ne) * v2 / (4 * N3 * ((-1 + v) * (-1 + v)));
                // The factor (-1 + Ne (v - 2) + v) appears twice, so it is squared. Since 6 - 5v +
                // v^2 = (v - 2)(v - 3), column 11 of rows 6 and 7 vanishes at v = 2 and v = 3.
                output[6, 11] = (-1 + Ne * (-2 + v) + v) * (-1 + Ne * (-2 + v) + v) * (6 - 5 * v + v2) / (4 * N3 * ((-1 + v) * (-1 + v) * (-1 + v)) * v);
                output[6, 12] = (-1 + Ne) * (-2 + v) * (-1 + Ne * (-2 + v) + v) / (N3 * ((-1 + v) * (-1 + v)));
                // At v = 2, Ne = 10 the squared factor is 1, giving 1 / (2 * 1000 * 1 * 2) =
                // 0.00025, the same as row 6 column 0 at that point.
                output[7, 0] = (-1 + Ne * (-2 + v) + v) * (-1 + Ne * (-2 + v) + v) / (2 * N3 * ((-1 + v) * (-1 + v) * (-1 + v)) * v);
                output[7, 1] = (-1 + Ne) / (2 * N3 * ((-1 + v) * (-1 + v)));
                output[7, 2] = (-1 + Ne) / (N3 * (-1 + v));
                output[7, 3] = 2 * (-1 + Ne) * (-1 + Ne * (-2 + v) + v) / (N3 * ((-1 + v) * (-1 + v)));
                output[7, 4] = (-2 + Ne) * (-1 + Ne) * v / (N3 * ((-1 + v) * (-1 + v)));
                output[7, 5] = (-2 + v) * (-1 + Ne * (-2 + v) + v) * (-1 + Ne * (-2 + v) + v) / (N3 * ((-1 + v) * (-1 + v) * (-1 + v)) * v);
                output[7, 6] = (-1 + Ne) / (2 * N3);
                output[7, 7] = (-1 + Ne) * (-1 + Ne * (-2 + v) + v) * (-1 + Ne * (-2 + v) + v) / (4 * N3 * ((-1 + v) * (-1 + v)));
                output[7, 8] = (-2 + Ne) * (-1 + Ne) * v / (N3 * (-1 + v));
                output[7, 9] = (2 - 3 * Ne + N2) * v * (-1 + Ne * (-2 + v) + v) / (2 * N3 * ((-1 + v) * (-1 + v)));
                output[7, 10] = (-3 + Ne) * (-2 + Ne) * (-1 + Ne) * v2 / (4 * N3 * ((-1 + v) * (-1 + v)));
                output[7, 11] = (-1 + Ne * (-2 + v) + v) * (-1 + Ne * (-2 + v) + v) * (6 - 5 * v + v2) / (4 * N3 * ((-1 + v) * (-1 + v) * (-1 + v)) * v);
                output[7, 12] = (-1 + Ne) * (-2 + v) * (-1 + Ne * (-2 + v) + v) / (N3 * ((-1 + v) * (-1 + v)));
                // Rows 8 and 9 scale by 1 / Ne^3, with (v - 1) and v or v^2 below. Worked: v = 2,
                // Ne = 10 gives (0 + 2) / (2 * 1000 * 1 * 4) = 0.00025.
                output[8, 0] = (Ne * (-2 + v) + 2 * (-1 + v)) / (2 * N3 * (-1 + v) * v2);
                output[8, 1] = (-1 + Ne) / (N3 * (-1 + v) * v);
                output[8, 2] = (-1 + Ne) * (Ne * (-2 + v) + 4 * (-1 + v)) / (2 * N3 * (-1 + v) * v);
                output[8, 3] = (-1 + Ne) * (Ne * (-2 + v) + 4 * (-1 + v)) / (N3 * (-1 + v) * v);
                output[8, 4] = 2 * (-2 + Ne) * (-1 + Ne) / (N3 * (-1 + v));
                output[8, 5] = (3 * Ne * (-2 + v) + 4 * (-1 + v)) * (-2 + v) / (2 * N3 * (-1 + v) * v2);
                output[8, 6] = (-1 + Ne) * (Ne * (-2 + v) + 2 * (-1 + v)) / (2 * N3 * v);
                output[8, 7] = (-1 + Ne) * (-1 + v) / (2 * N3 * v);
                // The expression (2 - 3 Ne + N2) is (Ne - 1)(Ne - 2) written out, which is 72 at
                // Ne = 10.
                output[8, 8] = (2 - 3 * Ne + N2) * (Ne * (-2 + v) + 4 * (-1 + v)) / (2 * N3 * (-1 + v));
                output[8, 9] = (-2 + Ne) * (-1 + Ne) / N3;
                output[8, 10] = (-3 + Ne) * (-2 + Ne) * (-1 + Ne) * v / (2 * N3 * (-1 + v));
                output[8, 11] = (-3 + v) * (-2 + v) * (-1 + Ne * (-2 + v) + v) / (2 * N3 * (-1 + v) * v2);
                output[8, 12] = (-1 + Ne) * (Ne * (-2 + v) + 2 * (-1 + v)) * (-2 + v) / (N3 * (-1 + v) * v);
                output[9, 0] = (-1 + Ne * (-2 + v) + v) / (N3 * (-1 + v) * v2);
                output[9, 1] = (-1 + Ne) / (N3 * (-1 + v) * v);
                output[9, 2] = 2 * (-1 + Ne) / (N3 * v);
                output[9, 3] = 2 * (-1 + Ne) * (Ne * (-2 + v) + 2 * (-1 + v)) / (N3 * (-1 + v) * v);
                output[9, 4] = 2 * (-2 + Ne) * (-1 + Ne) / (N3 * (-1 + v));
                output[9, 5] = 2 * (-2 + v) * (-1 + Ne * (-2 + v) + v) / (N3 * (-1 + v) * v2);
                output[9, 6] = (-1 + Ne) * (-1 + v) / (N3 * v);
                output[9, 7] = (-1 + Ne) * (-1 + Ne * (-2 + v) + v) / (2 * N3 * v);
                output[9, 8] = 2 * (-2 + Ne) * (-1 + Ne) / N3;
                output[9, 9] = (2 - 3 * Ne + N2) * (Ne * (-2 + v) + 2 * (-1 + v)) / (2 * N3 * (-1 + v));
                output[9, 10] = (-3 + Ne) * (-2 + Ne) * (-1 + Ne) * v / (2 * N3 * (-1 + v));
                output[9, 11] = (-3 + v) * (-2 + v) * (-1 + Ne * (-2 + v) + v) / (2 * N3 * (-1 + v) * v2);
                output[9, 12] = (-1 + Ne) * (Ne * (-2 + v) + 2 * (-1 + v)) * (-2 + v) / (N3 * (-1 + v) * v);
                // Row 10 repeats the shared MS 0 formulas for rows 6 to 12.
                output[10, 0] = 2 * (-1 + v) / (N3 * v3);
                output[10, 1] = 2 * (-1 + Ne) / (N3 * v2);
                output[10, 2] = 4 * (-1 + Ne) * (-1 + v) / (N3 * v2);
                output[10, 3] = 8 * (-1 + Ne) * (-1 + v) / (N3 * v2);
                output[10, 4] = 4 * (-2 + Ne) * (-1 + Ne) / (N3 * v);
                output[10, 5] = 4 * (-2 + v) * (-1 + v) / (N3 * v3);
                output[10, 6] = 2 * (-1 + Ne) * ((-1 + v) * (-1 + v)) / (N3 * v2);
                output[10, 7] = (-1 + Ne) * ((-1 + v) * (-1 + v)) / (N3 * v2);
                output[10, 8] = 4 * (-2 + Ne) * (-1 + Ne) * (-1 + v) / (N3 * v);
                output[10, 9] = 2 * (-2 + Ne) * (-1 + Ne) * (-1 + v) / (N3 * v);
                output[10, 10] = (-3 + Ne) * (-2 + Ne) * (-1 + Ne) / N3;
                output[10, 11] = (-3 + v) * (-2 + v) * (-1 + v) / (N3 * v3);
                output[10, 12] = 4 * (-1 + Ne) * (-2 + v) * (-1 + v) / (N3 * v2);
                // Row 11 divides by (v - 3), so v = 3 gives infinite or NaN entries in this row.
                // Columns 1 to 4 and 8 to 10 are zero. Worked: v = 2 makes the numerator of column
                // 0 zero.
                output[11, 0] = (-2 + v) / (2 * Ne * (-3 + v) * ((-1 + v) * (-1 + v)));
                output[11, 1] = 0;
                output[11, 2] = 0;
                output[11, 3] = 0;
                output[11, 4] = 0;
                output[11, 5] = (8 - 9 * v + 2 * v2) / (Ne * (-3 + v) * ((-1 + v) * (-1 + v)));
                output[11, 6] = (-1 + Ne) * (-2 + v) * v / (4 * Ne * (-3 + v) * (-1 + v));
                output[11, 7] = (-1 + Ne) * (-2 + v) * v / (8 * Ne * (-3 + v) * (-1 + v));
                output[11, 8] = 0;
                output[11, 9] = 0;
                output[11, 10] = 0;
                // Worked: v = 2, Ne = 10 gives a cubic of -84 + 248 - 212 + 56 = 8, plus 10 * (-24
                // + 68 - 44 + 8) = 80. That is 88 over 8 * 10 * (-1) * 1 = -80, so -1.1.
                output[11, 11] = (-84 + 124 * v - 53 * v2 + 7 * v3 + Ne * (-24 + 34 * v - 11 * v2 + v3)) / (8 * Ne * (-3 + v) * ((-1 + v) * (-1 + v)));
                output[11, 12] = (-1 + Ne) * (-4 + v) * v / (2 * Ne * (-3 + v) * (-1 + v));
                // Row 12 has no c. Column 0 is 1 / (Ne^2 (v - 1) v), so v = 2 and Ne = 10 give 1 /
                // 200 = 0.005.
                output[12, 0] = 1 / (N2 * (-1 + v) * v);
                output[12, 1] = 0;
                output[12, 2] = (-1 + Ne) / (2 * N2 * (-1 + v));
                output[12, 3] = 2 * (-1 + Ne) / (N2 * (-1 + v));
                output[12, 4] = 0;
                output[12, 5] = (Ne * (-4 + v) + 5 * (-2 + v)) / (2 * N2 * (-1 + v) * v);
                output[12, 6] = (-1 + Ne) / (2 * N2);
                output[12, 7] = (-1 + Ne) / (4 * N2);
                output[12, 8] = (2 - 3 * Ne + N2) * v / (2 * N2 * (-1 + v));
                output[12, 9] = (2 - 3 * Ne + N2) * v / (4 * N2 * (-1 + v));
                output[12, 10] = 0;
                output[12, 11] = (Ne * (-4 + v) + 3 * (-2 + v)) * (-3 + v) / (4 * N2 * (-1 + v) * v);
                output[12, 12] = (-1 + Ne) * (Ne * (-4 + v) + 6 * (-2 + v)) / (4 * N2 * (-1 + v));
            }

            // MS 3 and MS 4 reuse rows 0 to 3, 5, 11 and 12 of this branch verbatim. Rows 1, 4 and
            // 10 are the MS 0 formulas. Rows 6 and 7 divide by (Ne - 1), so in this branch Ne = 1
            // is a division by zero as well as Ne = 0.
            if (MS == 2)
            {
                // Row 0 no longer involves Ne, and its columns pair up. Columns 0 and 1 add to (1
                // - c)^2 because (v - 2) + v = 2 (v - 1); columns 2 and 5 add to 2c (1 - c);
                // columns 6 and 11 add to c^2. The row therefore sums to exactly 1 for any c and
                // any v other than 1. Worked: c = 0, v = 3 gives 0.25 and 0.75.
                output[0, 0] = (-1 + c) * (-1 + c) * (-2 + v) / (2 * (-1 + v));
                output[0, 1] = (-1 + c) * (-1 + c) * v / (2 * (-1 + v));
                output[0, 2] = -((-1 + c) * c * v / (-1 + v));
                output[0, 3] = 0;
                output[0, 4] = 0;
                output[0, 5] = -((-1 + c) * c * (-2 + v) / (-1 + v));
                output[0, 6] = c2 * v / (2 * (-1 + v));
                output[0, 7] = 0;
                output[0, 8] = 0;
                output[0, 9] = 0;
                output[0, 10] = 0;
                output[0, 11] = c2 * (-2 + v) / (2 * (-1 + v));
                output[0, 12] = 0;
                // Row 1 is again the shared formula set, and unlike row 0 here it still depends on
                // Ne.
                output[1, 0] = ((-1 + v) * (-1 + v) - 2 * c * ((-1 + v) * (-1 + v)) + c2 * (2 - 2 * v + v2)) / (Ne * (-1 + v) * v);
                output[1, 1] = (-1 + c) * (-1 + c) * (-1 + Ne) / Ne;
                output[1, 2] = -(2 * (-1 + c) * c * (-1 + Ne) / Ne);
                output[1, 3] = 0;
                output[1, 4] = 0;
                output[1, 5] = -(2 * c * (1 + c * (-2 + v) - v) * (-2 + v) / (Ne * (-1 + v) * v));
                output[1, 6] = c2 * (-1 + Ne) / Ne;
                output[1, 7] = 0;
                output[1, 8] = 0;
                output[1, 9] = 0;
                output[1, 10] = 0;
                output[1, 11] = c2 * (6 - 5 * v + v2) / (Ne * (-1 + v) * v);
                output[1, 12] = 0;
                // Worked: c = 1, v = 3, Ne = 10 gives 1 * 1 / (2 * 10 * 4 * 3) = 1/240. Column 1
                // of this row is zero.
                output[2, 0] = c * (-2 + v) / (2 * Ne * ((-1 + v) * (-1 + v)) * v);
                output[2, 1] = 0;
                output[2, 2] = -((-1 + c) * (-1 + Ne) * (-2 + v) / (2 * Ne * (-1 + v)));
                // Here Ne - Ne * v is Ne (1 - v), and 1 - 2c - v + cv is (1 - v) + c (v - 2). At c
                // = 0 the entry is exactly 1 / Ne for any v other than 1.
                output[2, 3] = (1 - 2 * c - v + c * v) / (Ne - Ne * v);
                output[2, 4] = -((-1 + c) * (-2 + Ne) * v / (2 * Ne * (-1 + v)));
                output[2, 5] = -((1 + c * (-3 + v) - v) * ((-2 + v) * (-2 + v)) / (2 * Ne * ((-1 + v) * (-1 + v)) * v));
                output[2, 6] = c * (-1 + Ne) * (-2 + v) / (2 * Ne * (-1 + v));
                output[2, 7] = 0;
                output[2, 8] = c * (-2 + Ne) * v / (2 * Ne * (-1 + v));
                output[2, 9] = 0;
                output[2, 10] = 0;
                output[2, 11] = c * (-3 + v) * ((-2 + v) * (-2 + v)) / (2 * Ne * ((-1 + v) * (-1 + v)) * v);
                output[2, 12] = c * (-2 + v) / (Ne * (-1 + v));
                // At c = 1 the (c - 1) factor zeroes columns 0, 1 and 4 of row 3. Worked: c = 0, v
                // = 3, Ne = 10 gives -(-1 * 1) / (2 * 10 * 2 * 3) = 1/120.
                output[3, 0] = -((-1 + c) * (-2 + v) / (2 * Ne * (-1 + v) * v));
                output[3, 1] = -((-1 + c) / (2 * Ne * (-1 + v)));
                // Here 2 Ne - 2 Ne v is 2 Ne (1 - v), so at c = 0 this entry is 1 / (2 Ne), half
                // of row 2 column 3.
                output[3, 2] = (1 - 2 * c - v + c * v) / (2 * Ne - 2 * Ne * v);
                // Worked: c = 0, v = 3, Ne = 10 gives (1 + 10) / (2 * 10 * 2) = 0.275.
                output[3, 3] = (1 - (-1 + c) * Ne * (-2 + v)) / (2 * Ne * (-1 + v));
                output[3, 4] = -((-1 + c) * (-2 + Ne) * v / (2 * Ne * (-1 + v)));
                output[3, 5] = -((2 + c * (-4 + v) - v) * (-2 + v) / (2 * Ne * (-1 + v) * v));
                output[3, 6] = c / (2 * Ne);
                output[3, 7] = 0;
                output[3, 8] = c * (-2 + Ne) * v / (2 * Ne * (-1 + v));
                output[3, 9] = 0;
                output[3, 10] = 0;
                output[3, 11] = c * (6 - 5 * v + v2) / (2 * Ne * (-1 + v) * v);
                // This is the only entry of row 3 without Ne: c (v - 2) / (2 (v - 1)). c = 1 and v
                // = 3 give 0.25.
                output[3, 12] = c * (-2 + v) / (2 * (-1 + v));
                output[4, 0] = (-1 - c * (-2 + v) + v) / (N2 * v2);
                output[4, 1] = -((-1 + c) * (-1 + Ne) / (N2 * v));
                output[4, 2] = -((-1 + Ne) * (1 + c * (-2 + v) - v) / (N2 * v));
                output[4, 3] = -(2 * (-1 + Ne) * (1 + c * (-2 + v) - v) / (N2 * v));
                output[4, 4] = -((-1 + c) * (-2 + Ne) * (-1 + Ne) / N2);
                output[4, 5] = -((1 + c * (-4 + v) - v) * (-2 + v) / (N2 * v2));
                output[4, 6] = c * (-1 + Ne) * (-1 + v) / (N2 * v);
                output[4, 7] = 0;
                output[4, 8] = c * (-2 + Ne) * (-1 + Ne) / N2;
                output[4, 9] = 0;
                output[4, 10] = 0;
                output[4, 11] = c * (-3 + v) * (-2 + v) / (N2 * v2);
                output[4, 12] = 2 * c * (-1 + Ne) * (-2 + v) / (N2 * v);
                // Row 5 uses only c and v. Columns 2, 3 and 5 carry a (1 - c) factor and add to 1
                // - c, because v/4 + v/2 + (v - 4)/4 = v - 1 cancels the (v - 1) below. Columns 6,
                // 11 and 12 carry c and add to c by the same sum, so the row sums to 1 for v other
                // than 1. Worked: c = 0, v = 2 gives 0.5, 1 and -0.5.
                output[5, 0] = 0;
                output[5, 1] = 0;
                output[5, 2] = (v - c * v) / (4 * (-1 + v));
                output[5, 3] = -((-1 + c) * v / (2 * (-1 + v)));
                output[5, 4] = 0;
                output[5, 5] = -((-1 + c) * (-4 + v) / (4 * (-1 + v)));
                output[5, 6] = c * v / (4 * (-1 + v));
                output[5, 7] = 0;
                output[5, 8] = 0;
                output[5, 9] = 0;
                output[5, 10] = 0;
                output[5, 11] = c * (-4 + v) / (4 * (-1 + v));
                output[5, 12] = c * v / (2 * (-1 + v));
                // Rows 6 and 7 bring in 1 / (Ne - 1) alongside 1 / Ne, so Ne = 1 divides by zero.
                // Column 0 is (v - 2)^2 / (4 Ne (v - 1)^3 v); v = 3 and Ne = 10 give 1 / 960.
                output[6, 0] = (-2 + v) * (-2 + v) / (4 * Ne * ((-1 + v) * (-1 + v) * (-1 + v)) * v);
                output[6, 1] = 1 / (4 * (-1 + Ne) * Ne * ((-1 + v) * (-1 + v)));
                output[6, 2] = 1 / (2 * (-1 + Ne) * Ne * (-1 + v));
                output[6, 3] = (-2 + v) / (Ne * ((-1 + v) * (-1 + v)));
                output[6, 4] = (-2 + Ne) * v / (2 * (-1 + Ne) * Ne * ((-1 + v) * (-1 + v)));
                output[6, 5] = (-2 + v) * (-2 + v) * (-2 + v) / (2 * Ne * ((-1 + v) * (-1 + v) * (-1 + v)) * v);
                // Worked: at v = 2 the Ne terms drop out and 5 - 12 + 8 = 1 remains, so the entry
                // is 1 / (4 (Ne - 1) Ne), equal to column 7.
                output[6, 6] = (5 - 2 * Ne * ((-2 + v) * (-2 + v)) + N2 * ((-2 + v) * (-2 + v)) - 6 * v + 2 * v2) / (4 * (-1 + Ne) * Ne * ((-1 + v) * (-1 + v)));
                output[6, 7] = 1 / (4 * (-1 + Ne) * Ne);
                output[6, 8] = (-2 + Ne) * (1 + Ne * (-2 + v)) * v / (2 * (-1 + Ne) * Ne * ((-1 + v) * (-1 + v)));
                output[6, 9] = (-2 + Ne) * v / (2 * (-1 + Ne) * Ne * (-1 + v));
                output[6, 10] = (6 - 5 * Ne + N2) * v2 / (4 * (-1 + Ne) * Ne * ((-1 + v) * (-1 + v)));
                output[6, 11] = (-3 + v) * ((-2 + v) * (-2 + v) * (-2 + v)) / (4 * Ne * ((-1 + v) * (-1 + v) * (-1 + v)) * v);
                output[6, 12] = (-2 + v) * (-2 + v) / (Ne * ((-1 + v) * (-1 + v)));
                // Columns 0 to 5 of row 7 are exactly twice those of row 6, and columns 10 to 12
                // are equal in both rows. The same relation holds for rows 6 and 7 of MS 3 and MS
                // 4.
                output[7, 0] = (-2 + v) * (-2 + v) / (2 * Ne * ((-1 + v) * (-1 + v) * (-1 + v)) * v);
                output[7, 1] = 1 / (2 * (-1 + Ne) * Ne * ((-1 + v) * (-1 + v)));
                output[7, 2] = 1 / ((-1 + Ne) * Ne * (-1 + v));
                output[7, 3] = 2 * (-2 + v) / (Ne * ((-1 + v) * (-1 + v)));
                output[7, 4] = (-2 + Ne) * v / ((-1 + Ne) * Ne * ((-1 + v) * (-1 + v)));
                output[7, 5] = (-2 + v) * (-2 + v) * (-2 + v) / (Ne * ((-1 + v) * (-1 + v) * (-1 + v)) * v);
                output[7, 6] = 1 / (2 * (-1 + Ne) * Ne);
                output[7, 7] = (-1 + Ne) * ((-2 + v) * (-2 + v)) / (4 * Ne * ((-1 + v) * (-1 + v)));
                output[7, 8] = (-2 + Ne) * v / ((-1 + Ne) * Ne * (-1 + v));
                output[7, 9] = (-2 + Ne) * (-2 + v) * v / (2 * Ne * ((-1 + v) * (-1 + v)));
                output[7, 10] = (6 - 5 * Ne + N2) * v2 / (4 * (-1 + Ne) * Ne * ((-1 + v) * (-1 + v)));
                output[7, 11] = (-3 + v) * ((-2 + v) * (-2 + v) * (-2 + v)) / (4 * Ne * ((-1 + v) * (-1 + v) * (-1 + v)) * v);
                output[7, 12] = (-2 + v) * (-2 + v) / (Ne * ((-1 + v) * (-1 + v)));
                // Rows 8 and 9 return to 1 / Ne^2 scaling. Worked for column 0: v = 3, Ne = 10
                // gives 1 / (2 * 100 * 2 * 9) = 1/3600.
                output[8, 0] = (-2 + v) / (2 * N2 * (-1 + v) * v2);
                output[8, 1] = 1 / (2 * N2 * (-1 + v) * v);
                output[8, 2] = (Ne * (-2 + v) + v) / (2 * N2 * (-1 + v) * v);
                output[8, 3] = (Ne * (-2 + v) + v) / (N2 * (-1 + v) * v);
                output[8, 4] = 3 * (-2 + Ne) / (2 * N2 * (-1 + v));
                output[8, 5] = 3 * ((-2 + v) * (-2 + v)) / (2 * N2 * (-1 + v) * v2);
                output[8, 6] = (1 + Ne * (-2 + v)) / (2 * N2 * v);
                output[8, 7] = (-1 + v) / (2 * N2 * v);
                output[8, 8] = (-2 + Ne) * (-1 + Ne * (-2 + v) + 2 * v) / (2 * N2 * (-1 + v));
                // This is (Ne - 2) / Ne^2, with no v; row 9 column 8 is exactly twice it.
                output[8, 9] = (-2 + Ne) / N2;
                output[8, 10] = (6 - 5 * Ne + N2) * v / (2 * N2 * (-1 + v));
                output[8, 11] = (-3 + v) * ((-2 + v) * (-2 + v)) / (2 * N2 * (-1 + v) * v2);
                output[8, 12] = (1 + Ne * (-2 + v)) * (-2 + v) / (N2 * (-1 + v) * v);
                output[9, 0] = (-2 + v) / (N2 * (-1 + v) * v2);
                output[9, 1] = 1 / (N2 * (-1 + v) * v);
                output[9, 2] = 2 / (N2 * v);
                output[9, 3] = 2 * (1 + Ne * (-2 + v)) / (N2 * (-1 + v) * v);
                output[9, 4] = 2 * (-2 + Ne) / (N2 * (-1 + v));
                output[9, 5] = 2 * ((-2 + v) * (-2 + v)) / (N2 * (-1 + v) * v2);
                output[9, 6] = (-1 + v) / (N2 * v);
                output[9, 7] = (-1 + Ne) * (-2 + v) / (2 * N2 * v);
                output[9, 8] = 2 * (-2 + Ne) / N2;
                output[9, 9] = (-2 + Ne) * (1 + Ne * (-2 + v)) / (2 * N2 * (-1 + v));
                output[9, 10] = (6 - 5 * Ne + N2) * v / (2 * N2 * (-1 + v));
                output[9, 11] = (-3 + v) * ((-2 + v) * (-2 + v)) / (2 * N2 * (-1 + v) * v2);
                output[9, 12] = (1 + Ne * (-2 + v)) * (-2 + v) / (N2 * (-1 + v) * v);
                // Row 10 repeats the shared MS 0 formulas for rows 6 to 12. MS 3 and MS 4 replace
                // it with a row that depends on f.
                output[10, 0] = 2 * (-1 + v) / (N3 * v3);
                output[10, 1] = 2 * (-1 + Ne) / (N3 * v2);
                output[10, 2] = 4 * (-1 + Ne) * (-1 + v) / (N3 * v2);
                output[10, 3] = 8 * (-1 + Ne) * (-1 + v) / (N3 * v2);
                output[10, 4] = 4 * (-2 + Ne) * (-1 + Ne) / (N3 * v);
                output[10, 5] = 4 * (-2 + v) * (-1 + v) / (N3 * v3);
                output[10, 6] = 2 * (-1 + Ne) * ((-1 + v) * (-1 + v)) / (N3 * v2);
                output[10, 7] = (-1 + Ne) * ((-1 + v) * (-1 + v)) / (N3 * v2);
                output[10, 8] = 4 * (-2 + Ne) * (-1 + Ne) * (-1 + v) / (N3 * v);
                output[10, 9] = 2 * (-2 + Ne) * (-1 + Ne) * (-1 + v) / (N3 * v);
                output[10, 10] = (-3 + Ne) * (-2 + Ne) * (-1 + Ne) / N3;
                output[10, 11] = (-3 + v) * (-2 + v) * (-1 + v) / (N3 * v3);
                output[10, 12] = 4 * (-1 + Ne) * (-2 + v) * (-1 + v) / (N3 * v2);
                // Row 11 depends on v alone and is zero in columns 0 to 5 and 8 to 10. It sums to
                // 1: over 8 (v - 3)(v - 1), the numerators 2v (v - 2), v (v - 2), (v - 6)(v - 4)
                // and 4v (v - 4) add to 8 (v - 1)(v - 3). Worked: v = 2 gives 0, 0, -1 and 2.
                output[11, 0] = 0;
                output[11, 1] = 0;
                output[11, 2] = 0;
                output[11, 3] = 0;
                output[11, 4] = 0;
                output[11, 5] = 0;
                output[11, 6] = (-2 + v) * v / (4 * (-3 + v) * (-1 + v));
                output[11, 7] = (-2 + v) * v / (8 * (-3 + v) * (-1 + v));
                output[11, 8] = 0;
                output[11, 9] = 0;
                output[11, 10] = 0;
                output[11, 11] = (-6 + v) * (-4 + v) / (8 * (-3 + v) * (-1 + v));
                output[11, 12] = (-4 + v) * v / (2 * (-3 + v) * (-1 + v));
                // Row 12 has no c, and several denominators here have the opposite sign. For
                // example, 2 Ne - 2 Ne v is 2 Ne (1 - v), so column 2 equals 1 / (2 Ne (v - 1)),
                // half of column 3.
                output[12, 0] = 0;
                output[12, 1] = 0;
                output[12, 2] = -(1 / (2 * Ne - 2 * Ne * v));
                output[12, 3] = 1 / (Ne * (-1 + v));
                output[12, 4] = 0;
                output[12, 5] = (4 - v) / (2 * Ne * v - 2 * Ne * v2);
                output[12, 6] = 1 / (2 * Ne);
                output[12, 7] = 1 / (4 * Ne);
                output[12, 8] = (-2 + Ne) * v / (2 * Ne * (-1 + v));
                output[12, 9] = (-2 + Ne) * v / (4 * Ne * (-1 + v));
                output[12, 10] = 0;
                output[12, 11] = -((12 - 7 * v + v2) / (4 * Ne * v - 4 * Ne * v2));
                // This is (2 + 4 Ne - 2v - Ne v) / (4 Ne (1 - v)). Worked: v = 2, Ne = 10 gives (2
                // + 40 - 4 - 20) / (40 * -1) = -0.45.
                output[12, 12] = (2 + 4 * Ne - 2 * v - Ne * v) / (4 * Ne - 4 * Ne * v);
            }

            // MS 3 keeps rows 0 to 3, 5, 11 and 12 of MS 2 and brings f into rows 4 and 6 to 10,
            // mostly through a (1 + f)^2 denominator, so f = -1 divides by zero. At f = 1, (1 +
            // f)^2 = 4 = 2 (1 + f^2) and 1 - f + f^2 = 1, and with these every entry of rows 4 and
            // 10 reduces to its MS 2 formula.
            if (MS == 3)
            {
                output[0, 0] = (-1 + c) * (-1 + c) * (-2 + v) / (2 * (-1 + v));
                output[0, 1] = (-1 + c) * (-1 + c) * v / (2 * (-1 + v));
                output[0, 2] = -((-1 + c) * c * v / (-1 + v));
                output[0, 3] = 0;
                output[0, 4] = 0;
                output[0, 5] = -((-1 + c) * c * (-2 + v) / (-1 + v));
                output[0, 6] = c2 * v / (2 * (-1 + v));
                output[0, 7] = 0;
                output[0, 8] = 0;
                output[0, 9] = 0;
                output[0, 10] = 0;
                output[0, 11] = c2 * (-2 + v) / (2 * (-1 + v));
                output[0, 12] = 0;
                output[1, 0] = ((-1 + v) * (-1 + v) - 2 * c * ((-1 + v) * (-1 + v)) + c2 * (2 - 2 * v + v2)) / (Ne * (-1 + v) * v);
                output[1, 1] = (-1 + c) * (-1 + c) * (-1 + Ne) / Ne;
                output[1, 2] = -(2 * (-1 + c) * c * (-1 + Ne) / Ne);
                output[1, 3] = 0;
                output[1, 4] = 0;
                output[1, 5] = -(2 * c * (1 + c * (-2 + v) - v) * (-2 + v) / (Ne * (-1 + v) * v));
                output[1, 6] = c2 * (-1 + Ne) / Ne;
                output[1, 7] = 0;
                output[1, 8] = 0;
                output[1, 9] = 0;
                output[1, 10] = 0;
                output[1, 11] = c2 * (6 - 5 * v + v2) / (Ne * (-1 + v) * v);
                output[1, 12] = 0;
                output[2, 0] = c * (-2 + v) / (2 * Ne * ((-1 + v) * (-1 + v)) * v);
                output[2, 1] = 0;
                output[2, 2] = -((-1 + c) * (-1 + Ne) * (-2 + v) / (2 * Ne * (-1 + v)));
                output[2, 3] = (1 - 2 * c - v + c * v) / (Ne - Ne * v);
                output[2, 4] = -((-1 + c) * (-2 + Ne) * v / (2 * Ne * (-1 + v)));
                output[2, 5] = -((1 + c * (-3 + v) - v) * ((-2 + v) * (-2 + v)) / (2 * Ne * ((-1 + v) * (-1 + v)) * v));
                output[2, 6] = c * (-1 + Ne) * (-2 + v) / (2 * Ne * (-1 + v));
                output[2, 7] = 0;
                output[2, 8] = c * (-2 + Ne) * v / (2 * Ne * (-1 + v));
                output[2, 9] = 0;
                output[2, 10] = 0;
                output[2, 11] = c * (-3 + v) * ((-2 + v) * (-2 + v)) / (2 * Ne * ((-1 + v) * (-1 + v)) * v);
                output[2, 12] = c * (-2 + v) / (Ne * (-1 + v));
                output[3, 0] = -((-1 + c) * (-2 + v) / (2 * Ne * (-1 + v) * v));
                output[3, 1] = -((-1 + c) / (2 * Ne * (-1 + v)));
                output[3, 2] = (1 - 2 * c - v + c * v) / (2 * Ne - 2 * Ne * v);
                output[3, 3] = (1 - (-1 + c) * Ne * (-2 + v)) / (2 * Ne * (-1 + v));
                output[3, 4] = -((-1 + c) * (-2 + Ne) * v / (2 * Ne * (-1 + v)));
                output[3, 5] = -((2 + c * (-4 + v) - v) * (-2 + v) / (2 * Ne * (-1 + v) * v));
                output[3, 6] = c / (2 * Ne);
                output[3, 7] = 0;
                output[3, 8] = c * (-2 + Ne) * v / (2 * Ne * (-1 + v));
                output[3, 9] = 0;
                output[3, 10] = 0;
                output[3, 11] = c * (6 - 5 * v + v2) / (2 * Ne * (-1 + v) * v);
                output[3, 12] = c * (-2 + v) / (2 * (-1 + v));
                // The MS 2 value is multiplied by 2 (1 + f^2) / (1 + f)^2, so f = 0 doubles it and
                // f = 1 leaves it unchanged.
                output[4, 0] = -(2 * (1 + f2) * (1 + c * (-2 + v) - v) / ((1 + f) * (1 + f) * N2 * v2));
                // The bracket (-2 + f^2 (Ne - 2) + Ne + 2 f Ne) is (1 + f)^2 Ne - 2 (1 + f^2). It
                // is Ne - 2 at f = 0 and 4 Ne - 4 at f = 1.
                output[4, 1] = -((-1 + c) * (-2 + f2 * (-2 + Ne) + Ne + 2 * f * Ne) / ((1 + f) * (1 + f) * N2 * v));
                output[4, 2] = -((-2 + f2 * (-2 + Ne) + Ne + 2 * f * Ne) * (1 + c * (-2 + v) - v) / ((1 + f) * (1 + f) * N2 * v));
                output[4, 3] = -(2 * (-2 + f2 * (-2 + Ne) + Ne + 2 * f * Ne) * (1 + c * (-2 + v) - v) / ((1 + f) * (1 + f) * N2 * v));
                // At Ne = 10 the bracket is 74 for f = 0 and 288 = 4 * 72 for f = 1. After the
                // division by (1 + f)^2, f = 1 therefore gives the MS 2 value (Ne - 1)(Ne - 2) =
                // 72.
                output[4, 4] = -((-1 + c) * (4 * (1 + f2) - 3 * ((1 + f) * (1 + f)) * Ne + (1 + f) * (1 + f) * N2) / ((1 + f) * (1 + f) * N2));
                output[4, 5] = -(2 * (1 + f2) * (1 + c * (-4 + v) - v) * (-2 + v) / ((1 + f) * (1 + f) * N2 * v2));
                output[4, 6] = c * (-2 + f2 * (-2 + Ne) + Ne + 2 * f * Ne) * (-1 + v) / ((1 + f) * (1 + f) * N2 * v);
                output[4, 7] = 0;
                output[4, 8] = c * (4 * (1 + f2) - 3 * ((1 + f) * (1 + f)) * Ne + (1 + f) * (1 + f) * N2) / ((1 + f) * (1 + f) * N2);
                output[4, 9] = 0;
                output[4, 10] = 0;
                output[4, 11] = 2 * c * (1 + f2) * (-3 + v) * (-2 + v) / ((1 + f) * (1 + f) * N2 * v2);
                output[4, 12] = 2 * c * (-2 + f2 * (-2 + Ne) + Ne + 2 * f * Ne) * (-2 + v) / ((1 + f) * (1 + f) * N2 * v);
                output[5, 0] = 0;
                output[5, 1] = 0;
                output[5, 2] = (v - c * v) / (4 * (-1 + v));
                output[5, 3] = -((-1 + c) * v / (2 * (-1 + v)));
                output[5, 4] = 0;
                output[5, 5] = -((-1 + c) * (-4 + v) / (4 * (-1 + v)));
                output[5, 6] = c * v / (4 * (-1 + v));
                output[5, 7] = 0;
                output[5, 8] = 0;
                output[5, 9] = 0;
                output[5, 10] = 0;
                output[5, 11] = c * (-4 + v) / (4 * (-1 + v));
                output[5, 12] = c * v / (2 * (-1 + v));
                output[6, 0] = (-2 + v) * (-2 + v) / (4 * Ne * ((-1 + v) * (-1 + v) * (-1 + v)) * v);
                // Columns 1, 2 and 7 of row 6, and columns 1, 2 and 6 of row 7, are proportional
                // to f, so f = 0 zeroes them. At f = 1 this entry is 1 / (2 Ne^2 (v - 1)^2).
                output[6, 1] = 2 * f / ((1 + f) * (1 + f) * N2 * ((-1 + v) * (-1 + v)));
                output[6, 2] = 4 * f / ((1 + f) * (1 + f) * N2 * (-1 + v));
                output[6, 3] = (-2 + v) / (Ne * ((-1 + v) * (-1 + v)));
                // The bracket (-8 f + (1 + f)^2 Ne) is Ne at f = 0 and 4 Ne - 8 at f = 1. With Ne
                // = 10, v = 2, f = 1 the entry is 32 * 2 / (2 * 4 * 100 * 1) = 0.08.
                output[6, 4] = (-8 * f + (1 + f) * (1 + f) * Ne) * v / (2 * ((1 + f) * (1 + f)) * N2 * ((-1 + v) * (-1 + v)));
                output[6, 5] = (-2 + v) * (-2 + v) * (-2 + v) / (2 * Ne * ((-1 + v) * (-1 + v) * (-1 + v)) * v);
                // This is two terms over 4 Ne^2: 8f / (1 + f)^2, which equals 2 at f = 1, and (Ne
                // - 1) Ne (v - 2)^2 / (v - 1)^2. Worked: f = 1, v = 2 leaves 2 / (4 Ne^2) = 1 / (2
                // Ne^2).
                output[6, 6] = (8 * f / ((1 + f) * (1 + f)) + (-1 + Ne) * Ne * ((-2 + v) * (-2 + v)) / ((-1 + v) * (-1 + v))) / (4 * N2);
                output[6, 7] = 2 * f / ((1 + f) * (1 + f) * N2);
                output[6, 8] = ((-2 + Ne) * Ne * (-2 + v) + (-8 * f + (1 + f) * (1 + f) * Ne) * (-1 + v) / ((1 + f) * (1 + f))) * v / (2 * N2 * ((-1 + v) * (-1 + v)));
                output[6, 9] = (-8 * f + (1 + f) * (1 + f) * Ne) * v / (2 * ((1 + f) * (1 + f)) * N2 * (-1 + v));
                // The bracket is Ne (Ne - 4) at f = 0, and 16 - 16 Ne + 4 Ne^2 = 4 (Ne - 2)^2 at f
                // = 1.
                output[6, 10] = (16 * f - 4 * ((1 + f) * (1 + f)) * Ne + (1 + f) * (1 + f) * N2) * v2 / (4 * ((1 + f) * (1 + f)) * N2 * ((-1 + v) * (-1 + v)));
                output[6, 11] = (-3 + v) * ((-2 + v) * (-2 + v) * (-2 + v)) / (4 * Ne * ((-1 + v) * (-1 + v) * (-1 + v)) * v);
                output[6, 12] = (-2 + v) * (-2 + v) / (Ne * ((-1 + v) * (-1 + v)));
                output[7, 0] = (-2 + v) * (-2 + v) / (2 * Ne * ((-1 + v) * (-1 + v) * (-1 + v)) * v);
                output[7, 1] = 4 * f / ((1 + f) * (1 + f) * N2 * ((-1 + v) * (-1 + v)));
                output[7, 2] = 8 * f / ((1 + f) * (1 + f) * N2 * (-1 + v));
                output[7, 3] = 2 * (-2 + v) / (Ne * ((-1 + v) * (-1 + v)));
                output[7, 4] = (-8 * f + (1 + f) * (1 + f) * Ne) * v / ((1 + f) * (1 + f) * N2 * ((-1 + v) * (-1 + v)));
                output[7, 5] = (-2 + v) * (-2 + v) * (-2 + v) / (Ne * ((-1 + v) * (-1 + v) * (-1 + v)) * v);
                output[7, 6] = 4 * f / ((1 + f) * (1 + f) * N2);
                output[7, 7] = (-1 + Ne) * ((-2 + v) * (-2 + v)) / (4 * Ne * ((-1 + v) * (-1 + v)));
                output[7, 8] = (-8 * f + (1 + f) * (1 + f) * Ne) * v / ((1 + f) * (1 + f) * N2 * (-1 + v));
                output[7, 9] = (-2 + Ne) * (-2 + v) * v / (2 * Ne * ((-1 + v) * (-1 + v)));
                output[7, 10] = (16 * f - 4 * ((1 + f) * (1 + f)) * Ne + (1 + f) * (1 + f) * N2) * v2 / (4 * ((1 + f) * (1 + f)) * N2 * ((-1 + v) * (-1 + v)));
                output[7, 11] = (-3 + v) * ((-2 + v) * (-2 + v) * (-2 + v)) / (4 * Ne * ((-1 + v) * (-1 + v) * (-1 + v)) * v);
                output[7, 12] = (-2 + v) * (-2 + v) / (Ne * ((-1 + v) * (-1 + v)));
                // Column 0 carries (1 + f^2) / (1 + f)^2, which is 1 at f = 0 and 1/2 at f = 1.
                // With v = 3, Ne = 10, f = 0 the entry is 1 / (100 * 2 * 9) = 1/1800.
                output[8, 0] = (1 + f2) * (-2 + v) / ((1 + f) * (1 + f) * N2 * (-1 + v) * v2);
                output[8, 1] = 2 * f / ((1 + f) * (1 + f) * N2 * (-1 + v) * v);
                output[8, 2] = (2 * f * (Ne * (-2 + v) + 4 * (-1 + v)) + (-2 + Ne) * (-2 + v) + f2 * (-2 + Ne) * (-2 + v)) / (2 * ((1 + f) * (1 + f)) * N2 * (-1 + v) * v);
                output[8, 3] = ((1 + f) * (1 + f) * Ne * (-2 + v) + 2 * (1 + f2) * v) / ((1 + f) * (1 + f) * N2 * (-1 + v) * v);
                // The v in the numerator cancels the one below, leaving (3 (1 + f)^2 Ne - 8 (1 + f
                // + f^2)) / (2 (1 + f)^2 Ne^2 (v - 1)), the value MS 4 writes. At v = 0 this form
                // is 0/0, which gives NaN.
                output[8, 4] = (-8 * (1 + f + f2) * v + 3 * ((1 + f) * (1 + f)) * Ne * v) / (2 * ((1 + f) * (1 + f)) * N2 * (-1 + v) * v);
                output[8, 5] = 3 * (1 + f2) * ((-2 + v) * (-2 + v)) / ((1 + f) * (1 + f) * N2 * (-1 + v) * v2);
                output[8, 6] = (2 * f * (Ne * (-2 + v) + 2 * (-1 + v)) + (-2 + Ne) * (-2 + v) + f2 * (-2 + Ne) * (-2 + v)) / (2 * ((1 + f) * (1 + f)) * N2 * v);
                output[8, 7] = 2 * f * (-1 + v) / ((1 + f) * (1 + f) * N2 * v);
                // Worked: f = 0, v = 2, Ne = 10 leaves 3 Ne - 4v = 22 over 2 * 100 * 1, so 0.11.
                output[8, 8] = (3 * Ne + f2 * (3 * Ne + N2 * (-2 + v) - 4 * v) + 2 * f * (4 + 3 * Ne + N2 * (-2 + v) - 4 * v) + N2 * (-2 + v) - 4 * v) / (2 * ((1 + f) * (1 + f)) * N2 * (-1 + v));
                // This is (Ne - 2) / Ne^2, free of f and v; row 9 column 8 is twice it.
                output[8, 9] = (-2 + Ne) / N2;
                output[8, 10] = (8 * (1 + f + f2) - 5 * ((1 + f) * (1 + f)) * Ne + (1 + f) * (1 + f) * N2) * v / (2 * ((1 + f) * (1 + f)) * N2 * (-1 + v));
                output[8, 11] = (1 + f2) * (-3 + v) * ((-2 + v) * (-2 + v)) / ((1 + f) * (1 + f) * N2 * (-1 + v) * v2);
                output[8, 12] = (2 + f2 * (2 + Ne * (-2 + v)) + Ne * (-2 + v) + 2 * f * Ne * (-2 + v)) * (-2 + v) / ((1 + f) * (1 + f) * N2 * (-1 + v) * v);
                output[9, 0] = 2 * (1 + f2) * (-2 + v) / ((1 + f) * (1 + f) * N2 * (-1 + v) * v2);
                output[9, 1] = 4 * f / ((1 + f) * (1 + f) * N2 * (-1 + v) * v);
                output[9, 2] = 8 * f / ((1 + f) * (1 + f) * N2 * v);
                output[9, 3] = 2 * (2 + f2 * (2 + Ne * (-2 + v)) + Ne * (-2 + v) + 2 * f * Ne * (-2 + v)) / ((1 + f) * (1 + f) * N2 * (-1 + v) * v);
                output[9, 4] = 2 * (-2 + Ne) / (N2 * (-1 + v));
                output[9, 5] = 4 * (1 + f2) * ((-2 + v) * (-2 + v)) / ((1 + f) * (1 + f) * N2 * (-1 + v) * v2);
                output[9, 6] = 4 * f * (-1 + v) / ((1 + f) * (1 + f) * N2 * v);
                output[9, 7] = (-2 + f2 * (-2 + Ne) + Ne + 2 * f * Ne) * (-2 + v) / (2 * ((1 + f) * (1 + f)) * N2 * v);
                output[9, 8] = 2 * (-2 + Ne) / N2;
                // Worked: f = 0, v = 2, Ne = 10 gives (-4 + 10) / (2 * 100 * 1) = 0.03.
                output[9, 9] = (-4 + f2 * (-4 + Ne * (5 - 2 * v) + N2 * (-2 + v)) + Ne * (5 - 2 * v) + 2 * f * Ne * (5 + Ne * (-2 + v) - 2 * v) + N2 * (-2 + v)) / (2 * ((1 + f) * (1 + f)) * N2 * (-1 + v));
                output[9, 10] = (8 * (1 + f + f2) - 5 * ((1 + f) * (1 + f)) * Ne + (1 + f) * (1 + f) * N2) * v / (2 * ((1 + f) * (1 + f)) * N2 * (-1 + v));
                output[9, 11] = (1 + f2) * (-3 + v) * ((-2 + v) * (-2 + v)) / ((1 + f) * (1 + f) * N2 * (-1 + v) * v2);
                output[9, 12] = (2 + f2 * (2 + Ne * (-2 + v)) + Ne * (-2 + v) + 2 * f * Ne * (-2 + v)) * (-2 + v) / ((1 + f) * (1 + f) * N2 * (-1 + v) * v);
                // Row 10 divides by (1 + f)^2 Ne^3. The factor 1 - f + f^2 is 1 at both f = 0 and
                // f = 1, so column 0 is 8 (v - 1) / (Ne^3 v^3) at f = 0 and a quarter of that at f
                // = 1.
                output[10, 0] = 8 * (1 - f + f2) * (-1 + v) / ((1 + f) * (1 + f) * N3 * v3);
                output[10, 1] = 2 * (-4 + f2 * (-4 + Ne) + Ne + 2 * f * (2 + Ne)) / ((1 + f) * (1 + f) * N3 * v2);
                output[10, 2] = 4 * (-4 + f2 * (-4 + Ne) + Ne + 2 * f * (2 + Ne)) * (-1 + v) / ((1 + f) * (1 + f) * N3 * v2);
                output[10, 3] = 16 * (-2 + 2 * f + f2 * (-2 + Ne) + Ne) * (-1 + v) / ((1 + f) * (1 + f) * N3 * v2);
                output[10, 4] = 4 * (8 - 5 * Ne + N2 + f2 * (8 - 5 * Ne + N2) + 2 * f * (-4 - Ne + N2)) / ((1 + f) * (1 + f) * N3 * v);
                output[10, 5] = 16 * (1 - f + f2) * (-2 + v) * (-1 + v) / ((1 + f) * (1 + f) * N3 * v3);
                output[10, 6] = 2 * (-4 + f2 * (-4 + Ne) + Ne + 2 * f * (2 + Ne)) * ((-1 + v) * (-1 + v)) / ((1 + f) * (1 + f) * N3 * v2);
                output[10, 7] = (-4 + f2 * (-4 + Ne) + Ne + 2 * f * (2 + Ne)) * ((-1 + v) * (-1 + v)) / ((1 + f) * (1 + f) * N3 * v2);
                output[10, 8] = 4 * (8 - 5 * Ne + N2 + f2 * (8 - 5 * Ne + N2) + 2 * f * (-4 - Ne + N2)) * (-1 + v) / ((1 + f) * (1 + f) * N3 * v);
                output[10, 9] = 2 * (8 - 5 * Ne + N2 + f2 * (8 - 5 * Ne + N2) + 2 * f * (-4 - Ne + N2)) * (-1 + v) / ((1 + f) * (1 + f) * N3 * v);
                // At f = 0 the numerator is Ne^3 - 6 Ne^2 + 19 Ne - 24. Ne = 10 gives 566, so
                // 0.566, against (Ne - 1)(Ne - 2)(Ne - 3) / Ne^3 = 0.504 at f = 1.
                output[10, 10] = (-24 * (1 - f + f2) + (19 + 6 * f + 19 * f2) * Ne - 6 * ((1 + f) * (1 + f)) * N2 + (1 + f) * (1 + f) * N3) / ((1 + f) * (1 + f) * N3);
                output[10, 11] = 4 * (1 - f + f2) * (-3 + v) * (-2 + v) * (-1 + v) / ((1 + f) * (1 + f) * N3 * v3);
                output[10, 12] = 8 * (-2 + 2 * f + f2 * (-2 + Ne) + Ne) * (-2 + v) * (-1 + v) / ((1 + f) * (1 + f) * N3 * v2);
                output[11, 0] = 0;
                output[11, 1] = 0;
                output[11, 2] = 0;
                output[11, 3] = 0;
                output[11, 4] = 0;
                output[11, 5] = 0;
                // Rows 11 and 12 are the MS 2 rows unchanged and do not involve f.
                output[11, 6] = (-2 + v) * v / (4 * (-3 + v) * (-1 + v));
                output[11, 7] = (-2 + v) * v / (8 * (-3 + v) * (-1 + v));
                output[11, 8] = 0;
                output[11, 9] = 0;
                output[11, 10] = 0;
                output[11, 11] = (-6 + v) * (-4 + v) / (8 * (-3 + v) * (-1 + v));
                output[11, 12] = (-4 + v) * v / (2 * (-3 + v) * (-1 + v));
                output[12, 0] = 0;
                output[12, 1] = 0;
                output[12, 2] = -(1 / (2 * Ne - 2 * Ne * v));
                output[12, 3] = 1 / (Ne * (-1 + v));
                output[12, 4] = 0;
                output[12, 5] = (4 - v) / (2 * Ne * v - 2 * Ne * v2);
                output[12, 6] = 1 / (2 * Ne);
                output[12, 7] = 1 / (4 * Ne);
                output[12, 8] = (-2 + Ne) * v / (2 * Ne * (-1 + v));
                output[12, 9] = (-2 + Ne) * v / (4 * Ne * (-1 + v));
                output[12, 10] = 0;
                output[12, 11] = -((12 - 7 * v + v2) / (4 * Ne * v - 4 * Ne * v2));
                output[12, 12] = (2 + 4 * Ne - 2 * v - Ne * v) / (4 * Ne - 4 * Ne * v);
            }

            // MS 4 shares rows 0 to 3, 5, 11 and 12 with MS 2 and MS 3. Its rows 4 and 10 are
            // written differently in places but expand to the same polynomials as in MS 3. Rows 6
            // to 9 differ: several entries divide by (1 + f) rather than (1 + f)^2. At f = 1, (f -
            // 1) factors zero columns 4 and 9 of row 6 and columns 4 and 8 of row 7.
            if (MS == 4)
            {
                output[0, 0] = (-1 + c) * (-1 + c) * (-2 + v) / (2 * (-1 + v));
                output[0, 1] = (-1 + c) * (-1 + c) * v / (2 * (-1 + v));
                output[0, 2] = -((-1 + c) * c * v / (-1 + v));
                output[0, 3] = 0;
                output[0, 4] = 0;
                output[0, 5] = -((-1 + c) * c * (-2 + v) / (-1 + v));
                output[0, 6] = c2 * v / (2 * (-1 + v));
                output[0, 7] = 0;
                output[0, 8] = 0;
                output[0, 9] = 0;
                output[0, 10] = 0;
                output[0, 11] = c2 * (-2 + v) / (2 * (-1 + v));
                output[0, 12] = 0;
                output[1, 0] = ((-1 + v) * (-1 + v) - 2 * c * ((-1 + v) * (-1 + v)) + c2 * (2 - 2 * v + v2)) / (Ne * (-1 + v) * v);
                output[1, 1] = (-1 + c) * (-1 + c) * (-1 + Ne) / Ne;
                output[1, 2] = -(2 * (-1 + c) * c * (-1 + Ne) / Ne);
                output[1, 3] = 0;
                output[1, 4] = 0;
                output[1, 5] = -(2 * c * (1 + c * (-2 + v) - v) * (-2 + v) / (Ne * (-1 + v) * v));
                output[1, 6] = c2 * (-1 + Ne) / Ne;
                output[1, 7] = 0;
                output[1, 8] = 0;
                output[1, 9] = 0;
                output[1, 10] = 0;
                output[1, 11] = c2 * (6 - 5 * v + v2) / (Ne * (-1 + v) * v);
                output[1, 12] = 0;
                output[2, 0] = c * (-2 + v) / (2 * Ne * ((-1 + v) * (-1 + v)) * v);
                output[2, 1] = 0;
                output[2, 2] = -((-1 + c) * (-1 + Ne) * (-2 + v) / (2 * Ne * (-1 + v)));
                output[2, 3] = (1 - 2 * c - v + c * v) / (Ne - Ne * v);
                output[2, 4] = -((-1 + c) * (-2 + Ne) * v / (2 * Ne * (-1 + v)));
                output[2, 5] = -((1 + c * (-3 + v) - v) * ((-2 + v) * (-2 + v)) / (2 * Ne * ((-1 + v) * (-1 + v)) * v));
                output[2, 6] = c * (-1 + Ne) * (-2 + v) / (2 * Ne * (-1 + v));
                output[2, 7] = 0;
                output[2, 8] = c * (-2 + Ne) * v / (2 * Ne * (-1 + v));
                output[2, 9] = 0;
                output[2, 10] = 0;
                output[2, 11] = c * (-3 + v) * ((-2 + v) * (-2 + v)) / (2 * Ne * ((-1 + v) * (-1 + v)) * v);
                output[2, 12] = c * (-2 + v) / (Ne * (-1 + v));
                output[3, 0] = -((-1 + c) * (-2 + v) / (2 * Ne * (-1 + v) * v));
                output[3, 1] = -((-1 + c) / (2 * Ne * (-1 + v)));
                output[3, 2] = (1 - 2 * c - v + c * v) / (2 * Ne - 2 * Ne * v);
                output[3, 3] = (1 - (-1 + c) * Ne * (-2 + v)) / (2 * Ne * (-1 + v));
                output[3, 4] = -((-1 + c) * (-2 + Ne) * v / (2 * Ne * (-1 + v)));
                output[3, 5] = -((2 + c * (-4 + v) - v) * (-2 + v) / (2 * Ne * (-1 + v) * v));
                output[3, 6] = c / (2 * Ne);
                output[3, 7] = 0;
                output[3, 8] = c * (-2 + Ne) * v / (2 * Ne * (-1 + v));
                output[3, 9] = 0;
                output[3, 10] = 0;
                output[3, 11] = c * (6 - 5 * v + v2) / (2 * Ne * (-1 + v) * v);
                output[3, 12] = c * (-2 + v) / (2 * (-1 + v));
                output[4, 0] = -(2 * (1 + f2) * (1 + c * (-2 + v) - v) / ((1 + f) * (1 + f) * N2 * v2));
                output[4, 1] = -((-1 + c) * (-2 + f2 * (-2 + Ne) + Ne + 2 * f * Ne) / ((1 + f) * (1 + f) * N2 * v));
                output[4, 2] = -((-2 + f2 * (-2 + Ne) + Ne + 2 * f * Ne) * (1 + c * (-2 + v) - v) / ((1 + f) * (1 + f) * N2 * v));
                output[4, 3] = -(2 * (-2 + f2 * (-2 + Ne) + Ne + 2 * f * Ne) * (1 + c * (-2 + v) - v) / ((1 + f) * (1 + f) * N2 * v));
                // This bracket is written out by powers of f. Term by term, 4 - 3 Ne + 2 f (Ne -
                // 3) Ne + Ne^2 + f^2 (4 - 3 Ne + Ne^2) equals the MS 3 form 4 (1 + f^2) - 3 (1 +
                // f)^2 Ne + (1 + f)^2 Ne^2.
                output[4, 4] = -((-1 + c) * (4 - 3 * Ne + 2 * f * (-3 + Ne) * Ne + N2 + f2 * (4 - 3 * Ne + N2)) / ((1 + f) * (1 + f) * N2));
                output[4, 5] = -(2 * (1 + f2) * (1 + c * (-4 + v) - v) * (-2 + v) / ((1 + f) * (1 + f) * N2 * v2));
                output[4, 6] = c * (-2 + f2 * (-2 + Ne) + Ne + 2 * f * Ne) * (-1 + v) / ((1 + f) * (1 + f) * N2 * v);
                output[4, 7] = 0;
                output[4, 8] = c * (4 - 3 * Ne + 2 * f * (-3 + Ne) * Ne + N2 + f2 * (4 - 3 * Ne + N2)) / ((1 + f) * (1 + f) * N2);
                output[4, 9] = 0;
                output[4, 10] = 0;
                output[4, 11] = 2 * c * (1 + f2) * (-3 + v) * (-2 + v) / ((1 + f) * (1 + f) * N2 * v2);
                output[4, 12] = 2 * c * (-2 + f2 * (-2 + Ne) + Ne + 2 * f * Ne) * (-2 + v) / ((1 + f) * (1 + f) * N2 * v);
                output[5, 0] = 0;
                output[5, 1] = 0;
                output[5, 2] = (v - c * v) / (4 * (-1 + v));
                output[5, 3] = -((-1 + c) * v / (2 * (-1 + v)));
                output[5, 4] = 0;
                output[5, 5] = -((-1 + c) * (-4 + v) / (4 * (-1 + v)));
                output[5, 6] = c * v / (4 * (-1 + v));
                output[5, 7] = 0;
                output[5, 8] = 0;
                output[5, 9] = 0;
                output[5, 10] = 0;
                output[5, 11] = c * (-4 + v) / (4 * (-1 + v));
                output[5, 12] = c * v / (2 * (-1 + v));
                output[6, 0] = (-2 + v) * (-2 + v) / (4 * Ne * ((-1 + v) * (-1 + v) * (-1 + v)) * v);
                // This is 1 / (2 (1 + f) Ne (v - 1)^2). At f = 1 it is 1 / (4 Ne (v - 1)^2), which
                // still differs from MS 2 because it has Ne where MS 2 has (Ne - 1) Ne.
                output[6, 1] = 1 / (2 * (1 + f) * Ne * ((-1 + v) * (-1 + v)));
                output[6, 2] = 1 / ((1 + f) * Ne * (-1 + v));
                output[6, 3] = (-2 + v) / (Ne * ((-1 + v) * (-1 + v)));
                output[6, 4] = (-1 + f) * v / (2 * (1 + f) * Ne * ((-1 + v) * (-1 + v)));
                output[6, 5] = (-2 + v) * (-2 + v) * (-2 + v) / (2 * Ne * ((-1 + v) * (-1 + v) * (-1 + v)) * v);
                // Worked: f = 0, v = 2, Ne = 10 gives a numerator of -2 + 0 + 0 + 4 = 2 over 4 *
                // 10 * 1, so 0.05.
                output[6, 6] = (-2 + f * (-1 + Ne) * ((-2 + v) * (-2 + v)) + Ne * ((-2 + v) * (-2 + v)) + v2) / (4 * (1 + f) * Ne * ((-1 + v) * (-1 + v)));
                // Here 2 Ne + 2 f Ne is 2 Ne (1 + f); row 7 column 6 divides by Ne + f Ne, so it
                // is twice this.
                output[6, 7] = 1 / (2 * Ne + 2 * f * Ne);
                output[6, 8] = (5 + f * (3 + Ne * (-2 + v) - v) + Ne * (-2 + v) - 3 * v) * v / (2 * (1 + f) * Ne * ((-1 + v) * (-1 + v)));
                output[6, 9] = (-1 + f) * v / (2 * (1 + f) * Ne * (-1 + v));
                output[6, 10] = (f * (-4 + Ne) + Ne) * v2 / (4 * (1 + f) * Ne * ((-1 + v) * (-1 + v)));
                output[6, 11] = (-3 + v) * ((-2 + v) * (-2 + v) * (-2 + v)) / (4 * Ne * ((-1 + v) * (-1 + v) * (-1 + v)) * v);
                output[6, 12] = (-2 + v) * (-2 + v) / (Ne * ((-1 + v) * (-1 + v)));
                output[7, 0] = (-2 + v) * (-2 + v) / (2 * Ne * ((-1 + v) * (-1 + v) * (-1 + v)) * v);
                output[7, 1] = 1 / ((1 + f) * Ne * ((-1 + v) * (-1 + v)));
                output[7, 2] = 2 / ((1 + f) * Ne * (-1 + v));
                output[7, 3] = 2 * (-2 + v) / (Ne * ((-1 + v) * (-1 + v)));
                output[7, 4] = (-1 + f) * v / ((1 + f) * Ne * ((-1 + v) * (-1 + v)));
                output[7, 5] = (-2 + v) * (-2 + v) * (-2 + v) / (Ne * ((-1 + v) * (-1 + v) * (-1 + v)) * v);
                output[7, 6] = 1 / (Ne + f * Ne);
                output[7, 7] = (-1 + Ne) * ((-2 + v) * (-2 + v)) / (4 * Ne * ((-1 + v) * (-1 + v)));
                output[7, 8] = (-1 + f) * v / ((1 + f) * Ne * (-1 + v));
                output[7, 9] = (-2 + Ne) * (-2 + v) * v / (2 * Ne * ((-1 + v) * (-1 + v)));
                output[7, 10] = (f * (-4 + Ne) + Ne) * v2 / (4 * (1 + f) * Ne * ((-1 + v) * (-1 + v)));
                output[7, 11] = (-3 + v) * ((-2 + v) * (-2 + v) * (-2 + v)) / (4 * Ne * ((-1 + v) * (-1 + v) * (-1 + v)) * v);
                output[7, 12] = (-2 + v) * (-2 + v) / (Ne * ((-1 + v) * (-1 + v)));
                output[8, 0] = (1 + f2) * (-2 + v) / ((1 + f) * (1 + f) * N2 * (-1 + v) * v2);
                output[8, 1] = 2 * f / ((1 + f) * (1 + f) * N2 * (-1 + v) * v);
                output[8, 2] = (2 * f * (Ne * (-2 + v) + 4 * (-1 + v)) + (-2 + Ne) * (-2 + v) + f2 * (-2 + Ne) * (-2 + v)) / (2 * ((1 + f) * (1 + f)) * N2 * (-1 + v) * v);
                output[8, 3] = ((1 + f) * (1 + f) * Ne * (-2 + v) + 2 * (1 + f2) * v) / ((1 + f) * (1 + f) * N2 * (-1 + v) * v);
                // This is the MS 3 row 8 column 4 value after the v cancels, with -8 (1 + f + f^2)
                // + 3 (1 + f)^2 Ne regrouped by powers of f.
                output[8, 4] = (-8 + 3 * Ne + f2 * (-8 + 3 * Ne) + f * (-8 + 6 * Ne)) / (2 * ((1 + f) * (1 + f)) * N2 * (-1 + v));
                output[8, 5] = 3 * (1 + f2) * ((-2 + v) * (-2 + v)) / ((1 + f) * (1 + f) * N2 * (-1 + v) * v2);
                output[8, 6] = (2 * f * (Ne * (-2 + v) + 2 * (-1 + v)) + (-2 + Ne) * (-2 + v) + f2 * (-2 + Ne) * (-2 + v)) / (2 * ((1 + f) * (1 + f)) * N2 * v);
                output[8, 7] = 2 * f * (-1 + v) / ((1 + f) * (1 + f) * N2 * v);
                output[8, 8] = (3 * Ne + f2 * (3 * Ne + N2 * (-2 + v) - 4 * v) + 2 * f * (4 + 3 * Ne + N2 * (-2 + v) - 4 * v) + N2 * (-2 + v) - 4 * v) / (2 * ((1 + f) * (1 + f)) * N2 * (-1 + v));
                output[8, 9] = (-2 + Ne) / N2;
                output[8, 10] = (8 - 5 * Ne + N2 + 2 * f * (4 - 5 * Ne + N2) + f2 * (8 - 5 * Ne + N2)) * v / (2 * ((1 + f) * (1 + f)) * N2 * (-1 + v));
                output[8, 11] = (1 + f2) * (-3 + v) * ((-2 + v) * (-2 + v)) / ((1 + f) * (1 + f) * N2 * (-1 + v) * v2);
                output[8, 12] = (2 + f2 * (2 + Ne * (-2 + v)) + Ne * (-2 + v) + 2 * f * Ne * (-2 + v)) * (-2 + v) / ((1 + f) * (1 + f) * N2 * (-1 + v) * v);
                output[9, 0] = 2 * (1 + f2) * (-2 + v) / ((1 + f) * (1 + f) * N2 * (-1 + v) * v2);
                output[9, 1] = 4 * f / ((1 + f) * (1 + f) * N2 * (-1 + v) * v);
                output[9, 2] = 8 * f / ((1 + f) * (1 + f) * N2 * v);
                output[9, 3] = 2 * (2 + f2 * (2 + Ne * (-2 + v)) + Ne * (-2 + v) + 2 * f * Ne * (-2 + v)) / ((1 + f) * (1 + f) * N2 * (-1 + v) * v);
                // In MS 3, row 9 column 4 is 2 (Ne - 2) / (Ne^2 (v - 1)) and has no f. This entry
                // depends on f and divides by (1 + f) only. f = 0, Ne = 10, v = 2 gives 22 / 200 =
                // 0.11.
                output[9, 4] = (-8 + 3 * Ne + f * (-4 + 3 * Ne)) / (2 * (1 + f) * N2 * (-1 + v));
                output[9, 5] = 4 * (1 + f2) * ((-2 + v) * (-2 + v)) / ((1 + f) * (1 + f) * N2 * (-1 + v) * v2);
                output[9, 6] = 4 * f * (-1 + v) / ((1 + f) * (1 + f) * N2 * v);
                output[9, 7] = (-2 + f2 * (-2 + Ne) + Ne + 2 * f * Ne) * (-2 + v) / (2 * ((1 + f) * (1 + f)) * N2 * v);
                // This has the same numerator as column 4 but no (v - 1), so f = 0 and Ne = 10
                // give 22 / 200 = 0.11 for any v.
                output[9, 8] = (-8 + 3 * Ne + f * (-4 + 3 * Ne)) / (2 * (1 + f) * N2);
                // Written as a reciprocal times a bracket, with the same bracket as MS 3 row 9
                // column 9, so it equals that entry up to rounding.
                output[9, 9] = 1 / (2 * ((1 + f) * (1 + f)) * N2 * (-1 + v)) * (-4 + f2 * (-4 + Ne * (5 - 2 * v) + N2 * (-2 + v)) + Ne * (5 - 2 * v) + 2 * f * Ne * (5 + Ne * (-2 + v) - 2 * v) + N2 * (-2 + v));
                // This differs from MS 3: at f = 1 and Ne = 10 the bracket is 8 + 64 - 40 + 100 +
                // 124 = 256, where the MS 3 bracket gives 224.
                output[9, 10] = (8 + f2 * ((-2 + Ne) * (-2 + Ne)) - 4 * Ne + N2 + 2 * f * (2 - 4 * Ne + N2)) * v / (2 * ((1 + f) * (1 + f)) * N2 * (-1 + v));
                output[9, 11] = (1 + f2) * (-3 + v) * ((-2 + v) * (-2 + v)) / ((1 + f) * (1 + f) * N2 * (-1 + v) * v2);
                output[9, 12] = (2 + f2 * (2 + Ne * (-2 + v)) + Ne * (-2 + v) + 2 * f * Ne * (-2 + v)) * (-2 + v) / ((1 + f) * (1 + f) * N2 * (-1 + v) * v);
                output[10, 0] = 8 * (1 - f + f2) * (-1 + v) / ((1 + f) * (1 + f) * N3 * v3);
                output[10, 1] = 2 * (-4 + f2 * (-4 + Ne) + Ne + 2 * f * (2 + Ne)) / ((1 + f) * (1 + f) * N3 * v2);
                output[10, 2] = 4 * (-4 + f2 * (-4 + Ne) + Ne + 2 * f * (2 + Ne)) * (-1 + v) / ((1 + f) * (1 + f) * N3 * v2);
                output[10, 3] = 16 * (-2 + 2 * f + f2 * (-2 + Ne) + Ne) * (-1 + v) / ((1 + f) * (1 + f) * N3 * v2);
                output[10, 4] = 4 * (8 - 5 * Ne + N2 + f2 * (8 - 5 * Ne + N2) + 2 * f * (-4 - Ne + N2)) / ((1 + f) * (1 + f) * N3 * v);
                // The factor 2 - 3v + v^2 is (v - 1)(v - 2), the product MS 3 writes in factored
                // form.
                output[10, 5] = 16 * (1 - f + f2) * (2 - 3 * v + v2) / ((1 + f) * (1 + f) * N3 * v3);
                output[10, 6] = 2 * (-4 + f2 * (-4 + Ne) + Ne + 2 * f * (2 + Ne)) * ((-1 + v) * (-1 + v)) / ((1 + f) * (1 + f) * N3 * v2);
                output[10, 7] = (-4 + f2 * (-4 + Ne) + Ne + 2 * f * (2 + Ne)) * ((-1 + v) * (-1 + v)) / ((1 + f) * (1 + f) * N3 * v2);
                output[10, 8] = 4 * (8 - 5 * Ne + N2 + f2 * (8 - 5 * Ne + N2) + 2 * f * (-4 - Ne + N2)) * (-1 + v) / ((1 + f) * (1 + f) * N3 * v);
                output[10, 9] = 2 * (8 - 5 * Ne + N2 + f2 * (8 - 5 * Ne + N2) + 2 * f * (-4 - Ne + N2)) * (-1 + v) / ((1 + f) * (1 + f) * N3 * v);
                // Regrouped by powers of f, this is the same polynomial as the MS 3 entry; f = 0
                // and Ne = 10 give 566 / 1000 = 0.566.
                output[10, 10] = (-24 + 19 * Ne - 6 * N2 + N3 + 2 * f * (12 + 3 * Ne - 6 * N2 + N3) + f2 * (-24 + 19 * Ne - 6 * N2 + N3)) / ((1 + f) * (1 + f) * N3);
                // The factor -6 + 11v - 6v^2 + v^3 is (v - 1)(v - 2)(v - 3), matching MS 3.
                output[10, 11] = 4 * (1 - f + f2) * (-6 + 11 * v - 6 * v2 + v3) / ((1 + f) * (1 + f) * N3 * v3);
                output[10, 12] = 8 * (-2 + 2 * f + f2 * (-2 + Ne) + Ne) * (2 - 3 * v + v2) / ((1 + f) * (1 + f) * N3 * v2);
                output[11, 0] = 0;
                output[11, 1] = 0;
                output[11, 2] = 0;
                output[11, 3] = 0;
                output[11, 4] = 0;
                output[11, 5] = 0;
                // Rows 11 and 12 match those of MS 2 and MS 3.
                output[11, 6] = (-2 + v) * v / (4 * (-3 + v) * (-1 + v));
                output[11, 7] = (-2 + v) * v / (8 * (-3 + v) * (-1 + v));
                output[11, 8] = 0;
                output[11, 9] = 0;
                output[11, 10] = 0;
                output[11, 11] = (-6 + v) * (-4 + v) / (8 * (-3 + v) * (-1 + v));
                output[11, 12] = (-4 + v) * v / (2 * (-3 + v) * (-1 + v));
                output[12, 0] = 0;
                output[12, 1] = 0;
                output[12, 2] = -(1 / (2 * Ne - 2 * Ne * v));
                output[12, 3] = 1 / (Ne * (-1 + v));
                output[12, 4] = 0;
                output[12, 5] = (4 - v) / (2 * Ne * v - 2 * Ne * v2);
                output[12, 6] = 1 / (2 * Ne);
                output[12, 7] = 1 / (4 * Ne);
                output[12, 8] = (-2 + Ne) * v / (2 * Ne * (-1 + v));
                output[12, 9] = (-2 + Ne) * v / (4 * Ne * (-1 + v));
                output[12, 10] = 0;
                output[12, 11] = -((12 - 7 * v + v2) / (4 * Ne * v - 4 * Ne * v2));
                output[12, 12] = (2 + 4 * Ne - 2 * v - Ne * v) / (4 * Ne - 4 * Ne * v);
            }

            // Each call returns a newly created array, so callers never share a result.
            return output;
        }

        /// <summary>
        /// Expected r² (type 0) or r2d (type 1) of a sample at the steady state of drift and
        /// recombination. The 13 non-identity coefficients X start at X0 (VecOne when null) and
        /// move by GetOmega until their direction settles; the step is squared each time, so that
        /// slow directions settle too. Tab2 (GetTab2) weighs X into the moments of the measure.
        /// </summary>
        private static double Getd2Exact(double[,] Tab2, int MS, double Ne, double v, double ff, double c, Matrix<double> X0, int type)
        {
            // The matrix is rebuilt from GetOmega on every call. ff is passed as GetOmega's f, so
            // it has an effect only for MS 3 and 4.
            Matrix<double> step = Matrix<double>.Build.DenseOfArray(GetOmega(MS, Ne, v, ff, c));
            // X must be a 13 by 1 column: step is 13 by 13, and Getd2 reads X[i, 0] for i from 0
            // to 12.
            Matrix<double> X = X0 ?? VecOne;
            // The loop makes at most 100 passes. If the column has not settled by then, the last X
            // is still used and no error is raised.
            for (int i = 0; i < 100; i++)
            {
                // Because step is squared after every unsettled pass, X after k passes is
                // proportional to M^(2^k - 1) X0, where M is the GetOmega matrix: 1, 3, 7 and 15
                // applications for k = 1 to 4. Each pass doubles the power reached, rather than
                // adding one as plain repetition would.
                Matrix<double> Y = step * X;
                // Dividing by the largest magnitude keeps the biggest entry at plus or minus 1 and
                // stops overflow or underflow as the powers grow; signs survive because the
                // divisor is positive. If Y is all zero, as for an MS outside 0 to 4, the divisor
                // is 0 and the entries become NaN.
                Y /= Y.Enumerate().Max(o => Math.Abs(o));
                // Every entry must move by less than 1E-13. Since the largest entry is 1 in
                // magnitude, this works close to a relative tolerance. Comparisons with NaN are
                // false, so a NaN column never counts as settled and the loop runs to its limit.
                bool settled = (Y - X).Enumerate().All(o => Math.Abs(o) < 1E-13);
                // X takes the new column before the break, so a settled pass still returns its
                // newest value.
                X = Y;
                if (settled) { break; }
                // Squaring doubles the power of M applied on the next pass. The break comes first,
                // so this step is skipped once the column has settled.
                step *= step;
                // Repeated squaring grows or shrinks the entries geometrically, so step is
                // rescaled to a largest magnitude of 1. Only its direction matters, because Y is
                // rescaled on every pass anyway.
                step /= step.Enumerate().Max(o => Math.Abs(o));
            }
            // The column passed here is the direction left after the last pass, at an arbitrary
            // scale; Getd2's ratio removes that scale.
            return Getd2(Tab2, X, type);
        }
        /// <summary>
        /// The ratio of the two LD moments that Tab2 weighs out of X. At X = VecOne, the sample
        /// alone, it is 1/(nv-1) for r² and 1/(n-1) for r2d.
        /// </summary>
        private static double Getd2(double[,] Tab2, Matrix<double> X, int type)
        {
            // a is the dot product of X with Tab2 column type, and b with column type + 2. So type
            // 0 reads columns 0 and 2, and type 1 reads columns 1 and 3. Tab2 needs at least 13
            // rows and type + 3 columns.
            double a = 0, b = 0;
            // The loop sums exactly 13 terms, one for each row of the GetOmega matrix and each
            // entry of X.
            for (int i = 0; i < 13; i++)
            {
                a += Tab2[i, type] * X[i, 0];
                b += Tab2[i, type + 2] * X[i, 0];
            }
            // Multiplying X by any non-zero number leaves the ratio unchanged, which is why
            // Getd2Exact can rescale freely. Worked: weights 1 and 2 in column type and 3 and 1 in
            // column type + 2, applied to X entries 2 and 1 with zeros elsewhere, give a = 4 and b
            // = 7, so 4/7. If b is 0 the result is infinity or NaN, not an exception.
            return a / b;
        }
    }
}
