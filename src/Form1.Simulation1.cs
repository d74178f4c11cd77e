/*
 * Runs replicated forward simulations of a population of N = F + M individuals, each carrying v
 * copies of L pairs of loci, and reports linkage-disequilibrium statistics. Simulation1 fills a
 * start genotype table, then breeds ng generations in parallel replicates under one of five mating
 * systems, swapping two buffers each generation. At sampled generations Getr2_s1 reduces the
 * population to r2-type measures, whose sums and squared sums are pooled across replicates under a
 * lock. When calc_double is set, nonidentity also summarises each replicate's final population as
 * two-locus non-identity frequencies averaged over replicates. Two toolbar handlers supply
 * parameters from the form or from fixed presets, and the text goes to textBox2 or to a numbered
 * file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Threading.Tasks;
namespace LDSymbolic
{
    public partial class Form1 : Form
    {

        /// <summary>
        /// F females and M males, v copies per individual, nrep replicates, c the chance that locus
        /// B comes from a different parental copy than locus A (c &gt;= 1 draws B independently),
        /// ng generations, nthread workers, L locus pairs, type the start layout, sep the sampling
        /// interval, id the output target.
        /// </summary>
        private void Simulation1(int F, int M, int v, int nrep, double c, int MatingSystem, int ng, int nthread, int L, bool calc_double, int type, int sep, int id)
        {
            // grnd only seeds one generator per replicate; Random is not thread-safe, so it is
            // touched only under the lock below.
            Random grnd = new Random();
            // Totals over replicates; each replicate adds its value divided by nrep, so after the
            // loop they are means.
            double Theta1 = 0, Theta2 = 0, Gamma1 = 0, Gamma2 = 0, Gamma3 = 0, Gamma4 = 0, Delta1 = 0, Delta2 = 0, Delta3 = 0, Delta4 = 0, Delta5 = 0, Delta6 = 0, Delta7 = 0;


            // In mating systems 1 to 4 an offspring takes vh copies from each parent; with v = 4,
            // copies 0 and 1 come from the first parent and 2 and 3 from the second.
            int N = F + M; int vh = v / 2;
            int Nv = N * v;
            int count = 0;
            // Reported below as Ne; F = M = 20 gives 4 * 400 / 40 = 40.
            double b = 4.0 * F * M / (F + M);
            // Row r is copy r % v of individual r / v; columns 2k and 2k+1 hold the alleles at
            // loci A and B of pair k. Every start layout gives both loci of a pair the same
            // allele.
            int[,] G0 = new int[Nv, L * 2];
            switch (type)
            {
                // Two alleles alternating by row, so with v = 2 each individual carries 0 and 1 at
                // every locus.
                case 4:
                    for (int i1 = 0; i1 < L; i1++)
                    {
                        for (int j1 = 0; j1 < Nv; j1++)
                        {
                            G0[j1, i1 + i1] = G0[j1, i1 + i1 + 1] = j1 % 2;
                        }
                    }
                    break;
                // Each row carries its own allele, so all Nv copies differ.
                case 0:
                    for (int i1 = 0; i1 < L; i1++)
                    {
                        for (int j1 = 0; j1 < Nv; j1++)
                        {
                            G0[j1, i1 + i1] = G0[j1, i1 + i1 + 1] = j1;
                        }
                    }
                    break;
                // All copies of one individual share an allele numbered by the individual.
                case 1:
                    for (int i1 = 0; i1 < L; i1++)
                    {
                        for (int j1 = 0; j1 < Nv; j1++)
                        {
                            G0[j1, i1 + i1] = G0[j1, i1 + i1 + 1] = j1 / v;
                        }
                    }
                    break;
                // The allele is the copy's position within its individual, giving v alleles.
                case 2:
                    for (int i1 = 0; i1 < L; i1++)
                    {
                        for (int j1 = 0; j1 < Nv; j1++)
                        {
                            G0[j1, i1 + i1] = G0[j1, i1 + i1 + 1] = j1 % v;
                        }
                    }
                    break;
                // Weights separated by commas, spaces or colons split the Nv rows into consecutive
                // blocks in proportion; block i1 carries allele i1. double.Parse throws on a
                // non-numeric entry.
                case 3:
                    string[] ss = toolStripTextBox9.Text.Split(new char[] { ',', ' ', ':', ':' }, StringSplitOptions.RemoveEmptyEntries);
                    double[] d = new double[ss.Length];
                    double dsum = 0;
                    for (int i1 = 0; i1 < ss.Length; i1++)
                    {
                        d[i1] = double.Parse(ss[i1]);
                        dsum += d[i1];
                    }
                    int endp = 0;
                    for (int i1 = 0; i1 < ss.Length; i1++)
                    {
                        // d[i1 - 1] was already converted, so d holds running boundaries. Weights
                        // "1,3" with Nv = 8: d[0] = 2, rows 0 and 1 get allele 0; d[1] = 6 + 2 =
                        // 8, rows 2 to 7 get allele 1.
                        d[i1] = d[i1] / dsum * Nv + (i1 == 0 ? 0 : d[i1 - 1]);
                        // Rounding the cumulative boundary rather than each block size keeps
                        // rounding error from piling up, and the last boundary lands on Nv.
                        int d2 = (int)(d[i1] + 0.5);
                        for (int j1 = 0; j1 < L; j1++)
                        {
                            for (int l1 = endp; l1 < d2; l1++)
                            {
                                G0[l1, j1 + j1] = G0[l1, j1 + j1 + 1] = i1;
                            }
                        }
                        endp = d2;
                    }

                    break;
            }

            this.toolStripProgressBar1.Maximum = nrep;

            // One row per generation; columns 0 to 15 alternate the sum and the sum of squares of
            // the eight statistics from Getr2_s1 in the order it returns them, and column 16
            // counts contributing samples.
            double[,] R2 = new double[ng, 17];

            // Replicates run independently on their own buffers; only R2 and the non-identity
            // totals are shared, and every update to them is made under lock(this).
            Parallel.For(0, nrep, new ParallelOptions { MaxDegreeOfParallelism = nthread }, mm =>
            {
                double Theta1x = 0, Theta2x = 0, Gamma1x = 0, Gamma2x = 0, Gamma3x = 0, Gamma4x = 0, Delta1x = 0,
                Delta2x = 0, Delta3x = 0, Delta4x = 0, Delta5x = 0, Delta6x = 0, Delta7x = 0;
                // Filled by GetRandSeq for each locus pair; entries are offsets of copies within a
                // parent.
                int[] ang = new int[v];
                int[] wng = new int[v];
                int[] mng = new int[v];
                int[] nng = new int[v];
                Random rnd = null;
                // Seeding from grnd under the lock gives every replicate its own generator.
                lock (this)
                {
                    rnd = new Random(grnd.Next());
                }
                // g00 holds the current generation and g11 receives the next; they trade roles
                // after each generation.
                int[,] g00 = Clone(G0);               
                int[,] g11 = new int[Nv, 2 * L];
                for (int nno = 0; nno < ng; nno++)
                {
                    //NewNeiGenaration
                    if (MatingSystem == 0)
                    {
                        // Mating system 0: every copy of the next generation draws its own parent
                        // nd1 from all N, so copies of one offspring need not share a parent.
                        for (int cno = 0; cno < Nv; cno++)
                        {
                            int nd1 = rnd.Next(N);
                            for (int vno = 0; vno < L; vno++)
                            {
                                // Locus A of each pair comes from a random copy xn of nd1.
                                int xn = nd1 * v + rnd.Next(v);
                                g11[cno, vno + vno] = g00[xn, vno + vno];
                                // c >= 1: locus B comes from an independent random copy of nd1,
                                // which may be xn itself.
                                if (c >= 1)
                                {
                                    g11[cno, vno + vno + 1] = g00[nd1 * v + rnd.Next(v), vno + vno + 1];
                                }
                                else if (c > 0 && rnd.NextDouble() < c)
                                {
                                    // Drawing from v - 1 offsets and shifting past xn picks a copy
                                    // other than xn uniformly: with v = 4 and xn at offset 2,
                                    // draws 0, 1, 2 map to offsets 0, 1, 3.
                                    int xno = nd1 * v + rnd.Next(v - 1);
                                    if (xno >= xn)
                                    {
                                        xno = xno + 1;
                                    }
                                    g11[cno, vno + vno + 1] = g00[xno, vno + vno + 1];
                                }
                                else
                                {
                                    // Otherwise A and B come from the same parental copy.
                                    g11[cno, vno + vno + 1] = g00[xn, vno + vno + 1];
                                }
                            }
                        }
                    }
                    if (MatingSystem == 1)
                    {
                        // Mating systems 1 to 4 loop per offspring individual; copies cno*v to
                        // cno*v+vh-1 come from nd1 and the next vh from nd2.
                        for (int cno = 0; cno < N; cno++)
                        {
                            // Both parents are drawn from all N independently, so nd1 may equal
                            // nd2.
                            int nd1 = rnd.Next(N);
                            int nd2 = rnd.Next(N);
                            for (int vno = 0; vno < L; vno++)
                            {
                                // ang and wng are refilled for every locus pair, so each pair
                                // draws its parental copies anew.
                                GetRandSeq(rnd, ang);
                                GetRandSeq(rnd, wng);
                                // c >= 1: the copies giving locus B are chosen through separate
                                // sequences mng and nng, independent of those giving locus A.
                                if (c >= 1)
                                {
                                    GetRandSeq(rnd, mng);
                                    GetRandSeq(rnd, nng);
                                    for (int kn = 0; kn < vh; kn++)
                                    {
                                        g11[cno * v + kn, vno + vno] = g00[nd1 * v + ang[kn], vno + vno];
                                        g11[cno * v + kn, vno + vno + 1] = g00[nd1 * v + mng[kn], vno + vno + 1];
                                        g11[cno * v + kn + vh, vno + vno] = g00[nd2 * v + wng[kn], vno + vno];
                                        g11[cno * v + kn + vh, vno + vno + 1] = g00[nd2 * v + nng[kn], vno + vno + 1];
                                    }
                                }
                                else
                                {
                                    for (int kn = 0; kn < vh; kn++)
                                    {
                                        g11[cno * v + kn, vno + vno] = g00[nd1 * v + ang[kn], vno + vno];
                                        // With chance c, locus B comes from copy ang[kn + vh], an
                                        // entry of ang beyond those used for locus A; otherwise
                                        // from the same copy as locus A. The same rule holds for
                                        // wng on the second parent.
                                        g11[cno * v + kn, vno + vno + 1] = rnd.NextDouble() < c ? g00[nd1 * v + ang[kn + vh], vno + vno + 1] : g00[nd1 * v + ang[kn], vno + vno + 1];
                                        g11[cno * v + kn + vh, vno + vno] = g00[nd2 * v + wng[kn], vno + vno];
                                        g11[cno * v + kn + vh, vno + vno + 1] = rnd.NextDouble() < c ? g00[nd2 * v + wng[kn + vh], vno + vno + 1] : g00[nd2 * v + wng[kn], vno + vno + 1];
                                    }
                                }
                            }
                        }
                    }
                    if (MatingSystem == 2)
                    {
                        for (int cno = 0; cno < N; cno++)
                        {
                            int nd1 = rnd.Next(N);
                            // Drawing from N - 1 and shifting past nd1 makes the two parents
                            // always differ; this needs N >= 2.
                            int nd2 = rnd.Next(N - 1);
                            if (nd2 >= nd1)
                            {
                                nd2++;
                            }
                            for (int vno = 0; vno < L; vno++)
                            {
                                GetRandSeq(rnd, ang);
                                GetRandSeq(rnd, wng);
                                if (c >= 1)
                                {
                                    GetRandSeq(rnd, mng);
                                    GetRandSeq(rnd, nng);
                                    for (int kn = 0; kn < vh; kn++)
                                    {
                                        g11[cno * v + kn, vno + vno] = g00[nd1 * v + ang[kn], vno + vno];
                                        g11[cno * v + kn, vno + vno + 1] = g00[nd1 * v + mng[kn], vno + vno + 1];
                                        g11[cno * v + kn + vh, vno + vno] = g00[nd2 * v + wng[kn], vno + vno];
                                        g11[cno * v + kn + vh, vno + vno + 1] = g00[nd2 * v + nng[kn], vno + vno + 1];
                                    }
                                }
                                else
                                {
                                    for (int kn = 0; kn < vh; kn++)
                                    {
                                        g11[cno * v + kn, vno + vno] = g00[nd1 * v + ang[kn], vno + vno];
                                        g11[cno * v + kn, vno + vno + 1] = rnd.NextDouble() < c ? g00[nd1 * v + ang[kn + vh], vno + vno + 1] : g00[nd1 * v + ang[kn], vno + vno + 1];
                                        g11[cno * v + kn + vh, vno + vno] = g00[nd2 * v + wng[kn], vno + vno];
                                        g11[cno * v + kn + vh, vno + vno + 1] = rnd.NextDouble() < c ? g00[nd2 * v + wng[kn + vh], vno + vno + 1] : g00[nd2 * v + wng[kn], vno + vno + 1];
                                    }
                                }
                            }
                        }
                    }
                    if (MatingSystem == 3)
                    {
                        for (int cno = 0; cno < N; cno++)
                        {
                            // nd1 is a female (rows 0 to F-1) and nd2 a male (F to N-1), so each
                            // sex gives half the copies of every offspring.
                            int nd1 = rnd.Next(F);
                            int nd2 = F + rnd.Next(M);
                            for (int vno = 0; vno < L; vno++)
                            {
                                GetRandSeq(rnd, ang);
                                GetRandSeq(rnd, wng);
                                if (c >= 1)
                                {
                                    GetRandSeq(rnd, mng);
                                    GetRandSeq(rnd, nng);
                                    for (int kn = 0; kn < vh; kn++)
                                    {
                                        g11[cno * v + kn, vno + vno] = g00[nd1 * v + ang[kn], vno + vno];
                                        g11[cno * v + kn, vno + vno + 1] = g00[nd1 * v + mng[kn], vno + vno + 1];
                                        g11[cno * v + kn + vh, vno + vno] = g00[nd2 * v + wng[kn], vno + vno];
                                        g11[cno * v + kn + vh, vno + vno + 1] = g00[nd2 * v + nng[kn], vno + vno + 1];
                                    }
                                }
                                else
                                {
                                    for (int kn = 0; kn < vh; kn++)
                                    {
                                        g11[cno * v + kn, vno + vno] = g00[nd1 * v + ang[kn], vno + vno];
                                        g11[cno * v + kn, vno + vno + 1] = rnd.NextDouble() < c ? g00[nd1 * v + ang[kn + vh], vno + vno + 1] : g00[nd1 * v + ang[kn], vno + vno + 1];
                                        g11[cno * v + kn + vh, vno + vno] = g00[nd2 * v + wng[kn], vno + vno];
                                        g11[cno * v + kn + vh, vno + vno + 1] = rnd.NextDouble() < c ? g00[nd2 * v + wng[kn + vh], vno + vno + 1] : g00[nd2 * v + wng[kn], vno + vno + 1];
                                    }
                                }
                            }
                        }
                    }
                    if (MatingSystem == 4)
                    {
                        for (int cno = 0; cno < N; cno++)
                        {
                            int nd11 = rnd.Next(F);
                            // Only the female is random; her male follows from her index, so each
                            // male mates only with his assigned females.
                            int nd1 = nd11;
                            // Each female nd11 is tied to male F + nd11 * M / F. With F = 20 and
                            // M = 10, females 0 and 1 share male 20; with F = 25 and M = 10, each
                            // male has two or three females.
                            int nd2 = F + nd11 * M / F;
                            for (int vno = 0; vno < L; vno++)
                            {
                                GetRandSeq(rnd, ang);
                                GetRandSeq(rnd, wng);
                                if (c >= 1)
                                {
                                    GetRandSeq(rnd, mng);
                                    GetRandSeq(rnd, nng);
                                    for (int kn = 0; kn < vh; kn++)
                                    {
                                        g11[cno * v + kn, vno + vno] = g00[nd1 * v + ang[kn], vno + vno];
                                        g11[cno * v + kn, vno + vno + 1] = g00[nd1 * v + mng[kn], vno + vno + 1];
                                        g11[cno * v + kn + vh, vno + vno] = g00[nd2 * v + wng[kn], vno + vno];
                                        g11[cno * v + kn + vh, vno + vno + 1] = g00[nd2 * v + nng[kn], vno + vno + 1];
                                    }
                                }
                                else
                                {
                                    for (int kn = 0; kn < vh; kn++)
                                    {
                                        g11[cno * v + kn, vno + vno] = g00[nd1 * v + ang[kn], vno + vno];
                                        g11[cno * v + kn, vno + vno + 1] = rnd.NextDouble() < c ? g00[nd1 * v + ang[kn + vh], vno + vno + 1] : g00[nd1 * v + ang[kn], vno + vno + 1];
                                        g11[cno * v + kn + vh, vno + vno] = g00[nd2 * v + wng[kn], vno + vno];
                                        g11[cno * v + kn + vh, vno + vno + 1] = rnd.NextDouble() < c ? g00[nd2 * v + wng[kn + vh], vno + vno + 1] : g00[nd2 * v + wng[kn], vno + vno + 1];
                                    }
                                }
                            }
                        }
                    }
                    // After the swap g00 holds the offspring and the parents' array becomes g11,
                    // overwritten next generation. With MatingSystem outside 0 to 4 no branch
                    // writes, so the two arrays just alternate.
                    int[,] XX = g11;
                    g11 = g00;
                    g00 = XX;
                    // With ARGS set, the first 10 generations and every sep-th are sampled;
                    // otherwise every sep-th and the last. sep = 5, ng = 250 samples nno = 4, 9,
                    // ..., 249, printed as 5, 10, ..., 250; sep must not be 0.
                    if ((ARGS.Length != 0 && (nno < 10 || nno % sep == sep - 1)) || (ARGS.Length == 0 &&
                       (nno % sep == sep - 1 || nno == ng - 1)))
                    {
                        double R2h2qc = 0, RSq2h2qc = 0, R2h2q = 0, RSq2h2q = 0, R2h2c = 0, RSq2h2c = 0, R2qc = 0,
                        RSq2qc = 0, rnn2RA = 0, rnn2RD = 0;
                        // Measures g00, the generation just formed.
                        Getr2_s1(g00, N, v, ref R2h2qc, ref RSq2h2qc, ref R2h2q, ref RSq2h2q, ref R2h2c, ref RSq2h2c,
                        ref R2qc, ref RSq2qc, ref rnn2RA, ref rnn2RD);
                        // Getr2_s1 returns -999 when no locus pair is polymorphic, and NaN also
                        // fails the test, so such samples stay out of both the sums and the count.
                        if (R2h2qc > 0)
                        {
                            lock (this)
                            {
                                // Replicates reach the same row for the same generation
                                // concurrently, hence the lock.
                                R2[nno, 0] += R2h2qc;
                                R2[nno, 1] += R2h2qc * R2h2qc;
                                R2[nno, 2] += RSq2h2qc;
                                R2[nno, 3] += RSq2h2qc * RSq2h2qc;
                                R2[nno, 4] += R2h2q;
                                R2[nno, 5] += R2h2q * R2h2q;
                                R2[nno, 6] += RSq2h2q;
                                R2[nno, 7] += RSq2h2q * RSq2h2q;
                                R2[nno, 8] += R2h2c;
                                R2[nno, 9] += R2h2c * R2h2c;
                                R2[nno, 10] += RSq2h2c;
                                R2[nno, 11] += RSq2h2c * RSq2h2c;
                                R2[nno, 12] += R2qc;
                                R2[nno, 13] += R2qc * R2qc;
                                R2[nno, 14] += RSq2qc;
                                R2[nno, 15] += RSq2qc * RSq2qc;
                                R2[nno, 16]++;
                            }
                        }
                    }
                }
                // Done once per replicate, on the population after the last generation.
                if (calc_double)
                {

                    nonidentity(g00, N, v, ref Theta1x, ref Theta2x, ref Gamma1x,
                        ref Gamma2x, ref Gamma3x, ref Gamma4x, ref Delta1x, ref Delta2x, ref Delta3x, ref Delta4x, ref Delta5x,
                        ref Delta6x, ref Delta7x);

                    lock (this)
                    {
                        Theta1 += Theta1x / nrep;
                        Theta2 += Theta2x / nrep;
                        Gamma1 += Gamma1x / nrep;
                        Gamma2 += Gamma2x / nrep;
                        Gamma3 += Gamma3x / nrep;
                        Gamma4 += Gamma4x / nrep;
                        Delta1 += Delta1x / nrep;
                        Delta2 += Delta2x / nrep;
                        Delta3 += Delta3x / nrep;
                        Delta4 += Delta4x / nrep;
                        Delta5 += Delta5x / nrep;
                        Delta6 += Delta6x / nrep;
                        Delta7 += Delta7x / nrep;
                        count++;
                    }
                }

                count++;
            });

            var sb = new StringBuilder();
            // With calc_double only the parameters and averaged non-identity measures are written;
            // R2 is not printed.
            if (calc_double)
            {

                string sss = "";
                switch (MatingSystem)
                {
                    case 0:
                        sss = "HS";
                        break;
                    case 1:
                        sss = "MS";
                        break;
                    case 2:
                        sss = "ME";
                        break;
                    case 3:
                        sss = "DR";
                        break;
                    case 4:
                        sss = "DH";
                        break;
                }
                sb.Append("MS=" + sss + "\r\nn=" + N + "\r\nF=" + F + "\r\nM=" + M + "\r\nNe=" + b + "\r\nv=" + v + "\r\nc=" + c + "\r\nTheta1=" + Theta1 + "\r\nTheta2=" + Theta2 +
                 "\r\nGamma1=" + Gamma1 + "\r\nGamma2=" + Gamma2 + "\r\nGamma3=" + Gamma3 + "\r\nGamma4=" + Gamma4
                    + "\r\nDelta1=" + Delta1 + "\r\nDelta2=" + Delta2 + "\r\nDelta3=" + Delta3 + "\r\nDelta4=" + Delta4 + "\r\nDelta5=" + Delta5
                        + "\r\nDelta6=" + Delta6 + "\r\nDelta7=" + Delta7 + "\r\n\r\n");
            }
            else
            {
                // id == -1 prints only columns 12 to 15, the ratio over all locus pairs of both r2
                // forms from Getr2_s1, with their variances.
                if (id == -1)
                {
                    sb.AppendLine("Generation\tE(r2)\tVar(r2)\tE(r2d)\tVar(r2d)");
                    // Rows with no sample have zero sums and are skipped, which also avoids
                    // dividing by a zero count in column 16.
                    for (int i = 0; i < ng; i++)
                        if (R2[i, 0] != 0)
                        {
                            // Dividing by the count turns sums into means; mean square minus
                            // squared mean then gives the variance. Samples 0.1 and 0.3: means 0.2
                            // and 0.05, variance 0.05 - 0.04 = 0.01.
                            for (int j = 0; j < 16; j++)
                                R2[i, j] /= R2[i, 16];
                            R2[i, 1] = R2[i, 1] - R2[i, 0] * R2[i, 0];
                            R2[i, 3] = R2[i, 3] - R2[i, 2] * R2[i, 2];
                            R2[i, 5] = R2[i, 5] - R2[i, 4] * R2[i, 4];
                            R2[i, 7] = R2[i, 7] - R2[i, 6] * R2[i, 6];
                            R2[i, 9] = R2[i, 9] - R2[i, 8] * R2[i, 8];
                            R2[i, 11] = R2[i, 11] - R2[i, 10] * R2[i, 10];
                            R2[i, 13] = R2[i, 13] - R2[i, 12] * R2[i, 12];
                            R2[i, 15] = R2[i, 15] - R2[i, 14] * R2[i, 14];
                            sb.AppendLine((i + 1) + "\t" + R2[i, 12].ToString("F10") + "\t" + R2[i, 13].ToString("F10") + "\t" + R2[i, 14].ToString("F10") + "\t" + R2[i, 15].ToString("F10"));
                        }
                }
                else
                {
                    // Any other id prints v, c, generation and all 16 columns per sampled
                    // generation.
                    for (int i = 0; i < ng; i++)
                        if (R2[i, 0] != 0)
                        {
                            for (int j = 0; j < 16; j++)
                                R2[i, j] /= R2[i, 16];
                            R2[i, 1] = R2[i, 1] - R2[i, 0] * R2[i, 0];
                            R2[i, 3] = R2[i, 3] - R2[i, 2] * R2[i, 2];
                            R2[i, 5] = R2[i, 5] - R2[i, 4] * R2[i, 4];
                            R2[i, 7] = R2[i, 7] - R2[i, 6] * R2[i, 6];
                            R2[i, 9] = R2[i, 9] - R2[i, 8] * R2[i, 8];
                            R2[i, 11] = R2[i, 11] - R2[i, 10] * R2[i, 10];
                            R2[i, 13] = R2[i, 13] - R2[i, 12] * R2[i, 12];
                            R2[i, 15] = R2[i, 15] - R2[i, 14] * R2[i, 14];
                            sb.AppendLine(v + "\t" + c.ToString("F3") + "\t" + (i + 1) +
                                "\t" + R2[i, 0].ToString("F10") + "\t" + R2[i, 1].ToString("F10")
                                  + "\t" + R2[i, 2].ToString("F10") + "\t" + R2[i, 3].ToString("F10") + "\t" + R2[i, 4].ToString("F10") + "\t" + R2[i, 5].ToString("F10") + "\t" + R2[i, 6].ToString("F10") + "\t" + R2[i, 7].ToString("F10") + "\t" + R2[i, 8].ToString("F10") + "\t" + R2[i, 9].ToString("F10") + "\t" + R2[i, 10].ToString("F10") + "\t" + R2[i, 11].ToString("F10") + "\t" + R2[i, 12].ToString("F10") + "\t" + R2[i, 13].ToString("F10") + "\t" + R2[i, 14].ToString("F10") + "\t" + R2[i, 15].ToString("F10"));

                        }

                }
            }

            // A positive id writes simulation\<id>.txt under the current directory, creating the
            // folder when needed and replacing an existing file; other ids show the text in
            // textBox2.
            if (id > 0)
            {
                if (!Directory.Exists("simulation"))
                    Directory.CreateDirectory("simulation");
                File.WriteAllText("simulation\\" + id + ".txt", sb.ToString());
            }
            else
            {
                // Parallel.For returns only after every replicate finishes, so the caller waits
                // and this shows final totals.
                textBox2.Text = sb.ToString();
            }



        }

        private void toolStripButton6_Click(object sender, EventArgs e)
        {
            // A non-empty ARGS makes Simulation1 sample the first 10 generations as well.
            ARGS = new string[] { "s1", textBox1.Text };
            int nr = 300000;
            {
                int md = 0;
                // Exactly two characters: the first digit picks preset md, the second sets glodiv.
                // Other lengths keep md = 0 and the current glodiv; int.Parse throws on a
                // non-digit.
                if (textBox1.Text.Length == 2)
                {
                    md = int.Parse(textBox1.Text[0] + "");
                    glodiv = int.Parse(textBox1.Text[1] + "");
                }
                int ms = 1;
                int F = 20,
                    M = 20;
                // Workers number 2 * ProcessorCount / glodiv in integer division, e.g. 8
                // processors and glodiv = 2 give 8. md 1 doubles both sexes with half the
                // replicates, md 2 uses v = 4 with a quarter, md 3 both with an eighth; all use
                // mating system 1, c = 0.1, 250 generations, 200 locus pairs, start type 4 and sep
                // 5. md outside 0 to 3 runs nothing.
                if (md == 0)
                    Simulation1(F, M, 2, nr, 0.1, ms, 250,
                  Environment.ProcessorCount * 4 / 2 / glodiv, 200, false, 4, 5, 1001);
                if (md == 1)
                    Simulation1(F * 2, M * 2, 2, nr / 2, 0.1, ms, 250,
                  Environment.ProcessorCount * 4 / 2 / glodiv, 200, false, 4, 5, 1002);
                if (md == 2)
                    Simulation1(F, M, 4, nr / 4, 0.1, ms, 250,
                  Environment.ProcessorCount * 4 / 2 / glodiv, 200, false, 4, 5, 1005);
                if (md == 3)
                    Simulation1(F * 2, M * 2, 4, nr / 8, 0.1, ms, 250,
                  Environment.ProcessorCount * 4 / 2 / glodiv, 200, false, 4, 5, 1006);
            }
        }




        /// <summary>
        /// Per locus pair, builds allele and haplotype frequencies, skips pairs fixed at either
        /// locus, and sums r2 over allele pairs in two forms: Dx from haplotypes within one copy,
        /// and Dzv adding (v-1) times Dz from haplotypes joining A and B of two copies in one
        /// individual. r21/r2d1 average over allele pairs, r22/r2d2 weight by PiPj, r23/r2d3 take a
        /// ratio of sums per pair, all averaged over informative pairs; r24/r2d4 take one ratio
        /// over all pairs, whose r2d4 numerator and denominator go to r2d4A and r2d4B.
        /// </summary>
        private void Getr2_s1(int[,] g00, int n, int v, ref double r21, ref double r2d1, ref double r22, ref double r2d2,
       ref double r23, ref double r2d3, ref double r24, ref double r2d4, ref double r2d4A, ref double r2d4B)
        {
            int LL = g00.GetLength(1) / 2;
            int Nv = n * v;
            int nn = 0;
            // The outputs are accumulated with += below, so they are reset first.
            r2d4 = r24 = r2d3 = r23 = r2d2 = r22 = r2d1 = r21 = 0;
            double r2d44 = 0, r2d44A = 0, r2d44B = 0, r2d44C = 0;
            for (int L1 = 0; L1 < LL; L1++)
            {
                // d1 and d2 count alleles at A and B, d4 haplotypes within one copy; d3, d5 and d6
                // are filled from pairs of copies below.
                Dictionary<int, double> d1 = new Dictionary<int, double>();
                Dictionary<int, double> d2 = new Dictionary<int, double>();
                Dictionary<int, double> d3 = new Dictionary<int, double>();
                Dictionary<int, double> d4 = new Dictionary<int, double>();
                Dictionary<int, double> d5 = new Dictionary<int, double>();
                Dictionary<int, double> d6 = new Dictionary<int, double>();
                for (int i1 = 0; i1 < Nv; i1++)
                {
                    int i11j11 = g00[i1, L1 + L1];
                    int i12j12 = g00[i1, L1 + L1 + 1];
                    // A goes in the high bits and B in the low 16, so keys stay distinct while B
                    // alleles lie in 0 to 65535; A = 3, B = 5 gives 196613.
                    int i12j11 = (i11j11 << 16 | i12j12);
                    if (!d1.ContainsKey(i11j11)) d1[i11j11] = 0.0;
                    if (!d2.ContainsKey(i12j12)) d2[i12j12] = 0.0;
                    if (!d4.ContainsKey(i12j11)) d4[i12j11] = 0.0;
                    d1[i11j11]++;
                    d2[i12j12]++;
                    d4[i12j11]++;
                }
                // A fixed locus would give Qi or Qj = 0 and a zero dy; nn counts the pairs that
                // pass.
                if (!(d1.Count == 1 || d2.Count == 1))
                {
                    nn++;
                    for (int i2 = 0; i2 < n; i2++)
                    {
                        for (int j2 = 0; j2 < v; j2++)
                        {
                            for (int i1 = 0; i1 < v; i1++)
                            {
                                // Counts, for each ordered pair of distinct copies in one
                                // individual, the haplotype across copies and identity at each
                                // locus; each total is Nv*(v-1) and is normalised below.
                                if (j2 != i1)
                                {
                                    // j11 is A of copy j2 and j12 is B of copy i1, a haplotype
                                    // across two copies; i11 and i12 are the other copies'
                                    // alleles, so d3 and d6 count identical pairs by allele at A
                                    // and at B.
                                    int j11 = g00[i2 * v + j2, L1 + L1];
                                    int j12 = g00[i2 * v + i1, L1 + L1 + 1];
                                    int j12j11 = (j11 << 16 | j12);
                                    int i11 = g00[i2 * v + i1, L1 + L1];
                                    int i12 = g00[i2 * v + j2, L1 + L1 + 1];
                                    if (!d5.ContainsKey(j12j11)) d5[j12j11] = 0.0;
                                    if (!d3.ContainsKey(j11)) d3[j11] = 0.0;
                                    if (!d6.ContainsKey(j12)) d6[j12] = 0.0;
                                    d5[j12j11]++;
                                    if (j11 == i11) d3[j11]++;
                                    if (j12 == i12) d6[j12]++;
                                }
                            }

                        }
                    }
                    // Keys are copied first so the dictionary is not enumerated while its values
                    // are written.
                    var l1 = d4.Keys.ToList();
                    foreach (int l22 in l1) d4[l22] /= Nv;
                    var l2 = d5.Keys.ToList();
                    // Dividing by Nv * (v - 1) turns counts into frequencies over ordered pairs
                    // of distinct copies. With v = 1 this is a division by zero.
                    foreach (int l22 in l2) d5[l22] /= Nv * (v - 1);
                    var l3 = d1.Keys.ToList();
                    foreach (int l22 in l3) d1[l22] /= Nv;
                    var l4 = d2.Keys.ToList();
                    foreach (int l22 in l4) d2[l22] /= Nv;
                    var l5 = d3.Keys.ToList();
                    // d3 and d6 become the chance that two distinct copies of one individual both
                    // carry that allele.
                    foreach (int l22 in l5) d3[l22] /= Nv * (v - 1);
                    var l6 = d6.Keys.ToList();
                    foreach (int l22 in l6) d6[l22] /= Nv * (v - 1);
                    double w1 = 0, w2 = 0, w3 = 0, w4 = 0, w5 = 0, w6 = 0, w7 = 0, w8 = 0;
                    // Every allele pair is visited, including haplotypes never seen, which count
                    // as frequency 0.
                    foreach (int p1 in d1.Keys)
                    {
                        foreach (int p2 in d2.Keys)
                        {
                            int p1pj = p1 << 16 | p2;
                            double Pi = d1[p1];
                            double Qi = 1 - Pi;
                            double Pj = d2[p2];
                            double Qj = 1 - Pj;
                            double dx = Pi * Pj;
                            double dy = Pi * Pj * Qi * Qj;
                            // Dx is D within one copy; Dz uses the across-copy haplotype frequency
                            // instead.
                            double Dx = (d4.ContainsKey(p1pj) ? d4[p1pj] : 0) - dx;
                            double Dz = (d5.ContainsKey(p1pj) ? d5[p1pj] : 0) - dx;
                            // v = 2, Dx = 0.02 and Dz = 0.01 give Dzv = 0.03.
                            double Dzv = Dx + (v - 1) * Dz;
                            // Each factor is PiQi plus (v-1) times the excess of within-individual
                            // identity over Pi squared; with no excess, Ddxt equals dy.
                            double Ddxt = (Pi * Qi + (v - 1) * ((d3.ContainsKey(p1) ? d3[p1] : 0) - d1[p1] * d1[p1])) * (Pj * Qj + (v - 1) * ((d6.ContainsKey(p2) ? d6[p2] : 0) - d2[p2] * d2[p2]));
                            double Dx2 = Dx * Dx; double Dzv2 = Dzv * Dzv;
                            // w1 and w2 sum r2 per allele pair; w3 and w4 weight it by PiPj; w5 to
                            // w8 keep numerators and denominators for the ratio forms.
                            w1 += Dx2 / dy;
                            w2 += Dzv2 / Ddxt;
                            w3 += Dx2 * dx / dy;
                            w4 += Dzv2 * dx / Ddxt;
                            w5 += Dx2;
                            w6 += dy;
                            w7 += Dzv2;
                            w8 += Ddxt;



                        }
                    }
                    // Divides by the number of allele pairs, e.g. two alleles at each locus give
                    // 4.
                    r21 += w1 / (d1.Count * d2.Count);
                    r2d1 += w2 / (d1.Count * d2.Count);
                    r22 += w3;
                    r2d2 += w4;
                    r23 += w5 / w6;
                    r2d3 += w7 / w8;
                    // Kept across locus pairs for the single ratio over all pairs.
                    r2d44 += w5;
                    r2d44A += w6;
                    r2d44B += w7;
                    r2d44C += w8;

                }
            }
            // Averages over the nn informative pairs; with nn = 0 the divisions give NaN, the
            // first eight outputs then become -999, and r2d4A and r2d4B stay 0.
            r21 /= nn;
            r2d1 /= nn;
            r22 /= nn;
            r2d2 /= nn;
            r23 /= nn;
            r2d3 /= nn;
            r24 = r2d44 / r2d44A;
            r2d4 = r2d44B / r2d44C;
            r2d4A = r2d44B;
            r2d4B = r2d44C;
            if (nn == 0)
                r21 = r2d1 = r22 = r2d2 = r23 = r2d3 = r24 = r2d4 = -999;

        }

        /// <summary>
        /// Two-locus non-identity frequencies of the population g (N individuals of v copies;
        /// columns 2k and 2k+1 are loci A and B of pair k). Theta: A and B both differ between H1
        /// and H2; Gamma: A differs between H1 and H2, B between H1 and H3; Delta: A differs
        /// between H1 and H2, B between H3 and H4. Each is averaged over the locus pairs and over
        /// every draw of distinct copies that places them in individuals as its row of GetOmega
        /// does (≍ same individual, ～ another): Theta1 H1≍H2, Theta2 H1～H2; Gamma1 H1～H2≍H3,
        /// Gamma2 H1≍H2～H3 or H1≍H3～H2, Gamma3 all apart, Gamma4 all in one; Delta1 H1≍H3～H2≍H4
        /// or H1≍H4～H2≍H3, Delta2 H1≍H2～H3≍H4, Delta3 one of H1, H2 with one of H3, H4 and the
        /// others apart, Delta4 H1≍H2 or H3≍H4 and the others apart, Delta5 all apart, Delta6 all
        /// in one, Delta7 three in one. A configuration that v or N rules out gives NaN.
        /// </summary>
        private void nonidentity(int[,] g, int N, int v, ref double Theta1, ref double Theta2, ref double Gamma1,
            ref double Gamma2, ref double Gamma3, ref double Gamma4, ref double Delta1, ref double Delta2, ref double Delta3,
            ref double Delta4, ref double Delta5, ref double Delta6, ref double Delta7)
        {
            int Nv = N * v;
            int LL = g.GetLength(1) / 2;
            // s[row] sums the indicator over the draws of that row's configuration, n[row] counts
            // the draws.
            double[] s = new double[13], n = new double[13];
            // Entry [c, d] is 1 when copies c and d differ at A or at B of the current pair; both
            // are symmetric with a zero diagonal and are reused for every pair.
            int[,] A = new int[Nv, Nv], B = new int[Nv, Nv];
            // RA, RB: per copy, the sum over copies of other individuals. WB: per individual, the
            // sum over its ordered pairs of copies; CB: between two individuals; RowB: from one
            // individual to all others.
            double[] RA = new double[Nv], RB = new double[Nv];
            double[] WB = new double[N], RowB = new double[N], SA = new double[N], SB = new double[N], SAB = new double[N];
            double[,] CB = new double[N, N];
            for (int k = 0; k < LL; k++)
            {
                // Per-pair totals are cleared, while s and n keep growing, so results are pooled
                // ratios rather than means of per-pair ratios.
                Array.Clear(RA, 0, Nv); Array.Clear(RB, 0, Nv);
                Array.Clear(WB, 0, N); Array.Clear(RowB, 0, N); Array.Clear(CB, 0, N * N);
                for (int c = 0; c < Nv; c++)
                {
                    for (int d = 0; d < Nv; d++)
                    {
                        A[c, d] = g[c, k + k] != g[d, k + k] ? 1 : 0;
                        B[c, d] = g[c, k + k + 1] != g[d, k + k + 1] ? 1 : 0;
                        // c == d falls in the same-individual branch with B = 0, so WB sums only
                        // distinct ordered pairs.
                        if (c / v == d / v) { WB[c / v] += B[c, d]; }
                        else { RA[c] += A[c, d]; RB[c] += B[c, d]; CB[c / v, d / v] += B[c, d]; RowB[c / v] += B[c, d]; }
                        if (c == d) { continue; }
                        s[c / v == d / v ? 0 : 1] += A[c, d] * B[c, d];
                    }
                }
                // WBt is every within-individual B difference, CBt every between-individual one.
                double WBt = WB.Sum(), CBt = RowB.Sum();
                // N = 2 and v = 2 give Nv = 4, adding 4 within-individual and 8 between-individual
                // draws per pair.
                n[0] += Nv * (v - 1.0);
                n[1] += Nv * (N - 1.0) * v;
                // Each copy c serves as H1; the Gamma rows take H2 by A and H3 by B.
                for (int c = 0; c < Nv; c++)
                {
                    int I0 = c / v;
                    Array.Clear(SA, 0, N); Array.Clear(SB, 0, N); Array.Clear(SAB, 0, N);
                    for (int d = 0; d < Nv; d++)
                    {
                        // Copies of individual J that differ from c at A, at B, and at both.
                        SA[d / v] += A[c, d]; SB[d / v] += B[c, d]; SAB[d / v] += A[c, d] * B[c, d];
                    }
                    double same = 0;
                    for (int J = 0; J < N; J++)
                    {
                        // SA times SB includes H2 = H3; subtracting SAB leaves distinct copies.
                        // same keeps them for the all-apart subtraction below.
                        if (J != I0) { same += SA[J] * SB[J]; s[2] += SA[J] * SB[J] - SAB[J]; }
                    }
                    // H2 beside H1 with H3 elsewhere, or H3 beside H1 with H2 elsewhere; A[c, c] =
                    // 0 keeps c itself out.
                    s[3] += SA[I0] * RB[c] + SB[I0] * RA[c];
                    // Any H2 and H3 outside I0 minus those sharing one individual leaves all three
                    // apart.
                    s[4] += RA[c] * RB[c] - same;
                    // H2 and H3 both in I0 and distinct.
                    s[5] += SA[I0] * SB[I0] - SAB[I0];
                    // d is H2 wherever it differs from c at A; the loops and totals below supply
                    // H3 and H4 by B.
                    for (int d = 0; d < Nv; d++)
                    {
                        if (d == c || A[c, d] == 0) { continue; }
                        int I1 = I0, I2 = d / v;
                        if (I1 == I2)
                        {
                            // H1 and H2 share I1; e is H3 in the same individual, neither of them.
                            for (int e = I1 * v; e < I1 * v + v; e++)
                            {
                                if (e == c || e == d) { continue; }
                                // H4 elsewhere, or by symmetry of B H3 elsewhere and H4 = e, hence
                                // the factor 2.
                                s[12] += 2 * RB[e];
                                for (int f = I1 * v; f < I1 * v + v; f++)
                                {
                                    // H4 in I1 too, distinct from c and d; e == f adds B[e, e] =
                                    // 0.
                                    if (f != c && f != d) { s[11] += B[e, f]; }
                                }
                            }
                            // H3 and H4 together in any individual but I1.
                            s[7] += WBt - WB[I1];
                            // H3 and H4 in two different individuals, neither I1; pairs touching
                            // I1 appear once in each direction, hence 2 * RowB[I1].
                            s[9] += CBt - 2 * RowB[I1];
                        }
                        else
                        {
                            // H3 in the individual of H1 (own = I1, skip = c) or of H2, H4 in the
                            // same one, in the other, or in a third.
                            foreach (var (own, other, skip, otherSkip) in new[] { (I1, I2, c, d), (I2, I1, d, c) })
                            {
                                for (int e = own * v; e < own * v + v; e++)
                                {
                                    if (e == skip) { continue; }
                                    double toOther = 0;
                                    // H4 in the other individual but not H2 (or H1 on the second
                                    // pass); toOther keeps all of them for the subtraction below.
                                    for (int f = other * v; f < other * v + v; f++) { toOther += B[e, f]; if (f != otherSkip) { s[6] += B[e, f]; } }
                                    // H3 and H4 both beside the copy in own, neither being it,
                                    // with the other of H1 and H2 elsewhere.
                                    for (int f = own * v; f < own * v + v; f++) { if (f != skip) { s[12] += B[e, f]; } }
                                    // H4 in a third individual, doubled for the mirror case with
                                    // H4 beside own and H3 in the third, which has the same sum by
                                    // symmetry of B.
                                    s[8] += 2 * (RB[e] - toOther);
                                }
                            }
                            // H3 and H4 together in an individual other than I1 and I2.
                            s[9] += WBt - WB[I1] - WB[I2];
                            // Removing pairs with an end in I1 or I2 removes pairs between I1 and
                            // I2 twice, so 2 * CB[I1, I2] restores them.
                            s[10] += CBt - 2 * RowB[I1] - 2 * RowB[I2] + 2 * CB[I1, I2];
                        }
                    }
                }
                // Draws per row: H1 first (Nv ways), then H2 ... by where each lies.
                double nv = Nv, v1 = v - 1.0, v2 = v - 2.0, N1 = N - 1.0, N2 = N - 2.0;
                // N = 3, v = 2 gives Nv = 6 and 6 * 2 * 2 * 1 = 24 draws for Gamma1 per pair.
                n[2] += nv * N1 * v * v1;
                n[3] += nv * 2 * v1 * N1 * v;
                n[4] += nv * N1 * v * N2 * v;
                n[5] += nv * v1 * v2;
                n[6] += nv * N1 * v * 2 * v1 * v1;
                n[7] += nv * v1 * N1 * v * v1;
                n[8] += nv * N1 * v * 4 * v1 * N2 * v;
                n[9] += 2 * nv * v1 * N1 * v * N2 * v;
                n[10] += nv * N1 * v * N2 * v * (N - 3.0) * v;
                n[11] += nv * v1 * v2 * (v - 3.0);
                n[12] += 4 * nv * v1 * v2 * N1 * v;
            }
            // Each pair adds the same draw counts, so pairs carry equal weight in these pooled
            // ratios.
            Theta1 = s[0] / n[0]; Theta2 = s[1] / n[1];
            Gamma1 = s[2] / n[2]; Gamma2 = s[3] / n[3]; Gamma3 = s[4] / n[4]; Gamma4 = s[5] / n[5];
            Delta1 = s[6] / n[6]; Delta2 = s[7] / n[7]; Delta3 = s[8] / n[8]; Delta4 = s[9] / n[9];
            Delta5 = s[10] / n[10]; Delta6 = s[11] / n[11]; Delta7 = s[12] / n[12];
        }

        /// <summary>
        /// Reads the toolbar boxes in the order of Simulation1's parameters; calc_double is true
        /// when another control shares this handler. Start type 0 and id -1 put the text in
        /// textBox2. A parse failure throws before the simulation starts; SelectedIndex -1 selects
        /// no mating system.
        /// </summary>
        private void toolStripButton4_Click(object sender, EventArgs e)
        {
            Simulation1(int.Parse(toolStripTextBox1.Text), int.Parse(toolStripTextBox3.Text), int.Parse(toolStripTextBox2.Text), int.Parse(toolStripTextBox4.Text), double.Parse(toolStripTextBox5.Text), toolStripComboBox1.SelectedIndex, int.Parse(toolStripTextBox6.Text), int.Parse(toolStripTextBox7.Text), int.Parse(toolStripTextBox8.Text), sender != toolStripButton4, 0, int.Parse(toolStripTextBox10.Text), -1);
        }
    }
}
