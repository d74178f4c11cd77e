/*
 * Builds symbolic polynomials from two fixed sizes and combines them into a final expression. A
 * six-fold sweep over three indices in 1..N_A (sigma_A, sigma_B, sigma_C) and three in 1..N
 * (alpha, beta, phi_A) sorts each index combination into one of twelve equality classes. Per class
 * it collects Term objects tagged "d2", "cd" or "c2" into the 12×4 grids g and h, and sums
 * mirrored copies into q and r. A second stage builds 22 sums p[1..22], one per index pattern,
 * each weighted by its own loop's iteration count. The grids are then scaled by class population,
 * left_expression is set from q + r, selected g cells are offset by h cells and weighted p sums,
 * and labels of g cells still holding terms are gathered; the scaling must come before the
 * offsets.
 */
using System.Text;
using System.Windows.Forms;

namespace LDSymbolic
{
    public partial class Form1 : Form
    {

        /// <summary>
        /// Callers pass no data in: everything is computed from the local sizes N_A and N. The
        /// incoming value of left_expression is discarded and overwritten, and all grids and sums
        /// are local, so nothing carries over between calls.
        /// </summary>
        private void DeriveGamma12(ref Expression left_expression, ref Expression right_expression)
        {
            // N_A bounds the three sigma indices and the x loops of the p sums; N, assigned
            // further down, bounds the Greek and y indices. Names are built by concatenation, e.g.
            // "x" + 2 + 3 = "x23", so they stay distinct only while both indices are single
            // digits: with N = 10, "x1" + "11" and "x11" + "1" both give "x111". N_A is also the
            // threshold in every symbols.Count filter below, so changing it also changes which
            // terms are kept.
            int N_A = 4;
            int N;
            int N_total;
            // Rows 1..12 are the equality classes assigned below and columns 1..4 the kinds of
            // term collected per class. Index 0 in both dimensions is allocated only so the code
            // can stay one-based; it is never filled or read.
            Expression[,] g = new Expression[13, 5];
            Expression[,] h = new Expression[13, 5];
            int t;
            int pn;
            // Each used cell gets its own empty Expression before the sweep, because the sweep
            // calls AddTerm on cells directly and the scaling step later reads all 48 cells of
            // both grids.
            for (t = 1; t <= 12; t++)
            {
                for (pn = 1; pn <= 4; pn++)
                {
                    g[t, pn] = new Expression();
                    h[t, pn] = new Expression();
                }
            }
            // Every loop bound, coefficient formula and N - 1 argument below reads this one value,
            // so changing it resizes the whole computation at once. N = 1 would pass 0 as the
            // second argument of each Term built with N - 1.
            N = 5;
            // class_count[k] counts how many swept combinations land in class k. Slot 0 stays at
            // zero because every combination matches one of the twelve tests.
            int[] class_count = new int[13];
            // q and r receive the same base terms but differ in which index their primed loops
            // vary: q changes the y index on sigma_A, r the x index. They are used only as the sum
            // q + r.
            Expression q = new Expression();
            Expression r = new Expression();
            // The six loops visit N_A^3 * N^3 = 64 * 125 = 8000 combinations. Each builds 69 Term
            // objects (5 base, 24 in the alpha_prime loop, 4 + 4 in the single primed loops, 16 +
            // 16 in the double ones), 552,000 in total; the cost grows roughly as N_A^3 * N^5.
            for (int sigma_A = 1; sigma_A <= N_A; sigma_A++)
            {
                for (int sigma_B = 1; sigma_B <= N_A; sigma_B++)
                {
                    for (int sigma_C = 1; sigma_C <= N_A; sigma_C++)
                    {
                        for (int alpha = 1; alpha <= N; alpha++)
                        {
                            for (int beta = 1; beta <= N; beta++)
                            {
                                for (int phi_A = 1; phi_A <= N; phi_A++)
                                {
                                    // Forward pass: each matching test overwrites class_a, so the
                                    // highest-numbered match wins. Classes 1 to 5 cover all three
                                    // sigmas equal and split that case by which Greek indices
                                    // coincide: all three equal (1), only alpha = beta (2), only
                                    // alpha = phi_A (3), only beta = phi_A (4), all distinct (5).
                                    // For example sigma = (2,2,2) with (alpha, beta, phi_A) =
                                    // (3,3,1) gives class 2.
                                    int class_a = 0;
                                    if ((sigma_A == sigma_B) &&
                                        (alpha == beta) &&
                                        (sigma_A == sigma_C)
                                        && (alpha == phi_A))
                                    {
                                        class_a = 1;
                                    }

                                    if ((sigma_A == sigma_B) &&
                                        (alpha == beta) &&
                                        (sigma_A == sigma_C)
                                        && (alpha != phi_A))
                                    {
                                        class_a = 2;
                                    }

                                    if ((sigma_A == sigma_C) &&
                                        (alpha == phi_A) &&
                                        (sigma_A == sigma_B)
                                        && (alpha != beta))
                                    {
                                        class_a = 3;
                                    }

                                    if ((sigma_B == sigma_C) &&
                                        (beta == phi_A) &&
                                        (sigma_B == sigma_A)
                                        && (beta != alpha))
                                    {
                                        class_a = 4;
                                    }

                                    if ((sigma_A == sigma_B) &&
                                        (sigma_A == sigma_C) &&
                                        (alpha != beta) &&
                                        (alpha != phi_A) &&
                                        (beta != phi_A))
                                    {
                                        class_a = 5;
                                    }

                                    // Classes 6 to 11 cover exactly two equal sigmas. The pair A,B
                                    // gives 6 or 9, the pair A,C gives 7 or 10, and the pair B,C
                                    // gives 8 or 11; the lower number is chosen when that pair's
                                    // Greek indices also match. Example: sigma = (1,1,4) with
                                    // alpha = beta = 2 gives class 6.
                                    if ((sigma_A == sigma_B) &&
                                        (alpha == beta) &&
                                        (sigma_A != sigma_C))
                                    {
                                        class_a = 6;
                                    }

                                    if ((sigma_A == sigma_C) &&
                                        (alpha == phi_A) &&
                                        (sigma_A != sigma_B))
                                    {
                                        class_a = 7;
                                    }

                                    if ((sigma_B == sigma_C) &&
                                        (beta == phi_A) &&
                                        (sigma_A != sigma_B))
                                    {
                                        class_a = 8;
                                    }

                                    if ((sigma_A == sigma_B) &&
                                        (alpha != beta) &&
                                        (sigma_A != sigma_C))
                                    {
                                        class_a = 9;
                                    }

                                    if ((sigma_A == sigma_C) &&
                                        (alpha != phi_A) &&
                                        (sigma_A != sigma_B))
                                    {
                                        class_a = 10;
                                    }

                                    if ((sigma_B == sigma_C) &&
                                        (beta != phi_A) &&
                                        (sigma_A != sigma_B))
                                    {
                                        class_a = 11;
                                    }

                                    // Class 12 is all three sigmas distinct, whatever the Greek
                                    // indices. Together the twelve tests put each combination in
                                    // exactly one class: 1–5, 6–11 or 12 by how many sigmas
                                    // coincide, then by the Greek equalities.
                                    if ((sigma_A != sigma_B) &&
                                        (sigma_C != sigma_B) &&
                                        (sigma_A != sigma_C))
                                    {
                                        class_a = 12;
                                    }

                                    // Reverse pass: the same twelve tests in the opposite order,
                                    // so class_b keeps the lowest-numbered match while class_a
                                    // keeps the highest. The two agree exactly when at most one
                                    // test matches.
                                    int class_b = 0;
                                    if ((sigma_A != sigma_B) &&
                                        (sigma_C != sigma_B) &&
                                        (sigma_A != sigma_C))
                                    {
                                        class_b = 12;
                                    }

                                    if ((sigma_B == sigma_C) &&
                                        (beta != phi_A) &&
                                        (sigma_A != sigma_B))
                                    {
                                        class_b = 11;
                                    }

                                    if ((sigma_A == sigma_C) &&
                                        (alpha != phi_A) &&
                                        (sigma_A != sigma_B))
                                    {
                                        class_b = 10;
                                    }

                                    if ((sigma_A == sigma_B) &&
                                        (alpha != beta) &&
                                        (sigma_A != sigma_C))
                                    {
                                        class_b = 9;
                                    }

                                    if ((sigma_B == sigma_C) &&
                                        (beta == phi_A) &&
                                        (sigma_A != sigma_B))
                                    {
                                        class_b = 8;
                                    }

                                    if ((sigma_A == sigma_C) &&
                                        (alpha == phi_A) &&
                                        (sigma_A != sigma_B))
                                    {
                                        class_b = 7;
                                    }

                                    if ((sigma_A == sigma_B) &&
                                        (alpha == beta) &&
                                        (sigma_A != sigma_C))
                                    {
                                        class_b = 6;
                                    }

                                    if ((sigma_A == sigma_B) &&
                                        (sigma_A == sigma_C) &&
                                        (alpha != beta) &&
                                        (alpha != phi_A) &&
                                        (beta != phi_A))
                                    {
                                        class_b = 5;
                                    }

                                    if ((sigma_B == sigma_C) &&
                                        (beta == phi_A) &&
                                        (sigma_A == sigma_B) &&
                                        (beta != alpha))
                                    {
                                        class_b = 4;
                                    }

                                    if ((sigma_A == sigma_C) &&
                                        (alpha == phi_A) &&
                                        (sigma_A == sigma_B) &&
                                        (alpha != beta))
                                    {
                                        class_b = 3;
                                    }

                                    if ((sigma_A == sigma_B) &&
                                        (alpha == beta) &&
                                        (sigma_A == sigma_C) && (alpha != phi_A))
                                    {
                                        class_b = 2;
                                    }

                                    if ((sigma_A == sigma_B) &&
                                        (alpha == beta) &&
                                        (sigma_A == sigma_C) && (alpha == phi_A))
                                    {
                                        class_b = 1;
                                    }

                                    // If the two passes disagree, meaning more than one test
                                    // matched, the combination is filed under class 1. Both
                                    // class_count and the grid rows then use that row.
                                    if (class_a != class_b)
                                    {
                                        class_a = 1;
                                    }

                                    // Worked counts for N_A = 4, N = 5: class 1 gets 4 * 5 = 20,
                                    // classes 2–4 get 80 each, class 5 gets 240, classes 6–8 get
                                    // 300 each, classes 9–11 get 1200 each, and class 12 gets 4 *
                                    // 3 * 2 * 125 = 3000. These sum to 8000. Class 5 stays at 0 if
                                    // N < 3, and class 12 if N_A < 3.
                                    class_count[class_a]++;
                                    // Column 1 holds the unvaried term: tag "d2", x and y on
                                    // (sigma_A, alpha), x on (sigma_B, beta), y on (sigma_C,
                                    // phi_A). Example: sigma = (1,2,3) with (alpha, beta, phi_A) =
                                    // (4,5,1) gives x14, y14, x25, y31. The same Term instance
                                    // goes to both g and h column 1, so those cells receive
                                    // identical terms. It is kept only when symbols.Count exceeds
                                    // N_A (4) after construction from five strings.
                                    Term d = new Term(1, 1, "d2", "x" + sigma_A + alpha, "y" + sigma_A + alpha, "x" + sigma_B + beta, "y" + sigma_C + phi_A);
                                    if (d.symbols.Count > N_A)
                                        g[class_a, 1].AddTerm(d);
                                    if (d.symbols.Count > N_A)
                                        h[class_a, 1].AddTerm(d);

                                    // q and r each get freshly built "d2" and "cd" versions of the
                                    // same base term, so no Term instance is shared between q and
                                    // r or with the grids.
                                    d = new Term(1, 1, "d2", "x" + sigma_A + alpha, "y" + sigma_A + alpha, "x" + sigma_B + beta, "y" + sigma_C + phi_A);
                                    if (d.symbols.Count > N_A)
                                        q.AddTerm(d);
                                    d = new Term(1, 1, "cd", "x" + sigma_A + alpha, "y" + sigma_A + alpha, "x" + sigma_B + beta, "y" + sigma_C + phi_A);
                                    if (d.symbols.Count > N_A)
                                        q.AddTerm(d);

                                    d = new Term(1, 1, "d2", "x" + sigma_A + alpha, "y" + sigma_A + alpha, "x" + sigma_B + beta, "y" + sigma_C + phi_A);
                                    if (d.symbols.Count > N_A)
                                        r.AddTerm(d);
                                    d = new Term(1, 1, "cd", "x" + sigma_A + alpha, "y" + sigma_A + alpha, "x" + sigma_B + beta, "y" + sigma_C + phi_A);
                                    if (d.symbols.Count > N_A)
                                        r.AddTerm(d);

                                    // For each alpha_prime other than alpha (N - 1 = 4 values),
                                    // the y index on sigma_A becomes alpha_prime, and each term
                                    // carries (1, N - 1) = (1, 4) as its leading numbers. g column
                                    // 2 gets the "cd" form; q gets both a "c2" and a "cd" form of
                                    // the same swap.
                                    for (int alpha_prime = 1; alpha_prime <= N; alpha_prime++)
                                    {
                                        if (alpha_prime != alpha)
                                        {
                                            d = new Term(1, N - 1, "cd", "x" + sigma_A + alpha, "y" + sigma_A + alpha_prime, "x" + sigma_B + beta, "y" + sigma_C + phi_A);
                                            if (d.symbols.Count > N_A)
                                                g[class_a, 2].AddTerm(d);

                                            d = new Term(1, N - 1, "c2", "x" + sigma_A + alpha, "y" + sigma_A + alpha_prime, "x" + sigma_B + beta, "y" + sigma_C + phi_A);
                                            if (d.symbols.Count > N_A)
                                                q.AddTerm(d);

                                            d = new Term(1, N - 1, "cd", "x" + sigma_A + alpha, "y" + sigma_A + alpha_prime, "x" + sigma_B + beta, "y" + sigma_C + phi_A);
                                            if (d.symbols.Count > N_A)
                                                q.AddTerm(d);

                                            // Mirror of the three terms above: the x index on
                                            // sigma_A takes alpha_prime while y keeps alpha,
                                            // feeding h column 2 and r. For sigma_A = 1, alpha =
                                            // 2, alpha_prime = 5 this gives x15 and y12, where the
                                            // block above gives x12 and y15.
                                            d = new Term(1, N - 1, "cd", "x" + sigma_A + alpha_prime, "y" + sigma_A + alpha, "x" + sigma_B + beta, "y" + sigma_C + phi_A);
                                            if (d.symbols.Count > N_A)
                                                h[class_a, 2].AddTerm(d);

                                            d = new Term(1, N - 1, "c2", "x" + sigma_A + alpha_prime, "y" + sigma_A + alpha, "x" + sigma_B + beta, "y" + sigma_C + phi_A);
                                            if (d.symbols.Count > N_A)
                                                r.AddTerm(d);

                                            d = new Term(1, N - 1, "cd", "x" + sigma_A + alpha_prime, "y" + sigma_A + alpha, "x" + sigma_B + beta, "y" + sigma_C + phi_A);
                                            if (d.symbols.Count > N_A)
                                                r.AddTerm(d);
                                        }
                                    }

                                    // g column 3 varies only the last y index: phi_prime runs over
                                    // the N - 1 values other than phi_A on sigma_C, with tag "cd"
                                    // and numbers (1, N - 1).
                                    for (int phi_prime = 1; phi_prime <= N; phi_prime++)
                                    {

                                        if (phi_prime != phi_A)
                                        {
                                            d = new Term(1, N - 1, "cd", "x" + sigma_A + alpha, "y" + sigma_A + alpha, "x" + sigma_B + beta, "y" + sigma_C + phi_prime);
                                            if (d.symbols.Count > N_A)
                                                g[class_a, 3].AddTerm(d);
                                        }
                                    }

                                    // h column 3 varies the x index on sigma_B (beta_prime ≠ beta)
                                    // instead, so g and h column 3 differ in which position moves,
                                    // not just in letter.
                                    for (int beta_prime = 1; beta_prime <= N; beta_prime++)
                                    {
                                        if (beta_prime != beta)
                                        {
                                            d = new Term(1, N - 1, "cd", "x" + sigma_A + alpha, "y" + sigma_A + alpha, "x" + sigma_B + beta_prime, "y" + sigma_C + phi_A);
                                            if (d.symbols.Count > N_A)
                                                h[class_a, 3].AddTerm(d);
                                        }
                                    }

                                    // g column 4 varies two indices at once: y on sigma_A
                                    // (alpha_prime ≠ alpha) and y on sigma_C (phi_prime ≠ phi_A).
                                    // That gives (N - 1)^2 = 16 "c2" terms per combination, each
                                    // with (1, 16).
                                    for (int alpha_prime = 1; alpha_prime <= N; alpha_prime++)
                                    {
                                        if (alpha_prime != alpha)
                                        {
                                            for (int phi_prime = 1; phi_prime <= N; phi_prime++)
                                            {
                                                if (phi_prime != phi_A)
                                                {
                                                    d = new Term(1, (N - 1) * (N - 1), "c2", "x" + sigma_A + alpha, "y" + sigma_A + alpha_prime, "x" + sigma_B + beta, "y" + sigma_C + phi_prime);
                                                    if (d.symbols.Count > N_A)
                                                        g[class_a, 4].AddTerm(d);
                                                }
                                            }
                                        }
                                    }

                                    // h column 4 does the same for the x indices on sigma_A
                                    // (alpha_prime ≠ alpha) and sigma_B (beta_prime ≠ beta), again
                                    // 16 terms with (1, 16).
                                    for (int alpha_prime = 1; alpha_prime <= N; alpha_prime++)
                                    {
                                        if (alpha_prime != alpha)
                                        {
                                            for (int beta_prime = 1; beta_prime <= N; beta_prime++)
                                            {
                                                if (beta_prime != beta)
                                                {
                                                    d = new Term(1, (N - 1) * (N - 1), "c2", "x" + sigma_A + alpha_prime, "y" + sigma_A + alpha, "x" + sigma_B + beta_prime, "y" + sigma_C + phi_A);
                                                    if (d.symbols.Count > N_A)
                                                        h[class_a, 4].AddTerm(d);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // p[1..22] depend only on N_A and N, not on the sweep above. Slot 0 of p and of
            // coefficient_binomials is never used.
            Expression[] p = new Expression[23];
            int[] coefficient_binomials = new int[23];
            for (int pmm = 1; pmm <= 22; pmm++)
            {
                p[pmm] = new Expression();
            }

            // Each coefficient equals the iteration count of the loop that fills the matching p
            // entry, and every Term added there gets it as its second argument. With N_A = 4, N =
            // 5: [1] 20, [2] 80, [3] 300, [4] 80, [5] 1200, [6] 300, [7] 1200.
            coefficient_binomials[1] = N_A * N;
            coefficient_binomials[2] = N_A * N * (N - 1);
            coefficient_binomials[3] = N_A * (N_A - 1) * N * N;
            coefficient_binomials[4] = N_A * N * (N - 1);
            coefficient_binomials[5] = N_A * (N_A - 1) * N * N * (N - 1);
            coefficient_binomials[6] = N_A * (N_A - 1) * N * N;
            coefficient_binomials[7] = N_A * (N_A - 1) * N * N * (N - 1);
            // [8] = 4 * 3 * 2 * 125 = 3000 counts ordered triples of distinct groups times any
            // three y indices. Further: [9] 240, [10] 80, [11] 300, [12] 1200, [13] 1200, [14]
            // 3000, [15] 240.
            coefficient_binomials[8] = N_A * (N_A - 1) * (N_A - 2) * N * N * N;
            coefficient_binomials[9] = N_A * N * (N - 1) * (N - 2);
            coefficient_binomials[10] = N_A * N * (N - 1);
            coefficient_binomials[11] = N_A * (N_A - 1) * N * N;
            coefficient_binomials[12] = N_A * (N_A - 1) * N * N * (N - 1);
            coefficient_binomials[13] = N_A * (N_A - 1) * N * N * (N - 1);
            coefficient_binomials[14] = N_A * (N_A - 1) * (N_A - 2) * N * N * N;
            coefficient_binomials[15] = N_A * N * (N - 1) * (N - 2);
            // [16] and [17] are 4800, [18] and [19] 12000, [20] 24 * 625 = 15000, [21] 4 * 5 * 4 *
            // 3 * 2 = 480, [22] 3600. Because each formula is its loop's iteration count, it is 0
            // exactly when that loop adds nothing, e.g. [21] when N < 4 and [20] when N_A < 4.
            coefficient_binomials[16] = N_A * (N_A - 1) * N * N * (N - 1) * (N - 1);
            coefficient_binomials[17] = N_A * (N_A - 1) * N * N * (N - 1) * (N - 1);
            coefficient_binomials[18] = N_A * (N_A - 1) * (N_A - 2) * N * N * N * (N - 1);
            coefficient_binomials[19] = N_A * (N_A - 1) * (N_A - 2) * N * N * N * (N - 1);
            coefficient_binomials[20] = N_A * (N_A - 1) * (N_A - 2) * (N_A - 3) * N * N * N * N;
            coefficient_binomials[21] = N_A * N * (N - 1) * (N - 2) * (N - 3);
            coefficient_binomials[22] = N_A * (N_A - 1) * N * N * (N - 1) * (N - 2);

            // Explicit construction follows
            for (int x = 1; x <= N_A; x++)
            {
                // p[1]: one term per (group, index) pair, with both names sharing the same digits,
                // e.g. x32 and y32.
                for (int y = 1; y <= N; y++)
                {
                    p[1].AddTerm(new Term(1, coefficient_binomials[1], "x" + x + y, "y" + x + y));
                }
            }

            // p[2]: same group, different y index, e.g. x32 with y35, giving 20 * 4 = 80
            // iterations.
            for (int x = 1; x <= N_A; x++)
            {
                for (int y = 1; y <= N; y++)
                {
                    for (int y_prime = 1; y_prime <= N; y_prime++)
                    {
                        if (y != y_prime)
                        {
                            p[2].AddTerm(new Term(1, coefficient_binomials[2], "x" + x + y, "y" + x + y_prime));
                        }
                    }
                }
            }
            // p[3]: x and y names come from different groups with any indices: 12 ordered group
            // pairs times 25 = 300.
            for (int x = 1; x <= N_A; x++)
            {
                for (int x_prime = 1; x_prime <= N_A; x_prime++)
                {
                    if (x != x_prime)
                    {
                        for (int y = 1; y <= N; y++)
                        {
                            for (int y_prime = 1; y_prime <= N; y_prime++)
                            {
                                p[3].AddTerm(new Term(1, coefficient_binomials[3], "x" + x + y, "y" + x_prime + y_prime));
                            }
                        }
                    }
                }
            }
            // p[4] gets two terms per iteration: the diagonal pair on (x, y) plus either an x or a
            // y name on (x, y_prime). Both carry 80, so p[4] receives 160 AddTerm calls.
            for (int x = 1; x <= N_A; x++)
            {
                for (int y = 1; y <= N; y++)
                {
                    for (int y_prime = 1; y_prime <= N; y_prime++)
                    {
                        if (y != y_prime)
                        {
                            p[4].AddTerm(new Term(1, coefficient_binomials[4], "x" + x + y, "y" + x + y, "x" + x + y_prime));
                            p[4].AddTerm(new Term(1, coefficient_binomials[4], "x" + x + y, "y" + x + y, "y" + x + y_prime));
                        }
                    }
                }
            }
            // p[5]: two same-letter names on one group at distinct y indices, plus a name of the
            // other letter from another group. The second AddTerm swaps the letters. y_pprime is
            // unrestricted, so it may equal y or y_prime.
            for (int x = 1; x <= N_A; x++)
            {
                for (int x_prime = 1; x_prime <= N_A; x_prime++)
                {
                    if (x != x_prime)
                    {
                        for (int y = 1; y <= N; y++)
                        {
                            for (int y_prime = 1; y_prime <= N; y_prime++)
                            {
                                if (y != y_prime)
                                {
                                    for (int y_pprime = 1; y_pprime <= N; y_pprime++)
                                    {

                                        p[5].AddTerm(new Term(1, coefficient_binomials[5], "x" + x + y, "x" + x + y_prime, "y" + x_prime + y_pprime));
                                        p[5].AddTerm(new Term(1, coefficient_binomials[5], "y" + x + y, "y" + x + y_prime, "x" + x_prime + y_pprime));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // p[6]: diagonal pair on group x plus a single x or y name from a different group, 300
            // iterations with two terms each.
            for (int x = 1; x <= N_A; x++)
            {
                for (int x_prime = 1; x_prime <= N_A; x_prime++)
                {
                    if (x != x_prime)
                    {
                        for (int y = 1; y <= N; y++)
                        {
                            for (int y_prime = 1; y_prime <= N; y_prime++)
                            {
                                p[6].AddTerm(new Term(1, coefficient_binomials[6], "x" + x + y, "y" + x + y, "x" + x_prime + y_prime));
                                p[6].AddTerm(new Term(1, coefficient_binomials[6], "x" + x + y, "y" + x + y, "y" + x_prime + y_prime));
                            }
                        }
                    }
                }
            }
            // p[7]: like p[6], but the pair on group x is off-diagonal (y ≠ y_prime), giving 1200
            // iterations.
            for (int x = 1; x <= N_A; x++)
            {
                for (int x_prime = 1; x_prime <= N_A; x_prime++)
                {
                    if (x != x_prime)
                    {
                        for (int y = 1; y <= N; y++)
                        {
                            for (int y_prime = 1; y_prime <= N; y_prime++)
                            {
                                if (y != y_prime)
                                {
                                    for (int y_pprime = 1; y_pprime <= N; y_pprime++)
                                    {
                                        p[7].AddTerm(new Term(1, coefficient_binomials[7], "x" + x + y, "y" + x + y_prime, "x" + x_prime + y_pprime));
                                        p[7].AddTerm(new Term(1, coefficient_binomials[7], "x" + x + y, "y" + x + y_prime, "y" + x_prime + y_pprime));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // p[8]: three pairwise distinct groups (24 ordered choices) with free y indices. The
            // two terms differ in whether the middle name is an x or a y.
            for (int x = 1; x <= N_A; x++)
            {
                for (int x_prime = 1; x_prime <= N_A; x_prime++)
                {
                    if (x != x_prime)
                    {
                        for (int x_pprime = 1; x_pprime <= N_A; x_pprime++)
                        {
                            if ((x != x_pprime) && (x_prime != x_pprime))
                            {
                                for (int y = 1; y <= N; y++)
                                {
                                    for (int y_prime = 1; y_prime <= N; y_prime++)
                                    {
                                        for (int y_pprime = 1; y_pprime <= N; y_pprime++)
                                        {
                                            p[8].AddTerm(new Term(1, coefficient_binomials[8], "x" + x + y, "x" + x_prime + y_prime, "y" + x_pprime + y_pprime));
                                            p[8].AddTerm(new Term(1, coefficient_binomials[8], "x" + x + y, "y" + x_prime + y_prime, "y" + x_pprime + y_pprime));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // p[9]: one group with three pairwise distinct y indices, 240 iterations. The two
            // terms differ in the letter of the middle name, and p[9] is empty when N < 3.
            for (int x = 1; x <= N_A; x++)
            {
                for (int y = 1; y <= N; y++)
                {
                    for (int y_prime = 1; y_prime <= N; y_prime++)
                    {
                        if (y != y_prime)
                        {
                            for (int y_pprime = 1; y_pprime <= N; y_pprime++)
                            {
                                if ((y != y_pprime) && (y_prime != y_pprime))
                                {
                                    p[9].AddTerm(new Term(1, coefficient_binomials[9], "x" + x + y, "x" + x + y_prime, "y" + x + y_pprime));
                                    p[9].AddTerm(new Term(1, coefficient_binomials[9], "x" + x + y, "y" + x + y_prime, "y" + x + y_pprime));
                                }
                            }
                        }
                    }
                }
            }
            // p[10] and the later sums build four-name terms. p[10] puts x and y on both (x, y)
            // and (x, y_prime) with y ≠ y_prime, so each unordered y pair is visited twice with
            // the same four names.
            for (int x = 1; x <= N_A; x++)
            {
                for (int y = 1; y <= N; y++)
                {
                    for (int y_prime = 1; y_prime <= N; y_prime++)
                    {
                        if (y != y_prime)
                        {
                            p[10].AddTerm(new Term(1, coefficient_binomials[10], "x" + x + y, "x" + x + y_prime, "y" + x + y, "y" + x + y_prime));
                        }
                    }
                }
            }
            // p[11]: diagonal pairs on two distinct groups, 12 * 25 = 300 iterations.
            for (int x = 1; x <= N_A; x++)
            {
                for (int x_prime = 1; x_prime <= N_A; x_prime++)
                {
                    if (x != x_prime)
                    {
                        for (int y = 1; y <= N; y++)
                        {
                            for (int y_prime = 1; y_prime <= N; y_prime++)
                            {
                                p[11].AddTerm(new Term(1, coefficient_binomials[11], "x" + x + y, "y" + x + y, "x" + x_prime + y_prime, "y" + x_prime + y_prime));
                            }
                        }
                    }
                }
            }
            // p[12]: diagonal pair on group x plus an off-diagonal x, y pair on group x_prime
            // (y_prime ≠ y_pprime).
            for (int x = 1; x <= N_A; x++)
            {
                for (int x_prime = 1; x_prime <= N_A; x_prime++)
                {
                    if (x != x_prime)
                    {
                        for (int y = 1; y <= N; y++)
                        {
                            for (int y_prime = 1; y_prime <= N; y_prime++)
                            {
                                for (int y_pprime = 1; y_pprime <= N; y_pprime++)
                                {
                                    if (y_prime != y_pprime)
                                    {
                                        p[12].AddTerm(new Term(1, coefficient_binomials[12], "x" + x + y, "y" + x + y, "x" + x_prime + y_prime, "y" + x_prime + y_pprime));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // p[13]: diagonal pair on (x, y) and a third name on group x at y_prime ≠ y, which is
            // x in the first call and y in the second. The fourth name comes from group x_prime
            // with the other letter.
            for (int x = 1; x <= N_A; x++)
            {
                for (int x_prime = 1; x_prime <= N_A; x_prime++)
                {
                    if (x != x_prime)
                    {
                        for (int y = 1; y <= N; y++)
                        {
                            for (int y_prime = 1; y_prime <= N; y_prime++)
                            {
                                if (y != y_prime)
                                {
                                    for (int y_pprime = 1; y_pprime <= N; y_pprime++)
                                    {
                                        p[13].AddTerm(new Term(1, coefficient_binomials[13], "x" + x + y, "y" + x + y, "x" + x + y_prime, "y" + x_prime + y_pprime));
                                        p[13].AddTerm(new Term(1, coefficient_binomials[13], "x" + x + y, "y" + x + y, "y" + x + y_prime, "x" + x_prime + y_pprime));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // p[14]: diagonal pair plus one x and one y name on two further distinct groups, 24 *
            // 125 = 3000 iterations.
            for (int x = 1; x <= N_A; x++)
            {
                for (int x_prime = 1; x_prime <= N_A; x_prime++)
                {
                    if (x != x_prime)
                    {
                        for (int x_pprime = 1; x_pprime <= N_A; x_pprime++)
                        {
                            if ((x != x_pprime) && (x_prime != x_pprime))
                            {
                                for (int y = 1; y <= N; y++)
                                {
                                    for (int y_prime = 1; y_prime <= N; y_prime++)
                                    {
                                        for (int y_pprime = 1; y_pprime <= N; y_pprime++)
                                        {
                                            p[14].AddTerm(new Term(1, coefficient_binomials[14], "x" + x + y, "y" + x + y, "x" + x_prime + y_prime, "y" + x_pprime + y_pprime));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // p[15]: diagonal pair on (x, y) plus x and y names at two other distinct indices of
            // the same group, 240 iterations.
            for (int x = 1; x <= N_A; x++)
            {
                for (int y = 1; y <= N; y++)
                {
                    for (int y_prime = 1; y_prime <= N; y_prime++)
                    {
                        if (y != y_prime)
                        {
                            for (int y_pprime = 1; y_pprime <= N; y_pprime++)
                            {
                                if ((y != y_pprime) && (y_prime != y_pprime))
                                {
                                    p[15].AddTerm(new Term(1, coefficient_binomials[15], "x" + x + y, "y" + x + y, "x" + x + y_prime, "y" + x + y_pprime));
                                }
                            }
                        }
                    }
                }
            }
            // p[16]: off-diagonal pairs on two distinct groups, (x, y ≠ y_prime) and (x_prime,
            // y_pprime ≠ y_ppprime), giving 12 * 20 * 20 = 4800 iterations.
            for (int x = 1; x <= N_A; x++)
            {
                for (int x_prime = 1; x_prime <= N_A; x_prime++)
                {
                    if (x != x_prime)
                    {
                        for (int y = 1; y <= N; y++)
                        {
                            for (int y_prime = 1; y_prime <= N; y_prime++)
                            {
                                if (y != y_prime)
                                {
                                    for (int y_pprime = 1; y_pprime <= N; y_pprime++)
                                    {
                                        for (int y_ppprime = 1; y_ppprime <= N; y_ppprime++)
                                        {
                                            if (y_pprime != y_ppprime)
                                            {
                                                p[16].AddTerm(new Term(1, coefficient_binomials[16], "x" + x + y, "y" + x + y_prime, "x" + x_prime + y_pprime, "y" + x_prime + y_ppprime));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // p[17]: same index pattern as p[16], but both x names sit on group x and both y names
            // on group x_prime.
            for (int x = 1; x <= N_A; x++)
            {
                for (int x_prime = 1; x_prime <= N_A; x_prime++)
                {
                    if (x != x_prime)
                    {
                        for (int y = 1; y <= N; y++)
                        {
                            for (int y_prime = 1; y_prime <= N; y_prime++)
                            {
                                if (y != y_prime)
                                {
                                    for (int y_pprime = 1; y_pprime <= N; y_pprime++)
                                    {
                                        for (int y_ppprime = 1; y_ppprime <= N; y_ppprime++)
                                        {
                                            if (y_pprime != y_ppprime)
                                            {
                                                p[17].AddTerm(new Term(1, coefficient_binomials[17], "x" + x + y, "x" + x + y_prime, "y" + x_prime + y_pprime, "y" + x_prime + y_ppprime));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // p[18]: off-diagonal pair on group x plus one x and one y name on two further
            // distinct groups, 24 * 20 * 25 = 12000 iterations.
            for (int x = 1; x <= N_A; x++)
            {
                for (int x_prime = 1; x_prime <= N_A; x_prime++)
                {
                    if (x != x_prime)
                    {
                        for (int x_pprime = 1; x_pprime <= N_A; x_pprime++)
                        {
                            if ((x != x_pprime) && (x_prime != x_pprime))
                            {
                                for (int y = 1; y <= N; y++)
                                {
                                    for (int y_prime = 1; y_prime <= N; y_prime++)
                                    {
                                        if (y != y_prime)
                                        {
                                            for (int y_pprime = 1; y_pprime <= N; y_pprime++)
                                            {
                                                for (int y_ppprime = 1; y_ppprime <= N; y_ppprime++)
                                                {
                                                    p[18].AddTerm(new Term(1, coefficient_binomials[18], "x" + x + y, "y" + x + y_prime, "x" + x_prime + y_pprime, "y" + x_pprime + y_ppprime));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // p[19]: same loops as p[18], but the two x names share group x and the y names go to
            // the other two groups. The second AddTerm swaps the letters.
            for (int x = 1; x <= N_A; x++)
            {
                for (int x_prime = 1; x_prime <= N_A; x_prime++)
                {
                    if (x != x_prime)
                    {
                        for (int x_pprime = 1; x_pprime <= N_A; x_pprime++)
                        {
                            if ((x != x_pprime) && (x_prime != x_pprime))
                            {
                                for (int y = 1; y <= N; y++)
                                {
                                    for (int y_prime = 1; y_prime <= N; y_prime++)
                                    {
                                        if (y != y_prime)
                                        {
                                            for (int y_pprime = 1; y_pprime <= N; y_pprime++)
                                            {
                                                for (int y_ppprime = 1; y_ppprime <= N; y_ppprime++)
                                                {
                                                    p[19].AddTerm(new Term(1, coefficient_binomials[19], "x" + x + y, "x" + x + y_prime, "y" + x_prime + y_pprime, "y" + x_pprime + y_ppprime));
                                                    p[19].AddTerm(new Term(1, coefficient_binomials[19], "y" + x + y, "y" + x + y_prime, "x" + x_prime + y_pprime, "x" + x_pprime + y_ppprime));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // p[20]: four pairwise distinct groups, so with N_A = 4 each of the 24 group orders
            // times 5^4 y choices gives 15000 iterations. p[20] is empty when N_A < 4.
            for (int x = 1; x <= N_A; x++)
            {
                for (int x_prime = 1; x_prime <= N_A; x_prime++)
                {
                    if (x != x_prime)
                    {
                        for (int x_pprime = 1; x_pprime <= N_A; x_pprime++)
                        {
                            if ((x != x_pprime) && (x_prime != x_pprime))
                            {
                                for (int x_ppprime = 1; x_ppprime <= N_A; x_ppprime++)
                                {
                                    if ((x != x_ppprime) && (x_prime != x_ppprime) && (x_pprime != x_ppprime))
                                    {
                                        for (int y = 1; y <= N; y++)
                                        {
                                            for (int y_prime = 1; y_prime <= N; y_prime++)
                                            {
                                                for (int y_pprime = 1; y_pprime <= N; y_pprime++)
                                                {
                                                    for (int y_ppprime = 1; y_ppprime <= N; y_ppprime++)
                                                    {
                                                        p[20].AddTerm(new Term(1, coefficient_binomials[20], "x" + x + y, "x" + x_prime + y_prime, "y" + x_pprime + y_pprime, "y" + x_ppprime + y_ppprime));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // p[21]: one group with four pairwise distinct y indices, 480 iterations; empty when N
            // < 4.
            for (int x = 1; x <= N_A; x++)
            {
                for (int y = 1; y <= N; y++)
                {
                    for (int y_prime = 1; y_prime <= N; y_prime++)
                    {
                        if (y != y_prime)
                        {
                            for (int y_pprime = 1; y_pprime <= N; y_pprime++)
                            {
                                if ((y != y_pprime) && (y_prime != y_pprime))
                                {
                                    for (int y_ppprime = 1; y_ppprime <= N; y_ppprime++)
                                    {
                                        if ((y != y_ppprime) && (y_prime != y_ppprime) && (y_pprime != y_ppprime))
                                        {
                                            p[21].AddTerm(new Term(1, coefficient_binomials[21], "x" + x + y, "x" + x + y_prime, "y" + x + y_pprime, "y" + x + y_ppprime));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // p[22]: three names on group x at three distinct y indices and a fourth on a
            // different group with free y_ppprime, 3600 iterations. The second AddTerm swaps the
            // letters x and y.
            for (int x = 1; x <= N_A; x++)
            {
                for (int x_prime = 1; x_prime <= N_A; x_prime++)
                {
                    if (x != x_prime)
                    {
                        for (int y = 1; y <= N; y++)
                        {
                            for (int y_prime = 1; y_prime <= N; y_prime++)
                            {
                                if (y != y_prime)
                                {
                                    for (int y_pprime = 1; y_pprime <= N; y_pprime++)
                                    {
                                        if ((y != y_pprime) && (y_prime != y_pprime))
                                        {
                                            for (int y_ppprime = 1; y_ppprime <= N; y_ppprime++)
                                            {
                                                p[22].AddTerm(new Term(1, coefficient_binomials[22], "x"+x+y, "x"+x+y_prime, "y"+x+y_pprime, "y"+x_prime+y_ppprime));
                                                p[22].AddTerm(new Term(1, coefficient_binomials[22], "y"+x+y, "y"+x+y_prime, "x"+x+y_pprime, "x"+x_prime+y_ppprime));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // N_total = N_A^2 * N^2 = 400, used only to scale left_expression.
            N_total = N_A * N_A * N * N;

            // Each g and h cell is multiplied by a Term whose second argument is its class
            // population, e.g. row 12 by Term(1, 3000) and row 1 by Term(1, 20). This must run
            // before the offsets below: they add h cells already scaled and subtract p sums that
            // are not, so moving it later would scale the p parts too.
            for (int t1 = 1; t1 <= 12; t1++)
            {
                for (int t2 = 1; t2 <= 4; t2++)
                {
                    g[t1, t2] = g[t1, t2] * new Term(1, class_count[t1]);
                    h[t1, t2] = h[t1, t2] * new Term(1, class_count[t1]);
                }
            }

            // left_expression becomes q + r times Term(1, 2 * 400 * 4 * 5) = Term(1, 16000); q and
            // r are not used afterwards.
            left_expression = (q + r) * new Term(1, 2 * N_total * N_A * N);

            // From here selected g cells are offset; rows 1, 2 and 6 and cells g[3,1] and g[7,1]
            // keep only the class scaling. For N = 5 the Terms here read (1, 4) and (3, 4), and
            // columns 2 and 3 of row 3 receive the same subtraction.
            g[3, 2] = g[3, 2] - (p[10] * new Term(1, N - 1, "cd") + p[15] * new Term(N - 2, N - 1, "cd"));
            g[3, 3] = g[3, 3] - (p[10] * new Term(1, N - 1, "cd") + p[15] * new Term(N - 2, N - 1, "cd"));
            // Column 4 offsets use "c2" with second number (N - 1)^2 = 16. Here 2 * (N - 2) = 6
            // and (N - 2) * (N - 3) = 6, so both parts read (6, 16) for N = 5.
            g[3, 4] = g[3, 4] - (p[15] * new Term(2 * (N - 2), (N - 1) * (N - 1), "c2") + p[21] * new Term((N - 2) * (N - 3), (N - 1) * (N - 1), "c2"));
            // Each offset uses the tag its column had in the sweep: "d2" for column 1, "cd" for
            // columns 2 and 3, "c2" for column 4.
            g[4, 1] = g[4, 1] - p[10] * new Term(1, 1, "d2");
            g[4, 2] = g[4, 2] - p[15] * new Term((N - 2), (N - 1), "cd");
            g[4, 3] = g[4, 3] - p[15] * new Term((N - 2), (N - 1), "cd");
            // For N = 5 this subtracts p[10] with (1, 16), p[15] with (6, 16) and p[21] with (6,
            // 16).
            g[4, 4] = g[4, 4] - (p[10] * new Term(1, (N - 1) * (N - 1), "c2") + p[15] * new Term(2 * (N - 2), (N - 1) * (N - 1), "c2") + p[21] * new Term((N - 2) * (N - 3), (N - 1) * (N - 1), "c2"));
            g[5, 1] = g[5, 1] - p[15] * new Term(1, 1, "d2");
            g[5, 2] = g[5, 2] - (p[15] * new Term(1, N - 1, "cd") + p[21] * new Term(N - 3, N - 1, "cd"));
            g[5, 3] = g[5, 3] - (p[10] * new Term(1, N - 1, "cd") + p[15] * new Term(N - 3, N - 1, "cd"));
            // Worked for N = 5: 3N - 7 = 8 and (N - 3)^2 = 4, so the parts are p[10] (1, 16),
            // p[15] (8, 16) and p[21] (4, 16). In columns 2 and 3 above, N - 3 = 2 gives (2, 4).
            g[5, 4] = g[5, 4] - (p[10] * new Term(1, (N - 1) * (N - 1), "c2") + p[15] * new Term(3 * N - 7, (N - 1) * (N - 1), "c2") + p[21] * new Term((N - 3) * (N - 3), (N - 1) * (N - 1), "c2"));
            // Row 7, columns 2 to 4, adds the matching cell of h row 6, already scaled by
            // class_count[6] = 300, then subtracts p[13] or p[22]. Column 4 uses (N - 2, N - 1) =
            // (3, 4).
            g[7, 2] = g[7, 2] + h[6, 2] - p[13] * new Term(1, 1, "cd");
            g[7, 3] = g[7, 3] + h[6, 3] - p[13] * new Term(1, 1, "cd");
            g[7, 4] = g[7, 4] + h[6, 4] - p[22] * new Term(N - 2, N - 1, "c2");
            // Row 8 subtracts single p sums with (1, 1), so no N-dependent factor enters: p[11],
            // p[12], p[12] and p[16] for columns 1 to 4.
            g[8, 1] = g[8, 1] - p[11] * new Term(1, 1, "d2");
            g[8, 2] = g[8, 2] - p[12] * new Term(1, 1, "cd");
            g[8, 3] = g[8, 3] - p[12] * new Term(1, 1, "cd");
            g[8, 4] = g[8, 4] - p[16] * new Term(1, 1, "c2");
            // Rows 9 and 10 exchange h rows column by column: g row 9 adds h row 10, and g row 10
            // adds h row 9. Each h cell is already scaled by its own class count, 1200 for both at
            // these sizes.
            g[9, 1] = g[9, 1] + h[10, 1] - p[13] * new Term(1, 1, "d2");
            // Column 2 splits into p[13] with (1, 4) and p[22] with (3, 4) for N = 5. Column 4
            // repeats that split with tag "c2".
            g[9, 2] = g[9, 2] + h[10, 2] - p[13] * new Term(1, (N - 1), "cd") - p[22] * new Term(N - 2, (N - 1), "cd");
            g[9, 3] = g[9, 3] + h[10, 3] - p[13] * new Term(1, 1, "cd");
            g[9, 4] = g[9, 4] + h[10, 4] - p[13] * new Term(1, (N - 1), "c2") - p[22] * new Term(N - 2, (N - 1), "c2");
            g[10, 1] = g[10, 1] + h[9, 1] - p[13] * new Term(1, 1, "d2");
            g[10, 2] = g[10, 2] + h[9, 2] - p[22] * new Term(N - 2, (N - 1), "cd");
            g[10, 3] = g[10, 3] + h[9, 3] - p[13] * new Term((N - 2), (N - 1), "cd");
            // Unlike row 9, this p[22] part uses (N - 2)^2 and (N - 1)^2, i.e. (9, 16) for N = 5.
            g[10, 4] = g[10, 4] + h[9, 4] - p[13] * new Term(1, (N - 1), "c2") - p[22] * new Term((N - 2) * (N - 2), (N - 1) * (N - 1), "c2");
            // Row 11 draws on p[11], p[12] and p[16]. Column 3 uses (1, 4) for p[11] and (3, 4)
            // for p[12] at N = 5.
            g[11, 1] = g[11, 1] - p[12] * new Term(1, 1, "d2");
            g[11, 2] = g[11, 2] - p[16] * new Term(1, 1, "cd");
            g[11, 3] = g[11, 3] - (p[11] * new Term(1, (N - 1), "cd") + p[12] * new Term(N - 2, (N - 1), "cd"));
            g[11, 4] = g[11, 4] - (p[12] * new Term(1, (N - 1), "c2") + p[16] * new Term(N - 2, (N - 1), "c2"));
            // Row 12 (three distinct sigmas) subtracts p[14] in columns 1 and 3 and p[18] in
            // columns 2 and 4, all with (1, 1).
            g[12, 1] = g[12, 1] - p[14] * new Term(1, 1, "d2");
            g[12, 2] = g[12, 2] - p[18] * new Term(1, 1, "cd");
            g[12, 3] = g[12, 3] - p[14] * new Term(1, 1, "cd");
            g[12, 4] = g[12, 4] - p[18] * new Term(1, 1, "c2");

            // Appends a label such as "g[3,2]" for each g cell whose terms collection is non-empty
            // after the offsets. Cells are scanned row by row and labels joined with no separator,
            // e.g. "g[1,1]g[1,2]".
            StringBuilder nonempty_entries = new StringBuilder();
            for (int t1 = 1; t1 <= 12; t1++)
            {
                for (int t2 = 1; t2 <= 4; t2++)
                {
                    if (g[t1, t2].terms.Count > 0)
                    {
                        nonempty_entries.Append("g[" + t1 + "," + t2 + "]");
                    }
                }
            }
            nonempty_entries.ToString();
        }
    }
}
