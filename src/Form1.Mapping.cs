/*
 * Groups markers into linkage groups from their pairwise r2 values. A table d2c of Getd2Exact
 * values is built first and passed to each group. Marker pairs with r2 above 0.2, strongest first,
 * seed groups and join or merge them in the manner of single-linkage clustering. Groups are then
 * merged by highest getwr2 score toward C groups, and ungrouped markers are attached wherever they
 * score above mincap2. Every group is then arranged, and the merging runs once more on the new
 * scores; the input matrix is kept in truer2.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Windows.Forms;

namespace LDSymbolic
{
    public partial class Form1 : Form
    {
        public void mapping(_r2[,] r2, int n, int v, int ff, int MatingSystem, double Ne, double[] CLen,
                            int C, int type, double[,] Tab2, Random rnd, int nthread)
        {
            truer2 = r2;
            int nwithin = 10000;
            double[] d2c = new double[nwithin + 1];
            // d2c[i] is Getd2Exact at i/10000, so the table has 10001 points covering 0 to 1
            // inclusive; the entries are independent, so they are filled in parallel.
            Parallel.For(0, nwithin + 1, new ParallelOptions { MaxDegreeOfParallelism = nthread }, i =>
            {
                d2c[i] = Getd2Exact(Tab2, MatingSystem, Ne, v, ff, (double)i / nwithin, null, type);
            });

            group startgroup = new group(0, Tab2, MatingSystem, Ne, v, ff, type, d2c);
            for (int m = 1; m < 1000; m++)
                startgroup.ids.Add(new _idpos(m, rnd.NextDouble() * 100));
            startgroup.Arrange(rnd);

            int c = r2.GetLength(0);
            int ncovered = 0;
            List<group> grp = new List<group>();
            double mincap = type == 0 ? 0.15 + 1.0 / n : 0.2 + 1.0 / n;

            List<_r2sort> r2s = new List<_r2sort>();
            // Only the upper triangle is scanned, so each unordered pair is listed once.
            for (int i=0;i<c;i++)for (int j = i + 1; j < c; j++) {
                    if (r2[i, j].val > 0.2) {
                    _r2sort pair;
                    pair.l1 = i;
                    pair.l2 = j;
                    pair.val = r2[i, j].val;
                    r2s.Add(pair);
                        }
                }
            // Sorting on -val puts the strongest pairs first.
            r2s = r2s.OrderBy(o => -o.val).ToList();
            for(int i=0;i<r2s.Count;i++)
            {
                int p1 = r2s[i].l1;
                int p2 = r2s[i].l2;
                // getgrpid is looked up again for every pair because the merges below remove
                // groups and shift their indices. A pair already inside one group changes nothing.
                int g1 = getgrpid(grp, p1);
                int g2 = getgrpid(grp, p2);
                if(g1 == -1 && g2 == -1)
                {
                    grp.Add(new group(p1, p2, Tab2, MatingSystem, Ne, v, ff, type, d2c));
                    ncovered += 2;
                } else if(g1>=0 && g2 == -1)
                {
                    grp[g1].Add(p2, rnd);
                    ncovered++;
                } else if(g2>=0 && g1 == -1)
                {
                    grp[g2].Add(p1, rnd);
                    ncovered++;
                } else if(g1!=g2)
                {
                    // The whole of group g2 moves into g1 and g2 is dropped, so each marker stays
                    // in exactly one group.
                    grp[g1].Add(grp[g2], rnd);
                    grp.RemoveAt(g2);
                }
            }
            // mincap2 is the lowest score that allows a merge or an attachment; with n = 20 it is
            // 0.05 + 0.05 = 0.1.
            double mincap2 = 0.05 + 1.0 / n;
            // val[p3][p4] is grp[p3] scored against the ids of grp[p4]; the diagonal is 0 and the
            // merge loop never reads it.
            List<List<double>> val = new List<List<double>>();
            int p3, p4;
            for (p3 = 0; p3 < grp.Count; p3++)
            {
                val.Add(new List<double>());
                for (p4 = 0; p4 < grp.Count; p4++)
                {
                    if (p3 == p4) val[p3].Add(0);
                    else
                    {
                        val[p3].Add(grp[p3].getwr2(grp[p4].ids));
                    }
                }
            }
            int bestp1 = -1, bestp2 = -1;
            double best;
            // Only the upper triangle p3 < p4 is searched. With fewer than two groups no pair
            // exists, so best stays at -1e300 and the loop breaks, as it also does once the best
            // score falls below mincap2.
            while (grp.Count > C)
            {
                bestp1 = -1;bestp2 = -1;
                best = -1e300;
                for(p3=0; p3<grp.Count; p3++)
                {
                    List<double> val3 = val[p3];
                    for (p4 = p3 + 1; p4 < grp.Count; p4++)
                    {
                        if(val3[p4] > best)
                        {
                            bestp1 = p3;
                            bestp2 = p4;
                            best = val3[p4];
                        }
                    }
                }
                if (best < mincap2) break;
                // Column and row bestp2 are removed before the group itself so val stays aligned
                // with grp. Since bestp1 < bestp2, bestp1 keeps its index after the removal.
                for (p3 = 0; p3 < grp.Count; p3++)
                    val[p3].RemoveAt(bestp2);
                val.RemoveAt(bestp2);
                grp[bestp1].Add(grp[bestp2], rnd);
                grp.RemoveAt(bestp2);
                // Only the merged group's scores change, so just its row and column are
                // recomputed, and both are set to grp[bestp1]'s score against the other group.
                for (p3 = 0; p3 < grp.Count; p3++)
                {
                    if(p3 != bestp1)
                    {
                        double max = grp[bestp1].getwr2(grp[p3].ids);
                        val[bestp1][p3] = max;
                        val[p3][bestp1] = max;
                    }
                }
            }
            bool changed;
            do
            {
                changed = false;
                for (int k = 0; k < c; k++)
                {
                    // An ungrouped marker joins the group with the highest getwr2, and only if
                    // that score exceeds mincap2. Markers added earlier in the sweep count toward
                    // later scores, and the sweep repeats until no marker joins.
                    if (getgrpid(grp, k) == -1)
                    {
                        double max = -1;
                        int bestgid = -1;
                        for (p3 = 0; p3 < grp.Count; p3++)
                        {
                            double val2 = grp[p3].getwr2(new _idpos(k, 0));
                            if (val2 > max)
                            {
                                max = val2;
                                bestgid = p3;
                            }
                        }
                        if (max > mincap2)
                        {
                            grp[bestgid].Add(k, rnd);
                            changed = true;
                        }
                    }
                }
            } while (changed);
            // Attachments change what each group contains, so every group is arranged again and
            // the score matrix is rebuilt before the second merge pass, which follows the same
            // rules as the first.
            for (p3 = 0; p3 < grp.Count; p3++)
                grp[p3].Arrange(rnd);

            val = new List<List<double>>();
            for (p3 = 0; p3 < grp.Count; p3++)
            {
                val.Add(new List<double>());
                for (p4 = 0; p4 < grp.Count; p4++)
                {
                    if (p3 == p4) val[p3].Add(0);
                    else
                    {
                        val[p3].Add(grp[p3].getwr2(grp[p4].ids));
                    }
                }
            }
            while (grp.Count > C)
            {
                bestp1 = -1; bestp2 = -1;
                best = -1e300;
                for (p3 = 0; p3 < grp.Count; p3++)
                {
                    List<double> val3 = val[p3];
                    for (p4 = p3 + 1; p4 < grp.Count; p4++)
                    {
                        if (val3[p4] > best)
                        {
                            bestp1 = p3;
                            bestp2 = p4;
                            best = val3[p4];
                        }
                    }
                }
                if (best < mincap2) break;
                for (p3 = 0; p3 < grp.Count; p3++)
                    val[p3].RemoveAt(bestp2);
                val.RemoveAt(bestp2);
                grp[bestp1].Add(grp[bestp2], rnd);
                grp.RemoveAt(bestp2);
                for (p3 = 0; p3 < grp.Count; p3++)
                {
                    if (p3 != bestp1)
                    {
                        double max = grp[bestp1].getwr2(grp[p3].ids);
                        val[bestp1][p3] = max;
                        val[p3][bestp1] = max;
                    }
                }
            }
        }
    }
}
