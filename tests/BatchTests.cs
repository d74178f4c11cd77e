using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace LDSymbolic.Tests
{
    /// <summary>
    /// Batches s1, s2, s5 and s6 at a small size: the simulation each handler calls, with the
    /// handler's settings but few replicates, loci and generations.
    /// </summary>
    public class BatchTests
    {
        /// <summary>Runs Simulation1 as batch sN does (ARGS set, type 4, id &gt; 0) and reads its file.</summary>
        static double[][] Simulation1(string batch, int F, int M, int v, int nrep, double c, int MS, int ng, int L, int sep, int id)
        {
            File.Delete(Path.Combine("simulation", id + ".txt"));
            using (var w = new Window())
            {
                typeof(Form1).GetField("ARGS", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(w.Form, new[] { batch, "01" });
                w.Call("Simulation1", F, M, v, nrep, c, MS, ng, 2, L, false, 4, sep, id);
            }
            return File.ReadAllLines(Path.Combine("simulation", id + ".txt"))
                .Select(l => l.Split('\t').Select(o => double.Parse(o, CultureInfo.InvariantCulture)).ToArray()).ToArray();
        }

        [Fact]
        public void S1WritesTheFirstTenAndEverySepthGeneration()
        {
            var rows = Simulation1("s1", 20, 20, 2, 40, 0.1, 1, 20, 10, 5, 1001);
            Assert.Equal(new double[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 15, 20 }, rows.Select(r => r[2]));
            Assert.All(rows, r => Assert.Equal(19, r.Length));
            // Both loci start as copies of each other; recombination wears r2 down.
            Assert.True(rows[0][3] > 0.5 && rows.Last()[3] < rows[0][3]);
        }

        [Fact]
        public void S2RunsTheSeparateSexesMatingSystem()
        {
            // Batch s2's case 3: 30 females, 15 males (MS 3), sep 2.
            var rows = Simulation1("s2", 30, 15, 2, 20, 0.1, 3, 12, 10, 2, 4);
            Assert.Equal(new double[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 12 }, rows.Select(r => r[2]));
            Assert.All(rows, r => Assert.InRange(r[3], 0.05, 1.0));
        }

        [Fact]
        public void S6SamplesEveryGenerationAndKeepsTightLinkage()
        {
            // Batch s6's first case: 40 and 40, v 2, c 0.001, sep 1, id 5000.
            var rows = Simulation1("s6", 40, 40, 2, 20, 0.001, 1, 5, 10, 1, 5000);
            Assert.Equal(new double[] { 1, 2, 3, 4, 5 }, rows.Select(r => r[2]));
            Assert.All(rows, r => Assert.InRange(r[3], 0.95, 1.0));
        }

        [Fact]
        public void S5WritesMarkerDistancesWithLdAndSixAxesPerMarker()
        {
            using (var w = new Window())
            {
                // 20 markers 1 cM apart on one chromosome, Ne and n 200, v 2, two alleles.
                w.Call("Simulation5", 1, 1, 2, 20.0, 200, 200, 1.0, 1, 2, "t5", 2);
            }
            var dist = File.ReadAllLines("distt5.txt").Select(l => l.Split('\t').Select(o => double.Parse(o, CultureInfo.InvariantCulture)).ToArray()).ToArray();
            Assert.Equal(2 * 190, dist.Length);
            Assert.All(dist, r => Assert.InRange(r[0], 1, 19));
            // Close markers share more LD than distant ones.
            Assert.True(dist.Take(190).Where(r => r[0] <= 2).Average(r => r[1]) > dist.Take(190).Where(r => r[0] >= 15).Average(r => r[1]));
            var axes = File.ReadAllLines("t5.txt");
            Assert.Equal(2 * 20, axes.Length);
            Assert.All(axes, l => Assert.Equal(6, l.Split(new[] { '\t' }, System.StringSplitOptions.RemoveEmptyEntries).Length));
            using (var w = new Window())
            {
                // A sample of 50 from 200 parents, on two chromosomes of 10 markers.
                w.Call("Simulation5", 1, 1, 2, 10.0, 200, 50, 1.0, 2, 2, "t5c", 2);
                Assert.Equal(Enumerable.Repeat(0, 10).Concat(Enumerable.Repeat(1, 10)), Form1.truechrom);
                Assert.Equal(2 * 190, File.ReadAllLines("distt5c.txt").Length);
            }
        }

        [Fact]
        public void S5LdLeavesOutAFixedLocus()
        {
            using (var w = new Window())
            {
                // Four individuals of two copies: locus 0 is fixed, loci 1 and 2 are the same.
                int[,] g0 = new int[8, 3];
                int[] copies = { 0, 0, 0, 1, 1, 1, 1, 0 };
                for (int i = 0; i < 8; i++) { g0[i, 1] = g0[i, 2] = copies[i]; }
                var r2 = new Form1._r2[3, 3];
                var r2d = new Form1._r2[3, 3];
                var args = new object[] { 2, g0, 4, 2, r2, r2d, new bool[3], 0.0, 0.0, 2, new System.Random(1), new double[1] };
                w.Call("Getr2_s5", args);
                Assert.Equal(new[] { true, false, false }, (bool[])args[6]);
                Assert.Equal(new double[] { 0, 0, 1 }, new[] { r2[0, 1].val, r2[0, 2].val, r2[1, 2].val });
                Assert.Equal(new[] { 1.0, 1.0 }, new[] { (double)args[7], (double)args[8] });
            }
        }
    }
}
