/*
 * Places markers on chromosomes by simulated annealing so their pairwise r2 values fit an expected
 * LD level. LogL scores one pair: markers on different chromosomes use the fixed d2between, while
 * markers on one chromosome look up d2within from their distance. The score itself comes from
 * NormPDFLn, using the pooled r2 variance. SNN scores every pair once, then repeatedly moves one
 * marker, rescores only the pairs the move can change, and keeps the move by the Metropolis rule.
 * The chosen chromosomes and positions are written back into chrom and pos.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace LDSymbolic
{
    public partial class Form1 : Form
    {
        public double LogL(int c1, int c2, double pos1, double pos2, double r2, double pa, double qb,
                    double[,] Tab2, int MS, double Ne, double ff, int n, int v,
                    int type, double d2between, double[] d2within, double var, ref double d2)
        {
            d2 = 0;
            if (c1 != c2)
            {
                d2 = d2between;
            }
            else
            {
                // d2within[i] holds the value at (i + 0.5)/(2*length), so scaling Haldane's result
                // by 2*length picks the bin that contains it. Example: with 10000 entries, a
                // result of 0.1 gives index 2000, whose entry was computed at 0.100025.
                d2 = d2within[(int)(Haldane(Math.Abs(pos1 - pos2)) * d2within.Length * 2)];
            }
            return NormPDFLn(d2, var, r2);
        }
        public void SNN(int[] chrom, double[] pos, int[] rchrom, double[] rpos, double[,] r2, double[] freq,
            int MS, double Ne, double ff, int n, int v, int C, double[] CLen, int type, int nthread)
        {
            // section1: initial adjustments
            int L = r2.GetLength(0);
            double[,] Tab2 = GetTab2(n, v);
            double[,] lnLloci = new double[L, L];
            double[] tlnLloci = new double[L];
            double tlnLall;
            double lnLA = 0;
            int nwithin = 10000;
            // d2between is evaluated at 1 - 1/v, and d2within at the midpoints of 10000 equal bins
            // spanning 0 to 0.5.
            double d2between = Getd2Exact(Tab2, MS, Ne, v, ff, 1 - 1.0 / v, null, type);
            double[] d2within = new double[nwithin];
            for (int i = 0; i < nwithin; i++) d2within[i] = Getd2Exact(Tab2, MS, Ne, v, ff, (i + 0.5) / (nwithin * 2), null, type);
            double var = 0, m = 0;
            // m and var are the mean and population variance of r2 over the L*(L-1)/2
            // upper-triangle pairs, var being the mean square minus m squared; for L = 4 both sums
            // are divided by 6.
            for (int p1 = 0; p1 < L; p1++)
                for (int p2 = p1 + 1; p2 < L; p2++)
                {
                    m += r2[p1, p2];
                    var += r2[p1, p2] * r2[p1, p2];
                }
            m /= L * (L - 1) / 2;
            var /= L * (L - 1) / 2;
            var -= m * m;
            // section2: calc lnL for both loci's

            Parallel.For(0, L, new ParallelOptions { MaxDegreeOfParallelism = nthread }, l1 =>
            {
                for (int l2 = l1 + 1; l2 < L; l2++)
                {
                    double dummyd2 = 0;
                    double tlnL = LogL(chrom[l1], chrom[l2], pos[l1], pos[l2], r2[l1, l2],
                            freq[l1], freq[l2], Tab2, MS, Ne, ff, n, v, type, d2between, d2within, var, ref dummyd2);
                    lnLloci[l2, l1] = lnLloci[l1, l2] = tlnL;
                }
            });
            lnLA = 0;
            for (int l1 = 0; l1 < L; l1++)
                for (int l2 = l1 + 1; l2 < L; l2++)
                {
                    lnLA += lnLloci[l1, l2];
                }
            // T starts at 0.001 and is multiplied by 0.96 after each block of 1000 proposals until
            // it is at or below 1e-6, which gives 170 temperature levels.
            double T = 0.001, Tmin = 0.000001, T2 = 0.96;
            int ib = 1000;
            Random rnd = new Random();
            {
                while (T > Tmin)
                {
                    for (int tt = 0; tt < ib; tt++)
                    {
                        int l1 = 0, newchrom = 0, oldchrom = 0;
                        double oldpos = 0, newpos = 0;
                        if (rnd.NextDouble() < 0.5)//chromosome change
                        {
                            l1 = rnd.Next(L);
                            oldchrom = chrom[l1];
                            // Drawing from C - 1 values and stepping past the current chromosome
                            // makes the new chromosome uniform over the others. Example: with C =
                            // 4 and chrom 1, draws 0, 1, 2 become 0, 2, 3.
                            newchrom = rnd.Next(C - 1);
                            if (newchrom >= chrom[l1]) newchrom++;
                            oldpos = pos[l1];
                            newpos = rnd.NextDouble() * CLen[newchrom];
                        }
                        else
                        {
                            l1 = rnd.Next(L);
                            oldchrom = newchrom = chrom[l1];
                            oldpos = pos[l1];
                            // Shift is uniform in [-0.5, 0.5), kept on the chromosome's 0..CLen.
                            newpos = Math.Min(Math.Max(oldpos + (rnd.NextDouble() - 0.5), 0), CLen[newchrom]);
                        }

                        // Only pairs whose l2 sits on the old or new chromosome are rescored; for
                        // any other l2 the pair spans two chromosomes both before and after the
                        // move and keeps d2between. Each l2 writes only its own tlnLloci slot.
                        Parallel.For(0, L, new ParallelOptions { MaxDegreeOfParallelism = nthread }, l2 =>
                        {
                            if (l1 != l2)
                            {
                                if (chrom[l2] == oldchrom || chrom[l2] == newchrom)
                                {
                                    double dummyd2 = 0;
                                    double tlnL = LogL(newchrom, chrom[l2], newpos, pos[l2], r2[l1, l2],
                                            freq[l1], freq[l2], Tab2, MS, Ne, ff, n, v, type, d2between, d2within, var, ref dummyd2);
                                    tlnLloci[l2] = tlnL;
                                }
                            }
                        });
                        // tlnLall is the change in total log-likelihood caused by the move, summed
                        // over the same pairs that were rescored.
                        tlnLall = 0;
                        for (int l = 0; l < L; l++)
                            if (l != l1 && (chrom[l] == oldchrom || chrom[l] == newchrom))
                                tlnLall += tlnLloci[l] - lnLloci[l1, l];
                        // Metropolis rule: gains are always kept, and losses are kept with
                        // probability exp(tlnLall/T), which shrinks as T falls.
                        if (tlnLall > 0 || rnd.NextDouble() < Math.Exp(tlnLall / T))
                        {
                            chrom[l1] = newchrom;
                            pos[l1] = newpos;
                            lnLA += tlnLall;

                            // The stored pair scores are updated only when a move is accepted, so
                            // lnLloci keeps matching the current chrom and pos.
                            for (int l = 0; l < L; l++)
                                if (l != l1 && (chrom[l] == oldchrom || chrom[l] == newchrom))
                                    lnLloci[l1, l] = lnLloci[l, l1] = tlnLloci[l];
                            // About one accepted move in a hundred rebuilds lnLA from the stored
                            // pair scores, so rounding error from many incremental sums does not
                            // build up.
                            if (rnd.NextDouble() < 0.01)
                            {
                                lnLA = 0;
                                for (l1 = 0; l1 < L; l1++)
                                    for (int l2 = l1 + 1; l2 < L; l2++)
                                        lnLA += lnLloci[l1, l2];
                            }
                        }
                    }
                    T *= T2;

                }

            }
        }
    }
}
