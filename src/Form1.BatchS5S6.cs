/*
 * Runs batch jobs for the s5 and s6 simulations and estimates LD between loci from polyploid
 * genotypes. Both button handlers read an optional two-digit code from textBox1. The first digit
 * picks a case. The second sets glodiv, which divides the thread count and, in s6, splits runs
 * across processes. Getr2_s5 first tabulates allele and within-individual identity frequencies for
 * each locus, then uses them for every locus pair to fill r2 and r2d and to pool them into
 * weighted ratios. Mul and Clear do its row-wise scaling and resetting of the scratch arrays.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace LDSymbolic
{
    public partial class Form1 : Form
    {
        private void toolStripButton14_Click(object sender, EventArgs e)
        {
            ARGS = new string[] { "s5", textBox1.Text };
            int r2mode = 0;
            // Only a code of exactly two characters is parsed; for any other length r2mode stays 0
            // and glodiv keeps its current value. Each character must be a digit, or int.Parse
            // throws. Example: "32" gives r2mode 3 and glodiv 2.
            if (textBox1.Text.Length == 2) {
                r2mode = int.Parse(textBox1.Text[0].ToString());
                glodiv = int.Parse(textBox1.Text[1].ToString()); }
            switch (r2mode)
            {
                // The cases differ only in the third argument (2, 4 or 6), the label, and the last
                // argument (2 for the c labels, 10 for the d labels). The thread count uses
                // integer division: with 8 processors and glodiv 2 it is 8*4/2/2 = 8. An r2mode
                // above 5 matches no case and runs nothing.
                case 0: Simulation5(1, 1, 2, 100.0, 400, 400, 1.0, 1, Environment.ProcessorCount * 4 / 2 / glodiv, "2c", 2); break;
                case 1: Simulation5(1, 1, 4, 100.0, 400, 400, 1.0, 1, Environment.ProcessorCount * 4 / 2 / glodiv, "4c", 2); break;
                case 2: Simulation5(1, 1, 6, 100.0, 400, 400, 1.0, 1, Environment.ProcessorCount * 4 / 2 / glodiv, "6c", 2); break;
                case 3: Simulation5(1, 1, 2, 100.0, 400, 400, 1.0, 1, Environment.ProcessorCount * 4 / 2 / glodiv, "2d", 10); break;
                case 4: Simulation5(1, 1, 4, 100.0, 400, 400, 1.0, 1, Environment.ProcessorCount * 4 / 2 / glodiv, "4d", 10); break;
                case 5: Simulation5(1, 1, 6, 100.0, 400, 400, 1.0, 1, Environment.ProcessorCount * 4 / 2 / glodiv, "6d", 10); break;
            }
        }
        /// <summary>
        /// Scales every entry of row nrow in place; Getr2_s5 uses it to turn the counts in one
        /// locus row into frequencies.
        /// </summary>
        public static void Mul(double[,] a, double val, int nrow)
        {
            int sz = a.GetLength(1);
            for (int i = 0; i < sz; i++)
                a[nrow, i] *= val;
        }
        private void toolStripButton15_Click(object sender, EventArgs e)
        {
            ARGS = new string[] { "s6", textBox1.Text };
            int rep = 300000;
            int proctype = 0;
            if (textBox1.Text.Length == 2)
            {
                proctype = int.Parse(textBox1.Text[0].ToString());
                glodiv = int.Parse(textBox1.Text[1].ToString());
            }
            // Nine dom values for each of the two type values give 18 runs, numbered by c from 0
            // to 17.
            double[] dom = new double[] { 0.001, 0.002, 0.004, 0.01, 0.02, 0.04, 0.1, 0.2, 0.4 };
            int family = 1;
            int sibs = 40;
            int n = 40;
            int c = 0;
            for (int type = 2; type <= 4; type += 2)
            {
                for (int fo = 0; fo < dom.Length; fo++, c++)
                {
                    // Runs are dealt out round-robin, and this process takes only those with c %
                    // glodiv == proctype. Example: glodiv 3 and proctype 1 run c = 1, 4, 7, 10,
                    // 13, 16. The last argument, 5000 + c, differs for every run.
                    if (c % glodiv == proctype)
                        Simulation1(sibs, n, type, rep, dom[fo], family, 200, Environment.ProcessorCount / glodiv, 20000, false, 4, 1, 5000 + c);
                }
            }
        }
        /// <summary>
        /// Zeroes row nrow in place so a scratch row can be refilled for the next locus pair.
        /// </summary>
        public static void Clear(double[,] a, int nrow)
        {
            int sz = a.GetLength(1);
            for (int i = 0; i < sz; i++)
                a[nrow, i] = 0;
        }

        /// <summary>
        /// g0 holds one allele index per copy and locus, and rows j*v to j*v+v-1 are the v copies
        /// of individual j; every index must be below tK. Results go into both halves of r2 and
        /// r2d, into isfix, and into the pooled ratios r2w and r2dw.
        /// </summary>
        private void Getr2_s5(int tK, int[,] g0, int n, int v, _r2[,] r2, _r2[,] r2d, bool[] isfix,
                   ref double r2w, ref double r2dw, int nthread, Random rnd, double[] CLen)
        {
            int L = g0.GetLength(1);
            int nv = n * v;
            double[,] fre = new double[L, tK];
            double[,] paa = new double[L, tK];
            double[,] ds = new double[L, tK * tK];
            double[,] dd = new double[L, tK * tK];
            // nt turns counts over all n*v copies into frequencies; ntv does the same for ordered
            // pairs of distinct copies within one individual, of which there are n*v*(v-1).
            double nt = 1.0 / nv, ntv = 1.0 / (nv * (v- 1));
            Parallel.For(0, L, new ParallelOptions { MaxDegreeOfParallelism = nthread }, l =>
            {
                for (int i = 0; i < nv; i++)
                    fre[l, g0[i, l]]++;
                // A locus whose copies all carry one allele is fixed and gives no LD value.
                isfix[l] = fre[l, g0[0, l]] == nv;
                Mul(fre, nt, l);
                int z, j, whi, tmp;
                // paa[l, k] counts ordered pairs of distinct copies in one individual that both
                // carry allele k. Example: n = 2, v = 2 with copies 0,0 and 0,1 gives fre 0.75 and
                // 0.25, and only the first individual adds its two ordered pairs, so paa[l,0] =
                // 2/(4*1) = 0.5.
                for (j = 0; j < n; j++)
                {
                    whi = j * v;
                    for (z = 0; z < v; z++)
                    {
                        tmp = g0[whi + z, l];
                        for (int i = 0; i < v; i++)
                        {
                            if (z == i) continue;
                            if (tmp == g0[whi + i, l]) paa[l, tmp]++;
                        }
                    }
                }
                Mul(paa, ntv, l);
            });

            double r2all = 0, r2w2 = 0, r2dall = 0, r2dw2=0;
            // This loop reads fre and paa for any l2, so it may start only after the first
            // Parallel.For has finished every locus. Iteration l1 writes only row l1 of ds and dd
            // and the cells pairing l1 with a later l2, so iterations do not share scratch rows.
            Parallel.For(0, L, new ParallelOptions { MaxDegreeOfParallelism = nthread }, l1 =>
            {
                for (int l2 = l1 + 1; l2 < L; l2++)
                {
                    // Pairs with a fixed locus keep r2 and r2d at 0 and add nothing to the pooled
                    // ratios, since their ptf would be zero.
                    if (isfix[l1] || isfix[l2]) continue;
                    // The rows are reused for every l2 and still hold counts from the previous
                    // pair, so they are cleared first.
                    Clear(ds, l1); Clear(dd, l1);
                    int k1;
                    for (int p = 0; p < n; p++)
                    {
                        int p1 = p * v;
                        for (int m = 0; m < v; m++)
                        {
                            // Allele pairs are flattened as k1*tK + k2. ds counts the two alleles
                            // on the same copy; dd counts allele k1 on one copy against k2 on each
                            // other copy of the same individual.
                            k1 = g0[p1 + m, l1] * tK;
                            ds[l1, k1 + g0[p1 + m, l2]]++;

                            for (int m1 = 0; m1 < v; m1++)
                            {
                                if (m == m1) continue;
                                dd[l1, k1 + g0[p1 + m1, l2]]++;
                            }
                        }
                    }
                    Mul(ds, nt, l1); Mul(dd, ntv, l1);
                    for (k1 = 0; k1 < tK; k1++)
                    {
                        // Alleles absent at either locus are skipped, so ptf and the allele terms
                        // of En are never built on a zero frequency.
                        if (fre[l1, k1] == 0) continue;
                        for (int k2 = 0; k2 < tK; k2++)
                        {
                            if (fre[l2, k2] == 0) continue;
                            int ljk = k1 * tK + k2;
                            double f1 = fre[l1, k1], tf1 = 1 - f1, f2 = fre[l2, k2], tf2 = 1 - f2;
                            double f12 = f1 * f2, ptf = f1 * f2 * tf1 * tf2;
                            // Dls is the deviation of the same-copy joint frequency from f1*f2,
                            // and Dld is the same deviation for distinct copies in one individual;
                            // DDA weighs Dld by the v - 1 other copies. En multiplies the two
                            // loci's variance terms, each being f*(1 - f) plus (v - 1) times paa
                            // minus the squared frequency.
                            double Dls = ds[l1, ljk] - f12;
                            double Dld = dd[l1, ljk] - f12;
                            double DDA = Dls + (v - 1) * Dld;
                            double En = (f1 * tf1 + (v - 1) * (paa[l1, k1] - f1 * f1)) * (f2 * tf2 + (v - 1) * (paa[l2, k2] - f2 * f2));
                            double r2val = Dls * Dls / ptf;
                            double r2dval = DDA * DDA / En;
                            // Both orientations get the same values so either index order can be
                            // read later; this runs once for each allele pair present at both
                            // loci.
                            r2[l2, l1].Set(r2val, Dls * Dls, ptf, f1, f2);
                            r2[l1, l2].Set(r2val, Dls * Dls, ptf, f1, f2);
                            r2d[l2, l1].Set(r2dval, DDA * DDA, En, f1, f2);
                            r2d[l1, l2].Set(r2dval, DDA * DDA, En, f1, f2);
                        }
                    }
                }
            });

            // The sums run over the upper triangle only and add up the f1 and f2 fields of each
            // cell, so each measure yields one pooled ratio rather than a mean of per-pair ratios.
            for (int l1 = 0; l1 < L; l1++)
                for (int l2 = l1 + 1; l2 < L; l2++)
                {
                    r2all += r2[l1, l2].f1;
                    r2w2 += r2[l1, l2].f2;
                    r2dall += r2d[l1, l2].f1;
                    r2dw2 += r2d[l1, l2].f2;
                }
            r2w = r2all / r2w2;
            r2dw = r2dall / r2dw2;
        }
    }
}
