/*
 * Holds numeric and drawing helpers for one form. The helpers are a table-driven string hash,
 * principal coordinate analysis, k-means with many random restarts, factorial, binomial, gamma and
 * log-density functions, and a random permutation. A parser turns parenthesized tree strings with
 * name:length entries into nested branch values, and a renderer draws one or more such trees into
 * a GIF image. Tree drawing shares static state: draw resets cy, maxx and maxnamelen, getbranch
 * raises them, and plot reads maxx. prepareCryptTable must fill cryptTable before HashString runs,
 * and Form1_Load does this before dispatching command-line modes.
 */
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace LDSymbolic
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Command-line arguments from the constructor, read by Form1_Load to pick a mode and its
        /// input text.
        /// </summary>
        string[] ARGS;
        private ToolStrip toolStrip1;
        private ToolStripButton toolStripButton3;
        private ToolStripButton toolStripButton2;
        private ToolStripButton toolStripButton1;
        private ToolStripProgressBar toolStripProgressBar1;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton toolStripButton4;
        private ToolStripButton toolStripButton5;
        private ToolStripButton toolStripButton6;
        private ToolStripButton toolStripButton7;
        private ToolStripButton toolStripButton8;
        private ToolStripButton toolStripButton11;
        private ToolStripButton toolStripButton9;
        private ToolStripButton toolStripButton10;
        private ToolStrip toolStrip2;
        private ToolStripLabel toolStripLabel1;
        private ToolStripTextBox toolStripTextBox1;
        private ToolStripLabel toolStripLabel3;
        private ToolStripTextBox toolStripTextBox3;
        private ToolStripLabel toolStripLabel2;
        private ToolStripTextBox toolStripTextBox2;
        private ToolStripLabel toolStripLabel5;
        private ToolStripTextBox toolStripTextBox5;
        private ToolStripLabel toolStripLabel4;
        private ToolStripTextBox toolStripTextBox4;
        private ToolStripLabel toolStripLabel7;
        private ToolStripTextBox toolStripTextBox6;
        private ToolStripLabel toolStripLabel9;
        private ToolStripTextBox toolStripTextBox8;
        private ToolStripLabel toolStripLabel6;
        private ToolStripComboBox toolStripComboBox1;
        private ToolStripLabel toolStripLabel8;
        private ToolStripTextBox toolStripTextBox7;
        private SplitContainer splitContainer1;
        private SplitContainer splitContainer2;
        private TextBox textBox1;
        private TextBox textBox2;
        private ToolStripButton toolStripButton12;
        private ToolStripLabel toolStripLabel10;
        private ToolStripTextBox toolStripTextBox9;
        private ToolStripButton toolStripButton13;
        private ToolStripButton toolStripButton14;
        private TextBox textBox3;
        private ToolStripLabel toolStripLabel11;
        private ToolStripTextBox toolStripTextBox10;
        private ToolStripButton toolStripButton15;
        public Form1(string[] args)
        {
            ARGS = args;
            InitializeComponent();
        }
        /// <summary>
        /// Euclid's algorithm on absolute values. If either argument is zero it returns 1 rather
        /// than the other value. Trace for GCD(12, 18): 12%18=12 gives x=18, y=12; 18%12=6 gives
        /// z=6, x=12, y=6; 12%6=0, so it returns 6.
        /// </summary>
        static long GCD(long x, long y)
        {
            x = Math.Abs(x);
            y = Math.Abs(y);
            if (x == 0L || y == 0L) { return 1L; }
            long z = y;
            while ((x % y) != 0) { z = x % y; x = y; y = z; }
            return z;
        }
        /// <summary>
        /// Fills 1280 entries, five blocks of 256. Entry index1 + 0x100*i (i = 0..4) joins two
        /// successive states of a linear congruential sequence: the low 16 bits of the first go to
        /// the high half and the low 16 bits of the second to the low half. The seed is fixed, so
        /// every call builds the same table.
        /// </summary>
        public static void prepareCryptTable()
        {
            cryptTable = new uint[1280];
            uint seed = 0x00100001, index1 = 0, index2 = 0, i = 0;
            for (index1 = 0; index1 < 0x100; index1++)
            {
                for (index2 = index1, i = 0; i < 5; i++, index2 += 0x100)
                {
                    uint temp1, temp2;
                    seed = (seed * 125 + 3) % 0x2AAAAB;
                    temp1 = (seed & 0xFFFF) << 0x10;
                    seed = (seed * 125 + 3) % 0x2AAAAB;
                    temp2 = (seed & 0xFFFF);
                    cryptTable[index2] = (temp1 | temp2);
                }
            }
        }
        /// <summary>
        /// Each UTF-16 character is fed in as its high byte, then its low byte. Each byte indexes
        /// the 256-entry block starting at type, and uint arithmetic wraps. type + 255 must stay
        /// below 1280, so type can be at most 1024. The default 0x200 uses the third block.
        /// cryptTable must already be built.
        /// </summary>
        public static uint HashString(string str, int type = 0x200)
        {
            uint seed1 = 0x7FED7FED, seed2 = 0xEEEEEEEE;
            uint i, j;
            for (int y = 0; y < str.Length; y++)
            {
                i = (uint)str[y] >> 8;
                j = str[y] & 0xffu;
                seed1 = (cryptTable[type + i] ^ (seed1 + seed2));
                seed2 = i + seed1 + seed2 + (seed2 << 5) + 3;
                seed1 = (cryptTable[type + j] ^ (seed1 + seed2));
                seed2 = j + seed1 + seed2 + (seed2 << 5) + 3;
            }
            return seed1; 
        }


        /// <summary>
        /// Classical scaling of a square distance matrix into maxp coordinates per row. It centres
        /// -0.5·d² on both sides, takes a symmetric eigendecomposition, and scales the leading
        /// eigenvectors by the square root of their eigenvalues. maxp must not exceed N, or the
        /// eigenvalue index runs out of range.
        /// </summary>
        public static double[,] pcoa(double[,] dist, int maxp)
        {
            double[,] A = Clone(dist);
            double[,] B = Clone(dist);
            int N = dist.GetLength(0);// i=row num=the number of vectors, j=clm= length of a vector
            double mind = 100.0;
            for (int i = 0; i < N; i++)
            {
                for (int j = i + 1; j < N; j++)
                {
                    if (mind > dist[i, j]) { mind = dist[i, j]; }
                }
            }
            for (int i = 0; i < N; i++)
            {
                dist[i, i] = 0.0;
                for (int j = 0; j < N; j++)
                {
                    // B becomes the centring matrix I - 1/N. For N = 3 the diagonal is 2/3 and
                    // every other entry is -1/3.
                    B[i, j] = -1.0 / N;
                    A[i, j] = -0.5 * A[i, j] * A[i, j];
                }
                B[i, i] += 1.0;
            }
            Matrix<double> Ma = Matrix<double>.Build.DenseOfArray(A);
            Matrix<double> Mb = Matrix<double>.Build.DenseOfArray(B);
            // Double centring makes every row and column of the result sum to zero.
            Ma = Mb * Ma * Mb;
            var evd = Ma.Evd(Symmetricity.Symmetric);
            Matrix<double> M = evd.EigenVectors;
            Vector<System.Numerics.Complex> L = evd.EigenValues;
            int LN = L.Count;
            int[] LA = new int[LN];
            for (int i = 0; i < (LN); i++) { LA[i] = i; }
            // Sorts indices by Re - |Im| of the eigenvalues, largest first, so column 0 is the
            // leading axis and axes of negative eigenvalues come last.
            for (int i = 0; i < (LN); i++)
            {
                for (int j = (i + 1); j < LN; j++)
                {
                    if (L[LA[i]].Real - Math.Abs(L[LA[i]].Imaginary) < L[LA[j]].Real - Math.Abs(L[LA[j]].Imaginary))
                    {
                        int temp = LA[i];
                        LA[i] = LA[j];
                        LA[j] = temp;
                    }
                }
            }
            double[,] d = new double[N, maxp];
            double[] h2 = new double[maxp];
            // Each axis is scaled by sqrt|λ|, with its sign chosen from row 0's eigenvector entry.
            // This makes row 0's coordinate non-negative on every axis, so the output's
            // orientation does not depend on the eigen solver's sign choice.
            if (N > 0) { for (int i = 0; i < maxp; i++) { h2[i] = Math.Sqrt(Math.Abs(L[LA[i]].Real)) * (M[0, LA[i]] >= 0.0 ? +1 : -1); } }
            for (int i = 0; i < N; i++)
            {
                for (int j = 0; j < maxp; j++)
                {
                    d[i, j] = M[i, LA[j]] * h2[j];
                }
            }
            return d;
        }
        /// <summary>
        /// Renders every ';'-separated tree that contains '(' into one picture, stacked top to
        /// bottom. It returns null when the text has no ')' or when a tree has zero total depth. If
        /// the computed height exceeds maxheight, it returns a blank white image of that height.
        /// </summary>
        public static Image draw(string at1, int fontsize = 12, int left = 10, int right = 40, int linesep = 8, int picwidth = 640, int maxheight = 640, int header = 30, int footer = 20,bool bold=false,bool italic=false,bool subname=false)
        {
            if (at1.LastIndexOf(")") == -1) { return null; }
            // Drops everything after the last ')' and appends ";". Any root label or length on the
            // final tree is therefore discarded.
            at1 = at1.Substring(0, at1.LastIndexOf(")")) + ");";
            string[] nwks = at1.Replace("\r", "").Replace("\n", "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            int picheight = 0;
            int countPic = 0;
            foreach (string nwk in nwks)
            {
                if (nwk.Contains("("))
                {
                    int countleaf = countchar(nwk, ',') + 1;
                    // The leaf count is commas + 1. With the defaults, trees of 3 and 4 leaves
                    // need 30+20+3·20 = 110 and 50+4·20 = 130 pixels, plus one more 50, for 290 in
                    // all.
                    if (countleaf > 0) { picheight += header + footer + countleaf * (fontsize + linesep); countPic++; }
                }
            }
            picheight += header + footer;
            Bitmap pic = new Bitmap(picwidth, picheight);
            var pictureGraphics = Graphics.FromImage(pic);
            pictureGraphics.Clear(Color.White);
            if (picheight <= maxheight)
            {
                int cheight = header;
                int n = 1;
                foreach (string nwk in nwks)
                {
                    // Reset per tree so that tree's right margin grows with its own longest label.
                    // For example, 6-character names at size 12 add 6·12·2.2/3 = 52.8 pixels to
                    // right.
                    maxnamelen = 0;
                    if (nwk.Contains("("))
                    {
                        int countleaf = countchar(nwk, ',') + 1;
                        if (countleaf > 0)
                        {
                            branch root = new branch();
                            root.len = 0; root.x = 0; root.y = 0; root.name = "";
                            // Text after the tree's last ')' is read as "name:length" for the
                            // root. Only trees before the last one in the input can still carry
                            // such text. double.Parse follows the current culture's decimal
                            // separator.
                            if (nwk.Substring(nwk.LastIndexOf(")") + 1, nwk.Length - nwk.LastIndexOf(")") + 1 - 2).Contains(":"))
                            {
                                root.len = double.Parse(nwk.Substring(nwk.LastIndexOf(":") + 1, nwk.Length - nwk.LastIndexOf(":") - 1));
                                root.name = nwk.Substring(nwk.LastIndexOf(")") + 1, nwk.LastIndexOf(":") - nwk.LastIndexOf(")") - 1);
                            }
                            // cy numbers leaves top to bottom as getbranch reaches them, and maxx
                            // records the furthest tip. Both must be zeroed before each tree is
                            // parsed.
                            cy = 0; maxx = 0;
                            root.sub = getbranch(nwk, ref root);
                            // plot divides the drawing width by maxx, so a tree whose branch
                            // lengths are all zero aborts the whole drawing.
                            if (maxx == 0) { pictureGraphics.Dispose(); pic.Dispose(); return null; }
                            plot(n++, countleaf, cheight, root, pictureGraphics, fontsize, left, (int)(right + maxnamelen*fontsize*2.2/3), linesep, picwidth, header, footer,bold,italic,subname);
                            cheight += header + footer + countleaf * (fontsize + linesep);
                        }
                    }
                }
            }
            pictureGraphics.Dispose();
            Stream w1 = new MemoryStream();
            // The picture is written as GIF into memory and reloaded. The stream is left open
            // because an image loaded from a stream needs that stream for its lifetime.
            pic.Save(w1, ImageFormat.Gif);
            pic.Dispose();
            return Image.FromStream(w1);
        }
        /// <summary>
        /// Draws one tree at vertical offset cheight + header, then a scale bar. rateScaleX is
        /// pixels per unit of branch length, and rateScaleY is pixels per leaf row.
        /// </summary>
        static void plot(int n, int nspecies, int cheight, branch root, Graphics tg, int fontsize, int left, int right, int linesep, int picwidth, int header, int footer,bool bold,bool italic,bool subname)
        {
            Pen p1 = new Pen(Brushes.Black, 2.0f);
            double rateScaleX = (picwidth - left - right) / maxx, rateScaleY = fontsize + linesep;
            FontStyle fs1 = FontStyle.Regular;
            if (bold) { fs1 = fs1 | FontStyle.Bold; }
            if (italic) { fs1 = fs1 | FontStyle.Italic; }
            plotbranch(root, p1, tg, rateScaleX, rateScaleY, left, cheight + header, fontsize, fs1,subname);
            // Picks a power of ten, scaleLen, so the bar's pixel length falls in [20, 200). For
            // rateScaleX = 1500: 1500 → 150, so scaleLen = 0.1 and the bar is 150 px labelled
            // "0.1". For rateScaleX = 5: 5 → 50, so scaleLen = 10.
            double scaleLen = 1; double test = rateScaleX;
            if (test >= 200)
            {
                while (test >= 200) { test /= 10; scaleLen /= 10; }
            }
            if (test < 20)
            {
                while (test < 20) { test *= 10; scaleLen *= 10; }
            }
            tg.DrawLine(p1, new PointF(left, header), new PointF((float)(left + rateScaleX * scaleLen), header));
            StringFormat sf = new StringFormat(); sf.Alignment = StringAlignment.Center; sf.LineAlignment = StringAlignment.Near;
            // The label box is 300 px wide and centred on the bar's midpoint, so the text sits
            // centred under the bar.
            using (Font font = new Font("Times New Roman", fontsize)) { tg.DrawString(scaleLen.ToString(), font, Brushes.Black, new RectangleF((float)(left - 150 + rateScaleX * scaleLen / 2), header + 2, 300, 100), sf); }
            sf.Dispose(); p1.Dispose();
        }
        /// <summary>
        /// Recursively draws a subtree. A node's horizontal line runs from x to x + len at row y.
        /// Internal nodes get a vertical line at their end x, spanning from the first to the last
        /// child's row. Labels go just right of the branch end, in a 140×40 box centred on the row.
        /// Leaves are always labelled, and internal nodes only when subname is set.
        /// </summary>
        static void plotbranch(branch root, Pen p, Graphics tg, double scaleX, double scaleY, float zx, float zy, int fontsize, FontStyle fs,bool subname)
        {
            if (root.sub.Length > 1)
            {
                tg.DrawLine(p, new PointF((float)(zx + scaleX * (root.x + root.len)), (float)(zy + root.sub[0].y * scaleY)), new PointF((float)(zx + scaleX * (root.x + root.len)), (float)(zy + root.sub[root.sub.Length - 1].y * scaleY)));
            }
            tg.DrawLine(p, new PointF((float)(zx + scaleX * (root.x + root.len)), (float)(zy + root.y * scaleY)), new PointF((float)(zx + scaleX * (root.x)), (float)(zy + root.y * scaleY)));
            StringFormat sf = new StringFormat(); sf.Alignment = StringAlignment.Near; sf.LineAlignment = StringAlignment.Center;
            if (subname || root.sub.Length==0) { using (Font font = new Font("Times New Roman", fontsize,fs)) { tg.DrawString(root.name, font, Brushes.Black, new RectangleF((float)(zx + 5 + scaleX * (root.x + root.len)), (float)(zy + root.y * scaleY) - 20, 140, 40), sf); } }
            sf.Dispose();
            foreach (branch br in root.sub) { plotbranch(br, p, tg, scaleX, scaleY, zx, zy,fontsize,fs,subname); }
        }
        /// <summary>
        /// x is where the branch starts (its parent's end), len is its length, and y is a row in
        /// leaf units. Leaves get 0, 1, 2 and so on; an internal node gets the mean of its
        /// children's rows. Being a struct, a child is changed in place through its array slot.
        /// </summary>
        struct branch
        {
            public double len;
            public double x;//across
            public double y;//down
            public string name;
            public branch[] sub;
        }
        /// <summary>
        /// Parses the top-level children of the text a, which must start with '(', and fills
        /// parent.y. Every child needs a ":length". Trace for "(A:1,(B:2,C:3):4)" with a parent at
        /// x=0, len=0: A gets x=0, len=1, y=0. The second child gets x=0, len=4, and recursion
        /// places B at x=4, y=1 and C at x=4, y=2. That makes maxx 7, the second child's y 1.5 and
        /// the parent's y 0.75.
        /// </summary>
        static branch[] getbranch(string a, ref branch parent)
        {
            int p1 = 0, p2 = 1;
            // The first pass counts commas at depth 1 to size the children array. p1 ends at 0 for
            // balanced text.
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] == '(') { p1++; }
                else if (a[i] == ')') { p1--; }
                if (p1 == 1 && a[i] == ',') { p2++; }
            }
            branch[] children = new branch[p2];
            int ch = 0;
            int ki = 0; int k2 = 0; bool flag = true;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] == '(' & flag) { flag = false; ki = i + 1; }
                // Depth is tested before the current character updates it. A ',' or ')' seen at
                // depth 1 therefore closes a child, including the ')' that closes the whole list.
                if (p1 == 1)
                {
                    if (a[i] == ':') { k2 = i + 1; }
                    if (a[i] == ',' || a[i] == ')')
                    {
                        children[ch].x = parent.x + parent.len;
                        children[ch].y = 0;
                        children[ch].len = double.Parse(a.Substring(k2, i - k2));
                        if (maxx < children[ch].x + children[ch].len) { maxx = children[ch].x + children[ch].len; }
                        // The name starts after the nearest ',', ')' or '(' before the colon. If
                        // that character is ')', the child has its own subtree.
                        int p3 = 1 + Math.Max(Math.Max(a.LastIndexOf(',', k2), a.LastIndexOf(')', k2)), a.LastIndexOf('(', k2));
                        children[ch].name = a.Substring(p3, k2 - p3 - 1);
                        if(children[ch].name.Length > maxnamelen) { maxnamelen = children[ch].name.Length; }
                        if (a[p3 - 1] == ')')
                        {
                            // Recursion gets the child's text from ki up to two characters before
                            // the separator. Anything after the child's closing ')' lies at depth
                            // 0 there and is ignored.
                            children[ch].sub = getbranch(a.Substring(ki, i - ki - 1), ref children[ch]);
                        }
                        else
                        {
                            children[ch].sub = new branch[0];
                            // Leaves take consecutive rows from the shared counter cy, in parse
                            // order.
                            children[ch].y = cy++;
                        }
                        ch++;
                        ki = i + 1;
                    }
                }
                if (a[i] == '(') { p1++; }
                else if (a[i] == ')') { p1--; }
            }
            // parent.y is the average of its children's rows, which centres an internal node on
            // its subtree.
            parent.y = 0;
            foreach (branch br in children) { parent.y += br.y; }
            parent.y /= children.Length;
            return children;
        }
        static int countchar(string a, char b)
        {
            int n = 0;
            foreach (char c in a) { if (c == b) { n++; } }
            return n;
        }

        /// <summary>
        /// Runs 10000 independent k-means restarts in parallel and keeps the one with the smallest
        /// summed getSS. Each point's cluster index goes into chrom, and pos gets a uniform value
        /// in [0, CLen[cluster]). K must not exceed the row count, or seeding never ends, and CLen
        /// needs at least K entries. nthread must be positive or -1, because ParallelOptions
        /// rejects 0.
        /// </summary>
        public void Kmean(int K, double[,] UU, Random grnd, int nthread, ref double[] pos, ref int[] chrom, double[] CLen)
        {
            Cluster[] clsbest = new Cluster[K];
            // minss and clsbest are shared by all runs and are read and written only under
            // lock(this).
            double minss = 1.0e300;
            Parallel.For(0, 10000, new ParallelOptions { MaxDegreeOfParallelism = nthread }, kk =>
            {
                // Each run gets its own Random, seeded from grnd under a lock, so the runs do not
                // share generator state.
                Random rnd;
                lock (this) { rnd = new Random(grnd.Next()); }
                Cluster[] cls = new Cluster[K];
                int NN = UU.GetLength(0);
                List<int> list = new List<int>();
                int cn = 0;
                // Seeds K clusters from distinct random row indices, using the list to reject
                // repeats.
                while (cn < K)
                {
                    int id = rnd.Next(NN);
                    if (!list.Contains(id))
                    {
                        list.Add(id); cls[cn] = new Cluster(UU, id); cn++;
                    }
                }
                bool flag;
                // Alternates centroid updates and nearest-centroid assignment until no cluster
                // reports a change through isChange.
                do
                {
                    for (int i = 0; i < K; i++) { cls[i].getCentroid(); }
                    for (int i = 0; i < NN; i++)
                    {
                        double mind = 1.0e300;
                        int minclusterid = 0;
                        for (int j = 0; j < K; j++)
                        {
                            double tempd = cls[j].getDist(i);
                            if (tempd < mind) { mind = tempd; minclusterid = j; }
                        }
                        cls[minclusterid].Add(i);
                    }
                    flag = false;
                    for (int i = 0; i < K; i++)
                    {
                        if (cls[i].isChange()) { flag = true; break; }
                    }
                } while (flag);
                double smss = 0;
                for (int i = 0; i < K; i++)
                {
                    smss += cls[i].getSS();
                }
                lock (this)
                {
                    if (smss < minss)
                    {
                        // Keeps a reference to the winning run's cluster array.
                        minss = smss; clsbest = cls;
                    }
                }
            });
            pos = new double[UU.GetLength(0)];
            chrom = new int[UU.GetLength(0)];
            for (int i = 0; i < K; i++)
            {
                for (int j = 0; j < clsbest[i].ids.Count; j++)
                {
                    int id = clsbest[i].ids[j];
                    chrom[id] = i;
                    // grnd is used here without a lock because Parallel.For has already returned.
                    pos[id] = grnd.NextDouble() * CLen[i];
                }
            }
        }
        /// <summary>
        /// Exact table values up to 24!, then repeated multiplication from 24!. Results pass
        /// double's range after 170! and become infinity.
        /// </summary>
        public static double Factorial(int n)
        {
            switch (n)
            {
                case 0: return 1;
                case 1: return 1;
                case 2: return 2;
                case 3: return 6;
                case 4: return 24;
                case 5: return 120;
                case 6: return 720;
                case 7: return 5040;
                case 8: return 40320;
                case 9: return 362880;
                case 10: return 3628800;
                case 11: return 39916800;
                case 12: return 479001600;
                case 13: return 6227020800.0;
                case 14: return 87178291200.0;
                case 15: return 1307674368000.0;
                case 16: return 20922789888000.0;
                case 17: return 355687428096000.0;
                case 18: return 6402373705728000.0;
                case 19: return 1.21645100408832E+17;
                case 20: return 2.43290200817664E+18;
                case 21: return 5.109094217170944E+19;
                case 22: return 1.1240007277776077E+21;
                case 23: return 2.585201673888498E+22;
                case 24: return 6.204484017332394E+23;
                default:
                    double val = 6.204484017332394E+23;
                    for (int i = 25; i <= n; i++) { val *= i; }
                    return val;
            }
        }
        /// <summary>
        /// Computed as a ratio of factorials in double. For example, Binomial(5, 2) = 120/2/6 = 10.
        /// For n above 170 this gives infinity over infinity, which is NaN.
        /// </summary>
        public static double Binomial(int n, int r)
        {
            return Factorial(n) / Factorial(r) / Factorial(n - r);
        }
        /// <summary>
        /// For x &lt; 0.5 it uses the reflection formula with Gamma(1 - x). Otherwise it shifts x
        /// down by one, sums GAMMA_P[0] + Σ GAMMA_P[i]/(x+i), and scales by t^(x+0.5)·e^(-t) with t
        /// = x + 7.5.
        /// </summary>
        public static double Gamma(double x)
        {
            int n = 7;
            if (x < 0.5D) { return Math.PI / (Math.Sin(Math.PI * x) * Gamma(1.0D - x)); }
            x -= 1;
            double a = GAMMA_P[0];
            double t = x + n + 0.5D;
            for (int i = 1; i < 9; i++) { a += GAMMA_P[i] / (x + i); }
            return 2.5066282746310007D * Math.Pow(t, x + 0.5D) * Math.Exp(-t) * a;
        }
        /// <summary>
        /// Log-gamma from a six-term series over GAMMA_P2 with shift 5.5. Inputs below the positive
        /// floor are clamped to it, so zero or negative x does not produce a log of zero.
        /// </summary>
        public static double GammaLn(double x)
        {
            if (x < 3.72008E-044D) { return GammaLn(3.72008E-044D); }
            double xx = x;
            double a = GAMMA_P2[0];
            for (int i = 1; i < 7; i++) { a += GAMMA_P2[i] / (++xx); }
            return Math.Log(2.5066282746310007D * a / x) - (x + 5.5D - (x + 0.5D) * Math.Log(x + 5.5D));
        }
        /// <summary>
        /// Log density of a beta distribution whose alpha and beta
        /// are fitted to mean and var by the method of moments. For example, mean 0.5 and var 0.05
        /// give alpha = beta = 2. mean must lie strictly between 0 and 1, or the loop never ends.
        /// </summary>
        public double BetaPDFLn(double mean, double var, double x)
        {
            double alpha = 0; double beta = 0;
            while (true)
            {
                // Method-of-moments fit. If var is too large for mean, alpha or beta goes
                // non-positive and var is cut by 20% until both are positive. For example, mean
                // 0.5 and var 0.3 fails once; var 0.24 then gives alpha = beta ≈ 0.0208.
                alpha = (mean * mean - mean * mean * mean - mean * var) / var;
                beta = (1 - mean) * (mean - mean * mean - var) / var;
                if (alpha > 0 && beta > 0) { break; }
                var *= 0.8;
            }
            // Clamping x away from 0 and 1 keeps both logarithms finite.
            if (x <= 0.0000001) { x = 0.0000001; }
            if (x >= 0.9999999) { x = 0.9999999; }
            return (alpha - 1) * Math.Log(x) + (beta - 1) * Math.Log(1.0 - x) + GammaLn(alpha + beta) - GammaLn(alpha) - GammaLn(beta);
        }
        /// <summary>
        /// Log of a normal density without the constant -0.5·ln(2π). Values are shifted by that
        /// constant, which cancels when values for the same data are compared.
        /// </summary>
        public double NormPDFLn(double mean, double var, double x)
        {
            return -Math.Log(Math.Sqrt(var)) - ((x - mean) * (x - mean)) / (2 * var);
        }
        /// <summary>
        /// Writes a random permutation of 0..n-1 into arr. Each slot holds a random key in the high
        /// bits and its index in the low 16 bits. The pairwise exchange sort orders by key, with
        /// ties broken by index, and the mask then keeps only the index. n must not exceed 65536,
        /// or indices collide in the mask.
        /// </summary>
        public void GetRandSeq(Random rnd, int[] arr)
        {
            int maxn = arr.Length;
            for (int i = 0; i < maxn; i++) { arr[i] = (rnd.Next() << 16) | i; }
            for (int i = 0; i < maxn; i++)
            {
                for (int j = i + 1; j < maxn; j++)
                {
                    if (arr[i] > arr[j]) { int temp = arr[i]; arr[i] = arr[j]; arr[j] = temp; }
                }
            }
            for (int i = 0; i < maxn; i++) { arr[i] = arr[i] & 0xffff; }

        }
        /// <summary>
        /// Array.Copy copies a rectangular array in row-major order. This is a shallow copy, so
        /// reference-type elements are shared with the source.
        /// </summary>
        public static T[,] Clone<T>(T[,] source)
        {
            int size1 = source.GetLength(0);
            int size2 = source.GetLength(1);
            T[,] destination = new T[size1, size2];
            Array.Copy(source, destination, size1 * size2);
            return destination;
        }
        public static T[,,] Clone<T>(T[,,] source)
        {
            int size1 = source.GetLength(0);
            int size2 = source.GetLength(1);
            int size3 = source.GetLength(2);
            T[,,] destination = new T[size1, size2, size3];
            Array.Copy(source, destination, size1 * size2 * size3);
            return destination;
        }
        public static T[] Clone<T>(T[] source)
        {
            T[] destination = new T[source.Length];
            Array.Copy(source, destination, source.Length);
            return destination;
        }
        /// <summary>
        /// Returns a new array holding s1's elements followed by s2's. Neither input is changed.
        /// </summary>
        public static T[] Concatenate<T>(T[] s1, T[] s2)
        {
            T[] res = new T[s1.Length + s2.Length];
            Array.Copy(s1, res, s1.Length);
            Array.Copy(s2, 0, res, s1.Length, s2.Length);
            return res;
        }
        /// <summary>
        /// Next leaf row for the tree parser. Reset per tree in draw.
        /// </summary>
        public static double cy;
        /// <summary>
        /// Largest x + len over all branches of the tree being parsed, used by plot for horizontal
        /// scaling.
        /// </summary>
        public static double maxx;
        /// <summary>
        /// Lower triangle of binomial coefficients for n and r below 20, filled in Form1_Load.
        /// </summary>
        double[,] BINOMIAL;
        /// <summary>
        /// A 13×1 column of ones, built in Form1_Load.
        /// </summary>
        public static Matrix<double> VecOne;
        public static _collect[,] s4pool;
        public static double[] truepos;
        public static int[] truechrom;
        public static _r2[,] truer2;
        public static double truess;
        /// <summary>
        /// Number of processes a batch grid is shared by (b in "ab"). It divides thread counts, so
        /// it is never 0.
        /// </summary>
        public static int glodiv = 1;
        /// <summary>
        /// Simulation4 splits each allele frequency into s4sep bins, collects s4count samples per
        /// bin pair (s4tc counts them all), and keeps every sample when s4debug is set.
        /// </summary>
        public static int s4sep = 20;
        public static int s4count = 1000;
        public static bool s4debug = false;
        public static int s4tc;
        public static int ctid;
        public static int locithreshold = 30;
        /// <summary>
        /// Built by prepareCryptTable and read by HashString.
        /// </summary>
        public static uint[] cryptTable;
        /// <summary>
        /// Longest child name seen while parsing the current tree, used by draw to widen the right
        /// margin.
        /// </summary>
        public static int maxnamelen;
        /// <summary>
        /// Series coefficients for Gamma, which reads all nine.
        /// </summary>
        static readonly double[] GAMMA_P = { 0.99999999999980993, 676.5203681218851, -1259.1392167224028,
            771.32342877765313, -176.61502916214059, 12.507343278686905, -0.13857109526572012,
            9.9843695780195716E-6, 1.5056327351493116E-7 };
        /// <summary>
        /// Series coefficients for GammaLn, which reads all seven.
        /// </summary>
        static readonly double[] GAMMA_P2 = { 1.000000000190015, 76.18009172947146, -86.50532032941677,
            24.01409824083091, -1.231739572450155, 0.1208650973866179E-2, -0.5395239384953E-5 };

        /// <summary>
        /// Builds the shared tables first, including cryptTable, so handlers started from the
        /// command line find them ready. With exactly two arguments, a case-insensitive first
        /// argument "s1" to "s6" puts the second into textBox1 and calls the matching button
        /// handler with null sender and event arguments.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            double[,] A1 = { { 1 }, { 1 }, { 1 }, { 1 }, { 1 }, { 1 }, { 1 }, { 1 }, { 1 }, { 1 }, { 1 }, { 1 }, { 1 } };
            VecOne = Matrix<double>.Build.DenseOfArray(A1);

            toolStripButton11.Tag = 0;
            toolStripButton9.Tag = 1;
            toolStripButton10.Tag = 2;

            BINOMIAL = new double[20, 20];
            for (int i = 0; i < 20; i++) { for (int j = 0; j <= i; j++) { BINOMIAL[i, j] = Binomial(i, j); } }

            toolStripComboBox1.SelectedIndex = 1;
            prepareCryptTable();
            if (ARGS.Length == 2 && ARGS[0].ToLower() == "s1") { textBox1.Text = ARGS[1]; toolStripButton6_Click(null, null); }
            if (ARGS.Length == 2 && ARGS[0].ToLower() == "s2") { textBox1.Text = ARGS[1]; toolStripButton5_Click(null, null); }
            if (ARGS.Length == 2 && ARGS[0].ToLower() == "s3") { textBox1.Text = ARGS[1]; toolStripButton7_Click(null, null); }
            if (ARGS.Length == 2 && ARGS[0].ToLower() == "s4") { textBox1.Text = ARGS[1]; toolStripButton13_Click(null, null); }
            if (ARGS.Length == 2 && ARGS[0].ToLower() == "s5") { textBox1.Text = ARGS[1]; toolStripButton14_Click(null, null); }
            if (ARGS.Length == 2 && ARGS[0].ToLower() == "s6") { textBox1.Text = ARGS[1]; toolStripButton15_Click(null, null); }
        }
        /// <summary>
        /// Each condition is read as exactly three characters: a label, a relation symbol, and a
        /// second label. The condition holds when the strongest relation found between the two
        /// labels' first occurrences in the pattern equals the relation in the condition. Ranks run
        /// ～=1, ≍=2, ≡=3, and any other symbol is 4.
        /// </summary>
        private bool ismatch(string cond, string pattern)
        {
            // A label missing from the pattern gives -1, so the scan then starts at the pattern's
            // first character.
            int a = pattern.IndexOf(cond[0]);
            int b = pattern.IndexOf(cond[2]);
            int c;
            switch (cond[1])
            {
                case '≡': c = 3; break;
                case '≍': c = 2; break;
                case '～': c = 1; break;
                default: c = 4; break;
            }
            int mid1 = Math.Min(a, b);
            int mid2 = Math.Max(a, b);
            int mid3 = 4;
            // Scans the characters strictly between the two labels and keeps the lowest rank seen.
            // For "1≍3" against "H_1≡H_2≍H_3", the labels sit at 2 and 10, ≡ and ≍ lie between
            // them, mid3 becomes 2, and the condition holds. With no relation symbol between them,
            // mid3 stays 4.
            for (int i = mid1 + 1; i < mid2; i++)
            {
                if ((pattern[i] == '≡') & mid3 >= 3) { mid3 = 3; }
                if ((pattern[i] == '≍') & mid3 >= 2) { mid3 = 2; }
                if ((pattern[i] == '～') & mid3 >= 1) { mid3 = 1; }
            }
            return c == mid3;
        }
        /// <summary>
        /// All conditions must hold for the pattern, and an empty condition list accepts every
        /// pattern.
        /// </summary>
        private bool ismatch2(string[] conds, string pattern)
        {
            foreach (string cond in conds)
            {
                if (!ismatch(cond, pattern)) { return false; }
            }
            return true;
        }
        /// <summary>
        /// Splits the alternatives of one numbered pattern group and counts those that satisfy
        /// every condition. It returns "id matches/total" followed by a line break, or an empty
        /// string if none match.
        /// </summary>
        private string ismatch(string[] conds, string _patterns, int id)
        {
            string[] patterns = _patterns.Split(new string[] { ",", " ", "or" }, StringSplitOptions.RemoveEmptyEntries);
            int sum = 0;
            foreach (string pattern in patterns)
            {
                if (ismatch2(conds, pattern)) { sum++; }
            }
            if (sum > 0) { return id + " " + sum + "/" + patterns.Length + "\r\n"; }
            else { return ""; }
        }
        private string CheckTheta(string a)
        {
            // For input "1≍2" only group 2 matches, giving "2 1/1".
            string[] b = a.Split(new string[] { ",", " ", "or" }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder c = new StringBuilder();
            c.Append(ismatch(b, "H_1≡H_2", 1)); c.Append(ismatch(b, "H_1≍H_2", 2)); c.Append(ismatch(b, "H_1～H_2", 3));
            return c.ToString();
        }
        private string CheckGamma(string a)
        {
            // For input "1≡2", group 2 gives "2 1/2". In "H_1≡H_3≍H_2" the symbols between 1 and 2
            // are ≡ and ≍, so the lowest rank is ≍ and that alternative fails.
            string[] b = a.Split(new string[] { ",", " ", "or" }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder c = new StringBuilder();
            c.Append(ismatch(b, "H_1≡H_2≡H_3", 1));
            c.Append(ismatch(b, "H_1≡H_2≍H_3, H_1≡H_3≍H_2", 2));
            c.Append(ismatch(b, "H_1≍H_2≡H_3", 3));
            c.Append(ismatch(b, "H_1≍H_2≍H_3", 4));
            c.Append(ismatch(b, "H_1≡H_2～H_3, H_1≡H_3～H_2", 5));
            c.Append(ismatch(b, "H_2≡H_3～H_1", 6));
            c.Append(ismatch(b, "H_1≍H_2～H_3, H_1≍H_3～H_2", 7));
            c.Append(ismatch(b, "H_1～H_2≍H_3", 8));
            c.Append(ismatch(b, "H_1～H_2～H_3", 9));
            return c.ToString();
        }
        private string CheckDelta(string a)
        {
            // Conditions here are split on commas and spaces. CheckTheta and CheckGamma also
            // accept "or" as a separator.
            string[] b = a.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder c = new StringBuilder();
            // Tests the conditions against 22 numbered groups of four-label patterns. The result
            // lists only the groups with at least one matching alternative, in number order.
            c.Append(ismatch(b, "H_1≡H_2≡H_3≡H_4", 1));
            c.Append(ismatch(b, "H_1≡H_2≍H_3≡H_4", 2));
            c.Append(ismatch(b, "H_1≡H_2～H_3≡H_4", 3));
            c.Append(ismatch(b, "H_1≡H_2≡H_3≍H_4, H_1≡H_2≡H_4≍H_3, H_1≍H_2≡H_3≡H_4, H_2≍H_1≡H_3≡H_4", 4));
            c.Append(ismatch(b, "H_1≡H_2～H_3≍H_4, H_1≍H_2～H_3≡H_4", 5));
            c.Append(ismatch(b, "H_1≡H_3≡H_4～H_2, H_2≡H_3≡H_4～H_1, H_1≡H_2≡H_3～H_4, H_1≡H_2≡H_4～H_3", 6));
            c.Append(ismatch(b, "H_1～H_2≍H_3≡H_4, H_2～H_1≍H_3≡H_4, H_1≡H_2≍H_3～H_4, H_1≡H_2≍H_4～H_3", 7));
            c.Append(ismatch(b, "H_1～H_2～H_3≡H_4, H_1≡H_2～H_3～H_4", 8));
            c.Append(ismatch(b, "H_1≍H_2≍H_3≡H_4, H_1≡H_2≍H_3≍H_4", 9));
            c.Append(ismatch(b, "H_1≡H_3≍H_2≡H_4, H_1≡H_4≍H_2≡H_3", 10));
            c.Append(ismatch(b, "H_1≡H_3～H_2≡H_4, H_1≡H_4～H_2≡H_3", 11));
            c.Append(ismatch(b, "H_1≡H_3～H_2≍H_4, H_1≡H_4～H_2≍H_3, H_2≡H_3～H_1≍H_4, H_2≡H_4～H_1≍H_3", 12));
            c.Append(ismatch(b, "H_1≡H_3≍H_2～H_4, H_1≡H_4≍H_2～H_3, H_2≡H_3≍H_1～H_4, H_2≡H_4≍H_1～H_3, H_1≡H_3≍H_4～H_2, H_1≡H_4≍H_3～H_2, H_2≡H_3≍H_4～H_1, H_2≡H_4≍H_3～H_1", 13));
            c.Append(ismatch(b, "H_1≡H_3～H_2～H_4, H_1≡H_4～H_2～H_3, H_2≡H_3～H_1～H_4, H_2≡H_4～H_1～H_3", 14));
            c.Append(ismatch(b, "H_1≡H_3≍H_2≍H_4, H_1≡H_4≍H_2≍H_3, H_2≡H_3≍H_1≍H_4, H_2≡H_4≍H_1≍H_3", 15));
            c.Append(ismatch(b, "H_1≍H_3～H_2≍H_4, H_1≍H_4～H_2≍H_3", 16));
            c.Append(ismatch(b, "H_1≍H_2～H_3≍H_4", 17));
            c.Append(ismatch(b, "H_1≍H_3～H_2～H_4, H_1≍H_4～H_2～H_3, H_2≍H_3～H_1～H_4, H_2≍H_4～H_1～H_3", 18));
            c.Append(ismatch(b, "H_1≍H_2～H_3～H_4, H_1～H_2～H_3≍H_4", 19));
            c.Append(ismatch(b, "H_1～H_2～H_3～H_4", 20));
            c.Append(ismatch(b, "H_1≍H_2≍H_3≍H_4", 21));
            c.Append(ismatch(b, "H_1≍H_2≍H_3～H_4, H_1≍H_2≍H_4～H_3, H_1≍H_3≍H_4～H_2, H_2≍H_3≍H_4～H_1", 22));
            return c.ToString();
        }

    }
}
