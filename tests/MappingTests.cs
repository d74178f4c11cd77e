using System;
using System.Linq;
using Xunit;
using group = LDSymbolic.Form1.group;
using _idpos = LDSymbolic.Form1._idpos;

namespace LDSymbolic.Tests
{
    /// <summary>
    /// Linkage groups: scoring, merging and arranging markers against the pair values in
    /// Form1.truer2, with d2 falling linearly from 1 to 0 over the recombination fraction.
    /// </summary>
    public class MappingTests
    {
        static readonly double[] D2c = Enumerable.Range(0, 101).Select(i => 1 - i / 100.0).ToArray();

        /// <summary>Sets truer2 (val, f1 from pair(i, j), f2 = 1), truechrom and truepos for L markers.</summary>
        static void Pairs(int L, Func<int, int, double> val, Func<int, int, double> f1)
        {
            Form1.truer2 = new Form1._r2[L, L];
            for (int i = 0; i < L; i++)
                for (int j = 0; j < L; j++)
                    if (i != j) { Form1.truer2[i, j].val = val(i, j); Form1.truer2[i, j].f1 = f1(i, j); Form1.truer2[i, j].f2 = 1; }
            Form1.truechrom = new int[L];
            Form1.truepos = Enumerable.Range(0, L).Select(i => (double)i).ToArray();
        }

        /// <summary>A group of the markers first, first+1, ..., at positions 0, 1, ....</summary>
        static group Group(int first, int count)
        {
            var g = new group(first, null, 1, 50, 4, 1, 0, D2c);
            for (int k = 1; k < count; k++) { g.ids.Add(new _idpos(first + k, k)); }
            return g;
        }

        [Fact]
        public void GetWr2IsTheBestPooledRatioOverWindowsOfSixMarkers()
        {
            var rnd = new Random(3);
            double[,] f = new double[11, 11];
            for (int i = 0; i < 11; i++) for (int j = 0; j < 11; j++) { f[i, j] = rnd.NextDouble(); }
            Pairs(11, (i, j) => 0, (i, j) => f[i, j]);
            // Best window pair by brute force: a windows of up to 6 markers of a, b of b.
            Func<int[], int[], double> best = (a, b) =>
            {
                int na = Math.Min(6, a.Length), nb = Math.Min(6, b.Length);
                double max = 0;
                for (int i = 0; i + na <= a.Length; i++)
                    for (int j = 0; j + nb <= b.Length; j++)
                        max = Math.Max(max, a.Skip(i).Take(na).Sum(x => b.Skip(j).Take(nb).Sum(y => f[x, y])) / (na * nb));
                return max;
            };
            // Eight markers against three, and three against eight.
            var big = Group(0, 8);
            Assert.Equal(best(Enumerable.Range(0, 8).ToArray(), new[] { 8, 9, 10 }), big.getwr2(Group(8, 3).ids), 9);
            Assert.Equal(best(new[] { 8, 9, 10 }, Enumerable.Range(0, 8).ToArray()), Group(8, 3).getwr2(big.ids), 9);
        }

        [Fact]
        public void MergingAddsEachMarkerOnceAndAStartToStartJoinBeginsAtZero()
        {
            // No pair is strong enough to form a cluster, so Arrange leaves the layout as it is.
            Pairs(60, (i, j) => 0, (i, j) => i < 10 && j >= 30 && j < 40 || j < 10 && i >= 30 && i < 40 ? 1 : 0);
            var g = Group(0, 30);
            g.Add(Group(30, 5), new Random(1));
            Assert.Equal(Enumerable.Range(0, 35), g.ids.Select(o => o.id).OrderBy(o => o));
            // The first ten markers of each group link: the second group comes reversed, from 0.
            g = Group(0, 30);
            g.Add(Group(30, 30), new Random(1));
            Assert.Equal(Enumerable.Range(30, 30).Reverse().Concat(Enumerable.Range(0, 30)), g.ids.Select(o => o.id));
            Assert.Equal(0, g.ids[0].pos);
            for (int i = 1; i < 60; i++) { Assert.True(g.ids[i].pos > g.ids[i - 1].pos); }
        }

        [Fact]
        public void ArrangePlacesEachMarkerAtItsClustersPosition()
        {
            // Two clusters of 30 markers, tight inside and loose between.
            Pairs(60, (i, j) => i / 30 == j / 30 ? 0.9 : 0.1, (i, j) => 0.1);
            var g = Group(0, 60);
            g.Arrange(new Random(2));
            Assert.Equal(2, g.ids.Select(o => o.pos).Distinct().Count());
            Assert.Single(g.ids.Take(30).Select(o => o.id / 30).Distinct());
        }

        [Fact]
        public void SnnKeepsEveryMarkerOnItsChromosome()
        {
            using (var w = new Window())
            {
                var rnd = new Random(4);
                // Low LD everywhere pulls the markers apart, towards the chromosome ends.
                double[,] r2 = new double[4, 4];
                for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) { r2[i, j] = 0.01 * rnd.NextDouble(); }
                int[] chrom = { 0, 0, 1, 1 };
                double[] pos = { 0.5, 1.5, 0.5, 1.5 };
                w.Call("SNN", chrom, pos, null, null, r2, new double[4], 1, 50.0, 1.0, 50, 2, 2, new[] { 2.0, 2.0 }, 0, 2);
                Assert.All(pos, p => Assert.InRange(p, 0, 2));
            }
        }
    }
}
