/*
 * Arranges the markers of one group on a single axis so that the value Getd2Interpolation gives
 * for each pair's position difference matches the pair's stored value in Form1.truer2, scored by
 * summed squared error. A group grows through the two Add overloads: small groups only collect
 * markers until locithreshold, while larger ones first place newcomers by grid search on SS and
 * then call Arrange. Arrange clusters the markers, seeds a one-axis layout of the clusters from
 * pcoa, and refines it with 100 parallel annealing chains that share the best layout under a lock,
 * then writes positions back into ids and sorts it. ArrangeNewTon fits positions by damped Newton
 * steps built on Hessian, pcoa2 lays markers out directly by PCoA, and getwr2 scores how strongly
 * two marker lists are linked through truer2's f1 and f2. Most methods read Form1's static tables
 * and reorder or replace the ids list in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

using MathNet.Numerics.LinearAlgebra;

namespace LDSymbolic
{
    public partial class Form1 : Form
    {
        public partial class group
        {
            /// <summary>
            /// Scores a layout as the sum, over every unordered pair of markers in bpos, of the
            /// squared gap between the pair's Form1.truer2 value and what Getd2Interpolation gives
            /// for their position difference. Each pair is counted once because i2 starts past i1,
            /// so a list of zero or one marker scores 0, and the cost grows with the square of the
            /// list length.
            /// </summary>
            private double GetWholeSS(List<_idpos> bpos)
            {
                int n = bpos.Count;
                double ss = 0;
                for (int i1=0;i1<n;i1++)
                {
                    for (int i2=i1+1;i2<n;i2++)
                    {
                        double truevalue = Form1.truer2[bpos[i1].id, bpos[i2].id].val;
                        double predict = Getd2Interpolation(bpos[i1].pos - bpos[i2].pos);
                        ss += (truevalue - predict) * (truevalue - predict);
                    }
                }
                return ss;
            }

            /// <summary>
            /// Linear scan of every cluster in which the first cluster holding id wins, so the
            /// answer is meaningful only while each id sits in one cluster, as Arrange's clustering
            /// keeps it. Each call can cost the total number of clustered ids.
            /// </summary>
            private int getid(List<List<int>> grps, int id)
            {
                // return -1 if cannot find
                for (int i=0;i<grps.Count;i++)
                {
                    if (grps[i].Contains(id))
                        return i;
                }
                return -1;
            }

            /// <summary>
            /// Writes one equation of the form pos[a] - pos[b] = dist into row cu of A and B, then
            /// moves cu on to the next row. An index of 0 or below adds no coefficient, so position
            /// 0 never takes part in an equation. Calls must not outnumber the rows of A and B.
            /// </summary>
            public void AddExpr(int a, int b, double dist)
            {
                // Add Interpolation Parameters
                if (a > 0)  A[cu, a] = 1;
                if (b > 0)  A[cu, b] = -1;
                B[cu++, 0] = dist;
            }
            
            /// <summary>
            /// Packs three indices into one number in base n2: the smallest is the top digit, the
            /// middle one the next, and the largest the last. Every ordering of the same three
            /// distinct indices therefore maps to one key. Example with n2 = 10: (5, 2, 7) gives a
            /// = 7, b = 2, c = 5 and key 2*100 + 5*10 + 7 = 257, and (7, 5, 2) and (2, 7, 5) give
            /// the same.
            /// </summary>
            long LongIdx(int i1,int i2,int i3,int n2)
            {
                //using commutation property to reduce the calculations
                int a = Math.Max(Math.Max(i1, i2), i3);
                int b = Math.Min(Math.Min(i1, i2), i3);
                // c ends as the middle index: each test spots two arguments that are the extremes
                // and takes the remaining one.
                int c = 0;
                if (i1 == a || i1 == b)
                    if (i2 == a || i2 == b) c = i3;
                if (i3 == a || i3 == b)
                    if (i2 == a || i2 == b) c = i1;
                if (i1 == a || i1 == b)
                    if (i3 == a || i3 == b) c = i2;
                
                return b * n2 * n2 + c * n2 + a;
            }

            /// <summary>
            /// Groups the markers into clusters by strong pairwise values. It then drops clusters
            /// with fewer than 30 markers, lays the clusters out on one axis with PCoA, and refines
            /// that layout by annealing. The best layout found ends up in bpos and is applied to
            /// the markers.
            /// </summary>
            public void Arrange(Random rnd)
            {

                // Initialize First Assignment
                int n = ids.Count;
                // Only pairs whose value exceeds thr seed or grow clusters. Markers in no such
                // pair stay in notsort and are left out of the clustering.
                double thr = 0.25;
                List<List<int>> clus = new List<List<int>>();
                
                // notsort holds the marker ids not yet placed in any cluster.
                List<int> notsort = ids.Select(o => o.id).ToList();

                List<_r2sort> vals = new List<_r2sort>();
                for (int i=0;i <n;i++)
                {
                    int l1 = ids[i].id;
                    for (int j=i+1;j<n;j++)
                    {
                        int l2 = ids[j].id;
                        if (Form1.truer2[l1, l2].val>thr)
                        {
                            _r2sort re = new _r2sort();
                            re.l1 = l1;
                            re.l2 = l2;
                            re.val = Form1.truer2[l1, l2].val;
                            vals.Add(re);
                        }
                    }
                }
                // initialize clus
                vals = vals.OrderBy(o => -o.val).ToList();
                // Pairs are taken strongest first, so each marker joins the cluster of its
                // strongest partner that was already placed. Two unplaced markers open a new
                // cluster, and one unplaced marker joins its partner's cluster. Two placed markers
                // in different clusters are merged only while one of those clusters has fewer than
                // 30 members, so two clusters that both reach 30 stay apart.
                foreach(_r2sort re in vals)
                {
                    int l1 = re.l1, l2 = re.l2;
                    if (notsort.Contains(l1) && notsort.Contains(l2))
                    {
                        notsort.Remove(l1);
                        notsort.Remove(l2);
                        clus.Add(new List<int>() { l1, l2 });
                    }
                    else if(notsort.Contains(l1) && !notsort.Contains(l2))
                    {
                        notsort.Remove(l1);
                        // l2 already left notsort, which happens only when it is put into a
                        // cluster, so getid finds it here.
                        clus[getid(clus, l2)].Add(l1);
                    }
                    else if (!notsort.Contains(l1)&& notsort.Contains(l2) )
                    {
                        notsort.Remove(l2);
                        clus[getid(clus, l1)].Add(l2);
                    }
                    else
                    {
                        int id1 = getid(clus, l1);
                        int id2 = getid(clus, l2);
                        if (id1!=id2)
                        {
                            if (clus[id1].Count < 30 || clus[id2].Count < 30)
                            {
                                // The second cluster is folded into the first and then removed
                                // from the list.
                                clus[id1].AddRange(clus[id2]);
                                clus.RemoveAt(id2);
                            }
                        }
                    }
                }

                // Clusters are ordered by their first member and then walked from the end, so
                // RemoveAt does not shift the ones still to visit. Each cluster is sorted, its
                // lowest and highest id are written to sb, and clusters under 30 members are
                // dropped.
                clus = clus.OrderBy(o =>o[0]).ToList();
                StringBuilder sb = new StringBuilder();
                for (int i=clus.Count-1;i>=0;i--)
                {
                    clus[i].Sort();
                    int min = clus[i][0];
                    int max = clus[i][(clus[i].Count-1)];
                    sb.Append(min + "\t" + max + "\r\n");
                    if (clus[i].Count<30)
                    {
                        clus.RemoveAt(i);
                    }
                }

                // MCMC subgroup
                int n2 = clus.Count;
                // With fewer than two clusters there is no layout to find.
                if (n2 < 2) return;
                // npair counts cluster pairs and scales the acceptance test, and batch is the
                // number of moves tried at each temperature.
                int npair = n2 * (n2 - 1) / 2;
                int batch = 100 * n2;
                
                // Temperature falls geometrically from t0 by td per batch. Since 0.001 * 0.98^k
                // drops below tf after about 342 steps, each chain tries about 342 * 100 * n2
                // moves, which is about 171,000 for n2 = 5.
                double t0 = 0.001;
                double tf = 0.000001;
                double td = 0.98;

                // bss and bpos are the best total error and layout over all chains, and the
                // parallel chains below share them.
                double bss = 1e300;
                double[] bpos = null;

                double opt1 = clus.Sum(o => o.Count)/clus.Count;

                // Calculate_gr2 and pcoa
                double[,] gr2 = new double[n2, n2];
                double[,] distan = new double[n2, n2];

                double maxdist = 0;
                for (int i = 0;i < n2;i++)
                {
                    for (int j = i + 1; j < n2; j++)
                    {
                        //init gr2
                        double g1 = 0, g2 = 0;
                        // gr2 for two clusters is a pooled ratio: f1 and f2 are summed over every
                        // marker pair across the two clusters before dividing, rather than
                        // averaging per-pair ratios.
                        foreach (int i1 in clus[i])
                        {
                            foreach(int i2 in clus[j])
                            {
                                g1 += Form1.truer2[i1, i2].f1;
                                g2 += Form1.truer2[i1, i2].f2;
                            }
                        }
                        gr2[j, i] = gr2[i, j] = g1 / g2;
                        if (gr2[i, j] > maxdist) maxdist = gr2[i, j];
                    }
                }

                // get distance matrices
                maxdist += 0.001;
                // Distances reverse the pooled values as maxdist - gr2. The most strongly linked
                // pair gets 0.001 rather than 0, every off-diagonal entry is positive, and the
                // diagonal stays 0.
                for (int i=0;i<n2;i++)
                {
                    for (int j=i+1;j<n2;j++)
                    {
                        distan[j, i] = distan[i, j] = maxdist - gr2[i, j];
                    }
                }
                // The first coordinate that pcoa returns for these distances gives each cluster a
                // starting place on one axis.
                double[,] tr = pcoa(distan, 1);
                double[] vals2 = new double[n2];
                for (int i = 0;i < n2;i++)
                {
                    vals2[i] = tr[i, 0];
                }
                double xmax = vals2.Max(), xmin = vals2.Min();
                // Starting places are rescaled so the lowest cluster sits at 0 and the highest at
                // 100.
                for (int i = 0;i < n2;i++)
                {
                    vals2[i] = (vals2[i] - xmin) / (xmax - xmin) * 100;
                }

                double[,] minputs = new double[n2 * (n2 - 1) / 2, 2];
                double[] distant = new double[n2];
                // distant[i] is the mean of Form1.truepos over the markers of cluster i.
                for (int i = 0; i < n2; i++)
                {
                    double p1 = 0;
                    foreach(int i1 in clus[i])
                    {
                        p1 += Form1.truepos[i1];
                    }
                    distant[i] = p1 / clus[i].Count;
                }
                
                //printdata
                StringBuilder sb2 = new StringBuilder();
                int row = 0;
                // For each cluster pair, the gap between mean positions and its gr2 value are
                // written as a tab-separated line to sb2.
                for (int i = 0; i < n2; i++)
                {
                    for(int j = i + 1; j < n2; j++)
                    {
                        minputs[row, 0] = Math.Abs(distant[i] - distant[j]);
                        minputs[row, 1] = gr2[i, j];
                        sb2.Append(minputs[row, 0] + "\t" + minputs[row, 1] + "\r\n");
                    }
                }
                // MCMC sampling for optimization
                Parallel.For(0, 100, new ParallelOptions { MaxDegreeOfParallelism = 6 },
                 m =>
                 {
                     // Each of the 100 chains (at most 6 at once) has its own Random, position
                     // array and error tables, so only bss and bpos are shared. All chains start
                     // from the same PCoA layout and differ only by their random moves.
                     Random rand = new Random();
                     // snapshot of global variabes
                     double s1 = 0, s2 = 0;
                     double[] pos = new double[n2];

                     Array.Copy(vals2, pos, n2);

                     // ss[j,k] holds the accepted squared error of pair j,k and s1 their sum. errs
                     // holds the errors of a proposed move and is copied into ss only when the
                     // move is accepted.
                     double[,] ss = new double[n2, n2];
                     double[,] errs = new double[n2, n2];

                     //initialize
                     for (int j = 0; j < n2; j++)
                     {
                         for (int k = j + 1; k < n2; k++)
                         {
                             double v1 = gr2[j, k];
                             double v2 = Getd2Interpolation(pos[j] - pos[k]);
                             ss[k, j] = ss[j, k] = (v1 - v2) * (v1 - v2);
                             s1 += ss[j, k];
                         }
                     }
                     double t = t0;
                     while (t > tf)
                     {
                         for (int i2 = 0; i2 < batch; i2++)
                         {

                             int nocan1 = -1, nocan2 = -1;
                             double np1 = -1, np2 = -1;
                             double f1 = rand.NextDouble();
                             // f1 picks the move: below 0.3 two clusters are placed at random,
                             // below 0.6 two clusters swap places, and otherwise one cluster
                             // shifts a little. Two-cluster moves need two clusters besides the
                             // anchor.
                             if (f1 < 0.6 && n2 > 2)
                             {
                                 // Cluster 0 is never moved, so it anchors the layout. nocan1 is
                                 // drawn from 1..n2-1 and nocan2 from the same range without
                                 // nocan1. With n2 = 4 and nocan1 = 2, Next(2)+1 gives 1 or 2, and
                                 // 2 is bumped to 3.
                                 nocan1 = rand.Next(n2 - 1) + 1;
                                 nocan2 = rand.Next(n2 - 2) + 1;
                                 if (nocan2 >= nocan1) nocan2++;
                                 if (f1 < 0.3)
                                 {
                                     // A random placement draws both new positions uniformly from
                                     // 0 up to n2.
                                     np1 = rand.NextDouble() * n2;
                                     np2 = rand.NextDouble() * n2;
                                 }
                                 else
                                 {
                                     np1 = pos[nocan2];
                                     np2 = pos[nocan1];
                                 }
                                 // The proposed total is built incrementally. Starting from s1,
                                 // each pair touching a moved cluster swaps its old error in ss
                                 // for its new one in errs, so a move costs O(n2) rather than a
                                 // pass over all npair pairs.
                                 s2 = s1;

                                 double v1 = 0, v2 = 0;
                                 for (int j = 0; j < n2; j++)
                                 {
                                     if (j != nocan1 && j != nocan2)
                                     {
                                         v1 = gr2[j, nocan1];
                                         v2 = Getd2Interpolation(pos[j] - np1);
                                         errs[nocan1, j] = errs[j, nocan1] = (v1 - v2) * (v1 - v2);

                                         v1 = gr2[j, nocan2];
                                         v2 = Getd2Interpolation(pos[j] - np2);
                                         errs[nocan2, j] = errs[j, nocan2] = (v1 - v2) * (v1 - v2);
                                         s2 += errs[j, nocan1] + errs[j, nocan2] - ss[j, nocan1] - ss[j, nocan2];
                                     }
                                 }
                                 // The pair formed by the two moved clusters is handled once here,
                                 // because the loop above skips it.
                                 v1 = gr2[nocan1, nocan2];
                                 v2 = Getd2Interpolation(np2 - np1);
                                 errs[nocan2, nocan1] = errs[nocan1, nocan2] = (v1 - v2) * (v1 - v2);
                                 s2 += errs[nocan1, nocan2] - ss[nocan1, nocan2];
                             }
                             else
                             {
                                 nocan1 = rand.Next(n2 - 1) + 1;
                                 // A shift moves one cluster by a uniform amount between -0.5 and
                                 // 0.5.
                                 np1 = pos[nocan1] + rand.NextDouble() - 0.5;

                                 s2 = s1;
                                 double v1 = 0, v2 = 0;
                                 for (int j = 0; j < n2; j++)
                                 {
                                     if (j != nocan1)
                                     {
                                         v1 = gr2[j, nocan1];
                                         v2 = Getd2Interpolation(pos[j] - np1);
                                         errs[nocan1, j] = errs[j, nocan1] = (v1 - v2) * (v1 - v2);
                                         s2 += errs[j, nocan1] - ss[j, nocan1];
                                     }
                                 }
                             }
                             // o is the drop in error. A move with o of 0 or more is always taken,
                             // and a worse move is taken with probability exp(o / (npair * t)), so
                             // the change is judged per pair. Example: npair = 10, t = 0.001 and o
                             // = -0.005 give exp(-0.5), about 0.61.
                             double o = s1 - s2;
                             if (o > 0 || rand.NextDouble() < Math.Exp(o / (npair * t)))
                             {
                                 // On acceptance the moved positions and their pair errors are
                                 // copied from errs into ss, so later moves start from the
                                 // accepted state.
                                 pos[nocan1] = np1;
                                 if (nocan2 >= 0)
                                 {
                                     pos[nocan2] = np2;
                                     for (int j = 0; j < n2; j++)
                                     {
                                         if (j != nocan1 && j != nocan2)
                                         {
                                             ss[nocan1, j] = ss[j, nocan1] = errs[j, nocan1];
                                             ss[nocan2, j] = ss[j, nocan2] = errs[j, nocan2];
                                         }
                                     }
                                     ss[nocan2, nocan1] = ss[nocan1, nocan2] = errs[nocan1, nocan2];
                                 }
                                 else
                                 {
                                     for (int j = 0; j < n2; j++)
                                     {
                                         if (j != nocan1)
                                         {
                                             ss[nocan1, j] = ss[j, nocan1] = errs[j, nocan1];
                                         }
                                     }
                                 }
                                 // The outer test skips the lock for moves that do not beat the
                                 // best. The second test, under the lock, stops a chain from
                                 // overwriting a better layout that another chain stored
                                 // meanwhile. bpos gets a copy because pos keeps changing.
                                 s1 = s2;
                                 if (s2 < bss)
                                 {
                                     lock (this)
                                     {
                                         if (s2 < bss)
                                         {
                                             bss = s2;
                                             bpos = pos.ToArray();
                                         }
                                     }
                                 }
                             }
                         }
                         // Temperature drops once per batch of moves.
                         t *= td;
                     }
                 });
                // ss2 recomputes the error of the best layout from scratch over every cluster
                // pair.
                double ss2 = 0;
                for (int j = 0; j < n2; j++)
                {
                    for (int k = j + 1; k < n2; k++)
                    {
                        double v1 = gr2[j, k];
                        double v2 = Getd2Interpolation(bpos[j] - bpos[k]);
                        ss2 += (v1 - v2) * (v1 - v2);
                    }
                }
                // Each marker of a cluster takes its cluster's best position; the others keep
                // theirs. ids is then sorted by position.
                foreach (_idpos p in ids) { int k = getid(clus, p.id); if (k >= 0) p.pos = bpos[k]; }
                ids = ids.OrderBy(o => o.pos).ToList();
            }

            /// <summary>
            /// Estimates the gradient G and the second derivatives H of SS at pos by forward
            /// differences with step h, and returns SS at the unmoved pos. Each entry shifts pos in
            /// place and then undoes the shift, so pos must not be used elsewhere while this runs.
            /// H[i,j] works out to (SS(x+h e_i+h e_j) - SS(x+h e_j) - SS(x+h e_i) + SS(x)) / h^2;
            /// it is filled for j &gt;= i and mirrored, for 1 + n + n(n+1) calls to SS in all.
            /// </summary>
            private double Hessian(double[] pos, double[,] H, double[,] G)
            {
                double h = 0.000001;
                double ss = SS(pos);
                int siz = pos.Length;
                
                for (int i=0;i<siz;i++)
                {
                    pos[i] = pos[i] + h;
                    double g = (SS(pos) - ss) / h;
                    G[i, 0] =g;
                    pos[i] = pos[i] - h;
                    for (int j=i;j<siz;j++)
                    {
                        pos[j] = pos[j] + h;
                        double ff1 = SS(pos);
                        pos[i] = pos[i] + h;
                        double ff2 = SS(pos);
                        pos[i] = pos[i] - h;
                        pos[j] = pos[j] - h;
                        H[j, i] = H[i, j] = (((ff2 - ff1) / h) - g) / h;
                    }
                }
                return ss;
            }

            /// <summary>
            /// Fits positions by damped Newton steps on SS. Each pass gets the gradient and second
            /// derivatives from Hessian, forms the step as the inverse of H times G, and moves each
            /// offset by a damped share of it. The loop ends when the summed absolute size of the
            /// full step falls below threshold, or after 1,000,000 passes. Groups under
            /// locithreshold are left as they are.
            /// </summary>
            public void ArrangeNewTon(Random rnd)
            {
                if (ids.Count < locithreshold)
                    return;
                int n = ids.Count;
                double[] pos = new double[n - 1];
                // pos[i] is the offset of ids[i+1] from ids[0], the origin (as in SS). pos[0]
                // starts at 0.
                for (int i = 1; i < pos.Length; i++)
                    pos[i] = rnd.NextDouble() * n;
                double threshold = 0.000001;
                StringBuilder sb = new StringBuilder();
                double[,] mH, mG;
                mH = new double[ids.Count - 1, ids.Count - 1];
                mG = new double[ids.Count - 1, 1];

                for (int mm = 0; mm < 1000000; mm++)
                {
                    // sb collects the SS value of each pass.
                    double r2 = Hessian(pos, mH, mG);
                    sb.AppendLine(r2.ToString());
                    var m = Matrix<double>.Build;
                    var H = m.DenseOfArray(mH);
                    var D = m.DenseOfArray(mG);
                    // H is reused to hold the Newton step as a one-column matrix.
                    H = H.Inverse() * D;
                    double tests = 0;
                    for (int i = 0; i < pos.Length; i++)
                    {
                        tests += Math.Abs(H[i, 0]);
                        // Only 1% of the Newton step is taken, to damp it.
                        pos[i] -= (H[i, 0] * 0.01);
                    }
                    // The test uses the full, undamped step, so the moves actually made are 100
                    // times smaller than the size checked.
                    if (tests < threshold)
                    {
                        break;
                    }
                }
                // The optimised offsets are written back, members are sorted by position and
                // rebased so the leftmost sits at 0.
                ids[0].pos = 0;
                for (int i = 1; i < ids.Count; i++) { ids[i].pos = pos[i - 1]; }
                ids = ids.OrderBy(o => o.pos).ToList();
                for (int i = 1; i < ids.Count; i++) { ids[i].pos -= ids[0].pos; }
                ids[0].pos = 0;
            }
            
            /// <summary>
            /// Adds one marker. Below locithreshold, newcomers are only appended at position 0, and
            /// the call that reaches the threshold scatters every marker uniformly over 0..n and
            /// runs Arrange. A group that is already large places the newcomer by grid search on SS
            /// and then runs Arrange.
            /// </summary>
            public void Add(int id2, Random rnd)
            {
                if (Form1.truechrom[ids[0].id] != Form1.truechrom[id2])
                {
                    id2 = id2;
                }
                // Used for Add a single marker 
                if (ids.Count < locithreshold)
                {
                    ids.Add(new _idpos(id2, 0));
                    if (ids.Count >= locithreshold)
                    {
                        int n = ids.Count;
                        foreach (_idpos p in ids)
                        {
                            p.pos = n * rnd.NextDouble();
                        }
                        Arrange(rnd);
                    }
                }
                else
                {
                    // n is the count before the append, so ids[n] is the new marker.
                    int n = ids.Count;
                    
                    ids.Add(new _idpos(id2, 0));

                    double m1 = ids.Max(o=>o.pos);
                    double m2 = ids.Min(o => o.pos);

                    // The search runs from one below the lower of 0 and the lowest position to one
                    // above the higher of 0 and the highest. Example: positions over 0..20 give m2
                    // = -1 and m1 = 21, tried in 101 steps of 0.22.
                    m1 = Math.Max(0, m1) + 1;
                    m2 = Math.Min(0, m2) - 1;
                    double m3 = 1e300;
                    double o = 0;
                    for (int i=0;i<=100;i++)
                    {
                        ids[n].pos = m2 + (m1 - m2) * i / 100;
                        double s2 = SS(ids);
                        // The strict < keeps the first of equally good positions.
                        if (s2  <m3)
                        {
                            o = ids[n].pos;
                            m3 = s2;
                        }
                    }
                    ids[n].pos = o;

                    Arrange(rnd);
                }
            }
            
            /// <summary>
            /// Merges g2's markers into this group. Two small groups are simply concatenated.
            /// Otherwise, a larger g2 absorbs this group through the call with roles swapped. A
            /// small g2 is placed as a rigid, evenly spaced run by grid search. Two large groups
            /// are joined end to end in the orientation whose ends are most strongly linked.
            /// </summary>
            public void Add(group g2,Random rnd)
            {
                if (Form1.truechrom[ids[0].id] != Form1.truechrom[g2.ids[0].id])
                {
                    g2 = g2;
                }
                if (g2.ids.Count < locithreshold && this.ids.Count < locithreshold)
                {
                    this.ids.AddRange(g2.ids);
                    // As in the single-marker Add, a merged group that reaches locithreshold is
                    // scattered and arranged.
                    if (ids.Count >= locithreshold)
                    {
                        int n = ids.Count;
                        foreach (_idpos p in ids)
                        {
                            p.pos = n * rnd.NextDouble();
                        }
                        Arrange(rnd);
                    }
                }
                else
                {
                    if (g2.ids.Count > this.ids.Count)
                    {
                        g2.Add(this,rnd);
                        // this.ids becomes the same list object as g2.ids, so later changes
                        // through either group show in both.
                        this.ids = g2.ids;
                        return;
                    }
                    if (g2.ids.Count < locithreshold)
                    {
                        int g1 = ids.Count, g22 = g2.ids.Count;
                        double[] pos = new double[g1 + g22];
                        
                        double mmax = ids.Max(o => o.pos);
                        double mmin = ids.Min(o => o.pos);
                        // interval is the mean spacing of this group, and the search range extends
                        // past 0 and the current extremes by twice the run's length at that
                        // spacing. Example: 11 markers over 0..50 give interval 5, and a run of 3
                        // gives a range of -30 to 80.
                        double interval = (mmax - mmin) / (g1 - 1);
                        mmax = Math.Max(0, mmax) + (g22 * interval) * 2;
                        mmin = Math.Min(0, mmin) - (g22 * interval) * 2;

                        ids.AddRange(g2.ids);//Test whether if g2 in g1 or not

                        double m3 = 1;
                        double m4 = 1e300;
                        double m5 = 1;
                        // For each of 101 start positions, the run is laid out from g2's first
                        // marker forward (+interval) and then backward (-interval), and the best
                        // start and direction by SS are kept. A backward run replaces a forward
                        // one only if strictly better.
                        for (int i = 0; i <= 100; i++)
                        {
                            ids[g1].pos = mmin + (mmax - mmin) * i / 100;
                            for(int j = 1; j < g22; j++)
                            {
                                ids[g1 + j].pos = ids[g1 + j - 1].pos + interval;
                            }
                            double s2 = SS(ids);

                            for(int j = 1; j < g22; j++)
                            {
                                ids[g1 + j].pos = ids[g1 + j - 1].pos - interval;
                            }
                            double s3 = SS(ids);
                            if (s2 < m4)
                            {
                                m3 = ids[g1].pos;
                                m4 = s2;
                                m5 = 1;
                            }
                            if (s3 < m4)
                            {
                                m3 = ids[g1].pos;
                                m4 = s3;
                                m5 = -1;
                            }
                        }
                        // The chosen start and direction are laid out again, because the loop left
                        // its last trial in place.
                        ids[g1].pos = m3;
                        for (int j = 1; j < g22; j++)
                        {
                            ids[g1 + j].pos = ids[g1 + j - 1].pos + m5 * interval;
                        }

                        Arrange(rnd);
                        return;
                    }
                    
                    // test order which is better
                    int ntotal1 = this.ids.Count, ntotal2 = g2.ids.Count ;
                    // Linkage of the group ends is measured on at most 10 markers from each end of
                    // each list, each as a pooled f1/f2 ratio. g11 pairs this head with g2's head,
                    // g22_ this head with g2's tail, g33 this tail with g2's head, and g44_ this
                    // tail with g2's tail.
                    int b1 = Math.Min(10,ntotal1);
                    int b2 = Math.Min(10, ntotal2);

                    double g44 = 0,g45=0, r4 = 0, r5 = 0, r6=0,r7=0,g46=0,g47=0;
                    
                    for (int i=0;i< b1;i++)
                    {
                        for (int j=0;j<b2;j++)
                        {
                            g44  +=Form1.truer2[this.ids[i].id, g2.ids[j].id].f1;
                            g45 +=Form1.truer2[this.ids[i].id, g2.ids[j].id].f2;

                            r4 += Form1.truer2[this.ids[i].id, g2.ids[ntotal2-1-j].id].f1;
                            r5 += Form1.truer2[this.ids[i].id, g2.ids[ntotal2-1-j].id].f2;

                            r6 += Form1.truer2[this.ids[ntotal1-1-i].id, g2.ids[j].id].f1;
                            r7 += Form1.truer2[this.ids[ntotal1-1-i].id, g2.ids[j].id].f2;

                            g46 += Form1.truer2[this.ids[ntotal1 - 1 - i].id, g2.ids[ntotal2 - 1 - j].id].f1;
                            g47 += Form1.truer2[this.ids[ntotal1 - 1 - i].id, g2.ids[ntotal2 - 1 - j].id].f2;
                        }
                    }
                    double g11 = g44 / g45, g22_ = r4 / r5, g33 = r6 / r7, g44_ = g46 / g47;
                    double maxvalue = Math.Max(Math.Max(g11, g22_), Math.Max(g33, g44_));
                    // Heads linked: g2 is reversed and its positions reflected as last - pos, so
                    // its old head becomes its right end. This group is then shifted to start just
                    // past it, leaving the two heads adjacent.
                    if (g11 == maxvalue)
                    {
                        var pp = g2.ids.ToList();
                        pp.Reverse();
                        double last = pp[0].pos;
                        for (int i=0;i<pp.Count;i++)
                        {
                            pp[i].pos = last - pp[i].pos;
                        }
                        double x1 = pp[pp.Count - 1].pos;
                        double y1 = this.ids[this.ids.Count - 1].pos;
                        // dist is an average spacing taken from both groups' last positions, which
                        // equal their spans when each starts at 0, and the gap between the groups
                        // is four such spacings. Example: this group has 20 markers ending at 38
                        // and the reversed g2 has 12 ending at 22, so dist = 60 / 30 = 2 and this
                        // group is moved up by 22 + 8 = 30.
                        double dist = (x1 + y1) / (ntotal1 + ntotal2 - 2);
                        double targetdist = x1 + dist * 4;

                        for (int i=0;i< this.ids.Count;i++)
                        {
                            this.ids[i].pos += targetdist;
                        }
                        pp.AddRange(this.ids);
                        this.ids = pp;
                    }
                    // This head with g2's tail: g2 keeps its order and this group follows it.
                    if(g22_==maxvalue)
                    {
                        var pp = g2.ids.ToList();
                        double x1 = pp[pp.Count - 1].pos;
                        double y1 = this.ids[this.ids.Count - 1].pos;
                        double dist = (x1 + y1) / (ntotal1 + ntotal2 - 2);
                        double targetdist = x1 + dist * 4;

                        for (int i = 0; i < this.ids.Count; i++)
                        {
                            this.ids[i].pos += targetdist;
                        }
                        pp.AddRange(this.ids);
                        this.ids = pp;
                    }
                    // This tail with g2's head: g2 is shifted so that it follows this group.
                    if(g33==maxvalue)
                    {
                        var pp = this.ids.ToList();
                        double x1 = pp[pp.Count - 1].pos;
                        double y1 = g2.ids[g2.ids.Count - 1].pos;
                        double dist = (x1 + y1) / (ntotal1 + ntotal2 - 2);
                        double targetdist = x1 + dist * 4;
                        for (int i=0;i<g2.ids.Count;i++)
                        {
                            g2.ids[i].pos += targetdist;
                        }
                        pp.AddRange(g2.ids);
                        this.ids = pp;
                    }
                    // Both tails: g2 is reversed and reflected, shifted past this group's last
                    // position and appended, so the two tails meet.
                    if(g44_==maxvalue)
                    {
                        var pp = g2.ids.ToList();
                        pp.Reverse();
                        double last = pp[0].pos;
                        for (int i = 0; i < pp.Count; i++)
                        {
                            pp[i].pos = last - pp[i].pos;
                        }
                        double y1 = this.ids[this.ids.Count - 1].pos;
                        double x1 = pp[pp.Count - 1].pos;
                        double dist = (x1 + y1) / (ntotal1 + ntotal2 - 2);
                        double targetdist = y1 + dist * 4;

                        for (int i = 0; i < pp.Count; i++)
                        {
                            pp[i].pos += targetdist;
                        }
                        this.ids.AddRange(pp);
                    }

                    Arrange(rnd);
                }
            }

            /// <summary>
            /// Scores a single marker against this group as a one-element list.
            /// </summary>
            public double getwr2(_idpos id1)
            {
                return getwr2(new List<_idpos> { id1 });
            }

            /// <summary>
            /// Slides a window of up to 6 markers along each list and returns the highest pooled
            /// f1/f2 over all window pairs. The sums start afresh for each window of this group.
            /// </summary>
            public double getwr2(List<_idpos> ids2)
            {
                // A window holds 6 markers, or the whole list when it is shorter. Example: 8
                // markers here and 3 in ids2 give 3 windows of 6 against a single window of 3.
                int n2a = Math.Min(this.ids.Count, 6);
                int n2b = Math.Min(ids2.Count, 6);

                double max = 0, f1 = 0, f2 = 0;
                for (int i=0;i<=this.ids.Count - n2a; i++)
                {
                    for (int j=0;j<= ids2.Count - n2b; j++)
                    {
                        // get the mean rfi
                        if (j == 0)
                        {
                            f1 = 0; f2 = 0;
                            for (int i1 = 0; i1 < n2a; i1++)
                            {
                                for (int i2 = 0; i2 < n2b; i2++)
                                {
                                    f1 += Form1.truer2[this.ids[i + i1].id, ids2[j + i2].id].f1;
                                    f2 += Form1.truer2[this.ids[i + i1].id, ids2[j + i2].id].f2;
                                }
                            }
                        }
                        else
                        {
                            for (int j1 = 0; j1 < n2a; j1++)
                            {
                                // The ids2 window moves by one: the new column is added and the
                                // column that leaves is subtracted.
                                f1 += Form1.truer2[this.ids[i + j1].id, ids2[j + n2b - 1].id].f1 -
                                       Form1.truer2[this.ids[i + j1].id, ids2[j - 1].id].f1;
                                f2 += Form1.truer2[this.ids[i + j1].id, ids2[j + n2b - 1].id].f2 -
                                       Form1.truer2[this.ids[i + j1].id, ids2[j - 1].id].f2;
                            }
                        }
                        // max starts at 0, so ratios of 0 or below are never kept. If either list
                        // is empty, f1/f2 is 0/0, which is NaN and fails the test, so the result
                        // is 0.
                        if (f1/f2>max)
                        {
                            max = f1 / f2;
                        }
                    }
                }
                return max;
            }
            /// <summary>
            /// One-dimensional classical PCoA on this group. It double-centres -0.5*d^2, takes the
            /// eigenvector with the largest eigenvalue, rescales it to 0..count and then sorts
            /// ids by position.
            /// </summary>
            public void pcoa2()
            {
                int n_components = 1;
                int n = this.ids.Count;

                double[,] dismat = new double[n, n];
                double[,] z = new double[n, n];
                            

                // maxitem is the largest value over all pairs, the diagonal included. Distances
                // are maxitem minus the pair value, floored at 0.01, with 0 on the diagonal.
                double maxitem = 0;
                for (int i=0;i<n;i++)
                {
                    for (int j=0;j<n;j++)
                    {
                        if (Form1.truer2[ids[i].id,ids[j].id].val>maxitem)
                        {
                            maxitem = Form1.truer2[ids[i].id, ids[j].id].val;
                        }
                    }
                }

                for (var ij = 0; ij < n; ij++)
                {
                    for (var jk = 0; jk < n; jk++)
                    {
                        
                        if (ij == jk)
                            continue;
                        else
                            dismat[ij, jk] = z[ij, jk] = Math.Max(maxitem - Form1.truer2[ids[ij].id, ids[jk].id].val, 0.01);
                    }
                }
                double mind = 100;
                for (int i=0;i<n;i++)
                {
                    for (int j=i+1;j<n;j++)
                    {
                        if (mind > dismat[i, j])
                            mind = dismat[i, j];
                    }
                }
                // z becomes the centring matrix, with every entry -1/n plus 1 on the diagonal, and
                // each distance is replaced by -0.5 times its square.
                for (var h = 0; h < n; h++)
                {
                    for (var hh = 0; hh < n; hh++)
                    {
                        z[h, hh] = -1 / (double)n;
                        dismat[h, hh] = -0.5 * Math.Pow(dismat[h, hh], 2);
                    }
                    z[h, h] += 1;
                }
                var ma = Matrix<double>.Build;
                
                var dismat2 = ma.DenseOfArray(dismat);
                var z2 = ma.DenseOfArray(z);
                var A = z2 * dismat2;
                A = A * z2;
                var EvdValue = A.Evd(Symmetricity.Symmetric);
                var projectedEigvectorsM = EvdValue.EigenVectors;
                var eigvaluesV = EvdValue.EigenValues;
                int M = eigvaluesV.Count;
                int maxvalue_eigv_i = 0;
                // Eigenvalues come back as complex numbers, and the index with the largest real
                // part is chosen.
                for (int k1 = 1; k1 < M; k1++)
                {
                    if (eigvaluesV[k1].Real > eigvaluesV[maxvalue_eigv_i].Real)
                        maxvalue_eigv_i = k1;
                }
                var exval = new double[n];
                var scale = new double[n_components];
                if (n > 0)
                {
                    for (int jka = 0; jka < n_components; jka++)
                    {
                        // The scale is the square root of that eigenvalue's magnitude, signed so
                        // the first marker's coordinate is not negative, which fixes the
                        // eigenvector's otherwise arbitrary sign.
                        scale[jka] = Math.Sqrt(Math.Abs(eigvaluesV[maxvalue_eigv_i].Real)) * (projectedEigvectorsM[0, maxvalue_eigv_i] >= 0 ? 1 : -1);
                    }
                }
                for (int j = 0; j < n; j++)
                {
                    for (int l = 0; l < n_components; l++)
                    {
                        exval[j] = projectedEigvectorsM[j, maxvalue_eigv_i] * scale[l];
                    }
                }
                            
                double maxs = exval.Max(), mins = exval.Min();
                for (int j=0;j<n;j++)
                {
                    // Example: with n = 4 and coordinates -2, 0, 1 and 6, positions become 0, 1,
                    // 1.5 and 4.
                    ids[j].pos = (exval[j] - mins) / (maxs - mins) * n;
                }
                ids = ids.OrderBy(o => o.pos).ToList();
            }
        }
    }
}
