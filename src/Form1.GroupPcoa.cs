/*
 * Lays out groups of indices on a single axis with classical principal coordinates analysis, then
 * sorts the groups by that position. pcoa3 turns the static Form1.truer2 table into a
 * group-to-group similarity, converts it to distances, double-centres the squared distances and
 * takes the leading eigenvector from Math.NET. It writes the scaled positions into the caller's
 * pos array and reorders grps in place to match. POINT4 holds a coordinate vector plus a scalar
 * li; its comparison operators look only at li, and its arithmetic operators return new points
 * with li reset to 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MathNet.Numerics.LinearAlgebra;

namespace LDSymbolic
{
	public partial class Form1 : Form
	{
        public struct _r2sort
        {
            public int l1;
            public int l2;
            public double val;
        }
        public partial class group
        {
            public struct _co
            {
                public int g1;
                public int g2;

                public double r2;
                public double d2;
            }

            /// <summary>
            /// Requires pos to hold at least grps.Count entries. On return pos is sorted ascending
            /// and grps is permuted the same way, so pos[k] is the position of grps[k].
            /// </summary>
            public void pcoa3(List<List<int>> grps, double[] pos)
            {
                // Number of axes kept; with 1, every loop over p runs once and scale has a single
                // entry.
                int p = 1;
                int n = grps.Count;


                double[,] dismat = new double[n, n];
                double[,] z = new double[n, n];

                double max = 0;

                for (int i = 0; i < n; i++)
                {
                    for (int j = i + 1; j < n; j++)
                    {
                        // The similarity is the sum of f1 over the sum of f2 across every member
                        // pair, not a mean of per-pair ratios. The matrix is filled symmetrically
                        // and its diagonal stays 0.
                        double r2 = 0;
                        double r2m = 0;
                        foreach (var il in grps[i])
                        {
                            foreach (var jl in grps[j])
                            {
                                r2 += (Form1.truer2[il, jl].f1);
                                r2m += (Form1.truer2[il, jl].f2);
                            }
                        }
                        dismat[j, i] = dismat[i, j] = r2 / r2m;

                        if (dismat[i, j] > max)
                            max = dismat[i, j];
                    }
                }

                // Turns similarities into distances by subtracting them from the largest one,
                // floored at 0.001 so distinct groups never coincide. For example, similarities
                // 0.8 and 0.3 with max 0.8 give distances 0.001 and 0.5. The z values written here
                // are replaced in the next loop.
                for (int i = 0; i < n; i++)
                    for (int j = 0; j < n; j++)
                        if (i != j)
                            z[i, j] = dismat[i, j] = Math.Max(max - dismat[i, j], 0.001);

                // Builds the centring matrix z = I - J/n, with -1/n off the diagonal and 1 - 1/n
                // on it, and replaces each distance d by -d²/2, the form that classical scaling
                // centres.
                for (int i = 0; i < n; i++)
                {
                    for (int j = 0; j < n; j++)
                    {
                        z[i, j] = -1.0 / n;
                        dismat[i, j] = -0.5 * dismat[i, j] * dismat[i, j];
                    }
                    z[i, i] += 1;
                }

                var ma = Matrix<double>.Build;
                Matrix<double> dismat2 = ma.DenseOfArray(dismat);
                Matrix<double> z2 = ma.DenseOfArray(z);
                // Double-centring with z on both sides yields the matrix whose leading eigenvector
                // gives the principal coordinate.
                var matFFIT = z2 * dismat2 * z2;

                // The input is double-centred with z = I - J/n, so it is symmetric and the
                // symmetric solver applies.
                MathNet.Numerics.LinearAlgebra.Factorization.Evd<double> evd = matFFIT.Evd(Symmetricity.Symmetric);
                var e_vectors = evd.EigenVectors;
                var e_value = evd.EigenValues;

                int M = e_value.Count;
                int baseEigen = 0;
                // Picks the largest eigenvalue, the principal coordinate; a negative one from a
                // non-Euclidean distance set is never taken, however large.
                for (int i = 1; i < M; i++)
                {
                    if (e_value[i].Real > e_value[baseEigen].Real)
                    {
                        baseEigen = i;
                    }
                }
                double[] coord = new double[n];

                double[] scale = new double[p];
                if (n > 0)
                {
                    for (int i = 0; i < p; i++)
                    {
                        // Scales the eigenvector by the square root of its eigenvalue. The sign is
                        // chosen so that group 0 always gets a non-negative coordinate, which
                        // keeps the axis direction independent of the solver's arbitrary
                        // eigenvector sign.
                        scale[i] = Math.Sqrt(Math.Abs(e_value[baseEigen].Real)) * (e_vectors[0, baseEigen] >= 0 ? 1 : -1);
                    }
                }
                for (int i = 0; i < n; i++)
                    for (int j = 0; j < p; j++)
                    {
                        coord[i] = e_vectors[i, baseEigen] * scale[j];
                    }

                // Maps coordinates linearly onto 0 to 2n, with the lowest group at 0 and the
                // highest at 2n. For example, n = 3 with coordinates -0.5, 0 and 1.5 gives 0, 1.5
                // and 6.
                double posmax = coord.Max();
                double posmin = coord.Min();

                for (int i = 0; i < n; i++)
                {
                    pos[i] = (coord[i] - posmin)
                        / (posmax - posmin) * n * 2.0f;
                }


                // Exchange sort on pos that swaps the matching grps entries too, so the caller's
                // list ends up ordered along the axis.
                for (int i = 0; i < n; i++)
                {
                    for (int j = i + 1; j < n; j++)
                    {
                        if (pos[i] > pos[j])
                        {
                            double u = pos[i];
                            pos[i] = pos[j];
                            pos[j] = u;

                            var u2 = grps[i];
                            grps[i] = grps[j];
                            grps[j] = u2;
                        }
                    }
                }
            }
            /// <summary>
            /// A point with dem coordinates in real and a scalar li. Because the comparisons read
            /// only li, two points at different places with equal li compare as ==.
            /// </summary>
            public class POINT4
            {
                public double[] real;
                public double li;
                public int dem;
                /// <summary>
                /// Copy constructor used by every arithmetic operator; real comes from Form1.Clone
                /// of a.real, and dem and li are copied.
                /// </summary>
                public POINT4(POINT4 a)
                {
                    real = Form1.Clone(a.real);
                    dem = a.dem;
                    li = a.li;
                }
                /// <summary>
                /// real starts as all zeros and li as 0.
                /// </summary>
                public POINT4(int de)
                {
                    real = new double[de];
                    dem = de;
                }
                public static bool operator >(POINT4 a, POINT4 b)
                {
                    return a.li > b.li;
                }

                public static bool operator >=(POINT4 a, POINT4 b)
                {
                    return a.li >= b.li;
                }

                public static bool operator <(POINT4 a, POINT4 b)
                {
                    return a.li < b.li;
                }

                public static bool operator <=(POINT4 a, POINT4 b)
                {
                    return a.li <= b.li;

                }
                public static bool operator ==(POINT4 a, POINT4 b)
                {
                    return a.li == b.li;
                }
                public static bool operator !=(POINT4 a, POINT4 b)
                {
                    return a.li != b.li;
                }

                /// <summary>
                /// Each arithmetic operator loops over a.dem, so b needs at least that many
                /// coordinates. The result's li is 0, so the caller must assign it before
                /// comparing.
                /// </summary>
                public static POINT4 operator +(POINT4 a, POINT4 b)
                {
                    POINT4 rt = new POINT4(a);
                    for (int r = 0; r < a.dem; r++)
                        rt.real[r] = a.real[r] + b.real[r];
                    rt.li = 0;
                    return rt;
                }

                public static POINT4 operator -(POINT4 a, POINT4 b)
                {
                    POINT4 rt = new POINT4(a);
                    for (int r = 0; r < a.dem; r++)
                        rt.real[r] = a.real[r] - b.real[r];
                    rt.li = 0;
                    return rt;
                }

                public static POINT4 operator *(POINT4 a, double b)
                {
                    POINT4 rt = new POINT4(a);
                    for (int r = 0; r < a.dem; r++)
                        rt.real[r] = a.real[r] * b;
                    rt.li = 0;
                    return rt;
                }

                public static POINT4 operator /(POINT4 a, double b)
                {
                    POINT4 rt = new POINT4(a);
                    for (int r = 0; r < a.dem; r++)
                        rt.real[r] = a.real[r] / b;
                    rt.li = 0;
                    return rt;
                }
                /// <summary>
                /// Euclidean distance over the first a.dem coordinates of both points.
                /// </summary>
                private double distance(POINT4 a)
                {
                    double sum = 0;
                    for (int r = 0; r < a.dem; r++)
                        sum += (real[r] - a.real[r]) * (real[r] - a.real[r]);
                    return Math.Sqrt(sum);
                }
                /// <summary>
                /// Meant for an array already sorted by order, so it measures the distance between
                /// the largest-li point and the smallest-li point among dem+1 entries. With the
                /// default eps of 0 it always returns false, since a distance is never below 0.
                /// </summary>
                public static bool isbreak(POINT4[] xx, double eps = 0)
                {
                    return xx[0].distance(xx[xx[0].dem]) < eps;
                }
                /// <summary>
                /// Sorts the dem+1 points by li in descending order, leaving the largest li in
                /// xx[0] and the smallest in xx[dem]. xx needs at least dem+1 entries.
                /// </summary>
                public static void order(POINT4[] xx)
                {
                    int n = xx[0].dem;
                    POINT4 u = null;  //局部变量，保存临时数据
                    int i, j;
                    for (i = 0; i <= n; i++)
                        for (j = i + 1; j <= n; j++)
                        {
                            if (xx[i] < xx[j])
                            {
                                u = xx[i];
                                xx[i] = xx[j];
                                xx[j] = u; }
                        }
                }
    
            }
        };

    }
}
