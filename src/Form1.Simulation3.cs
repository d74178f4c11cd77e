/*
 * Runs forward simulations of populations of v-ploid individuals to see how well
 * linkage-disequilibrium estimates recover a known Ne, and starts batches of such runs from
 * toolbar buttons. Simulation3a and Simulation3 each run nrep replicates in parallel. Each
 * replicate builds founder genotypes, breeds CURTIME generations under one of five mating systems
 * into a matrix whose rows are gene copies, and passes a final sample of 400 individuals to
 * Getr2_s3. Getr2_s3 turns that sample into r2 and r2d ratios for ten nested sample sizes and
 * hands each pair to SolveNe, which adds the resulting Ne estimates to the shared R2 accumulators
 * under a lock. After all replicates, GetRMSE turns each accumulator into mean and
 * standard-deviation columns, which go to simulation\<id>.txt or textBox2, and toolStripButton8
 * joins such files into s3.txt.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace LDSymbolic
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Queues Simulation1 runs for i = 2, 4, 6 and 8 crossed with seven (C, L, G) settings, 28
        /// in all, and runs only those whose turn belongs to this process, so several processes can
        /// share the batch.
        /// </summary>
        private void toolStripButton5_Click(object sender, EventArgs e)
        {
            ARGS = new string[] { "s2", textBox1.Text };

            int IGT = 0;
            int ARR = 30000;
            int ID = 0;
            int I2 = 200;

            // A two-digit entry "ab" in textBox1 means this process takes slot a of b; "13" runs
            // the runs whose counter modulo 3 is 1. Any other length keeps ID 0 and the current
            // glodiv, and a non-digit character makes int.Parse throw.
            if (textBox1.Text.Length == 2)
            {
                ID = int.Parse(textBox1.Text[0].ToString());
                glodiv = int.Parse(textBox1.Text[1].ToString());
            }

            for (int i = 2; i <= 8; i += 2)
            {
                for (int j = 0; j < 7; j++)
                {
                    int C = 20;
                    int L = 20;
                    int G = 0;
                    if (j >= 3)
                    {
                        C = 30;
                        L = 15;
                    }
                    // Settings 0-2 keep C = 20 and L = 20 with G 0, 1 and 2; settings 3-6 pair
                    // (30, 15) or (60, 12) with G 3 or 4.
                    switch (j)
                    {
                        case 0:
                            C = 20;
                            L = 20;
                            G = 0;
                            break;
                        case 1:
                            C = 20;
                            L = 20;
                            G = 1;
                            break;
                        case 2:
                            C = 20;
                            L = 20;
                            G = 2;
                            break;
                        case 3:
                            C = 30;
                            L = 15;
                            G = 3;
                            break;
                        case 4:
                            C = 60;
                            L = 12;
                            G = 3;
                            break;
                        case 5:
                            C = 30;
                            L = 15;
                            G = 4;
                            break;
                        case 6:
                            C = 60;
                            L = 12;
                            G = 4;
                            break;
                    }

                    Text = IGT + " / " + 80;
                    // Round-robin split: the test uses the old IGT, so with glodiv 2 and ID 1 the
                    // 2nd, 4th, ... settings run here, and the call receives the incremented IGT.
                    // The thread count divides the cores among glodiv processes; 8 cores and
                    // glodiv 2 give 8*4/2/2 = 8 threads.
                    if (IGT++%glodiv==ID)
                        Simulation1(C, L, i, ARR, 0.1, G, 50, Environment.ProcessorCount * 4 / 2/glodiv,I2, false, 4, 2, IGT);
                }
            }
        }
        /// <summary>
        /// Runs one Simulation1 with every setting read from the toolbar boxes; a box that doesn't
        /// parse throws FormatException before the run starts. The tenth argument is true only when
        /// the event comes from a sender other than toolStripButton12.
        /// </summary>
        private void toolStripButton12_Click(object sender, EventArgs e)
        {
            Simulation1(int.Parse(toolStripTextBox1.Text),
                int.Parse(toolStripTextBox3.Text), 
                int.Parse(toolStripTextBox2.Text), 
                int.Parse(toolStripTextBox4.Text), 
                double.Parse(toolStripTextBox5.Text), 
                toolStripComboBox1.SelectedIndex, 
                int.Parse(toolStripTextBox6.Text), 
                int.Parse(toolStripTextBox7.Text),
                int.Parse(toolStripTextBox8.Text),
                sender != toolStripButton12, 3,
                int.Parse(toolStripTextBox10.Text), -1);
        }

        /// <summary>
        /// Measures linkage disequilibrium in nested samples of g0. Its rows are gene copies, v
        /// consecutive rows per individual, and its columns are loci holding allele indices below
        /// K. Sample level p uses the first (p+1)*interval individuals. For each level it sums,
        /// over locus pairs, the squared gametic and dosage disequilibria and their variance
        /// products, then calls SolveNe with the two ratios so that R2[k, p] gathers the Ne
        /// estimates for locus level k. g0 needs at least ncp*interval*v filled rows.
        /// </summary>
        private void Getr2_s3(int[,] g0, int interval,int v, int ff, int MatingSystem, double Ne,double[,][] R2,int LperC, int K,int C,double rho)
        {
            int L = g0.GetLength(1);
            int nloc = R2.GetLength(0);
            int ncp = R2.GetLength(1);
            int K2 = K * K;
            // gm[i, p] holds per-allele counts at locus i, later frequencies, for the first
            // (p+1)*interval individuals; gs[i, p] holds, per allele, how many ordered pairs of
            // distinct copies within one individual both carry it.
            double[,][] gm = new double[L, ncp][];
            double[,][] gs = new double[L, ncp][];            
            // re[k, p, 0..3] accumulates, for locus level k and sample level p, the numerator and
            // denominator of r2 (0, 1) and of r2d (2, 3).
            double[,,] re = new double[nloc, ncp, 4];
            // isfixed[i, p] marks locus i as carrying one allele on every copy at sample level p.
            bool[,] isfixed = new bool[L, ncp];
            int[] gvcount = new int[ncp];

            // Pair-level work buffers of K*K entries, indexed allele at locus i times K plus
            // allele at locus j, reused for every locus pair.
            double[] m2, s2, lm, ls;
            m2 = new double[K2];
            s2 = new double[K2];
            lm = new double[K2];
            ls = new double[K2];
            

            // Single-locus counts are built cumulatively: level p starts from a copy of level p-1
            // and adds only the individuals from q-interval to q. With interval 40, level 1 copies
            // the counts of individuals 0-39 and adds 40-79.
            int p = 0;
            int q = interval;

            while (p < ncp)
            {
                // Rows n0 to n1-1 are the gene copies of the individuals newly added at this
                // level.
                int n1 = q * v;
                int n0 = (q - interval) * v;
                for(int i = 0;i<L;i++)
                {
                    gm[i, p] = new double[K];
                    gs[i, p] = new double[K];
                    if(p>0)
                    {
                        Array.Copy(gm[i, p - 1], gm[i, p], K);
                        Array.Copy(gs[i, p - 1], gs[i, p], K);
                    }
                    double[] gmi = gm[i, p];
                    double[] gsi = gs[i, p];                    
                    for (int j = n0; j < n1; j++)
                        gmi[g0[j, i]]++;
                    // A count above n1 - 0.1 means one allele sits on all n1 copies; the counts
                    // are still whole numbers at this point.
                    for (int k = 0; k < K; k++)
                        if(gmi[k]>n1-0.1)
                            isfixed[i,p] = true;

                    // Every ordered pair (k, l) of distinct copies within one individual is
                    // checked, so with v = 4 an individual gives 12 checks, and two copies sharing
                    // allele a add 2 to gsi[a].
                    for (int j = q - interval; j < q; j++)
                        for (int k = 0; k < v; k++)
                            for (int l = 0; l < v; l++)
                                if (k!=l)
                                {
                                    int a1, a2;
                                    a1 = g0[j * v + k, i];
                                    a2 = g0[j * v + l, i];
                                    if (a1 == a2) gsi[a1]++;
                                }
                }
                p++;
                q += interval;
            }

            // Counts become frequencies only after the first pass, because each level's raw counts
            // seed the next. Allele counts divide by n1 = q*v copies and pair counts by n1*(v-1)
            // ordered within-individual pairs; q = 40 and v = 4 give 160 and 480.
            int p2 = 0;
            int q2 = interval;
            while (p2 < ncp)
            {
                int n1 = q2 * v;
                int dn = n1 * (v - 1);
                for (int i = 0;i<L;i++)
                    for (int j = 0; j < K; j++)
                    {
                        gm[i, p2][j] /= n1;
                        gs[i, p2][j] /= dn;
                    }
                p2++;
                q2 += interval;
            }


            // Only loci that vary in the largest sample enter, and each unordered pair i < j is
            // handled once. A locus fixed in the largest sample is fixed in every smaller one;
            // loci that vary at the top but not at a lower level are screened per level below.
            for (int i = 0;i<L;i++)
                if(!isfixed[i,ncp-1])
                for(int j =i+1;j<L;j++)
                    if(!isfixed[j,ncp-1])
                    {                        
                            // Two-locus counts are cumulative over levels like the single-locus
                            // ones, so they are cleared once per pair and never between levels.
                            Array.Clear(m2, 0, K2);
                            Array.Clear(s2, 0, K2);

                            int p3 = 0;
                            int q3 = interval;
                                while(p3<ncp)
                                {
                                    // t3 is the first individual added at this level and t1 its
                                    // first copy row.
                                    int t3 = q3 - interval;
                                    int n1 = q3 * v;
                                    int dn = n1 * (v - 1);

                                    int t1 = t3 * v;
                                    
                                    double[] m1i = gm[i, p3];
                                    double[] s1i = gs[i, p3];
                                    double[] m1j = gm[j, p3];
                                    double[] s1j = gs[j, p3];
                                    double r11, r12, r21, r22;

                                 // m2 counts allele combinations carried on the same gene copy; s2
                                 // counts them across two distinct copies of one individual, over
                                 // every ordered pair (l, n) with l != n.
                                 for (int k = t1; k < n1; k++)
                                    m2[g0[k, i] * K + g0[k, j]]++;
                                 for (int k = t3; k < q3; k++)
                                    for (int l = 0; l < v; l++)
                                        for (int n = 0; n < v; n++)
                                            if (l != n)
                                                s2[g0[k*v+l, i] * K + g0[k*v+n, j]]++;

                                  // A pair contributes at a level only if both loci vary in that
                                  // sample; otherwise nothing from it reaches re at that level.
                                  if (!isfixed[i,p3] && !isfixed[j,p3])
                                  {
                                       gvcount[p3]++;
                                       // lm and ls are the joint frequencies of allele pair a on
                                       // one copy and across copies, using the same divisors as gm
                                       // and gs.
                                       for (int k = 0; k < K2; k++)
                                       {
                                              lm[k] = m2[k] / n1;
                                              ls[k] = s2[k] / dn;
                                       }
                                       r11 = 0;
                                       r12 = 0;
                                       r21 = 0;
                                       r22 = 0;
                                       // Sums over every allele pair present at both loci. rr11 is
                                       // the disequilibrium on one copy and rr21 the one between
                                       // copies of an individual. rr12 = rr11 + (v-1)*rr21 is the
                                       // dosage covariance divided by v. r11 sums squared rr11
                                       // against r12, the sum of p_i q_i p_j q_j. r21 sums squared
                                       // rr12 against r22, the product of the two dosage variances
                                       // divided by v, each pq + (v-1)(s - p^2).
                                       for (int k = 0;k<K;k++)
                                        if (m1i[k]!=0)
                                        for (int l = 0;l<K;l++)
                                            if (m1j[l]!=0)
                                            {
                                                int a = k * K + l;
                                                double pia = m1i[k];
                                                double qia = 1 - pia;
                                                double pjb = m1j[l];
                                                double qjb = 1 - pjb;
                                                double pp = pia * pjb;
                                                double rr11 = lm[a] - pp;
                                                double rr21 = ls[a] - pp;
                                                double rr12 = rr11 + (v - 1) * rr21;
                                                r11 += rr11*rr11;
                                                r12 += pia * pjb * qia * qjb;
                                                r21 += rr12*rr12;
                                                r22 += (pia * qia + (v - 1) * (s1i[k] - pia * pia)) * (pjb * qjb + (v - 1) * (s1j[l] - pjb * pjb));
                                            }
                                        // Locus level 1 keeps only pairs whose positions within
                                        // their chromosome (index mod LperC) are both even; with
                                        // LperC 4 that is loci 0, 2, 4, 6, .... Level 2 keeps all
                                        // pairs. A level above 2 gets no pairs, so its ratios are
                                        // 0/0 = NaN and SolveNe skips them.
                                        for (int k = 1; k <= nloc; k++)
                                            if ((k == 1 && i % LperC % 2 == 0 && j % LperC % 2 == 0) || (k == 2))
                                            {
                                                // A NaN sum drops numerator and denominator
                                                // together, so the two stay matched.
                                                if (!double.IsNaN(r11) && !double.IsNaN(r12))
                                                {
                                                    re[k - 1, p3, 0] += r11;
                                                    re[k - 1, p3, 1] += r12;
                                                }
                                                if (!double.IsNaN(r21) && !double.IsNaN(r22))
                                                {
                                                    re[k - 1, p3, 2] += r21;
                                                    re[k - 1, p3, 3] += r22;
                                                }
                                            }
                                   }
                                p3++;
                                q3 += interval;
                                }


                    }

            // Each ratio divides summed numerators by summed denominators over all pairs rather
            // than averaging per-pair values; level p solves with sample size q = (p+1)*interval.
            for(int k = 0;k<nloc;k++)
            {
                p = 0;
                q = interval;
                while(p<ncp)
                {
                    SolveNe(q, v, ff, MatingSystem, re[k, p, 0] / re[k, p, 1], re[k, p, 2] / re[k, p, 3], R2[k, p], Ne,rho);
                    p++;
                    q += interval;
                }
            }
            
        }


        /// <summary>
        /// Reads re as four (sum, sum of squares, count) triples in SolveNe's order: Ne and 1/Ne
        /// for r2, then Ne and 1/Ne for r2d. It appends each as mean and standard deviation with
        /// ten decimals, tab-separated. It overwrites re with those results, so each array can be
        /// reported once. For example, sum 10, squares 60 and count 2 give mean 5 and sd sqrt(30 -
        /// 25) = 2.236, and a count of 0 gives NaN.
        /// </summary>
        private void GetRMSE(double[] re,StringBuilder sb,double Ne)
        {
            for (int i = 0; i < 4; i++)
            {
                re[i * 3] /= re[i * 3 + 2];
                re[i * 3 + 1] /= re[i * 3 + 2];
                re[i * 3 + 1] = Math.Sqrt(re[i * 3 + 1] - re[i * 3] * re[i * 3]);
                sb.Append(re[i * 3].ToString("F10") + "\t" + re[i * 3 + 1].ToString("F10") + "\t");                
            }            
        }

        /// <summary>
        /// Estimates Ne from the r2 (type 0) and r2d (type 1) of a sample of q individuals, by
        /// bisection on log Ne of their expectation: a share rho of the locus pairs lie on one
        /// chromosome, whose copies come from the same half-sets (c = 1/2), and the rest are free
        /// (c = 1 - 1/v). A value at or below that of the sample alone gives an infinite Ne. acc
        /// gets (sum, sum of squares, count) of Ne and of 1/Ne for each type; an infinite Ne adds
        /// 0 to 1/Ne and nothing to Ne. A NaN value, from a level with no polymorphic pair, adds
        /// nothing.
        /// </summary>
        private void SolveNe(int q, int v, int ff, int MatingSystem, double r2, double r2d, double[] acc, double Ne, double rho)
        {
            // Tab2 is built once from q and v and passed to every expectation for both types.
            double[,] Tab2 = GetTab2(q, v);
            double[] obs = { r2, r2d };
            for (int type = 0; type < 2; type++)
            {
                if (double.IsNaN(obs[type])) { continue; }
                double est = double.PositiveInfinity;
                if (obs[type] > Getd2(Tab2, VecOne, type))
                {
                    // Bisection runs on ln Ne between ln 2 and ln 1e9, a span of about 20.0, and
                    // 40 halvings shrink it below 2e-11. The bounds never widen, so an observation
                    // above the expectation at Ne 2 ends near 2, and one below the expectation at
                    // 1e9 ends near 1e9.
                    double lo = Math.Log(2), hi = Math.Log(1E9);
                    for (int i = 0; i < 40; i++)
                    {
                        double mid = (lo + hi) / 2, ne = Math.Exp(mid);
                        double expect = rho * Getd2Exact(Tab2, MatingSystem, ne, v, ff, 0.5, null, type)
                            + (1 - rho) * Getd2Exact(Tab2, MatingSystem, ne, v, ff, 1.0 - 1.0 / v, null, type);
                        // The search treats the expectation as falling with Ne: an expectation
                        // above the observation raises the lower bound.
                        if (expect > obs[type]) { lo = mid; } else { hi = mid; }
                    }
                    est = Math.Exp((lo + hi) / 2);
                }
                // acc is shared by every replicate thread, so updates lock on the array itself.
                lock (acc)
                {
                    if (!double.IsInfinity(est)) { acc[type * 6] += est; acc[type * 6 + 1] += est * est; acc[type * 6 + 2]++; }
                    acc[type * 6 + 3] += 1 / est; acc[type * 6 + 4] += 1 / (est * est); acc[type * 6 + 5]++;
                }
            }
        }

        /// <summary>
        /// Draws an allele index with chance freq[k] by walking the cumulative frequencies. With
        /// freq {0.2, 0.5, 0.3} and draw 0.6, 0.4 is left after the first entry, which is below
        /// 0.5, so 1 is returned. If rounding leaves the draw above the last remainder, the last
        /// index is returned; an empty freq returns 0.
        /// </summary>
        public int GetRandomAllele(Random rnd, double[] freq)
        {
            double myrnd = rnd.NextDouble();
            int xxx = 0;
            for (int k = 0; k < freq.Length; k++)
            {
                if (myrnd < freq[k])
                    return k;
                xxx = k;
                myrnd = myrnd - freq[k];
            }
            return xxx;
        }

        // normal distribution
        public static double GetRandNorm(Random rnd)
        {
            double rt = Math.Sqrt(-2.0 * Math.Log(rnd.NextDouble()));
            double a = Math.PI * 2.0 * rnd.NextDouble();
            return rt * Math.Cos(a);
        }

        /// <summary>
        /// Draws from a gamma distribution with shape alpha and scale beta by squeezed rejection on
        /// a cubed normal: d = alpha - 1/3, c = 1/(3*sqrt d), and a normal x gives the candidate
        /// d*(1 + c*x)^3. Shapes below 1 draw with shape 1 + alpha and multiply by U^(1/alpha). For
        /// alpha 1, d = 0.667 and c = 0.408.
        /// </summary>
        public static double GetRandGam(Random rnd, double alpha, double beta = 1)
        {
            if (alpha < 1)
                return GetRandGam(rnd, 1 + alpha, beta) * Math.Pow(rnd.NextDouble(), 1.0 / alpha);

            double d = alpha - 1.0 / 3.0;
            double c = 1.0 / 3.0 / Math.Sqrt(d);
            for (; ; )
            {
                double x, v;
                x = GetRandNorm(rnd);
                v = 1.0 + c * x;
                // A candidate with 1 + c*x <= 0 would have a non-positive cube, so it is redrawn.
                if (v <= 0.0)
                    continue;
                v = v * v * v;
                double xx = x * x;
                double u = rnd.NextDouble();
                // The squeeze accepts without a logarithm; candidates it rejects go to the
                // logarithmic test, which is the exact acceptance rule.
                if (u < 1 - 0.0331 * xx * xx)
                    return beta * d * v;
                if (Math.Log(u) < x * x * 0.5 + d * (1 - v + Math.Log(v)))
                    return beta * d * v;
            }
        }

        /// <summary>
        /// Returns K weights that sum to 1, made of K shape-1 gamma draws divided by their total,
        /// which is a draw uniform over all frequency vectors of length K; K = 0 gives an empty
        /// array.
        /// </summary>
        public static double[] GetRandDirichlet(Random rnd, int K)
        {
            double sum = 0;
            double[] rt = new double[K];            
            for(int i = 0;i<K;i++)
            {
                rt[i] = GetRandGam(rnd, 1.0);
                sum += rt[i];
            }
            for (int i = 0; i < K; i++)
            {
                rt[i] /= sum;
            }
            return rt;
        }
        

        /// <summary>
        /// Runs nrep replicates with random founder frequencies per locus, breeds CURTIME = 15
        /// generations with the last one 400 individuals, and measures LD there with Getr2_s3 into
        /// the shared R2. A locus j with j mod LperC = 0 starts a new chromosome. Within a
        /// chromosome every locus picks at random between the same two candidate parental copies,
        /// so loci recombine freely. It writes one row per sample level to simulation\id.txt when
        /// id &gt; 0 and to textBox2 otherwise.
        /// </summary>
        private void Simulation3a(double Ne, int ff, int v, int nrep, int MatingSystem, int nthread, int K, int id, int L, int NLocLev,int C)
        {
            
            ctid = id;
            const int CURTIME = 15;
            Random grnd = new Random();
            int F = 0;
            int M = 0;
            int LperC = L / C;
            // rho = 1/C is the share of locus pairs given the linked term in SolveNe; 1.0 * 1
            // forces floating division, so C = 10 gives 0.1, not 0.
            double rho = 1.0 * 1 / C;

            // Systems 0-2 split Ne evenly and force ff to 1. Systems 3 and 4 choose M and F = ff*M
            // so that 4FM/(F+M) = Ne. Ne 200 and ff 2 give M = 75, F = 150 and N = 225, and
            // 4*150*75/225 = 200. Integer truncation can shift N for other Ne.
            if (MatingSystem <= 2)
            {
                ff = 1;
                M = F = (int)(Ne / 2);
            }
            else
            {
                M = (int)(Ne * (ff + 1) / (4 * ff));
                F = ff * M;
            }
            // Individual n owns copy rows n*v to n*v + v - 1. In systems 3 and 4 individuals
            // 0..F-1 are mothers and F..N-1 fathers, and in systems 1-4 vh = v/2 copies come from
            // each parent.
            int N = F + M;
            int vh = v / 2;
            int Nv = N * v;
            int count = 0;

            Random rnd = new Random();
            toolStripProgressBar1.Maximum = nrep;
            // Sampling uses 10 levels of 40 individuals, so the last generation has nmax = 400
            // individuals. R2 holds one 24-slot accumulator per locus level and sample level,
            // shared by all replicates.
            int interval = 40;
            int NM = 10;
            int nmax = interval * NM;

            double[,][] R2 = new double[NLocLev, NM][];
            for (int i = 0; i < NLocLev; i++)
                for (int j = 0; j < NM; j++)
                    R2[i, j] = new double[24];
            
            // Each replicate has its own matrices and generator; R2 is updated inside SolveNe
            // under a lock.
            Parallel.For(0, nrep, new ParallelOptions { MaxDegreeOfParallelism = nthread }, mm =>
            {
                int[] offspringpool1 = new int[v];
                int[] offspringpool2 = new int[v];

                
                Random rnd2 = null;
                // The shared grnd is read under a lock, since Random isn't thread-safe, and its
                // value seeds this replicate's own generator.
                lock (this) rnd2 = new Random(grnd.Next());

                // Rows cover both the N*v founders and the nmax*v final sample. G0 and G1 swap
                // roles every generation, and parents are always drawn from rows below N*v.
                int[,] G0 = new int[Math.Max(nmax * v, Nv), L];
                int[,] G1 = new int[Math.Max(nmax * v, Nv), L];

                int i, j, k;


                // Each locus gets its own Dirichlet allele frequencies, and every founder copy
                // draws its allele independently from them.
                for(i = 0;i<L;i++)
                {
                    double[] w = GetRandDirichlet(rnd2, K);
                    for (j = 0; j < Nv; j++)
                        G0[j, i] = GetRandomAllele(rnd2, w);
                }

                for (int time = 0; time < CURTIME; time++)
                {
                    // Every generation keeps N individuals except the last, which breeds nmax for
                    // Getr2_s3; parents always come from an N-sized generation.
                    int Nt = time < CURTIME - 1 ? N : nmax;
                    int Ntv = Nt * v;

                    // System 0 builds each new gene copy separately. It picks a random individual,
                    // then two distinct copies of it per chromosome, and each locus takes one of
                    // the two at random.
                    if (MatingSystem == 0)
                    {
                        for (i = 0; i < Ntv; i++)
                        {
                            int n = rnd2.Next(N);
                            int O1 = 0;
                            int O2 = 0;
                            for (j = 0; j < L; j++)
                            {
                                if (j % LperC == 0)
                                {
                                    O1 = n * v + rnd2.Next(v);
                                    // Drawing from v-1 and stepping past O1 picks a second copy
                                    // distinct from O1 uniformly; with v 4 and O1 at offset 2, a
                                    // draw of 2 becomes 3.
                                    O2 = n * v + rnd2.Next(v - 1);
                                    if (O2 >= O1) O2++;
                                }
                                G1[i, j] = rnd2.Next(2) == 0 ? G0[O1, j] : G0[O2, j];
                            }
                        }
                    }

                    // System 1 draws both parents from all N with replacement, so selfing is
                    // possible. Per chromosome a fresh pool order is drawn, and gamete slot k
                    // takes pool entry k or k + vh at random at each locus.
                    if (MatingSystem == 1)
                    {
                        for (i = 0; i < Nt; i++)
                        {
                            int F1 = rnd2.Next(N);
                            int F2 = rnd2.Next(N);

                            for (j = 0; j < L; j++)
                            {
                                if (j % LperC == 0)
                                {
                                    GetRandSeq(rnd2, offspringpool1);
                                    GetRandSeq(rnd2, offspringpool2);
                                }
                                for (k = 0; k < vh; k++)
                                {
                                    G1[i * v + k, j] = G0[F1 * v + offspringpool1[k+rnd2.Next(2)*vh], j];
                                    G1[i * v + k + vh, j] = G0[F2 * v + offspringpool2[k + rnd2.Next(2) * vh], j];
                                }
                            }
                        }
                    }

                    // As system 1, but F2 steps past F1, so the two parents differ.
                    if (MatingSystem == 2)
                    {
                        for (i = 0; i < Nt; i++)
                        {
                            int F1 = rnd2.Next(N);
                            int F2 = rnd2.Next(N - 1);
                            if (F2 >= F1) F2++;

                            for (j = 0; j < L; j++)
                            {
                                if (j % LperC == 0)
                                {
                                    GetRandSeq(rnd2, offspringpool1);
                                    GetRandSeq(rnd2, offspringpool2);
                                }                                
                                for (k = 0; k < vh; k++)
                                {
                                    G1[i * v + k, j] = G0[F1 * v + offspringpool1[k+rnd2.Next(2)*vh], j];
                                    G1[i * v + k + vh, j] = G0[F2 * v + offspringpool2[k + rnd2.Next(2) * vh], j];
                                }
                            }
                        }
                    }

                    // The mother comes from the F females and the father from the M males, both at
                    // random.
                    if (MatingSystem == 3)
                    {
                        for (i = 0; i < Nt; i++)
                        {
                            int F1 = rnd2.Next(F);
                            int F2 = F + rnd2.Next(M);
                            for (j = 0; j < L; j++)
                            {
                                if (j % LperC == 0)
                                {
                                    GetRandSeq(rnd2, offspringpool1);
                                    GetRandSeq(rnd2, offspringpool2);
                                }
                                for (k = 0; k < vh; k++)
                                {
                                    G1[i * v + k, j] = G0[F1 * v + offspringpool1[k + rnd2.Next(2) * vh], j];
                                    G1[i * v + k + vh, j] = G0[F2 * v + offspringpool2[k + rnd2.Next(2) * vh], j];
                                }
                            }
                        }
                    }

                    // Each male is tied to ff consecutive females, female f mating with male F +
                    // f/ff. With ff 2, females 0 and 1 share male F and 2 and 3 share male F+1; F
                    // = ff*M keeps f/ff below M.
                    if (MatingSystem == 4)
                    {
                        for (i = 0; i < Nt; i++)
                        {
                            int F1 = rnd2.Next(F);
                            int F2 = F + F1 / ff;
                            for (j = 0; j < L; j++)
                            {
                                if (j % LperC == 0)
                                {
                                    GetRandSeq(rnd2, offspringpool1);
                                    GetRandSeq(rnd2, offspringpool2);
                                }
                                for (k = 0; k < vh; k++)
                                {
                                    G1[i * v + k, j] = G0[F1 * v + offspringpool1[k + rnd2.Next(2) * vh], j];
                                    G1[i * v + k + vh, j] = G0[F2 * v + offspringpool2[k + rnd2.Next(2) * vh], j];
                                }
                            }
                        }
                    }


                    // After the swap the new generation becomes the parents of the next; after the
                    // loop G0 holds the last, nmax-sized generation.
                    int[,] temp = G1;
                    G1 = G0;
                    G0 = temp;
                }

                // Allele indices here are below K, as the per-allele arrays of Getr2_s3 need.
                Getr2_s3(G0, interval, v, ff, MatingSystem, Ne,R2,LperC,K,C,rho);
                count++;
            });

            
            // One row per sample level: run id, Ne, v, mating system, ff (1 for systems 0-2), K
            // and sample size 40*(level+1). For each locus level, GetRMSE then adds eight mean/sd
            // columns.
            StringBuilder res = new StringBuilder();
            for (int curgen = 0; curgen < NM; curgen++)
            {
                res.Append(id.ToString() + "\t" + Ne + "\t" + v + "\t" + MatingSystem + "\t" + ff + "\t" + K + "\t" + (interval * (curgen + 1)).ToString()+"\t");
                for(int curloc = 0;curloc<NLocLev;curloc++)
                    GetRMSE(R2[curloc,curgen], res, Ne);
                res.Append("\r\n");
            }

            // Batch runs with id > 0 write simulation\<id>.txt under the working directory and
            // replace any earlier file; id 0 shows the text instead.
            if (id > 0)
            {
                if (!Directory.Exists("simulation"))
                    Directory.CreateDirectory("simulation");
                File.WriteAllText(@"simulation\" + id + ".txt", res.ToString());
            }
            else
            {
                textBox2.Text = res.ToString();
            }
            
        }
        
        /// <summary>
        /// Follows Simulation3a with two changes. Each founder copy carries its own label, and loci
        /// on a chromosome sit at even map spacing, with parental copies switching at a per-locus
        /// rate rather than freely. After breeding, each locus's surviving labels are merged at
        /// random into at most K allele classes before Getr2_s3 runs. The number of loci left with
        /// more than one class is averaged over replicates.
        /// </summary>
        private void Simulation3(double Ne, int ff, int v, int nrep, int MatingSystem, int nthread, int K, int id, int L,int NLocLev,int C)
        {

            ctid = id;
            Random grnd = new Random();
            int F = 0;
            int M = 0;
            int LperC = L / C;
            double rho = 1.0 * 1 / C;

            if (MatingSystem <= 2)
            {
                ff = 1;
                M = F = (int)(Ne / 2);
            }
            else
            {
                M = (int)(Ne * (ff + 1) / (4 * ff));
                F = ff * M;
            }
            int N = F + M;
            int vh = v / 2;
            int Nv = N * v;
            int count = 0;

            Random rnd = new Random();
            toolStripProgressBar1.Maximum = nrep;
            int interval = 40;
            int NM = 10;
            int nmax = interval * NM;

            double[,][] R2 = new double[NLocLev, NM][];
            for (int i = 0; i < NLocLev; i++)
                for (int j = 0; j < NM; j++)
                    R2[i, j] = new double[24];

            double Nloc = 0;
            Parallel.For(0, nrep, new ParallelOptions { MaxDegreeOfParallelism = nthread }, mm =>
            {
                int[] oo1 = new int[v];
                int[] oo2 = new int[v];
                
                
                Random rnd2 = null;

                lock (this) rnd2 = new Random(grnd.Next());

                // Lp equals LperC; 100 map units are spread evenly over a chromosome's loci, so 20
                // loci give dl = 5 and 4 loci give dl = 25.
                int Lp = L / C;
                double dl = 1.0 * (K == 2 ? 100 : 100) / Lp;
                // VC, the value Haldane returns for spacing dl, serves as the per-locus switch
                // chance. CURTIME solves (1 - VC)^t = 0.5^5.32, about 0.025, and rounds the
                // result. Math.Log(1 - VC, 0.5) is ln(1 - VC)/ln 0.5, so VC 0.05 gives 5.32/0.074
                // = 71.9, or 72 generations. A smaller VC gives more generations.
                double VC = Haldane(dl);
                double VT = 5.32 / Math.Log(1 - VC, 0.5);
                int CURTIME = (int)(VT + 0.5);

                double[] XLOC = new double[L];
                double[] PROB = new double[L];
                // Builds the map one chromosome at a time: positions dl*j, switch chance VC for
                // every locus after a chromosome's first. This assumes L = C*Lp; any remaining
                // loci keep PROB 0.
                for (int i = 0, k1 = 0; i < C; i++)
                {
                    List<double> lll = new List<double>();
                    for (int j = 0; j < Lp; j++)
                    {
                        lll.Add(dl * j);
                    }
                    lll.Sort();
                    PROB[k1] = 1.0 - 1.0 / v;
                    XLOC[k1] = lll[0];
                    k1++;
                    for (int j = 1; j < Lp; j++)
                    {
                        XLOC[k1] = lll[j];
                        PROB[k1] = VC;
                        k1++;
                    }
                }

                int[,] G0 = new int[Math.Max(nmax * v, Nv), L];
                int[,] G1 = new int[Math.Max(nmax * v, Nv), L];
                
                // Every founder copy carries its own label i at all loci, so labels run 0..Nv-1
                // and later show which founder copy each allele descends from.
                for (int i = 0; i < Nv; i++)
                    for (int j = 0; j < L; j++)
                        G0[i, j] = i;
                // O1 holds system 0's two candidate copies and O10 the one in use. ooo1 and ooo2
                // hold 0 or vh per gamete slot, choosing pool entry k or k + vh for systems 1-4.
                int[] O1 = new int[2];
                int[] ooo1 = new int[vh];
                int[] ooo2 = new int[vh];
                int O10 = 0;
                int gnmax = nmax * v;
                for (int time = 0; time < CURTIME; time++)
                {
                    int Nt = time < CURTIME - 1 ? N : nmax;
                    int Ntv = Nt * v;

                    if (MatingSystem == 0)
                    {
                        for (int i = 0; i < Ntv; i++)
                        {
                            int n = rnd2.Next(N);
                            for (int j = 0; j < L; j++)
                            {
                                // At a chromosome start system 0 picks two distinct copies and
                                // begins on the first. At each later locus it switches to the
                                // other copy with chance PROB[j], so the copy in use runs in
                                // stretches along the chromosome.
                                if (j % LperC == 0)
                                {
                                    O1[0] = n * v + rnd2.Next(v);
                                    O1[1] = n * v + rnd2.Next(v - 1);
                                    if (O1[1] >= O1[0]) O1[1]++;
                                    O10 = 0;
                                }
                                else
                                {
                                    if (rnd2.NextDouble() < PROB[j]) O10 = 1 - O10;
                                }
                                G1[i, j] = G0[O1[O10], j];
                            }
                        }
                    }

                    if (MatingSystem == 1)
                    {
                        for (int i = 0; i < Nt; i++)
                        {
                            int F1 = rnd2.Next(N);
                            int F2 = rnd2.Next(N);

                            for (int j = 0; j < L; j++)
                            {
                                // Per chromosome the pools are redrawn and every slot starts on
                                // entry k. At each later locus each slot flips between k and k +
                                // vh with chance PROB[j], since vh - 0 = vh and vh - vh = 0. With
                                // v 4, slot 0 reads oo1[0] or oo1[2] and slot 1 reads oo1[1] or
                                // oo1[3].
                                if (j % LperC == 0)
                                {
                                    GetRandSeq(rnd2, oo1);
                                    GetRandSeq(rnd2, oo2);
                                    Array.Clear(ooo1, 0, vh);
                                    Array.Clear(ooo2, 0, vh);                                    
                                }
                                else
                                {
                                    for (int k = 0; k < vh; k++)
                                    {
                                        if (rnd2.NextDouble() < PROB[j])
                                            ooo1[k] = vh - ooo1[k];
                                        if (rnd2.NextDouble() < PROB[j])
                                            ooo2[k] = vh - ooo2[k];
                                    }
                                }
                                for (int k = 0; k < vh; k++)
                                {
                                    G1[i * v + k, j] = G0[F1 * v + oo1[k + ooo1[k]], j];
                                    G1[i * v + k + vh, j] = G0[F2 * v + oo2[k + ooo2[k]], j];
                                }
                            }
                        }
                    }

                    // Parents as in Simulation3a's system 2; the crossover handling repeats system
                    // 1 above.
                    if (MatingSystem == 2)
                    {
                        for (int i = 0; i < Nt; i++)
                        {
                            int F1 = rnd2.Next(N);
                            int F2 = rnd2.Next(N - 1);
                            if (F2 >= F1) F2++;

                            for (int j = 0; j < L; j++)
                            {
                                if (j % LperC == 0)
                                {
                                    GetRandSeq(rnd2, oo1);
                                    GetRandSeq(rnd2, oo2);
                                    Array.Clear(ooo1, 0, vh);
                                    Array.Clear(ooo2, 0, vh);
                                }
                                else
                                {
                                    for (int k = 0; k < vh; k++)
                                    {
                                        if (rnd2.NextDouble() < PROB[j])
                                            ooo1[k] = vh - ooo1[k];
                                        if (rnd2.NextDouble() < PROB[j])
                                            ooo2[k] = vh - ooo2[k];
                                    }
                                }
                                for (int k = 0; k < vh; k++)
                                {
                                    G1[i * v + k, j] = G0[F1 * v + oo1[k + ooo1[k]], j];
                                    G1[i * v + k + vh, j] = G0[F2 * v + oo2[k + ooo2[k]], j];
                                }
                            }
                        }
                    }

                    // Mother from the females and father from the males, with system 1's crossover
                    // handling.
                    if (MatingSystem == 3)
                    {
                        for (int i = 0; i < Nt; i++)
                        {
                            int F1 = rnd2.Next(F);
                            int F2 = F + rnd2.Next(M);
                            for (int j = 0; j < L; j++)
                            {
                                if (j % LperC == 0)
                                {
                                    GetRandSeq(rnd2, oo1);
                                    GetRandSeq(rnd2, oo2);
                                    Array.Clear(ooo1, 0, vh);
                                    Array.Clear(ooo2, 0, vh);
                                }
                                else
                                {
                                    for (int k = 0; k < vh; k++)
                                    {
                                        if (rnd2.NextDouble() < PROB[j])
                                            ooo1[k] = vh - ooo1[k];
                                        if (rnd2.NextDouble() < PROB[j])
                                            ooo2[k] = vh - ooo2[k];
                                    }
                                }
                                for (int k = 0; k < vh; k++)
                                {
                                    G1[i * v + k, j] = G0[F1 * v + oo1[k + ooo1[k]], j];
                                    G1[i * v + k + vh, j] = G0[F2 * v + oo2[k + ooo2[k]], j];
                                }
                            }
                        }
                    }

                    // Fixed male for every ff consecutive females as in Simulation3a, with system
                    // 1's crossover handling.
                    if (MatingSystem == 4)
                    {
                        for (int i = 0; i < Nt; i++)
                        {
                            int F1 = rnd2.Next(F);
                            int F2 = F + F1 / ff;
                            for (int j = 0; j < L; j++)
                            {
                                if (j % LperC == 0)
                                {
                                    GetRandSeq(rnd2, oo1);
                                    GetRandSeq(rnd2, oo2);
                                    Array.Clear(ooo1, 0, vh);
                                    Array.Clear(ooo2, 0, vh);
                                }
                                else
                                {
                                    for (int k = 0; k < vh; k++)
                                    {
                                        if (rnd2.NextDouble() < PROB[j])
                                            ooo1[k] = vh - ooo1[k];
                                        if (rnd2.NextDouble() < PROB[j])
                                            ooo2[k] = vh - ooo2[k];
                                    }
                                }

                                for (int k = 0; k < vh; k++)
                                {
                                    G1[i * v + k, j] = G0[F1 * v + oo1[k + ooo1[k]], j];
                                    G1[i * v + k + vh, j] = G0[F2 * v + oo2[k + ooo2[k]], j];
                                }
                            }
                        }
                    }


                    int[,] temp = G1;
                    G1 = G0;
                    G0 = temp;
                }
                
                // Per locus, each label present among the gnmax sampled copies forms a Cluster2
                // with its count, and random distinct pairs merge until at most K remain. cnt is
                // then reused as a map from label to class index, and every sampled copy is
                // relabelled, so G0 ends with alleles 0..K-1. Every label must be below gnmax to
                // fit in cnt, so Nv cannot exceed nmax*v.
                int nloc = 0;
                for(int j =0;j<L;j++)
                {                    
                    Random rnd3 = null;

                    // Each locus gets its own generator, seeded from the replicate's.
                    lock (this) rnd3 = new Random(rnd2.Next());

                    int[] cnt = new int[gnmax];
                    for (int i = 0; i < gnmax; i++) cnt[G0[i, j]]++;
                    List<Cluster2> lc = new List<Cluster2>();
                    for (int i = 0; i < gnmax; i++)
                        if (cnt[i] > 0)
                            lc.Add(new Cluster2(i, cnt[i]));
                    // Cluster a takes in cluster b through Merge, and b is removed. With at most K
                    // labels no merge happens, but the labels are still renumbered below.
                    while (lc.Count > K)
                    {
                        int a = rnd3.Next(lc.Count);
                        int b = rnd3.Next(lc.Count - 1);
                        if (b >= a) b++;
                        lc[a].Merge(lc[b]);
                        lc.RemoveAt(b);
                    }
                    for (int i = 0; i < lc.Count; i++)
                        foreach (int aaa in lc[i].alleles)
                            cnt[aaa] = i;
                    for (int i = 0; i < gnmax; i++)
                        G0[i, j] = cnt[G0[i, j]];
                    // Only loci left with two or more classes count toward nloc.
                    if (lc.Count > 1) nloc++;
                }
                

                Getr2_s3(G0, interval, v, ff, MatingSystem, Ne, R2, LperC, K, C,rho);
                count++;
                // Nloc is shared by all replicates, so the addition is locked.
                lock (this) Nloc += nloc;
            });
            
            StringBuilder res = new StringBuilder();
            for (int curgen = 0; curgen < NM; curgen++)
            {
                res.Append(id.ToString() + "\t" + Ne + "\t" + v + "\t" + MatingSystem + "\t" + ff + "\t" + K + "\t" + (interval * (curgen + 1)).ToString() + "\t");
                for (int curloc = 0; curloc < NLocLev; curloc++)
                    GetRMSE(R2[curloc, curgen], res, Ne);
                res.Append("\r\n");
            }

            // With id > 0 the file gets the same rows as in Simulation3a, and textBox2 shows v and
            // the mean number of polymorphic loci per replicate.
            if (id > 0)
            {
                if (!Directory.Exists("simulation"))
                    Directory.CreateDirectory("simulation");
                File.WriteAllText(@"simulation\" + id + ".txt", res.ToString());
                textBox2.Text = v + " " + (Nloc / nrep);
            }
            else
            {
                textBox2.Text = res.ToString();
            }

        }

        /// <summary>
        /// Queues Simulation3 runs for K 2 and 6 crossed with ploidy 2, 4, 6 and 8. m only takes 1,
        /// so each of the 8 combinations runs mating system 1 with Ne 200, 4000 replicates, 10
        /// chromosomes and 2 locus levels. K 2 uses 200 loci and K 6 uses 40. Runs are split across
        /// processes as in toolStripButton5_Click, and since IGT is incremented before the call,
        /// their ids run from 2001 to 2008.
        /// </summary>
        private void toolStripButton7_Click(object sender, EventArgs e)
        {
            ARGS = new string[] { "s3", textBox1.Text };
            
            int IGT = 0;
            int ARR = 4000;
            int id = 0;
            if(textBox1.Text.Length==2)
            {
                id = int.Parse(textBox1.Text[0].ToString());
                glodiv = int.Parse(textBox1.Text[1].ToString());
            }
            for (int j = 2; j <= 6; j+=4)            
                for (int i = 2; i <= 8; i+=2)
                    for (int m = 1; m < 2; m++)
                {
                        Text = IGT + " / " + 120;
                        if (IGT++%glodiv==id)
                        {
                            switch (m)
                            {
                                case 0:
                                    Simulation3(200.0, 1, i, ARR, 0, Environment.ProcessorCount * 4 / 2 / glodiv, j, 2000 + IGT, j == 2 ? 400 : 40, 2,10);
                                    break;
                                case 1:
                                    Simulation3(200.0, 1, i, ARR, 1, Environment.ProcessorCount * 5 / 2 / glodiv, j, 2000 + IGT, j == 2 ? 200 : 40, 2,10);
                                    break;
                                case 2:
                                    Simulation3(200.0, 1, i, ARR, 2, Environment.ProcessorCount * 4 / 2 / glodiv, j, 2000 + IGT, j == 2 ? 400 : 40, 2,10);
                                    break;
                                case 3:
                                    Simulation3(200.0, 2, i, ARR, 3, Environment.ProcessorCount * 4 / 2 / glodiv, j, 2000 + IGT, j == 2 ? 400 : 40, 2,10);
                                    break;
                                case 4:
                                    Simulation3(200.0, 5, i, ARR, 3, Environment.ProcessorCount * 4 / 2 / glodiv, j, 2000 + IGT, j == 2 ? 400 : 40, 2,10);
                                    break;
                                case 5:
                                    Simulation3(200.0, 2, i, ARR, 4, Environment.ProcessorCount * 4 / 2 / glodiv, j, 2000 + IGT, j == 2 ? 400 : 40, 2,10);
                                    break;
                                case 6:
                                    Simulation3(200.0, 5, i, ARR, 4, Environment.ProcessorCount * 4 / 2 / glodiv, j, 2000 + IGT, j == 2 ? 400 : 40, 2,10);
                                    break;
                            }
                        }
                }
        }

        
        /// <summary>
        /// Joins result files into s3.txt. It takes only names that start with 2 and are exactly 8
        /// characters long, such as 2001.txt from toolStripButton7_Click, in the order GetFiles
        /// returns them. A missing simulation folder makes GetFiles throw.
        /// </summary>
        private void toolStripButton8_Click(object sender, EventArgs e)
        {
            DirectoryInfo di = new DirectoryInfo(@"simulation");
            StringBuilder sb = new StringBuilder();
            foreach(var e0 in di.GetFiles("2*.txt"))
            {
                if(e0.Name.Length==8)
                {
                    sb.Append(File.ReadAllText(e0.FullName));
                }
            }
            File.WriteAllText(@"s3.txt", sb.ToString());
        }

        /// <summary>
        /// Fills columns 2j and 2j+1 for every j below L. The first share prob of the N*v copies,
        /// judged by each copy's midpoint (i+0.5)/Nv, get allele 0 and the rest get 1. With Nv 10
        /// and prob 0.3, copies 0-2 get 0, since 2.5/10 &lt; 0.3 but 3.5/10 is not. The value
        /// depends only on the copy, so all 2L columns come out identical, and G0 needs at least 2L
        /// columns.
        /// </summary>
        public void SetG0_Single(int[,] G0, int L, int N, int v, double prob)
        {
            
            int Nv = N * v;
            double dx = 1.0 / Nv;
            for (int j = 0; j < L; j++)
                for (int i = 0; i < Nv; i++)
                {
                    int n = (i + 0.5) * dx < prob ? 0 : 1;
                    G0[i, j * 2] = n;
                    G0[i, j * 2 + 1] = n;
                }
        }
        /// <summary>
        /// Same split of copies into alleles 0 and 1 by prob, written across L columns, so every
        /// locus carries the same pattern.
        /// </summary>
        public void SetG0_Multiple(int[,] G0, int L, int N, int v, double prob)
        {
           
            int Nv = N * v;
            int gn;
            double dx = 1.0 / Nv;
            for (int i = 0; i < Nv; i++)
            {
                gn = (i + 0.5) * dx < prob ? 0 : 1;
                for (int j = 0; j < L; j++)
                    G0[i, j] = gn;
            }
        }
    }
}
