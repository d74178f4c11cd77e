/*
 * Simulates a population in which every individual carries v copies of each locus, and writes the
 * results to text files. Simulation4 breeds many independent replicate populations in parallel for
 * one pair of loci. After a burn-in, Getr2_s4 scores the first n individuals of each generation
 * and adds two r2 statistics to the shared s4pool grid, indexed by folded allele-frequency bins,
 * until every reachable bin holds s4count samples. toolStripButton13_Click sweeps Simulation4 over
 * a grid of settings and splits that grid into shards. Simulation5 breeds one population along C
 * chromosomes of evenly spaced loci with Haldane recombination, lumps founder alleles into tK
 * classes, scores locus pairs through Getr2_s5 and writes pairwise values and two pcoa embeddings.
 * Genotype matrices use one layout: row individual*v+copy, one column per locus.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Threading.Tasks;
namespace LDSymbolic
{
    public partial class Form1 : Form
    {
        #region s4
        /// <summary>
        /// MatingSystem picks one of five parent rules (0 to 4). ff splits N into F and M. v is the
        /// number of copies per individual; the biparental rules fill 2*(v/2) rows per offspring,
        /// so they cover every copy only for even v. c is the chance that the second locus comes
        /// from another copy. Ne and n are the population and sample sizes, nthread is the parallel
        /// width, and id names the output file.
        /// </summary>
        public void Simulation4(int MatingSystem, int ff, int v, double c, int Ne, int n, int nthread, int id)
        {
            // With v of 2, any c above 0.5 is skipped outright, because it would only be replaced
            // by 1-1/2 = 0.5.
            if (v == 2 && c > 0.5) return;
            // v of 8 with Ne or n above 200 is skipped.
            if (v == 8 && (Ne > 200 || n > 200)) return;
            // Path.Combine: under Mono, File.Exists does not take '\\' as a separator.
            if (File.Exists(Path.Combine("simulation", id + ".txt")) && c <= 0.5) return;
            // A c above 0.5 becomes 1-1/v, for example 0.75 for v=4. The mating code then takes
            // its c > 0.5 branches, which draw the second locus independently, and this replaced
            // value is what the output shows.
            if (c > 0.5)
                c = 1.0 - 1.0 / v;
            // s4pool is a shared field rebuilt on every call. Cell [a,b] with a <= b collects
            // samples whose folded frequency bins at the two loci are a and b. It must exist
            // before the marking loop and the replicates, which both index it.
            s4pool = new _collect[s4sep / 2, s4sep / 2];
            double[,] tab2 = GetTab2(n, v);
            // Two reference values from Getd2Exact; the last argument, 0 or 1, picks which one.
            // Each is printed together with the ratio of a cell's mean statistic to it.
            double x1 = Getd2Exact(tab2, MatingSystem, Ne, v, ff, c, null, 0);
            double x2 = Getd2Exact(tab2, MatingSystem, Ne, v, ff, c, null, 1);
            Random grnd = new Random();
            // Splits Ne into M and F = ff*M, with N = F+M individuals in all, and integer division
            // truncates. For example, Ne=100 and ff=2 give M=300/8=37, F=74, N=111, while ff=1
            // gives M=F=50 and N=100. Rules 3 and 4 use [0,F) and [F,N) as separate parent groups.
            int M = Ne * (1 + ff) / (4 * ff);
            int F = ff * M;
            int N = F + M;
            int vh = v / 2;

            // One pair of loci: column 2k holds the first locus and 2k+1 the second, so with L=1
            // each matrix has two columns.
            int L = (1);
            int count = 0;
            int[][,] G0 = new int[5][,];
            for (int j = 0; j < 5; j++)
            {
                // Five founder matrices, each sized for the larger of N and n individuals, built
                // by SetG0_Single with its last argument stepping from 0.1 to 0.5.
                G0[j] = new int[Math.Max(N, n) * v, L * 2];
                SetG0_Single(G0[j], L, N, v, (j + 1) * 0.1);
            }
            bool isfull = false;
            // Sets the number of burn-in generations before sampling starts. It shrinks as c
            // grows: c=0.25 gives 25, and any c above 0.4 gives 15.
            int ng = 50;
            if (c <= 0.1) ng = 50;
            else if (c <= 0.2) ng = 35;
            else if(c <= 0.3) ng = 25;
            else if(c <= 0.4) ng = 18;
            else ng = 15;
            // Marks the cells that a sample of n*v copies can reach. i and j run over allele
            // counts 1 to n*v/2-1 and are scaled to bins by count/(n*v)*s4sep. Only marked cells
            // count in the fill test, so cells that cannot be reached never hold the run open.
            for (int i = 1; i < n * v / 2; i++)
            {
                for (int j = i; j < n * v / 2; j++)
                {
                    int r1 = (int)((double)i / (n * v) * s4sep);
                    int r2 = (int)((double)j / (n * v) * s4sep);
                    s4pool[r1, r2].exist = true;
                }
            }
            // Each iteration breeds one replicate. The very large upper bound lets replicates keep
            // starting until the pool is full, with at most nthread running at once.
            Parallel.For(0, 1000000000, new ParallelOptions { MaxDegreeOfParallelism = nthread },
                (mm, ParallelLoopState) =>
                {
                    // Once a replicate has found every marked cell filled, later iterations stop
                    // the loop. Iterations already running still finish and add to the pool.
                    if (isfull)
                    {
                        ParallelLoopState.Break();
                        return;
                    }
                    int[] arrv = new int[v], arrv0 = new int[v],
                    arrv1 = new int[v], arrv2 = new int[v];
                    Random subrnd = null;
                    // System.Random is not thread-safe, so the shared grnd is touched only under
                    // the lock, and each replicate then draws from its own generator seeded from
                    // it.
                    lock (this)
                    {
                        subrnd = new Random(grnd.Next());
                    }
                    // Each replicate starts from a copy of G0[2], G0[3] or G0[4], chosen
                    // uniformly. Copying leaves the shared founders unchanged, since g0 and g1 are
                    // overwritten as generations alternate.
                    int[,] g0 = Clone(G0[(subrnd.Next(3) + 2)]);
                    int[,] g1 = new int[Math.Max(N, n) * v, 2 * (L)];
                    bool ok = false;
                    // Runs up to 800 generations; the loop ends early once Getr2_s4 reports a
                    // locus fixed in the sample.
                    for (int i = 0; i < 800; i++)
                    {
                        // Sets how many copies this generation has: N*v during burn-in, then room
                        // for max(N,n) individuals, so the first n rows can serve as the sample
                        // even when n exceeds N. Parents are still drawn from the first N
                        // individuals of the previous generation.
                        int ass = i < ng ? N * v : Math.Max(N, n) * v;
                        //mating
                        if (MatingSystem == 0)//panmixia
                        {
                            // Panmixia builds each copy on its own, so the copies of one offspring
                            // may come from different parents.
                            for (int j = 0; j < ass; j++)
                            {
                                int dad = subrnd.Next(N);
                                for (int k = 0; k < L; k++)
                                {
                                    // The first locus comes from a random copy of the parent. With
                                    // c above 0.5 the second locus comes from another random copy.
                                    // Otherwise it comes from a different copy with probability c,
                                    // and from the same copy the rest of the time.
                                    int pos_dad = dad * v + subrnd.Next(v);
                                    g1[j, k + k] = g0[pos_dad, k + k];
                                    if (c > 0.5)
                                        g1[j, k + k + 1] = g0[dad * v + subrnd.Next(v), k + k + 1];
                                    else if (c > 0 && subrnd.NextDouble() < c)
                                    {
                                        //m3 - recombination at createa a new haplotypes
                                        int tmp2 = dad * v + subrnd.Next(v - 1);
                                        // Draws among v-1 copies and shifts past pos_dad, so the
                                        // result is uniform over the parent's other copies. For
                                        // example, with v=4, copy offset 1 and a draw of 1, the
                                        // result is offset 2.
                                        if (tmp2 >= pos_dad) tmp2++;
                                        g1[j, k + k + 1] = g0[tmp2, k + k + 1];
                                    }
                                    else
                                        g1[j, k + k + 1] = g0[pos_dad, k + k + 1];
                                }
                            }
                        }
                        if (MatingSystem == 1)//biparental
                        {
                            // The biparental rules build whole offspring, ass/v of them. Each
                            // takes copies 0..vh-1 from dad and vh..v-1 from mum; in rule 1 both
                            // may be the same individual.
                            for (int j = 0; j < ass / v; j++)
                            {
                                int dad = subrnd.Next(N), mum = subrnd.Next(N);
                                for (int k = 0; k < L; k++)
                                {
                                    // GetRandSeq refills arrv and arrv0 for each offspring and
                                    // locus pair. Entry k2 names which parent copy the first locus
                                    // of slot k2 comes from.
                                    GetRandSeq(subrnd, arrv);
                                    GetRandSeq(subrnd, arrv0);
                                    //recombination in gamete
                                    if (c > 0.5)
                                    {
                                        // With c above 0.5, the second locus uses two further
                                        // sequences, so it is drawn independently of the first.
                                        GetRandSeq(subrnd, arrv1);
                                        GetRandSeq(subrnd, arrv2);
                                        for (int k2 = 0; k2 < vh; k2++)
                                        {
                                            g1[j * v + k2, k + k] = g0[dad * v + arrv[k2], k + k];
                                            g1[j * v + k2 + vh, k + k] = g0[mum * v + arrv0[k2], k + k];
                                            g1[j * v + k2, k + k + 1] = g0[dad * v + arrv1[k2], k + k + 1];
                                            g1[j * v + k2 + vh, k + k + 1] = g0[mum * v + arrv2[k2], k + k + 1];
                                        }
                                    }
                                    else
                                    {
                                        for (int k2 = 0; k2 < vh; k2++)
                                        {
                                            g1[j * v + k2, k + k] = g0[dad * v + arrv[k2], k + k];
                                            g1[j * v + k2 + vh, k + k] = g0[mum * v + arrv0[k2], k + k];
                                            // With probability c, the second locus is read from
                                            // the copy named by entry k2+vh of the same sequence
                                            // instead of entry k2. The dad half and the mum half
                                            // each get their own draw.
                                            g1[j * v + k2, k + k + 1] = subrnd.NextDouble() < c ? g0[dad * v + arrv[k2 + vh], k + k + 1] : g0[dad * v + arrv[k2], k + k + 1];
                                            g1[j * v + k2 + vh, k + k + 1] = subrnd.NextDouble() < c ? g0[mum * v + arrv0[k2 + vh], k + k + 1] : g0[mum * v + arrv0[k2], k + k + 1];

                                        }
                                    }
                                }
                            }
                        }
                        if (MatingSystem == 2)//biparental and restricted
                        {
                            for (int j = 0; j < ass / v; j++)
                            {
                                // Same as rule 1, except that mum is drawn from the other N-1
                                // individuals and shifted past dad, so the two parents always
                                // differ.
                                int dad = subrnd.Next(N), mum = subrnd.Next(N - 1);
                                if (mum >= dad) mum++;
                                for (int k = 0; k < L; k++)
                                {
                                    GetRandSeq(subrnd, arrv);
                                    GetRandSeq(subrnd, arrv0);
                                    //recombination in gamete
                                    if (c > 0.5)
                                    {
                                        GetRandSeq(subrnd, arrv1);
                                        GetRandSeq(subrnd, arrv2);
                                        for (int k2 = 0; k2 < vh; k2++)
                                        {
                                            g1[j * v + k2, k + k] = g0[dad * v + arrv[k2], k + k];
                                            g1[j * v + k2 + vh, k + k] = g0[mum * v + arrv0[k2], k + k];
                                            g1[j * v + k2, k + k + 1] = g0[dad * v + arrv1[k2], k + k + 1];
                                            g1[j * v + k2 + vh, k + k + 1] = g0[mum * v + arrv2[k2], k + k + 1];
                                        }
                                    }
                                    else
                                    {
                                        for (int k2 = 0; k2 < vh; k2++)
                                        {
                                            g1[j * v + k2, k + k] = g0[dad * v + arrv[k2], k + k];
                                            g1[j * v + k2, k + k + 1] = subrnd.NextDouble() < c ? g0[dad * v + arrv[k2 + vh], k + k + 1] : g0[dad * v + arrv[k2], k + k + 1];
                                            g1[j * v + k2 + vh, k + k] = g0[mum * v + arrv0[k2], k + k];
                                            g1[j * v + k2 + vh, k + k + 1] = subrnd.NextDouble() < c ? g0[mum * v + arrv0[k2 + vh], k + k + 1] : g0[mum * v + arrv0[k2], k + k + 1];
                                        }
                                    }
                                }
                            }
                        }
                        if (MatingSystem == 3)//biparental with maternal
                        {
                            for (int j = 0; j < ass / v; j++)
                            {
                                // Dad always comes from the first F individuals and mum from the
                                // last M.
                                int dad = subrnd.Next(F), mum = F + subrnd.Next(M);
                                for (int k = 0; k < L; k++)
                                {
                                    GetRandSeq(subrnd, arrv);
                                    GetRandSeq(subrnd, arrv0);
                                    //recombination in gamete
                                    if (c > 0.5)
                                    {
                                        GetRandSeq(subrnd, arrv1);
                                        GetRandSeq(subrnd, arrv2);
                                        for (int k2 = 0; k2 < vh; k2++)
                                        {
                                            g1[j * v + k2, k + k] = g0[dad * v + arrv[k2], k + k];
                                            g1[j * v + k2 + vh, k + k] = g0[mum * v + arrv0[k2], k + k];
                                            g1[j * v + k2, k + k + 1] = g0[dad * v + arrv1[k2], k + k + 1];
                                            g1[j * v + k2 + vh, k + k + 1] = g0[mum * v + arrv2[k2], k + k + 1];
                                        }
                                    }
                                    else
                                    {
                                        for (int k2 = 0; k2 < vh; k2++)
                                        {
                                            g1[j * v + k2, k + k] = g0[dad * v + arrv[k2], k + k];
                                            g1[j * v + k2, k + k + 1] = subrnd.NextDouble() < c ? g0[dad * v + arrv[k2 + vh], k + k + 1] : g0[dad * v + arrv[k2], k + k + 1];
                                            g1[j * v + k2 + vh, k + k] = g0[mum * v + arrv0[k2], k + k];
                                            g1[j * v + k2 + vh, k + k + 1] = subrnd.NextDouble() < c ? g0[mum * v + arrv0[k2 + vh], k + k + 1] : g0[mum * v + arrv0[k2], k + k + 1];

                                        }
                                    }
                                }
                            }
                        }
                        if (MatingSystem == 4)//biparental restricted and maternal
                        {
                            for (int j = 0; j < ass / v; j++)
                            {
                                int didj = subrnd.Next(F), dad = didj;
                                // Dad fixes mum: each of the M individuals from F onward is paired
                                // with ff consecutive dads. For example, ff=2 maps dads 4 and 5 to
                                // F+2.
                                int mum = F + didj / ff;
                                for (int k = 0; k < L; k++)
                                {
                                    GetRandSeq(subrnd, arrv);
                                    GetRandSeq(subrnd, arrv0);
                                    //recombination in gamete
                                    if (c > 0.5)
                                    {
                                        GetRandSeq(subrnd, arrv1);
                                        GetRandSeq(subrnd, arrv2);
                                        for (int k2 = 0; k2 < vh; k2++)
                                        {
                                            g1[j * v + k2, k + k] = g0[dad * v + arrv[k2], k + k];
                                            g1[j * v + k2 + vh, k + k] = g0[mum * v + arrv0[k2], k + k];
                                            g1[j * v + k2, k + k + 1] = g0[dad * v + arrv1[k2], k + k + 1];
                                            g1[j * v + k2 + vh, k + k + 1] = g0[mum * v + arrv2[k2], k + k + 1];
                                        }
                                    }
                                    else
                                    {
                                        for (int k2 = 0; k2 < vh; k2++)
                                        {
                                            g1[j * v + k2, k + k] = g0[dad * v + arrv[k2], k + k];
                                            g1[j * v + k2, k + k + 1] = subrnd.NextDouble() < c ? g0[dad * v + arrv[k2 + vh], k + k + 1] : g0[dad * v + arrv[k2], k + k + 1];
                                            g1[j * v + k2 + vh, k + k] = g0[mum * v + arrv0[k2], k + k];
                                            g1[j * v + k2 + vh, k + k + 1] = subrnd.NextDouble() < c ? g0[mum * v + arrv0[k2 + vh], k + k + 1] : g0[mum * v + arrv0[k2], k + k + 1];

                                        }
                                    }
                                }
                            }
                        }

                        // Swaps the buffers so g0 holds the new generation; the old buffer becomes
                        // g1 and is overwritten next generation.
                        int[,] tmp = g1;
                        g1 = g0;
                        g0 = tmp;
                        ok = false;
                        if (i >= ng)
                        {
                            // Sampling starts only after burn-in. Getr2_s4 adds the first n
                            // individuals to the pool and returns true only when a locus is fixed
                            // in the sample, which ends this replicate.
                            ok = Getr2_s4(g0, n, v);
                        }
                        if (ok == true)
                        {
                            break;
                        }
                    }//i
                    
                    //pool.
                    ok = true;
                    // Tests whether every marked cell already holds s4count samples. The break
                    // leaves only the inner loop, and ok stays false once any short cell is found.
                    for (int i = 0; i < s4sep / 2; i++)
                    {
                        for (int j = i; j < s4sep / 2; j++)
                        {
                            if (s4pool[i, j].exist && s4pool[i, j].count < s4count)
                            {
                                ok = false;
                                break;
                            }
                        }
                    }
                    // This shared flag is read at the top of each iteration, so one replicate
                    // setting it true stops the following ones.
                    isfull = ok;
                    count++;
                }
            );
            //print
            StringBuilder sb = new StringBuilder();
            // Turns each cell's sums into means, and its sums of squares into variances by
            // E[x²]−E[x]². Cells never reached are left out of the output.
            for (int i = 0; i < s4sep / 2; i++)
            {
                for (int j = i; j < s4sep / 2; j++)
                {
                    if (s4pool[i, j].count == 0) continue;
                    s4pool[i, j].pa /= s4pool[i, j].count;
                    s4pool[i, j].qb /= s4pool[i, j].count;
                    s4pool[i, j].r2 /= s4pool[i, j].count;
                    s4pool[i, j].r22 /= s4pool[i, j].count;
                    s4pool[i, j].r2d /= s4pool[i, j].count;
                    s4pool[i, j].r2d2 /= s4pool[i, j].count;

                    s4pool[i, j].r22 -= s4pool[i, j].r2 * s4pool[i, j].r2;
                    s4pool[i, j].r2d2 -= s4pool[i, j].r2d * s4pool[i, j].r2d;

                    // Writes one tab-separated line per cell: the run settings, the mean frequency
                    // of allele 0 at each locus, the mean and variance of each of the two
                    // statistics, and for each statistic its reference value and the mean divided
                    // by it.
                    sb.Append(MatingSystem + "\t" + ff + "\t" + v + "\t" + c + "\t" + Ne + "\t" + n + "\t" + s4pool[i, j].pa.ToString("F10") + "\t" + s4pool[i, j].qb.ToString("F10") + "\t" + s4pool[i, j].r2.ToString("F10") + "\t" + s4pool[i, j].r22.ToString("F10") + "\t" + x1 + "\t" + (s4pool[i, j].r2 / x1).ToString("F10") + "\t" + s4pool[i, j].r2d.ToString("F10") + "\t" + s4pool[i, j].r2d2.ToString("F10") + "\t" + x2 + "\t" + (s4pool[i, j].r2d / x2).ToString("F10") + "\r\n");
                }
            }
            // Creates the output folder if it is missing, before writing.
            if (!Directory.Exists("simulation")) Directory.CreateDirectory("simulation");
            File.WriteAllText("simulation\\" + id + ".txt", sb.ToString());
        }
        /// <summary>
        /// Runs the Simulation4 sweep from the toolbar button over 4 values of v, 9 population
        /// sizes, the c values of the loop and 9 sample sizes. Each combination gets a running id,
        /// and only those whose id modulo glodiv equals share run here, so several processes with
        /// different box values can split the grid.
        /// </summary>
        private void toolStripButton13_Click(object sender, EventArgs e)
        {
            ARGS = new string[] { "s4", textBox1.Text };
            int id = 0, share = 0;
            // A two-character box value such as "03" means run shard 0 of 3. share is the shard
            // index and glodiv is the shard count.
            if (textBox1.Text.Length == 2)
            {
                // Each character is parsed as one digit, so at most 9 shards can be named. A box
                // of any other length leaves share at 0 and glodiv as already set.
                share = int.Parse(textBox1.Text[0].ToString());
                glodiv = int.Parse(textBox1.Text[1].ToString());
            }
            int[] size1 = { 10, 12, 14, 16, 20, 26, 34, 50, 100 };
            int[] size2 = { 10, 12, 14, 16, 20, 26, 34, 50, 100 };
            // mt takes only the value 0, so every call takes case 0: panmixia with ff = 1.
            for (int v = 2; v <= 8; v += 2)
            {
                for (int mt = 0; mt < 1; mt++)
                {
                    for (int ns1 = 0; ns1 < 9; ns1++)
                    {
                        for (double c = 0.1; c <= 0.6; c += 0.1)
                        {
                            for (int ns2 = 0; ns2 < 9; ns2++)
                            {
                                // id is incremented before the shard test, so skipped combinations
                                // are counted too, and every shard numbers combinations alike. The
                                // output file is named 40000+id.
                                if (id++ % glodiv != share) continue;

                                switch (mt)
                                {
                                    // The thread count is twice the processor count divided by the
                                    // shard count; for example, 8 processors and 2 shards give 8.
                                    case 0: Simulation4(0, 1, v, c, size1[ns1], size2[ns2], Environment.ProcessorCount * 4 / 2 / glodiv, 40000 + id); break;
                                    case 1: Simulation4(1, 1, v, c, size1[ns1], size2[ns2], Environment.ProcessorCount * 4 / 2 / glodiv, 40000 + id); break;
                                    case 2: Simulation4(2, 1, v, c, size1[ns1], size2[ns2], Environment.ProcessorCount * 4 / 2 / glodiv, 40000 + id); break;
                                    case 3: Simulation4(3, 2, v, c, size1[ns1], size2[ns2], Environment.ProcessorCount * 4 / 2 / glodiv, 40000 + id); break;
                                    case 4: Simulation4(3, 5, v, c, size1[ns1], size2[ns2], Environment.ProcessorCount * 4 / 2 / glodiv, 40000 + id); break;
                                    case 5: Simulation4(4, 2, v, c, size1[ns1], size2[ns2], Environment.ProcessorCount * 4 / 2 / glodiv, 40000 + id); break;
                                    case 6: Simulation4(4, 5, v, c, size1[ns1], size2[ns2], Environment.ProcessorCount * 4 / 2 / glodiv, 40000 + id); break;
                                    default: break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scores the first n individuals (n*v rows) of g0 at the locus pair in columns 0 and 1,
        /// whose alleles are 0 or 1. Returns true if either locus is fixed in the sample. Otherwise
        /// it adds one observation to the s4pool cell for the sample's folded frequencies, unless
        /// that cell already holds s4count*1000, and returns false.
        /// </summary>
        private bool Getr2_s4(int[,] g0, int n, int v)
        {
            int nv = n * v;
            double[] pa = new double[2], qb = new double[2], pa2 = new double[2], qb2 = new double[2];
            double[] r2 = new double[4], pq2 = new double[4];
            for (int i = 0; i < nv; i++)
            {
                pa[g0[i, 0]]++;
                qb[g0[i, 1]]++;
            }
            // With a fixed sample nothing is recorded, and the caller ends the replicate.
            if (pa[0] == 0 || pa[1] == 0) return true;
            if (qb[0] == 0 || qb[1] == 0) return true;

            double v1 = 1.0 / nv;
            pa[0] *= v1;
            pa[1] *= v1;
            qb[0] *= v1;
            qb[1] *= v1;

            // Bins the frequency of allele 0 at each locus and folds it so p and 1−p share a bin.
            // With an s4sep of 20, say, a frequency of 0.85 gives bin 17, folded to min(2,17)=2.
            // The smaller bin becomes the row, so only cells with pp <= qq are used.
            int pp1 = (int)(pa[0] * s4sep);
            pp1 = Math.Min(s4sep - 1 - pp1, pp1);
            int qq1 = (int)(qb[0] * s4sep);
            qq1 = Math.Min(s4sep - 1 - qq1, qq1);
            int pp = Math.Min(pp1, qq1);
            int qq = Math.Max(pp1, qq1);
            // A saturated cell takes no more observations, but the replicate keeps breeding.
            if (s4pool[pp, qq].count >= s4count * 1000)
                return false;
            //cal
            for (int j = 0; j < n; j++)
            {
                int k1 = j * v;
                for (int k = 0; k < v; k++)
                {
                    // For each copy, r2 counts the two-locus haplotype, coded 0 to 3 as first
                    // allele times 2 plus second allele.
                    int g1 = g0[k1 + k, 0];
                    int g2 = g0[k1 + k, 1];
                    int g4 = g1 << 1 | g2;

                    r2[g4]++;

                    // Compares copy k with every other copy k2 of the same individual. pq2 counts
                    // the first-locus allele of k with the second-locus allele of k2; pa2 and qb2
                    // count pairs of copies carrying the same allele at the first and second
                    // locus.
                    for (int k2 = 0; k2 < v; k2++)
                    {
                        if (k == k2) continue;
                        int g3 = g0[k1 + k2, 1];
                        int g6 = g1 << 1 | g3;
                        int g5 = g0[k1 + k2, 0];
                        pq2[g6]++;
                        if (g1 == g5) pa2[g1]++;
                        if (g3 == g2) qb2[g3]++;
                    }
                }
            }
            v1 = 1.0 / nv;
            r2[0] *= v1;
            r2[1] *= v1;
            r2[2] *= v1;
            r2[3] *= v1;
            // Ordered pairs of distinct copies number n*v*(v-1), which is the divisor for the
            // between-copy counts.
            v1 = 1.0 / (nv * (v - 1));
            pq2[0] *= v1;
            pq2[1] *= v1;
            pq2[2] *= v1;
            pq2[3] *= v1;
            pa2[0] *= v1;
            pa2[1] *= v1;
            qb2[0] *= v1;
            qb2[1] *= v1;

            // Only j=0 and k=0 run, so only haplotype 00 and allele 0 at each locus are used.
            for (int j = 0; j < 1; j++)
            {
                for (int k = 0; k < 1; k++)
                {
                    int k1 = j << 1 | k;

                    double x1 = pa[j], x11 = 1 - x1;
                    double x2 = qb[k], x22 = 1 - x2;
                    double p11 = x1 * x2;

                    // valdp is p(1−p)q(1−q). valdp1 is D within copies (haplotype frequency minus
                    // p*q), and valdp2 is the same across two copies of one individual. The first
                    // statistic is D²/valdp. The second is (D+(v−1)D')² over the product of
                    // p(1−p)+(v−1)(pa2−p²) and the matching term for q.
                    double valdp = x1 * x2 * x11 * x22;
                    double valdp1 = r2[k1] - p11;
                    double valdp2 = pq2[k1] - p11;
                    double valdp3 = valdp1 + (v - 1) * valdp2;
                    double valr2 = (x1 * x11 + (v - 1) * (pa2[j] - pa[j] * pa[j])) * (x2 * x22 + (v - 1) * (qb2[k] - qb[k] * qb[k]));

                    double valdp4 = valdp1 * valdp1, valdp5 = valdp3 * valdp3;
                    // Records the frequencies and both statistics; the caller later turns the sums
                    // into means and variances.
                    s4pool[pp, qq].Add(x1, x2, valdp4 / valdp, valdp5 / valr2);
                }
            }
            return false;
        }

        /// <summary>
        /// Haldane map: turns a distance d in centimorgans into a recombination fraction
        /// 0.5(1−e^(−2d/100)). For example, d=10 gives about 0.0906, and large d approaches 0.5.
        /// </summary>
        private static double Haldane(double d)
        {
            return 0.5 * (1.0 - Math.Exp(-0.02 * d));
        }


        /// <summary>
        /// Builds C chromosomes of length Clen with a locus every LDensity units and breeds one
        /// population for L generations, retrying until every locus is polymorphic in the sample.
        /// It then lumps founder alleles into at most tK classes and scores all locus pairs with
        /// Getr2_s5. Pairwise values go to dist{title}.txt and two 6-column pcoa embeddings to
        /// {title}.txt.
        /// </summary>
        public void Simulation5(int MatingSystem, int ff, int v, double Clen, int Ne, int n, double LDensity, int C, int nthread, string title, int tK)
        {
            Random rnd = new Random();
            double[,] tab2 = GetTab2(n, v);
            double[] chrlen = new double[C];
            Dictionary<int, int> special = new Dictionary<int, int>();
            // special holds the index of each chromosome's first locus, where mating draws fresh
            // parental copies instead of recombining. For example, C=2, Clen=100 and LDensity=5
            // give 20 loci per chromosome, ls=40, and keys 0 and 20.
            special[0] = 0;
            int ls = 0;
            for (int i = 0; i < C; i++)
            {
                special[ls] = 0;
                chrlen[i] = Clen;
                ls += (int)(Clen / LDensity);
            }
            // truechrom and truepos are fields, so they keep their values after the call. Each
            // chromosome's first locus keeps truepos 0, which matches its position aa[0]=0.
            truechrom = new int[ls];
            truepos = new double[ls];
            double[] loc = new double[ls];
            double[] rs = new double[ls];
            double rss = Haldane(LDensity);
            int index2 = 0;
            for (int i = 0; i < C; i++)
            {
                int ls2 = (int)(Clen / LDensity);
                List<double> aa = new List<double>();
                for (int j = 0; j < ls2; j++) aa.Add(LDensity * j);
                aa.Sort();
                // A chromosome's first locus gets 1−1/v in rs, but mating never reads rs there,
                // since those loci take the special branch. Every other locus gets the Haldane
                // fraction of the gap to the previous one, which is always LDensity.
                rs[index2] = 1.0 - 1.0 / v;
                truechrom[index2] = i;
                loc[index2++] = aa[0];
                for (int j = 1; j < ls2; j++)
                {
                    truepos[index2] = loc[index2] = aa[j];
                    truechrom[index2] = i;
                    rs[index2] = Haldane(loc[index2] - loc[index2 - 1]);
                    index2++;
                }
            }

            int M = Ne * (1 + ff) / (4 * ff);
            int F = ff * M;
            int N = F + M;
            int vh = v / 2;
            int nv = n * v;
            int[] arrv = new int[v], arrv0 = new int[v], arrv1 = new int[v], arrv2 = new int[v];
            // Two buffers, each sized for max(N,n) individuals with one column per locus, swapped
            // every generation.
            int[,] g0 = new int[Math.Max(N, n) * v, ls], g1 = new int[Math.Max(N, n) * v, ls];

            int[] test = new int[2];
            int[] index00 = new int[vh];
            int[] index01 = new int[vh];

            int divv = 0;
            // Sets the number of generations to 5.32 divided by log base 0.5 of (1−rss), rounded.
            // For example, LDensity=5 gives rss≈0.0476 and log0.5(0.9524)≈0.0703, so L =
            // (int)(75.6+0.5) = 76.
            int L = (int)(5.32 / Math.Log(1.0 - rss, 0.5) + 0.5);
            bool restart;
            do
            {
                restart = false;
                // Gives each founder copy its own label at every locus: row j carries j, so labels
                // run from 0 to N*v−1 and later show which founder copy an allele descends from.
                for (int j = 0; j < N * v; j++)
                {
                    for (int k = 0; k < ls; k++)
                    {
                        g0[j, k] = j;
                    }
                }

                for (int i = 0; i < L; i++)
                {
                    // Every generation but the last has N individuals; the last has max(N,n), so
                    // the first n rows form the sample.
                    int ass = i < L - 1 ? N : Math.Max(N, n);
                    int ass2 = ass * v;
                    //mating
                    if (MatingSystem == 0)//panmixia
                    {
                        for (int j = 0; j < ass2; j++)
                        {
                            int dad = rnd.Next(N);
                            for (int k = 0; k < ls; k++)
                            {
                                // Each offspring copy follows two distinct copies of one random
                                // parent, chosen at the start of each chromosome. divv says which
                                // of the two it copies and flips with probability rs[k] between
                                // neighbouring loci, which acts as a crossover.
                                if (special.ContainsKey(k))
                                {
                                    test[0] = dad * v + rnd.Next(v);
                                    test[1] = dad * v + rnd.Next(v - 1);
                                    if (test[1] >= test[0]) test[1]++;
                                    divv = 0;
                                }
                                else
                                {
                                    if (rnd.NextDouble() < rs[k])
                                        divv = 1 - divv;
                                }
                                g1[j, k] = g0[test[divv], k];
                            }
                        }
                    }
                    if (MatingSystem == 1)//biparental
                    {
                        // In the biparental rules, one dad and one mum serve the whole genome of
                        // an offspring. Copies 0..vh−1 come from dad and vh..v−1 from mum, and
                        // parents are chosen by the same rules as in Simulation4.
                        for (int j = 0; j < ass; j++)
                        {
                            int dad = rnd.Next(N), mum = rnd.Next(N);
                            for (int k = 0; k < ls; k++)
                            {
                                // At a chromosome start, the copy sequences are redrawn and every
                                // slot goes back to reading entry k2 of its sequence.
                                if (special.ContainsKey(k))
                                {
                                    GetRandSeq(rnd, arrv);
                                    GetRandSeq(rnd, arrv0);
                                    Array.Clear(index00, 0, vh);
                                    Array.Clear(index01, 0, vh);
                                }
                                else
                                {
                                    // Between loci, each slot independently toggles its offset
                                    // between 0 and vh with probability rs[k], switching to the
                                    // copy at entry k2+vh; a second toggle switches it back.
                                    for (int k2 = 0; k2 < vh; k2++)
                                    {
                                        if (rnd.NextDouble() < rs[k])
                                            index00[k2] = vh - index00[k2];
                                        if (rnd.NextDouble() < rs[k])
                                            index01[k2] = vh - index01[k2];
                                    }
                                }
                                for (int k2 = 0; k2 < vh; k2++)
                                {
                                    g1[j * v + k2, k] = g0[dad * v + arrv[k2 + index00[k2]], k];
                                    g1[j * v + k2 + vh, k] = g0[mum * v + arrv0[k2 + index01[k2]], k];
                                }

                            }
                        }
                    }
                    if (MatingSystem == 2)//biparental and restricted
                    {
                        for (int j = 0; j < ass; j++)
                        {
                            int dad = rnd.Next(N), mum = rnd.Next(N - 1);
                            if (mum >= dad) mum++;
                            for (int k = 0; k < ls; k++)
                            {
                                if (special.ContainsKey(k))
                                {
                                    GetRandSeq(rnd, arrv);
                                    GetRandSeq(rnd, arrv0);
                                    Array.Clear(index00, 0, vh);
                                    Array.Clear(index01, 0, vh);
                                }
                                else
                                {
                                    for (int k2 = 0; k2 < vh; k2++)
                                    {
                                        if (rnd.NextDouble() < rs[k])
                                            index00[k2] = vh - index00[k2];
                                        if (rnd.NextDouble() < rs[k])
                                            index01[k2] = vh - index01[k2];
                                    }
                                }
                                for (int k2 = 0; k2 < vh; k2++)
                                {
                                    g1[j * v + k2, k] = g0[dad * v + arrv[k2 + index00[k2]], k];
                                    g1[j * v + k2 + vh, k] = g0[mum * v + arrv0[k2 + index01[k2]], k];
                                }
                            }
                        }
                    }
                    if (MatingSystem == 3)//biparental with maternal
                    {
                        for (int j = 0; j < ass; j++)
                        {
                            int dad = rnd.Next(F), mum = F + rnd.Next(M);
                            for (int k = 0; k < ls; k++)
                            {
                                if (special.ContainsKey(k))
                                {
                                    GetRandSeq(rnd, arrv);
                                    GetRandSeq(rnd, arrv0);
                                    Array.Clear(index00, 0, vh);
                                    Array.Clear(index01, 0, vh);
                                }
                                else
                                {
                                    for (int k2 = 0; k2 < vh; k2++)
                                    {
                                        if (rnd.NextDouble() < rs[k])
                                            index00[k2] = vh - index00[k2];
                                        if (rnd.NextDouble() < rs[k])
                                            index01[k2] = vh - index01[k2];
                                    }
                                }
                                for (int k2 = 0; k2 < vh; k2++)
                                {
                                    g1[j * v + k2, k] = g0[dad * v + arrv[k2 + index00[k2]], k];
                                    g1[j * v + k2 + vh, k] = g0[mum * v + arrv0[k2 + index01[k2]], k];
                                }
                            }
                        }
                    }
                    if (MatingSystem == 4)//biparental restricted and maternal
                    {
                        for (int j = 0; j < ass; j++)
                        {
                            int didj = rnd.Next(F), dad = didj;
                            int mum = F + didj / ff;
                            for (int k = 0; k < ls; k++)
                            {
                                if (special.ContainsKey(k))
                                {
                                    GetRandSeq(rnd, arrv);
                                    GetRandSeq(rnd, arrv0);
                                    Array.Clear(index00, 0, vh);
                                    Array.Clear(index01, 0, vh);
                                }
                                else
                                {
                                    for (int k2 = 0; k2 < vh; k2++)
                                    {
                                        if (rnd.NextDouble() < rs[k])
                                            index00[k2] = vh - index00[k2];
                                        if (rnd.NextDouble() < rs[k])
                                            index01[k2] = vh - index01[k2];
                                    }
                                }
                                for (int k2 = 0; k2 < vh; k2++)
                                {
                                    g1[j * v + k2, k] = g0[dad * v + arrv[k2 + index00[k2]], k];
                                    g1[j * v + k2 + vh, k] = g0[mum * v + arrv0[k2 + index01[k2]], k];
                                }
                            }
                        }
                    }
                    // Swaps the buffers so g0 holds the generation just bred.
                    int[,] tmp = g1;
                    g1 = g0;
                    g0 = tmp;
                }
                // Restarts from the founders if any locus carries a single label across the whole
                // sample, so every locus ends polymorphic.
                for (int i = 0; i < ls; i++)
                {
                    bool ptt = true;
                    for (int j = 0; j < nv; j++)
                    {
                        if (g0[j, i] != g0[0, i])
                        {
                            ptt = false;
                            break;
                        }
                    }
                    if (ptt)
                    {
                        restart = true;
                        break;
                    }
                }
            } while (restart);
            // For each locus in parallel, lumps the founder labels present in the sample into at
            // most tK classes. Each iteration reads and writes only column i of g0.
            Parallel.For(0, ls, new ParallelOptions { MaxDegreeOfParallelism = nthread },
                (i) =>
                {
                    Random subrnd = null;
                    lock (this)
                    {
                        subrnd = new Random(rnd.Next());
                    }
                    // Founder alleles run up to N*v-1, which may exceed the sample's n*v.
                    int[] pp = new int[Math.Max(N, n) * v];

                    for (int j = 0; j < nv; j++)
                        pp[g0[j, i]]++;
                    // One Cluster2 per label found in the sample, carrying its count.
                    List<Cluster2> clu = new List<Cluster2>();
                    for (int j = 0; j < pp.Length; j++)
                    {
                        if (pp[j] > 0)
                        {
                            clu.Add(new Cluster2(j, pp[j]));
                        }
                    }
                    // Merges two distinct, randomly chosen clusters into the first and drops the
                    // second, one fewer per pass, until tK remain. With tK or fewer labels,
                    // nothing is merged.
                    while (clu.Count > tK)
                    {
                        int t1 = subrnd.Next(clu.Count);
                        int t2 = subrnd.Next(clu.Count - 1);
                        if (t2 >= t1) t2++;
                        clu[t1].Merge(clu[t2]);
                        clu.RemoveAt(t2);
                    }
                    // Reuses pp as a map from founder label to class index 0..count−1, then
                    // rewrites the sample column with class indices.
                    for (int j = 0; j < clu.Count; j++)
                    {
                        foreach (var allele in clu[j].alleles) pp[allele] = j;
                    }
                    for (int j = 0; j < nv; j++)
                    {
                        g0[j, i] = pp[g0[j, i]];
                    }
                }
                );
            _r2[,] res1 = new _r2[ls, ls];//r2 
            _r2[,] res2 = new _r2[ls, ls];//pq2
            bool[] sot = new bool[ls];
            double
            x1 = 0, x2 = 0;
            // Getr2_s5 fills res1 and res2 with one value per pair of loci.
            Getr2_s5(tK, g0, n, v, res1, res2, sot, ref x1, ref x2, nthread, rnd, chrlen);
            double[,] dist = new double[ls, ls];
            double[,] dist2 = new double[ls, ls];
            List<double> tt = new List<double>();
            List<double> tt2 = new List<double>();
            // Collects the upper-triangle values. Fewer than two loci leave the lists empty, and
            // the maximum lookup below then throws.
            for (int i = 0; i < ls; i++)
            {
                for (int j = i + 1; j < ls; j++)
                {
                    tt.Add(res1[i, j].val);
                    tt2.Add(res2[i, j].val);
                }
            }
            tt.Sort();
            tt2.Sort();
            double lendata = tt[tt.Count - 1];
            double rghdata = tt2[tt2.Count - 1];
            for (int i = 0; i < ls; i++)
            {
                for (int j = i + 1; j < ls; j++)
                {
                    // Since lendata is the largest value, each distance is lendata − value + 0.01:
                    // stronger association gives a shorter distance, never below 0.01. For
                    // example, a maximum of 0.8 and a value of 0.3 give 0.51; the diagonal stays
                    // 0.
                    dist[j, i] = dist[i, j] = res1[i, j].val > lendata ? 0.01 : lendata - res1[i, j].val + 0.01;
                    dist2[j, i] = dist2[i, j] = res2[i, j].val > rghdata ? 0.01 : rghdata - res2[i, j].val + 0.01;

                }
            }

            //pcoa 
            StringBuilder sb = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            // For each pair with j < i, writes the difference in truepos and the value at [i,j].
            // All res1 lines come before all res2 lines in the file.
            for (int i = 0; i < ls; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    sb.Append((truepos[i] - truepos[j]).ToString("F4") + "\t" + res1[i, j].val.ToString("F6") + "\r\n");
                    sb2.Append((truepos[i] - truepos[j]).ToString("F4") + "\t" + res2[i, j].val.ToString("F6") + "\r\n");
                }
            }
            File.WriteAllText("dist" + title + ".txt", sb.ToString() + sb2.ToString());
            // Embeds the loci in 6 dimensions from each distance matrix.
            double[,] pos1 = pcoa(dist, 6);
            double[,] pos2 = pcoa(dist2, 6);


            sb = new StringBuilder();
            sb2 = new StringBuilder();
            // Writes one line per row of pos1, then, after all of them, the matching lines of
            // pos2.
            for (int i = 0; i < pos1.GetLength(0); i++)
            {
                for (int j = 0; j < pos1.GetLength(1); j++)
                {
                    sb.Append(pos1[i, j].ToString("F7") + "\t");
                    sb2.Append(pos2[i, j].ToString("F7") + "\t");
                }
                sb.Append("\r\n");
                sb2.Append("\r\n");
            }
            File.WriteAllText(title + ".txt", sb.ToString() + sb2.ToString());
        }

        /// <summary>
        /// Searches linearly and returns the index of the first group that contains id1, or −1 if
        /// none does.
        /// </summary>
        public int getgrpid(List<group> grps, int id1)
        {
            for (int i = 0; i < grps.Count; i++)
            {
                if (grps[i].Contains(id1)) return i;
            }
            return -1;
        }

        #endregion





    }
}
