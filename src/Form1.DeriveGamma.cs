/*
 * Builds two symbolic expressions, b and a, by summing products of x and y symbols whose names
 * join a subpopulation digit and a locus digit. A first pass walks every ordered (N, S, l, r1, r2,
 * c2) combination and sorts it into one of nine coincidence classes. It adds a "d" product and its
 * "c" cross variants to per-class sums in gxy and gyx and to the running totals imp and exx, and
 * it counts the class sizes in lhist. A second stage fills 22 averages h[1..22], each weighted by
 * its count in nch, and combines them into b using per-class weights over nPop²·nLoci². Finally
 * the class sums are divided by their lhist counts, and the matching h terms are subtracted from
 * them.
 */
using System.Windows.Forms;

namespace LDSymbolic
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Builds the symbolic denominator b and numerator a of the variance estimate for nPop
        /// subpopulations and nLoci loci, and rescales per-class sums in gxy and gyx before
        /// removing the matching h[] averages from them.
        /// </summary>
        private void DeriveGamma(ref Expression a, ref Expression b)
        {
            // nPop, nLoci and nClasses fix the problem size. Every derived count (lhist, nch, the
            // weights of b and a) is a formula in nPop and nLoci, so changing either one moves all
            // of those weights together.
            int nPop, nLoci, nClasses;
            int i;
            // N, S, l and J index subpopulations, while r1, r2, c1 and c2 index loci. N is later
            // reused as a plain count, so it must not be read as an index after that reassignment.
            int N, S, J, l, r1, r2, c1, c2, flag;
            int[] lhist;
            Expression[] h;
            int[] nch;
            Term term;
            Expression[,] gxy;
            Expression[,] gyx;
            // imp collects each "d" product plus its x-side cross variants, and exx collects the
            // same "d" product plus the mirrored cross variants. Only their sum reaches a.
            Expression imp, exx;
            int j, k;

            nPop = 4;
            nLoci = 2;
            nClasses = 12;
            // Both arrays are used from index 1. Row 0 and column 0 are never given an Expression,
            // and neither are columns above nPop, so any use of those slots meets null or falls
            // outside the array.
            gxy = new Expression[nClasses + 1, nPop + 1];
            gyx = new Expression[nClasses + 1, nPop + 1];
            for (i = 1; i <= nClasses; i++)
            {
                for (j = 1; j <= nPop; j++)
                {
                    gxy[i, j] = new Expression();
                    gyx[i, j] = new Expression();
                }
            }
            imp = new Expression();
            exx = new Expression();
            // The ten slots cover flags 0 to 9. Checked case by case, every combination gets a
            // flag from 1 to 9. With all three subpopulations equal, the three loci are either all
            // equal (1), two equal (2 or 3) or all distinct (4). With exactly two subpopulations
            // equal the result is 5 to 8, and with three distinct subpopulations it is 9.
            lhist = new int[10];

            // The six nested loops run nPop³·nLoci³ times, which is 4³·2³ = 512 with the current
            // sizes. Each pass adds one "d" term and nLoci−1 pairs of "c" terms.
            for (N = 1; N <= nPop; N++)
            {
                for (S = 1; S <= nPop; S++)
                {
                    for (l = 1; l <= nPop; l++)
                    {
                        for (r1 = 1; r1 <= nLoci; r1++)
                        {
                            for (r2 = 1; r2 <= nLoci; r2++)
                            {
                                for (c2 = 1; c2 <= nLoci; c2++)
                                {
                                    // The flag tests below run in sequence, so a later match
                                    // overwrites an earlier one. Reordering them changes which
                                    // class a combination lands in. A combination that matches
                                    // none keeps flag 0.
                                    flag = 0;
                                    // Class 1 is the full coincidence: one subpopulation and one
                                    // locus for all three positions.
                                    if (N == S && r1 == r2 && N == l && r1 == c2)
                                    {
                                        flag = 1;
                                    }
                                    // Class 2 has one subpopulation, and r1 matches exactly one of
                                    // r2 or c2 while the remaining locus differs.
                                    if ((N == S && r1 == r2 && N == l && r1 != c2) || (N == l && r1 == c2 && N == S && r1 != r2))
                                    {
                                        flag = 2;
                                    }
                                    // Class 3 has one subpopulation, with r2 equal to c2 and both
                                    // differing from r1.
                                    if (S == l && r2 == c2 && S == N && r2 != r1)
                                    {
                                        flag = 3;
                                    }
                                    // Class 4 needs three distinct loci, so with nLoci = 2 no
                                    // combination reaches it and lhist[4] stays 0.
                                    if (N == S && N == l && r1 != r2 && r1 != c2 && r2 != c2)
                                    {
                                        flag = 4;
                                    }
                                    // Class 5 has N matching S or l in both subpopulation and
                                    // locus, with the remaining subpopulation different from N.
                                    // For nPop = 4 and nLoci = 2 that is 12·4 + 12·4 = 96
                                    // combinations.
                                    if ((N == S && r1 == r2 && N != l) || (N == l && r1 == c2 && N != S))
                                    {
                                        flag = 5;
                                    }
                                    // Class 6 has S and l sharing both subpopulation and locus,
                                    // with N in another subpopulation. That gives 12·4 = 48
                                    // combinations for the current sizes.
                                    if (S == l && r2 == c2 && N != S)
                                    {
                                        flag = 6;
                                    }
                                    // Class 7 mirrors class 5 but requires the paired loci to
                                    // differ.
                                    if ((N == S && r1 != r2 && N != l) || (N == l && r1 != c2 && N != S))
                                    {
                                        flag = 7;
                                    }
                                    // Class 8 mirrors class 6 with r2 ≠ c2, which also gives 48
                                    // combinations for the current sizes.
                                    if (S == l && r2 != c2 && N != S)
                                    {
                                        flag = 8;
                                    }
                                    // Class 9 takes three distinct subpopulations with any loci,
                                    // so it needs nPop ≥ 3. For 4 and 2 the counts of classes 1 to
                                    // 9 are 8, 16, 8, 0, 96, 48, 96, 48 and 192, which add up to
                                    // 512.
                                    if (N != S && N != l && S != l)
                                    {
                                        flag = 9;
                                    }
                                    // lhist counts how many (N, S, l, r1, r2, c2) combinations
                                    // fall in each class. It has room for flags 0 to 9, and its
                                    // counts later divide that class's sums at 715.
                                    lhist[flag]++;
                                    // Every combination forms one "d" product of the first pair (x
                                    // and y of subpopulation N at locus r1) with x of S at r2 and
                                    // y of l at c2. Symbol names join subpopulation and locus
                                    // digits, so both indices must stay single digits.
                                    term = new Term(1, 1, "d", "x" + N + r1, "y" + N + r1, "x" + S + r2, "y" + l + c2);
                                    // Only terms with more than four symbols are kept. The "d"
                                    // marker plus four genotype symbols gives five, so the symbol
                                    // count of a built term decides whether it enters the sums.
                                    if (term.symbols.Count > 4)
                                    {
                                        // Column 1 of each class holds only "d" products and
                                        // column 2 only "c" products. The later subtractions rely
                                        // on this split and remove "d"-marked h terms from column
                                        // 1 and "c"-marked ones from column 2.
                                        gxy[flag, 1].AddTerm(term);
                                    }
                                    if (term.symbols.Count > 4)
                                    {
                                        gyx[flag, 1].AddTerm(term);
                                    }
                                    if (term.symbols.Count > 4)
                                    {
                                        // The same "d" term enters both imp and exx. Since a
                                        // halves their sum, the "d" part ends up with weight
                                        // 1/(N·nPop·nLoci), while each cross variant, present in
                                        // only one of the two, carries half of that.
                                        imp.AddTerm(term);
                                    }
                                    if (term.symbols.Count > 4)
                                    {
                                        exx.AddTerm(term);
                                    }
                                    // The cross terms pair locus r1 with every other locus c1 and
                                    // are weighted by 1/(nLoci-1). With nLoci = 2, c1 takes one
                                    // value and the weight is 1.
                                    for (c1 = 1; c1 <= nLoci; c1++)
                                    {
                                        // Skipping c1 = r1 means nLoci = 1 adds no cross terms at
                                        // all, and no Term with the nLoci−1 = 0 denominator is
                                        // ever built.
                                        if (c1 != r1)
                                        {
                                            // The x-side variant of the cross term goes to gxy and
                                            // imp.
                                            Term cterm = new Term(1, nLoci - 1, "c", "x" + N + r1, "y" + N + c1, "x" + S + r2, "y" + l + c2);
                                            // Each cross Term already carries the 1/(nLoci−1)
                                            // weight, so with more loci the nLoci−1 variants
                                            // together weigh as much as the single "d" term.
                                            if (cterm.symbols.Count > 4)
                                            {
                                                gxy[flag, 2].AddTerm(cterm);
                                            }
                                            if (cterm.symbols.Count > 4)
                                            {
                                                imp.AddTerm(cterm);
                                            }
                                            // The mirrored variant swaps which locus the x and y
                                            // symbols take. It goes to gyx and exx, which keeps
                                            // the two sides apart until 730 and 736 add them back
                                            // together.
                                            cterm = new Term(1, nLoci - 1, "c", "x" + N + c1, "y" + N + r1, "x" + S + r2, "y" + l + c2);
                                            if (cterm.symbols.Count > 4)
                                            {
                                                gyx[flag, 2].AddTerm(cterm);
                                            }
                                            if (cterm.symbols.Count > 4)
                                            {
                                                exx.AddTerm(cterm);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // h and nch are indexed 1 to 22, and slot 0 stays unused. Each h[i] is an average over
            // its index pattern, so nch[i] must equal the number of terms its loop adds, or half
            // that number where the loop adds two terms per step.
            h = new Expression[23];
            nch = new int[23];
            // Every h[i] starts as an empty Expression, so a pattern whose loop adds nothing
            // leaves its h[i] empty rather than null.
            for (i = 1; i <= 22; i++)
            {
                h[i] = new Expression();
            }
            // With nPop = 4 and nLoci = 2, nch[1] = 8, nch[3] = 4*3*2*2 = 48, nch[8] = 4*3*2*8 =
            // 192 and nch[20] = 4*3*2*1*16 = 384.
            nch[1] = nPop * nLoci;  // Fs
            nch[2] = nPop * nLoci * (nLoci - 1); // Lxm
            // The factor nPop·(nPop−1) counts ordered pairs of distinct subpopulations. The same
            // factor appears wherever a loop skips l = N.
            nch[3] = nPop * (nPop - 1) * nLoci * nLoci;  // Wxn
            nch[4] = nPop * nLoci * (nLoci - 1);  // M1xm
            // The M2xn loop runs 12·2·2 = 48 steps for 4 and 2 and adds two terms per step, so its
            // 96 terms each carry 1/48.
            nch[5] = nPop * (nPop - 1) * nLoci * nLoci * (nLoci - 1);  // M2xn
            nch[6] = nPop * (nPop - 1) * nLoci * nLoci; // M3xn
            nch[7] = nPop * (nPop - 1) * nLoci * nLoci * (nLoci - 1); // G1xLy
            nch[8] = nPop * (nPop - 1) * (nPop - 2) * nLoci * nLoci * nLoci; // G2xLy
            // With nLoci = 2 this is 0, and so are nch[15], nch[21] and nch[22]. Their loops need
            // three or more distinct loci, so with two loci they add no terms and never divide by
            // that 0.
            nch[9] = nPop * nLoci * (nLoci - 1) * (nLoci - 2);  //  G3x;
            nch[10] = nPop * nLoci * (nLoci - 1);  // D1x
            nch[11] = nPop * (nPop - 1) * nLoci * nLoci; // D2x;
            nch[12] = nPop * (nPop - 1) * nLoci * nLoci * (nLoci - 1); // E1x;
            nch[13] = nPop * (nPop - 1) * nLoci * nLoci * (nLoci - 1);  // E1y;
            nch[14] = nPop * (nPop - 1) * (nPop - 2) * nLoci * nLoci * nLoci; //E2x;
            nch[15] = nPop * nLoci * (nLoci - 1) * (nLoci - 2);  //E3x;
            nch[16] = nPop * (nPop - 1) * nLoci * nLoci * (nLoci - 1) * (nLoci - 1);  //T1x;
            nch[17] = nPop * (nPop - 1) * nLoci * nLoci * (nLoci - 1) * (nLoci - 1);  //T1y;
            nch[18] = nPop * (nPop - 1) * (nPop - 2) * nLoci * nLoci * nLoci * (nLoci - 1); //T2x;
            nch[19] = nPop * (nPop - 1) * (nPop - 2) * nLoci * nLoci * nLoci * (nLoci - 1); //T2y;
            nch[20] = nPop * (nPop - 1) * (nPop - 2) * (nPop - 3) * nLoci * nLoci * nLoci * nLoci; //T3x
            nch[21] = nPop * nLoci * (nLoci - 1) * (nLoci - 2) * (nLoci - 3); //T4x
            nch[22] = nPop * (nPop - 1) * nLoci * nLoci * (nLoci - 1) * (nLoci - 2); //T5x

            //#Fs=Fwst
            for (l = 1; l <= nPop; l++)
            {
                for (r1 = 1; r1 <= nLoci; r1++)
                {
                    // The Fs average pairs x and y of the same subpopulation and locus. It gives
                    // 4*2 = 8 terms, each weighted 1/8.
                    h[1].AddTerm(new Term(1, nch[1], "x" + l + r1, "y" + l + r1));
                }
            }

            //#Lxm=Lwst
            for (l = 1; l <= nPop; l++)
            {
                // x and y come from the same subpopulation at two different loci, which gives 4·2
                // = 8 terms, each weighted 1/8.
                for (r1 = 1; r1 <= nLoci; r1++)
                {
                    for (r2 = 1; r2 <= nLoci; r2++)
                    {
                        if (r1 != r2)
                        {
                            h[2].AddTerm(new Term(1, nch[2], "x" + l + r1, "y" + l + r2));
                        }
                    }
                }
            }

            //#Wxn=Wwst
            for (l = 1; l <= nPop; l++)
            {
                // x is taken at l and y at a different subpopulation N, over all locus pairs
                // including equal ones. That gives 12·4 = 48 terms.
                for (N = 1; N <= nPop; N++)
                {
                    if (l != N)
                    {
                        for (r1 = 1; r1 <= nLoci; r1++)
                        {
                            for (r2 = 1; r2 <= nLoci; r2++)
                            {
                                h[3].AddTerm(new Term(1, nch[3], "x" + l + r1, "y" + N + r2));
                            }
                        }
                    }
                }
            }

            //#M1xm=M1wst
            for (l = 1; l <= nPop; l++)
            {
                for (r1 = 1; r1 <= nLoci; r1++)
                {
                    for (r2 = 1; r2 <= nLoci; r2++)
                    {
                        if (r1 != r2)
                        {
                            // Each (l, r1, r2) step adds two terms, one with x and one with y at
                            // the second locus. The sum therefore has 2*nch[4] terms, each
                            // weighted 1/nch[4].
                            h[4].AddTerm(new Term(1, nch[4], "x" + l + r1, "y" + l + r1, "x" + l + r2));
                            h[4].AddTerm(new Term(1, nch[4], "x" + l + r1, "y" + l + r1, "y" + l + r2));
                        }
                    }
                }
            }

            //#M2xn=M2wst
            for (l = 1; l <= nPop; l++)
            {
                // The two terms in each step swap the roles of x and y. The pair of loci at l goes
                // to one letter and the single locus at N goes to the other.
                for (N = 1; N <= nPop; N++)
                {
                    if (l != N)
                    {
                        for (r1 = 1; r1 <= nLoci; r1++)
                        {
                            for (r2 = 1; r2 <= nLoci; r2++)
                            {
                                if (r1 != r2)
                                {
                                    for (c1 = 1; c1 <= nLoci; c1++)
                                    {
                                        h[5].AddTerm(new Term(1, nch[5], "x" + l + r1, "x" + l + r2, "y" + N + c1));
                                        h[5].AddTerm(new Term(1, nch[5], "y" + l + r1, "y" + l + r2, "x" + N + c1));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //#M3xn=M3wst
            for (l = 1; l <= nPop; l++)
            {
                // Here the x–y pair at (l, r1) is completed by either x or y of N at any locus c1.
                // That gives 48 steps with two terms each.
                for (N = 1; N <= nPop; N++)
                {
                    if (l != N)
                    {
                        for (r1 = 1; r1 <= nLoci; r1++)
                        {
                            for (c1 = 1; c1 <= nLoci; c1++)
                            {
                                h[6].AddTerm(new Term(1, nch[6], "x" + l + r1, "y" + l + r1, "x" + N + c1));
                                h[6].AddTerm(new Term(1, nch[6], "x" + l + r1, "y" + l + r1, "y" + N + c1));
                            }
                        }
                    }
                }
            }

            //#G1xLy=G1wst
            for (l = 1; l <= nPop; l++)
            {
                // This is like M3xn, but the x and y at l sit on different loci r1 and r2, so the
                // step count uses nLoci·(nLoci−1) for the pair.
                for (N = 1; N <= nPop; N++)
                {
                    if (l != N)
                    {
                        for (r1 = 1; r1 <= nLoci; r1++)
                        {
                            for (r2 = 1; r2 <= nLoci; r2++)
                            {
                                if (r1 != r2)
                                {
                                    for (c1 = 1; c1 <= nLoci; c1++)
                                    {
                                        h[7].AddTerm(new Term(1, nch[7], "x" + l + r1, "y" + l + r2, "x" + N + c1));
                                        h[7].AddTerm(new Term(1, nch[7], "x" + l + r1, "y" + l + r2, "y" + N + c1));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //#G2xLy=G2wst
            for (l = 1; l <= nPop; l++)
            {
                // The first term places x at both l and N, and the second places y at both N and
                // S. Each step therefore pairs one x-heavy and one y-heavy triple.
                for (N = 1; N <= nPop; N++)
                {
                    if (l != N)
                    {
                        for (S = 1; S <= nPop; S++)
                        {
                            // S must differ from both l and N, so the subpopulation count falls to
                            // nPop*(nPop-1)*(nPop-2) = 24 for nPop = 4. That matches the factor in
                            // nch[8].
                            if (l != S && N != S)
                            {
                                for (r1 = 1; r1 <= nLoci; r1++)
                                {
                                    for (r2 = 1; r2 <= nLoci; r2++)
                                    {
                                        for (c1 = 1; c1 <= nLoci; c1++)
                                        {
                                            h[8].AddTerm(new Term(1, nch[8], "x" + l + r1, "x" + N + r2, "y" + S + c1));
                                            h[8].AddTerm(new Term(1, nch[8], "x" + l + r1, "y" + N + r2, "y" + S + c1));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //#G3xy=G3wst
            for (l = 1; l <= nPop; l++)
            {
                // This pattern needs three distinct loci, so with nLoci = 2 the inner test never
                // passes and h[9] stays empty.
                for (r1 = 1; r1 <= nLoci; r1++)
                {
                    for (r2 = 1; r2 <= nLoci; r2++)
                    {
                        if (r1 != r2)
                        {
                            for (c1 = 1; c1 <= nLoci; c1++)
                            {
                                if (r1 != c1 && r2 != c1)
                                {
                                    h[9].AddTerm(new Term(1, nch[9], "x" + l + r1, "x" + l + r2, "y" + l + c1));
                                    h[9].AddTerm(new Term(1, nch[9], "x" + l + r1, "y" + l + r2, "y" + l + c1));
                                }
                            }
                        }
                    }
                }
            }

            //#D1x=D1wst
            for (l = 1; l <= nPop; l++)
            {
                // The four symbols are both x and both y of subpopulation l at two different loci.
                // With 4 and 2 this gives 8 terms, each weighted 1/8.
                for (r1 = 1; r1 <= nLoci; r1++)
                {
                    for (r2 = 1; r2 <= nLoci; r2++)
                    {
                        if (r1 != r2)
                        {
                            h[10].AddTerm(new Term(1, nch[10], "x" + l + r1, "x" + l + r2, "y" + l + r1, "y" + l + r2));
                        }
                    }
                }
            }

            //#D2x=D2wst
            for (l = 1; l <= nPop; l++)
            {
                // The same-locus x–y pair at l is multiplied by a same-locus x–y pair at another
                // subpopulation N. This gives 12·4 = 48 terms.
                for (N = 1; N <= nPop; N++)
                {
                    if (l != N)
                    {
                        for (r1 = 1; r1 <= nLoci; r1++)
                        {
                            for (r2 = 1; r2 <= nLoci; r2++)
                            {
                                h[11].AddTerm(new Term(1, nch[11], "x" + l + r1, "y" + l + r1, "x" + N + r2, "y" + N + r2));
                            }
                        }
                    }
                }
            }

            //#E1x=E1wst1  
            for (l = 1; l <= nPop; l++)
            {
                for (N = 1; N <= nPop; N++)
                {
                    if (l != N)
                    {
                        for (r1 = 1; r1 <= nLoci; r1++)
                        {
                            for (r2 = 1; r2 <= nLoci; r2++)
                            {
                                for (c1 = 1; c1 <= nLoci; c1++)
                                {
                                    // Only the locus pair at N must differ, while r1 at l is free.
                                    // That gives the nLoci*nLoci*(nLoci-1) factor in nch[12].
                                    if (r2 != c1)
                                    {
                                        h[12].AddTerm(new Term(1, nch[12], "x" + l + r1, "y" + l + r1, "x" + N + r2, "y" + N + c1));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //#E1y=E1wst2
            for (l = 1; l <= nPop; l++)
            {
                // The triple at l spans two loci, and the fourth symbol at N takes the letter
                // missing from the second locus, so each step gives one x-completed term and one
                // y-completed term.
                for (N = 1; N <= nPop; N++)
                {
                    if (l != N)
                    {
                        for (r1 = 1; r1 <= nLoci; r1++)
                        {
                            for (r2 = 1; r2 <= nLoci; r2++)
                            {
                                if (r1 != r2)
                                {
                                    for (c1 = 1; c1 <= nLoci; c1++)
                                    {
                                        h[13].AddTerm(new Term(1, nch[13], "x" + l + r1, "y" + l + r1, "x" + l + r2, "y" + N + c1));
                                        h[13].AddTerm(new Term(1, nch[13], "x" + l + r1, "y" + l + r1, "y" + l + r2, "x" + N + c1));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //#E2x=E2wst
            for (l = 1; l <= nPop; l++)
            {
                // Three distinct subpopulations are used: the x–y pair at l, x at N and y at S.
                // With 4 and 2 this gives 24·8 = 192 terms.
                for (N = 1; N <= nPop; N++)
                {
                    if (l != N)
                    {
                        for (S = 1; S <= nPop; S++)
                        {
                            if (l != S && N != S)
                            {
                                for (r1 = 1; r1 <= nLoci; r1++)
                                {
                                    for (r2 = 1; r2 <= nLoci; r2++)
                                    {
                                        for (c1 = 1; c1 <= nLoci; c1++)
                                        {
                                            h[14].AddTerm(new Term(1, nch[14], "x" + l + r1, "y" + l + r1, "x" + N + r2, "y" + S + c1));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //#E3x=E3wst
            for (l = 1; l <= nPop; l++)
            {
                // Like G3xy, this needs three distinct loci and is empty when nLoci = 2.
                for (r1 = 1; r1 <= nLoci; r1++)
                {
                    for (r2 = 1; r2 <= nLoci; r2++)
                    {
                        if (r1 != r2)
                        {
                            for (c1 = 1; c1 <= nLoci; c1++)
                            {
                                if (r1 != c1 && r2 != c1)
                                {
                                    h[15].AddTerm(new Term(1, nch[15], "x" + l + r1, "y" + l + r1, "x" + l + r2, "y" + l + c1));
                                }
                            }
                        }
                    }
                }
            }

            //#T1x=T1wst
            for (l = 1; l <= nPop; l++)
            {
                // x and y at l sit on different loci, and so do x and y at N. That gives 12·2·2 =
                // 48 terms.
                for (N = 1; N <= nPop; N++)
                {
                    if (l != N)
                    {
                        for (r1 = 1; r1 <= nLoci; r1++)
                        {
                            for (r2 = 1; r2 <= nLoci; r2++)
                            {
                                if (r1 != r2)
                                {
                                    for (c1 = 1; c1 <= nLoci; c1++)
                                    {
                                        for (c2 = 1; c2 <= nLoci; c2++)
                                        {
                                            if (c1 != c2)
                                            {
                                                h[16].AddTerm(new Term(1, nch[16], "x" + l + r1, "y" + l + r2, "x" + N + c1, "y" + N + c2));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //#T1y=T1wst
            for (l = 1; l <= nPop; l++)
            {
                // T1y differs from T1x only in the letter grouping. Both x symbols sit at l and
                // both y symbols at N.
                for (N = 1; N <= nPop; N++)
                {
                    if (l != N)
                    {
                        for (r1 = 1; r1 <= nLoci; r1++)
                        {
                            for (r2 = 1; r2 <= nLoci; r2++)
                            {
                                if (r1 != r2)
                                {
                                    for (c1 = 1; c1 <= nLoci; c1++)
                                    {
                                        for (c2 = 1; c2 <= nLoci; c2++)
                                        {
                                            if (c1 != c2)
                                            {
                                                h[17].AddTerm(new Term(1, nch[17], "x" + l + r1, "x" + l + r2, "y" + N + c1, "y" + N + c2));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //#T2x=T2wst
            for (l = 1; l <= nPop; l++)
            {
                // Each term uses three distinct subpopulations and two different loci at l, with
                // c1 and c2 free. That gives 24·2·4 = 192 terms.
                for (N = 1; N <= nPop; N++)
                {
                    if (l != N)
                    {
                        for (S = 1; S <= nPop; S++)
                        {
                            if (l != S && N != S)
                            {
                                for (r1 = 1; r1 <= nLoci; r1++)
                                {
                                    for (r2 = 1; r2 <= nLoci; r2++)
                                    {
                                        if (r1 != r2)
                                        {
                                            for (c1 = 1; c1 <= nLoci; c1++)
                                            {
                                                for (c2 = 1; c2 <= nLoci; c2++)
                                                {
                                                    h[18].AddTerm(new Term(1, nch[18], "x" + l + r1, "y" + l + r2, "x" + N + c1, "y" + S + c2));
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

            //#T2y=T2wst
            for (l = 1; l <= nPop; l++)
            {
                // The two terms in each step are x/y mirrors of each other, so h[19] holds 384
                // terms, each weighted 1/192.
                for (N = 1; N <= nPop; N++)
                {
                    if (l != N)
                    {
                        for (S = 1; S <= nPop; S++)
                        {
                            if (l != S && N != S)
                            {
                                for (r1 = 1; r1 <= nLoci; r1++)
                                {
                                    for (r2 = 1; r2 <= nLoci; r2++)
                                    {
                                        if (r1 != r2)
                                        {
                                            for (c1 = 1; c1 <= nLoci; c1++)
                                            {
                                                for (c2 = 1; c2 <= nLoci; c2++)
                                                {
                                                    h[19].AddTerm(new Term(1, nch[19], "x" + l + r1, "x" + l + r2, "y" + N + c1, "y" + S + c2));
                                                    h[19].AddTerm(new Term(1, nch[19], "y" + l + r1, "y" + l + r2, "x" + N + c1, "x" + S + c2));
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

            //#T3x=T3wst
            for (l = 1; l <= nPop; l++)
            {
                for (N = 1; N <= nPop; N++)
                {
                    if (l != N)
                    {
                        for (S = 1; S <= nPop; S++)
                        {
                            if (l != S && N != S)
                            {
                                for (J = 1; J <= nPop; J++)
                                {
                                    // This needs four distinct subpopulations, so nPop below 4
                                    // leaves h[20] empty.
                                    if (l != J && N != J && S != J)
                                    {
                                        for (r1 = 1; r1 <= nLoci; r1++)
                                        {
                                            for (r2 = 1; r2 <= nLoci; r2++)
                                            {
                                                for (c1 = 1; c1 <= nLoci; c1++)
                                                {
                                                    for (c2 = 1; c2 <= nLoci; c2++)
                                                    {
                                                        h[20].AddTerm(new Term(1, nch[20], "x" + l + r1, "x" + N + r2, "y" + S + c1, "y" + J + c2));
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

            //#T4x=T4wst
            for (l = 1; l <= nPop; l++)
            {
                for (r1 = 1; r1 <= nLoci; r1++)
                {
                    for (r2 = 1; r2 <= nLoci; r2++)
                    {
                        if (r1 != r2)
                        {
                            for (c1 = 1; c1 <= nLoci; c1++)
                            {
                                if (r1 != c1 && r2 != c1)
                                {
                                    for (c2 = 1; c2 <= nLoci; c2++)
                                    {
                                        // Four mutually distinct loci are required, which matches
                                        // nLoci*(nLoci-1)*(nLoci-2)*(nLoci-3) in nch[21].
                                        if (r1 != c2 && r2 != c2 && c1 != c2)
                                        {
                                            h[21].AddTerm(new Term(1, nch[21], "x" + l + r1, "x" + l + r2, "y" + l + c1, "y" + l + c2));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //#T5x=T5wst
            for (l = 1; l <= nPop; l++)
            {
                // This needs three distinct loci at l, so it adds nothing with nLoci = 2, and the
                // nch[22] of 0 is never used as a divisor.
                for (N = 1; N <= nPop; N++)
                {
                    if (l != N)
                    {
                        for (r1 = 1; r1 <= nLoci; r1++)
                        {
                            for (r2 = 1; r2 <= nLoci; r2++)
                            {
                                if (r1 != r2)
                                {
                                    for (c1 = 1; c1 <= nLoci; c1++)
                                    {
                                        if (r1 != c1 && r2 != c1)
                                        {
                                            for (c2 = 1; c2 <= nLoci; c2++)
                                            {
                                                h[22].AddTerm(new Term(1, nch[22], "x" + l + r1, "x" + l + r2, "y" + l + c1, "y" + N + c2));
                                                h[22].AddTerm(new Term(1, nch[22], "y" + l + r1, "y" + l + r2, "x" + l + c1, "x" + N + c2));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // N is reused here as a plain count, nPop^2 * nLoci^2. With 4 and 2 that is 64, and it
            // is the common denominator of every weight in b.
            N = nPop * nPop * nLoci * nLoci;
            // Each bracket is one class average with its "d" or "c" marker. It is weighted by the
            // share of the 64 ordered combinations that the class covers. For example,
            // (nPop-1)*nLoci/N = 3*2/64 for the D2x/E1x bracket.
            b = (h[10] * new Term(1, 2 * (nLoci - 1), "c") + h[15] * new Term(nLoci - 2, 2 * (nLoci - 1), "c")) * new Term(2 * (nLoci - 1), N)
             + (h[10] * new Term(1, 1, "d") + h[15] * new Term(nLoci - 2, nLoci - 1, "c")) * new Term(nLoci - 1, N)
             + (h[15] * new Term(1, 1, "d") + h[15] * new Term(1, nLoci - 1, "c") + h[21] * new Term(nLoci - 3, nLoci - 1, "c")) * new Term((nLoci - 1) * (nLoci - 2), N)

             + h[13] * new Term(1, 4, "c") * new Term(2 * (nPop - 1) * nLoci, N)
             + (h[11] * new Term(1, 1, "d") + h[12] * new Term(1, 1, "c")) * new Term((nPop - 1) * nLoci, N)
             + (h[13] * new Term(1, 2, "d") + h[13] * new Term(1, 4 * (nLoci - 1), "c") + h[22] * new Term(nLoci - 2, 2 * (nLoci - 1), "c")) * new Term(2 * (nPop - 1) * nLoci * (nLoci - 1), N)
             + (h[12] * new Term(1, 1, "d") + h[16] * new Term(1, 1, "c")) * new Term((nPop - 1) * nLoci * (nLoci - 1), N)
             + (h[14] * new Term(1, 1, "d") + h[18] * new Term(1, 1, "c")) * new Term((nPop - 1) * (nPop - 2) * nLoci * nLoci, N);

            // a averages imp and exx together. With the values above the denominator is 2*64*4*2 =
            // 1024.
            a = (imp + exx) * new Term(1, 2 * N * nPop * nLoci);

            // Each class sum is divided by its own combination count from lhist. This turns the
            // raw sums into averages that are comparable with the h[] averages subtracted below.
            for (j = 1; j <= 9; j++)
            {
                // k runs to 4, and this works because columns 1 to nPop exist. With nPop below 4,
                // column 4 would fall outside the array. Columns 3 and 4 received no terms, so
                // only columns 1 and 2 change in value.
                for (k = 1; k <= 4; k++)
                {
                    // For 4 and 2, class 9 sums are divided by 192 and class 5 and class 7 sums by
                    // 96.
                    gxy[j, k] = gxy[j, k] * new Term(1, lhist[j]);
                    gyx[j, k] = gyx[j, k] * new Term(1, lhist[j]);
                }
            }

            // The subtractions below remove from each class average the h[] terms that b carries
            // for the same class. The "c" and "d" markers and weights here must match those in b.
            gxy[2, 2] = gxy[2, 2] - (h[10] * new Term(1, 2 * (nLoci - 1), "c") + h[15] * new Term(nLoci - 2, 2 * (nLoci - 1), "c"));

            // Class 3 "d" sums lose the D1x average at weight 1. This matches the h[10]·d term in
            // the second bracket of b.
            gxy[3, 1] = gxy[3, 1] - h[10] * new Term(1, 1, "d");

            // The weight has numerator nLoci−2, so with two loci this subtracts a zero-weighted
            // term.
            gxy[3, 2] = gxy[3, 2] - h[15] * new Term(nLoci - 2, nLoci - 1, "c");

            // Class 4 sums lose the E3x "d" average. With two loci both sides are empty.
            gxy[4, 1] = gxy[4, 1] - h[15] * new Term(1, 1, "d");

            // The h[21] weight has numerator nLoci−3, which is negative for two loci, but h[21]
            // itself is empty then.
            gxy[4, 2] = gxy[4, 2] - (h[15] * new Term(1, nLoci - 1, "c") + h[21] * new Term(nLoci - 3, nLoci - 1, "c"));

            // In classes 5 and 7 the gyx side is added into gxy before the subtraction, so that
            // side is compared as a combined x-and-y average.
            gxy[5, 2] = gxy[5, 2] + gyx[5, 2] - h[13] * new Term(1, 2, "c");

            // Class 6 (S and l coinciding, N elsewhere) loses the D2x average. This pairs with the
            // h[11]·d term that b weights by (nPop−1)·nLoci/N = 6/64.
            gxy[6, 1] = gxy[6, 1] - h[11] * new Term(1, 1, "d");

            // The cross part of class 6 loses the E1x average, which is the h[12]·c term of the
            // same bracket in b.
            gxy[6, 2] = gxy[6, 2] - h[12] * new Term(1, 1, "c");

            // gxy[7,1] and gyx[7,1] received the same "d" term for each class-7 combination, so
            // their sum is twice the class-7 "d" average before h[13] is removed once.
            gxy[7, 1] = gxy[7, 1] + gyx[7, 1] - h[13] * new Term(1, 1, "d");

            // This subtraction pairs with the second class-7 term of b. The h[13] weight
            // 1/(2*(nLoci-1)) here is double the 1/(4*(nLoci-1)) used there.
            gxy[7, 2] = gxy[7, 2] + gyx[7, 2] - h[13] * new Term(1, 2 * (nLoci - 1), "c") - h[22] * new Term(nLoci - 2, nLoci - 1, "c");

            // Class 8 is handled like class 6 one step further out. The E1x "d" average and the
            // T1x "c" average match the (nPop−1)·nLoci·(nLoci−1)/N bracket of b.
            gxy[8, 1] = gxy[8, 1] - h[12] * new Term(1, 1, "d");
            gxy[8, 2] = gxy[8, 2] - h[16] * new Term(1, 1, "c");

            // Class 9 (three distinct subpopulations) pairs with the last bracket of b. That
            // bracket carries E2x "d" and T2x "c" at weight (nPop−1)(nPop−2)·nLoci²/N = 24/64 for
            // the current sizes.
            gxy[9, 1] = gxy[9, 1] - h[14] * new Term(1, 1, "d");
            gxy[9, 2] = gxy[9, 2] - h[18] * new Term(1, 1, "c");
        }
    }
}
