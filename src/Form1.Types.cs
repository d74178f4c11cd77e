/*
 * Provides helper types nested in the form, in four groups. The first is a small symbolic algebra:
 * Term is a monomial with a rational coefficient, and Expression sums Terms keyed by a hash of
 * their sorted symbol string, so like terms merge and cancelled terms vanish. The second is
 * agglomerative hierarchical clustering: CLUSTERING repeatedly merges the closest pair in a
 * shrinking distance matrix under one of seven update rules, then prints the tree in Newick form.
 * The third is Cluster, a k-means style cluster over the rows of a data matrix. The last group
 * holds accumulators for pairwise r2 values and frequencies, plus group, which places member ids
 * on a line so that an interpolated r2-versus-distance curve matches the observed r2, either by a
 * simplex search or by parallel simulated annealing, reading Form1 state such as truer2 and
 * truepos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;


namespace LDSymbolic
{
    public partial class Form1 : Form
    {
        #region MathSymbolic
        public partial class Expression
        {
            /// <summary>
            /// Maps a monomial's hash to its Term; AddTerm and MinusTerm keep one entry per key and
            /// drop any entry whose coefficient cancels to zero.
            /// </summary>
            public Dictionary<uint, Term> terms;
            /// <summary>
            /// Builds a new expression. Each term containing d becomes two copies, one with d
            /// renamed d2 and one with d renamed cd, keeping its power and coefficient. A term with
            /// c but no d splits the same way into c2 and cd, and any other term passes through. A
            /// term holding both d and c splits only on d. Example: 3*c*x gives 3*c2*x + 3*cd*x.
            /// Adding through AddTerm merges the results with like terms already produced.
            /// </summary>
            public Expression Split()
            {
                Expression e = new Expression();
                foreach (Term t in terms.Values)
                {
                    if (t.symbols.ContainsKey("d"))
                    {
                        e.AddTerm(t.Replace("d", "d2")); e.AddTerm(t.Replace("d", "cd"));
                    }
                    else if (t.symbols.ContainsKey("c"))
                    {
                        e.AddTerm(t.Replace("c", "c2")); e.AddTerm(t.Replace("c", "cd"));
                    }
                    else
                    {
                        e.AddTerm(t);
                    }

                }
                return e;
            }
            public Expression()
            {
                terms = new Dictionary<uint, Term>();
            }
            /// <summary>
            /// Copies every term through Term(t, 1), so the new expression owns fresh Term objects
            /// and later in-place Add or Minus calls on it leave A untouched; the operators rely on
            /// this to return results without changing their operands.
            /// </summary>
            public Expression(Expression A)
            {
                terms = new Dictionary<uint, Term>();
                foreach (Term t in A.terms.Values)
                {
                    terms[t.hash] = new Term(t, 1);
                }
            }
            public string Print()
            {
                // Sorting by symbol string makes the output independent of dictionary order, and
                // the constant term, whose str is empty, comes first. Example: {x: 1/2, constant:
                // -3} prints as -3+1/2*x, and an expression with no terms prints 0.
                List<Term> sortterms = terms.Values.OrderBy(o => o.str).ToList();
                StringBuilder sb = new StringBuilder();
                foreach (Term t in sortterms)
                {
                    t.Print(sb);
                }
                if (sb.Length == 0) { sb.Append("0"); }
                return sb.ToString();
            }
            /// <summary>
            /// A zero term is ignored. A new key stores a copy of t rather than t itself, because
            /// later additions change the stored Term in place through Add. An entry that cancels
            /// to zero is removed afterwards, so Print never shows a 0 coefficient and terms holds
            /// only nonzero terms.
            /// </summary>
            public void AddTerm(Term t)
            {
                if (t.f1 == 0) { return; }
                if (terms.ContainsKey(t.hash)) { terms[t.hash].Add(t); }
                else { terms[t.hash] = new Term(t, 1); }
                if (terms[t.hash].f1 == 0) { terms.Remove(t.hash); }
            }
            /// <summary>
            /// Mirrors AddTerm with the sign flipped: an unseen term is stored as its negated copy
            /// via Term(t, -1).
            /// </summary>
            public void MinusTerm(Term t)
            {
                if (t.f1 == 0) { return; }
                if (terms.ContainsKey(t.hash)) { terms[t.hash].Minus(t); }
                else { terms[t.hash] = new Term(t, -1); }
                if (terms[t.hash].f1 == 0) { terms.Remove(t.hash); }
            }
            /// <summary>
            /// The operators work on a copy of A, so A keeps its terms and the result is a new
            /// expression.
            /// </summary>
            public static Expression operator +(Expression A, Term b)
            {
                Expression C = new Expression(A);
                C.AddTerm(b);
                return C;
            }
            public static Expression operator -(Expression A, Term b)
            {
                Expression C = new Expression(A);
                C.MinusTerm(b);
                return C;
            }
            public static Expression operator +(Expression A, Expression B)
            {
                Expression C = new Expression(A);
                foreach (Term t in B.terms.Values)
                {
                    C.AddTerm(t);
                }
                return C;

            }
            public static Expression operator -(Expression A, Expression B)
            {
                Expression C = new Expression(A);
                foreach (Term t in B.terms.Values)
                {
                    C.MinusTerm(t);
                }
                return C;

            }
            /// <summary>
            /// Distributes: every pair of terms from A and B is multiplied and added in, so like
            /// products merge; a terms in A and b in B cost a*b multiplications. An empty operand
            /// gives the empty expression, which prints 0.
            /// </summary>
            public static Expression operator *(Expression A, Expression B)
            {
                Expression C = new Expression();
                foreach (Term at in A.terms.Values)
                {
                    foreach (Term bt in B.terms.Values)
                    {
                        C.AddTerm(at * bt);
                    }
                }
                return C;
            }
            public static Expression operator *(Expression A, Term b)
            {
                Expression C = new Expression();
                foreach (Term t in A.terms.Values)
                {
                    C.AddTerm(t * b);
                }
                return C;
            }
            /// <summary>
            /// Delegates to Term * Term with the expression's term first; the product doesn't
            /// depend on the order, because powers are summed and numerators and denominators
            /// multiplied.
            /// </summary>
            public static Expression operator *(Term b, Expression A)
            {
                Expression C = new Expression();
                foreach (Term t in A.terms.Values)
                {
                    C.AddTerm(t * b);
                }
                return C;
            }
            /// <summary>
            /// Scales every coefficient by f1; with f1 = 0 every product has a zero numerator,
            /// AddTerm discards it, and the result is empty.
            /// </summary>
            public static Expression operator *(Expression A, int f1)
            {
                Expression C = new Expression();
                foreach (Term t in A.terms.Values)
                {
                    C.AddTerm(t * f1);
                }
                return C;
            }
            public static Expression operator *(int f1, Expression A)
            {
                Expression C = new Expression();
                foreach (Term t in A.terms.Values)
                {
                    C.AddTerm(t * f1);
                }
                return C;
            }
        }
        /// <summary>
        /// A monomial f1/f2 times a product of symbols. The coefficient is kept in lowest terms
        /// with its sign on f1. symbols maps each name to its power, and str lists them in ordinal
        /// order, so like terms share str and hash = HashString(str), their key in
        /// Expression.terms.
        /// </summary>
        public class Term
        {
            public long f1, f2;
            public Dictionary<string, int> symbols = new Dictionary<string, int>();
            public string str;
            public uint hash;
            /// <summary>
            /// Repeated names raise the power: Term(1, 1, "x", "x") holds x^2. Update then reduces
            /// the fraction and builds str and hash, so a constructed Term is ready to serve as a
            /// key; with no names str is empty and the Term is a constant.
            /// </summary>
            public Term(long _f1, long _f2, params string[] names)
            {
                f1 = _f1; f2 = _f2;
                foreach (string name in names) { AddSymbol(name, 1); }
                Update();
            }
            /// <summary>
            /// Copies t with f1 multiplied by sign: 1 copies, -1 negates, and operator *(Term, int)
            /// passes any integer. The symbol dictionary is copied, so edits to the copy don't
            /// reach t, while str and hash are reused because the symbols are unchanged.
            /// </summary>
            public Term(Term t, int sign)
            {
                f1 = t.f1 * sign; f2 = t.f2;
                symbols = new Dictionary<string, int>(t.symbols);
                str = t.str; hash = t.hash;
            }
            /// <summary>
            /// Adds power to the name's existing power, starting from 0 when the name is absent;
            /// str and hash are not refreshed, so Update must follow.
            /// </summary>
            private void AddSymbol(string name, int power)
            {
                symbols.TryGetValue(name, out int old);
                symbols[name] = old + power;
            }
            /// <summary>
            /// Divides both parts by g = GCD(f1, f2), negating g when f2 is negative so the sign
            /// moves to the numerator; with GCD giving 2, the fraction 2/-4 becomes -1/2.
            /// </summary>
            private void Reduce()
            {
                long g = GCD(f1, f2);
                if (f2 < 0) { g = -g; }
                f1 /= g; f2 /= g;
            }
            private void Update()
            {
                Reduce();
                // Names are joined in ordinal order, with powers other than 1 written as ^power,
                // so {y:1, x:2} gives x^2*y whatever order the symbols were added in.
                str = string.Join("*", symbols.OrderBy(o => o.Key, StringComparer.Ordinal).Select(o => o.Value == 1 ? o.Key : o.Key + "^" + o.Value));
                hash = HashString(str);
            }
            /// <summary>
            /// Returns a renamed copy and leaves this Term unchanged. The old power is added to any
            /// power the new name already has, so replacing d with cd in cd*d^2 gives cd^3; when
            /// oldName is absent the plain copy is returned.
            /// </summary>
            public Term Replace(string oldName, string newName)
            {
                Term t = new Term(this, 1);
                if (t.symbols.TryGetValue(oldName, out int power))
                {
                    t.symbols.Remove(oldName);
                    t.AddSymbol(newName, power);
                    t.Update();
                }
                return t;
            }
            /// <summary>
            /// Add and Minus change this Term in place; Expression calls them only on its own
            /// stored copies.
            /// </summary>
            public void Add(Term t) { AddFraction(t.f1, t.f2); }
            public void Minus(Term t) { AddFraction(-t.f1, t.f2); }
            /// <summary>
            /// Adds g1/g2 over the common denominator f2/g*g2 with g = GCD(f2, g2), then reduces.
            /// Example: 1/6 + 1/4 gives g = 2, numerator 1*2 + 1*3 = 5 and denominator 3*4 = 12, so
            /// 5/12.
            /// </summary>
            private void AddFraction(long g1, long g2)
            {
                long g = GCD(f2, g2);
                f1 = f1 * (g2 / g) + g1 * (f2 / g);
                f2 = f2 / g * g2;
                Reduce();
            }
            public void Print(StringBuilder sb)
            {
                // A sign is written for every term, then the absolute numerator, /denominator when
                // it isn't 1, and *symbols when there are any. So -3/2*x^2 and +1 are possible
                // outputs, and Expression.Print can concatenate terms directly.
                sb.Append(f1 < 0 ? "-" : "+").Append(Math.Abs(f1));
                if (f2 != 1) { sb.Append("/").Append(f2); }
                if (str.Length > 0) { sb.Append("*").Append(str); }
            }
            /// <summary>
            /// Multiplies numerators and denominators and sums the powers of shared names, then
            /// reduces: (1/2*x)*(2/3*x*y) gives 2/6 = 1/3 with x^2*y.
            /// </summary>
            public static Term operator *(Term a, Term b)
            {
                Term t = new Term(a.f1 * b.f1, a.f2 * b.f2);
                foreach (var s in a.symbols) { t.AddSymbol(s.Key, s.Value); }
                foreach (var s in b.symbols) { t.AddSymbol(s.Key, s.Value); }
                t.Update();
                return t;
            }
            /// <summary>
            /// Uses the copy constructor's sign factor as the multiplier, then reduces: 1/4 times 2
            /// gives 2/4, reduced to 1/2. Multiplying by 0 leaves a zero numerator, which
            /// Expression.AddTerm discards.
            /// </summary>
            public static Term operator *(Term a, int b)
            {
                Term t = new Term(a, b);
                t.Reduce();
                return t;
            }
        }
        #endregion
        #region CLUSTERING
        /// <summary>
        /// Input for clustering: n items, their labels in names, an n by n distance matrix in dist
        /// and a per-item color. The clustering reads both halves of dist, so it should be
        /// symmetric.
        /// </summary>
        public class DIST
        {
            public int n;
            public string title;
            public string[] names;
            public double[,] dist;
            public int[] color;
        }
        /// <summary>
        /// Working state: dcur holds distances among the ncur current clusters and node[k] is the
        /// tree for row k. Each round merges the closest pair until one tree remains.
        /// </summary>
        public class CLUSTERING : DIST
        {
            // Single Linkage
            // Complete Linkage
            // UPGMA
            // WPGMA
            // UPGMC
            // WPGMC
            // Ward
            public int method;
            /// <summary>
            /// Appended to the title to label the printed tree.
            /// </summary>
            public string method_name;
            /// <summary>
            /// Only the top-left ncur by ncur block is meaningful. dnew is the scratch buffer that
            /// ReduceMatrix fills and then swaps with dcur, so no matrix is allocated per merge.
            /// </summary>
            public double[,] dcur;
            int ncur;
            public double[,] dnew;
            public List<NODE> node;
            /// <summary>
            /// Leaves carry endname, and their x is the leaf index. Inner nodes keep both children,
            /// take x as the mean of the children's x and y as the merge height. id lists the leaf
            /// indices beneath a node, and its length is the cluster size used by the size-weighted
            /// rules.
            /// </summary>
            public class NODE
            {
                public bool isend;
                public string endname;
                public double x;
                public double y;
                public int[] id;
                public NODE left;
                public NODE right;
            }

            public StringBuilder sb;

            /// <summary>
            /// Labels item i with lid[i] as text and keeps _dist as given, without copying it; n
            /// comes from lid, so _dist must be at least n by n. Clustering works on a clone, so
            /// dist itself is never changed.
            /// </summary>
            public CLUSTERING(double[,] _dist, int[] lid)
            {//初期化コンストラクタ
                n = lid.Length;

                title = "aaa";

                names = new string[n];
                color = new int[n];
                for (int i = 0; i < n; i++)
                {
                    names[i] = lid[i].ToString();
                    color[i] = 0;
                }

                dist = _dist;


            }
            /// <summary>
            /// Runs one full clustering with rule method2 and label name. All working fields are
            /// reset first, so one object can run several methods over the same distances. The tree
            /// text goes into both out2 and sb1.
            /// </summary>
            public void Clustering(StringBuilder sb1, int method2, string name, List<string> out2)
            {
                method_name = name;
                method = method2;
                node = new List<NODE>();
                sb = new StringBuilder();
                ncur = n;
                dcur = Clone(dist);
                // Negative distances found in the lower triangle are clamped to zero on both
                // halves before any merge.
                for (int i = 0; i < n; i++)
                {
                    for (int j = 0; j < i; j++)
                    {
                        if (dcur[i, j] < 0)
                        {
                            dcur[i, j] = dcur[j, i] = 0;
                        }
                    }
                }
                dnew = Clone(dcur);
                dnew = new double[n, n];

                // Leaf k starts at row k of dcur; the merge loop keeps node entries and matrix
                // rows in the same order.
                for (int i = 0; i < n; i++)//葉の生成
                {
                    NODE t = new NODE();
                    t.isend = true;
                    t.endname = names[i];
                    t.x = i;
                    t.y = 0;
                    t.id = new int[] { i };
                    t.left = null; t.right = null;
                    node.Add(t);
                }

                // Must run after the leaves and dcur are set up, and before Print, which starts
                // from node[0], the only node left after the merges.
                Clustering();

                Print();
                out2.Add(sb.ToString());
                sb1.Append(sb);
            }
            /// <summary>
            /// The first call passes no node and starts from the root, prefixed by the title and
            /// method name with spaces and colons turned into underscores, since a colon separates
            /// a label from its length. Each child is followed by its branch length, the parent's
            /// height minus its own, with eight decimals. Example: two leaves at distance 2 under
            /// name UPGMA print as aaa_UPGMA:(0:1.00000000,1:1.00000000); because the root height
            /// is 2/2 = 1.
            /// </summary>
            public void Print(NODE c = null, double cy = 0)
            {
                if (c == null)
                {
                    c = node[0];
                    if (c.isend)
                    {
                        sb.Append(title.Replace(" ", "_").Replace(":", "_") + "_" + method_name + ":" + c.endname + ":0;\r\n");
                    }
                    else
                    {

                        sb.Append(title.Replace(" ", "_").Replace(":", "_") + "_" + method_name + ":(");
                        Print(c.left, c.y);
                        sb.Append(",");
                        Print(c.right, c.y);
                        sb.AppendLine(");");
                    }
                    return;
                }

                // A leaf's height is 0, so its branch length equals its parent's height.
                if (c.isend)
                {
                    sb.Append(c.endname + ":");
                    sb.Append((cy - c.y).ToString("F8"));
                }
                else
                {
                    sb.Append("(");
                    Print(c.left, c.y);
                    sb.Append(",");
                    Print(c.right, c.y);
                    sb.Append("):");
                    sb.Append((cy - c.y).ToString("F8"));
                }

            }
            public void Clustering()
            {
                // Each pass removes one cluster, so n items take n - 1 merges.
                while (ncur > 1)
                {
                    NODE t = new NODE();
                    int na = 0;
                    int nb = 0;
                    t.isend = false;
                    t.endname = null;
                    // Height is half the merge distance, so a leaf's branch to its first merge is
                    // half the distance at which it joins.
                    t.y = FindMinIdx(ref na, ref nb) / 2;
                    t.x = (node[na].x + node[nb].x) * 0.5;
                    t.id = Concatenate(node[na].id, node[nb].id);
                    t.left = node[na];
                    t.right = node[nb];


                    // Must run before node is edited, because it reads the sizes of node[na] and
                    // node[nb] and, for rule 6, of every other node by its current index.
                    ReduceMatrix(na, nb);

                    // FindMinIdx returns na < nb, so removing index nb leaves na pointing at the
                    // new node and shifts the later nodes down by one, matching the rows
                    // ReduceMatrix shifted.
                    node[na] = t;
                    node.RemoveAt(nb);
                }
            }
            /// <summary>
            /// Scans the upper triangle only, so a &lt; b. The strict comparison keeps the first
            /// minimum in row order on ties: with distances (0,1) = 2 and (1,2) = 2, the pair (0,1)
            /// is chosen.
            /// </summary>
            public double FindMinIdx(ref int a, ref int b)
            {
                double m = 1E+300;
                for (int i = 0; i < ncur; i++)
                {
                    for (int j = i + 1; j < ncur; j++)
                    {
                        if (m > dcur[i, j])
                        {
                            m = dcur[i, j];
                            a = i; b = j;
                        }
                    }
                }
                return m;
            }
            /// <summary>
            /// Copies dcur into dnew with every row and column past b moved up by one, which drops
            /// b. Row and column a are then overwritten with the merged cluster's distances, and
            /// dnew becomes dcur with ncur decreased. Row b is first copied to index b and then
            /// overwritten by row b + 1, or falls outside the shrunk size when b is last.
            /// </summary>
            public void ReduceMatrix(int a1, int b1)
            {
                int a = Math.Min(a1, b1);
                int b = Math.Max(a1, b1);
                for (int i = 0; i < ncur; i++)
                {
                    int x = i > b ? i - 1 : i;
                    for (int j = 0; j < ncur; j++)
                    {
                        dnew[x, j > b ? j - 1 : j] = dcur[i, j];
                    }
                }


                // Cluster sizes before the merge.
                int suba = node[a].id.Length;
                int subb = node[b].id.Length;
                // Rule 0 keeps the smaller of the two distances (single linkage).
                if (method == 0)
                {
                    for (int i = 0; i < ncur; i++)
                    {
                        if (i != a && i != b)
                        {
                            int x = i > b ? i - 1 : i;
                            double v1 = dcur[a, i];
                            double v2 = dcur[b, i];

                            double nv = Math.Min(v1, v2);
                            dnew[a, x] = dnew[x, a] = nv;

                        }
                    }
                }
                // Rule 1 keeps the larger distance (complete linkage).
                if (method == 1)
                {
                    for (int i = 0; i < ncur; i++)
                    {
                        if (i != a && i != b)
                        {
                            int x = i > b ? i - 1 : i;
                            double v1 = dcur[a, i];
                            double v2 = dcur[b, i];

                            double nv = Math.Max(v1, v2);
                            dnew[a, x] = dnew[x, a] = nv;

                        }
                    }
                }
                // Rule 2 weights by cluster size (UPGMA): sizes 2 and 1 with distances 4 and 1
                // give (8 + 1) / 3 = 3.
                if (method == 2)
                {
                    for (int i = 0; i < ncur; i++)
                    {
                        if (i != a && i != b)
                        {
                            int x = i > b ? i - 1 : i;
                            double v1 = dcur[a, i];
                            double v2 = dcur[b, i];

                            double nv = (v1 * suba + v2 * subb) / (suba + subb);
                            dnew[a, x] = dnew[x, a] = nv;

                        }
                    }
                }
                // Rule 3 applies the size-weighted centroid update to squared distances and takes
                // the root: sizes 1 and 1, distances 3 and 5, and 4 between the merged pair give
                // sqrt((9 + 25) / 2 - 16 / 4) = sqrt(13).
                if (method == 3)
                {
                    for (int i = 0; i < ncur; i++)
                    {
                        if (i != a && i != b)
                        {
                            int x = i > b ? i - 1 : i;
                            double v1 = dcur[a, i];
                            double v2 = dcur[b, i];
                            double v3 = dcur[a, b];
                            double nv = Math.Sqrt((suba * v1 * v1 + subb * v2 * v2) / (suba + subb) - v3 * v3 * suba * subb / (suba + subb) / (suba + subb));


                            dnew[a, x] = dnew[x, a] = nv;

                        }
                    }
                }
                // Rule 4 is the plain mean of the two distances, ignoring sizes.
                if (method == 4)
                {
                    for (int i = 0; i < ncur; i++)
                    {
                        if (i != a && i != b)
                        {
                            int x = i > b ? i - 1 : i;
                            double v1 = dcur[a, i];
                            double v2 = dcur[b, i];

                            double nv = (v1 + v2) * 0.5;
                            dnew[a, x] = dnew[x, a] = nv;

                        }
                    }
                }
                // Rule 5 is the median update on squared distances, i.e. the centroid rule with
                // both sizes counted as equal.
                if (method == 5)
                {
                    for (int i = 0; i < ncur; i++)
                    {
                        if (i != a && i != b)
                        {
                            int x = i > b ? i - 1 : i;
                            double v1 = dcur[a, i];
                            double v2 = dcur[b, i];
                            double v3 = dcur[a, b];
                            double nv = Math.Sqrt(v1 * v1 * 0.5 + v2 * v2 * 0.5 - v3 * v3 * 0.25);


                            dnew[a, x] = dnew[x, a] = nv;

                        }
                    }
                }
                // Rule 6 is Ward's update on squared distances, weighted by the sizes of a, b and
                // the other cluster i; node[i] still matches dcur's index because the node list
                // hasn't changed yet.
                if (method == 6)
                {
                    for (int i = 0; i < ncur; i++)
                    {
                        if (i != a && i != b)
                        {
                            int x = i > b ? i - 1 : i;
                            double v1 = dcur[a, i];
                            double v2 = dcur[b, i];
                            double v3 = dcur[a, b];
                            int subi = node[i].id.Length;
                            double nv = Math.Sqrt(((suba + subi) * v1 * v1 + (subb + subi) * v2 * v2 - subi * v3 * v3) / (suba + subb + subi));

                            dnew[a, x] = dnew[x, a] = nv;

                        }
                    }
                }


                // Swapping reuses the old dcur as the next scratch buffer.
                double[,] sw = dcur;
                dcur = dnew;
                dnew = sw;
                ncur--;
            }
        }
        #endregion
        #region CCc2
        /// <summary>
        /// One cluster over the rows of UU, whose p columns are coordinates. A round runs Add for
        /// each member, then isChange and getSS, then getCentroid. getCentroid moves ids to idslast
        /// and clears ids for the next round. The constructor seeds ids with one row while centroid
        /// starts at zero.
        /// </summary>
        public class Cluster
        {
            public double[,] UU;
            public double[] centroid;
            public List<int> ids, idslast;

            public int p;
            public Cluster(double[,] _UU, int id)
            {
                UU = _UU;
                idslast = new List<int>();
                ids = new List<int>();
                ids.Add(id);
                p = UU.GetLength(1);
                centroid = new double[p];
            }
            public void Add(int id)
            {
                ids.Add(id);

            }
            /// <summary>
            /// Euclidean distance from row id of UU to the current centroid.
            /// </summary>
            public double getDist(int id)
            {
                double x = 0;
                for (int i = 0; i < p; i++)
                {
                    x += (UU[id, i] - centroid[i]) * (UU[id, i] - centroid[i]);
                }
                return Math.Sqrt(x);
            }
            /// <summary>
            /// With no members, every coordinate becomes 0/0, which is NaN in double arithmetic.
            /// </summary>
            public void getCentroid()
            {
                int n = ids.Count;
                Array.Clear(centroid, 0, p);
                foreach (int id in ids)
                {
                    for (int i = 0; i < p; i++)
                    {
                        centroid[i] += UU[id, i];
                    }
                }
                for (int i = 0; i < p; i++)
                {
                    centroid[i] /= n;
                }
                // Swapping the two lists instead of allocating reuses both buffers; afterwards ids
                // is empty and idslast holds the members the centroid came from.
                var tmp = idslast;
                idslast = ids;
                ids = tmp;
                ids.Clear();
            }
            /// <summary>
            /// Order-sensitive: the same members added in a different order count as a change.
            /// </summary>
            public bool isChange()
            {
                if (ids.Count != idslast.Count) { return true; }
                else
                {
                    for (int i = 0; i < ids.Count; i++)
                    {
                        if (ids[i] != idslast[i]) { return true; }
                    }
                    return false;
                }
            }
            /// <summary>
            /// Within-cluster sum of squared distances to the mean of ids, computed as n times the
            /// sum over columns of mean square minus squared mean. In one column with values 1 and
            /// 3: mean 2, mean square 5, 5 - 4 = 1, times 2 gives 2 = (1-2)^2 + (3-2)^2. It reads
            /// ids, so it must run before getCentroid clears them.
            /// </summary>
            public double getSS()
            {
                int n = ids.Count;
                if (n == 0) { return 0; }

                double x = 0;
                double[] suma = new double[p];
                double[] suma2 = new double[p];
                foreach (int id in ids)
                {
                    for (int i = 0; i < p; i++)
                    {
                        suma[i] += UU[id, i];
                        suma2[i] += UU[id, i] * UU[id, i];
                    }
                }
                for (int i = 0; i < p; i++)
                {
                    suma[i] /= n;
                    suma2[i] = suma2[i] / n - suma[i] * suma[i];
                    x += suma2[i];
                }
                x *= n;
                return x;
            }
        }
        #endregion
        #region LOCIForce

        /// <summary>
        /// The operators relate two (i, j) pairs: &gt; both equal, == the same i with another j,
        /// &lt; another i; != is the negation of ==.
        /// </summary>
        public struct haplotype
        {
            int i, j;
            public haplotype(int _i, int _j)
            {
                i = _i; j = _j;
            }
            public static bool operator >(haplotype a, haplotype b)
            {
                return a.i == b.i && a.j == b.j;
            }
            public static bool operator ==(haplotype a, haplotype b)
            {
                return a.i == b.i && a.j != b.j;
            }
            public static bool operator <(haplotype a, haplotype b)
            {
                return a.i != b.i;
            }
            public static bool operator !=(haplotype a, haplotype b)
            {
                return !(a == b);
            }
        }



        /// <summary>
        /// Running sums of folded frequencies and of r2, r2d and their squares, so means and
        /// variances can be formed from count; r2l and r2dl keep the individual values only when
        /// s4debug is set.
        /// </summary>
        public struct _collect
        {
            public double pa;
            public double qb;
            public double r2;
            public double r2d;
            public double r22;
            public double r2d2;
            public double[] r2l;
            public double[] r2dl;
            public int count;
            public bool exist;
            public void Add(double _pa, double _qb, double _r2, double _r2d)
            {
                // Only values with r2 and r2d both in [0,1] are counted, and at most s4count of
                // them. Anything else is dropped without a message.
                // The limit, the arrays, the sums and the shared counter s4tc are all handled
                // inside a lock on s4pool, because Add can be reached from several threads at once.
                lock (s4pool)
                {
                    if (_r2 >= 0 && _r2 <= 1 && _r2d >= 0 && _r2d <= 1 && count < s4count)
                    {
                        // The arrays are created at the first accepted value and only when s4debug
                        // is set; they are indexed by count, which s4count caps.
                        if (count == 0) { if (s4debug) { r2l = new double[s4count];  r2dl = new double[s4count]; } }
                        s4tc++;
                        // Frequencies above 0.5 fold to 1 - p; pa then sums the smaller folded
                        // value and qb the larger. Example: 0.7 and 0.2 fold to 0.3 and 0.2,
                        // adding 0.2 to pa and 0.3 to qb.
                        if (_pa > 0.5) { _pa = 1 - _pa; }
                        if (_qb > 0.5) { _qb = 1 - _qb; }
                        pa += Math.Min(_pa, _qb);
                        qb += Math.Max(_pa, _qb);
                        r2 += _r2;
                        r2d += _r2d;
                        r22 += _r2 * _r2;
                        r2d2 += _r2d * _r2d;
                        if (s4debug) { r2l[count] = _r2; r2dl[count] = _r2d; }
                        count++;
                    }
                }
            }
        }
        /// <summary>
        /// One pairwise r2 value with two more values, f1 and f2, that rngr2 sums and divides, plus
        /// the folded frequencies and a frequency-adjusted copy of val.
        /// </summary>
        public struct _r2
        {
            public double val;
            public double f1;
            public double f2;
            public double pa;
            public double qb;
            public double adjustval;//2021/07/23
            /// <summary>
            /// Folds frequencies as _collect.Add does: 0.9 and 0.4 become pa = 0.1 and qb = 0.4.
            /// adjustval is val times a factor that depends only on pa and qb through the fixed
            /// constants below. When both folded frequencies are 0, the last term is 0/0, giving
            /// NaN.
            /// </summary>
            public void Set(double _val, double _f1, double _f2, double _pa, double _qb)
            {
                val = _val;
                f1 = _f1;
                f2 = _f2;
                if (_pa > 0.5) { _pa = 1 - _pa; }
                if (_qb > 0.5) { _qb = 1 - _qb; }
                pa = Math.Min(_pa, _qb);
                qb = Math.Max(_pa, _qb);
                //2021/06/29
                double q1 = 6.458E-09;
                double c1 = 0.9483;
                double q2 = 9.143E-07;
                double c2 = 0.6905;
                double a3 = 0.02045;
                adjustval = (Math.Pow(q1, Math.Pow(pa * qb, c1)) + (1 - Math.Pow(q2, Math.Pow(pa, c2))) * (1 - Math.Pow(q2, Math.Pow(qb, c2))) + a3 * pa / qb) * val;
            }

        }

        /// <summary>
        /// Groups alleles under a summed frequency; Merge appends b's alleles and adds its
        /// frequency, leaving b itself unchanged.
        /// </summary>
        public class Cluster2
        {
            public double freq;
            public List<int> alleles = new List<int>();
            public Cluster2(int allele, double _freq)
            {
                alleles.Add(allele);

                freq = _freq;
            }
            public void Merge(Cluster2 b)
            {
                alleles.AddRange(b.alleles);
                freq += b.freq;

            }
        }

        /// <summary>
        /// A locus id with its position on the line; group rewrites pos in place.
        /// </summary>
        public class _idpos
        {
            public int id;
            public double pos;
            public _idpos(int _id, double _pos)
            {
                id = _id;
                pos = _pos;
            }
            /// <summary>
            /// Gives id and pos separated by a space.
            /// </summary>
            public string ToString()
            {
                return id.ToString() + " " + pos.ToString();
            }

        }
        public partial class group
        {
            /// <summary>
            /// Members in placement order, with ids[0] as the anchor. After ArrangeDownHill or
            /// ArrangeSNN the list is sorted by pos and its first entry sits at 0.
            /// </summary>
            public List<_idpos> ids;
            double[,] Tab2;
            int MS;
            double Ne;
            int v;
            double ff;
            int type;
            /// <summary>
            /// Table read by Getd2Interpolation, sampled at evenly spaced values of
            /// Haldane(distance); SS compares its interpolated entries with observed r2.
            /// </summary>
            double[] d2c;
            public double[,] A;
            public double[,] B;
            public int cu;

            //INTERPORARATION
            private double Getd2Interpolation(double dist)
            {
                // Maps |dist| through Haldane, then interpolates linearly between the two
                // neighbouring entries. Example: with 101 entries and p = 0.257, all = 100, st =
                // 25 and wr = 0.7, giving 0.3*d2c[25] + 0.7*d2c[26]. p must stay below 1 for en to
                // stay inside the table.
                double p = Haldane(Math.Abs(dist));
                int all = d2c.Length - 1;
                int st = (int)(p * all);
                int en = st + 1;
                double wr = p * all - st;
                double wl = 1 - wr;
                return d2c[st] * wl + d2c[en] * wr;
            }
            /// <summary>
            /// Bisects [0, maxd] for the distance at which the interpolated curve falls to r2,
            /// treating the curve as decreasing with distance. If r2 is below the value at maxd, it
            /// returns maxd at once; otherwise it stops once the bracket is narrower than 0.00001
            /// and returns the upper end.
            /// </summary>
            private double SolveDistInterpolation(double r2, double maxd)
            {
                double minp = 0, maxp = maxd;
                if (r2 < Getd2Interpolation(maxd))
                {
                    return maxd;
                }
                while (maxp > minp + 0.00001)
                {
                    double M = (maxp + minp) / 2;
                    if (Getd2Interpolation(M) < r2)
                    {
                        maxp = M;
                    }
                    else
                    {
                        minp = M;
                    }
                }
                return maxp;
            }
            /// <summary>
            /// Both ids start at position 0 until an Arrange method runs; the other arguments are
            /// stored as given.
            /// </summary>
            public group(int id1, int id2, double[,] _Tab2, int _MS, double _Ne, int _v, double _ff, int _type, double[] _d2c)
            {//id1 anker  id2 new add
                ids = new List<_idpos>();
                ids.Add(new _idpos(id1, 0));
                ids.Add(new _idpos(id2, 0));
                Tab2 = _Tab2;
                MS = _MS;
                Ne = _Ne;
                v = _v;
                ff = _ff;
                type = _type;
                d2c = _d2c;

            }
            public group(int id1, double[,] _Tab2, int _MS, double _Ne, int _v, double _ff, int _type, double[] _d2c)
            {//id1 anker
                ids = new List<_idpos>();
                ids.Add(new _idpos(id1, 0));
                Tab2 = _Tab2;
                MS = _MS;
                Ne = _Ne;
                v = _v;
                ff = _ff;
                type = _type;
                d2c = _d2c;
            }
            /// <summary>
            /// True only when exactly one member has id1, so a duplicated id counts as absent.
            /// </summary>
            public bool Contains(int id1)
            {
                return ids.Count(o => o.id == id1) == 1;
            }
            /// <summary>
            /// Covers ids[st] through ids[st + len - 1], skipping indices outside the list, and
            /// returns summed f1 over summed f2 from truer2; the 1E-100 makes an empty window
            /// return 0 instead of dividing by zero.
            /// </summary>
            private double rngr2(int id2, int st, int len)
            {
                //id2 とidsのRVRUにおけるr2の平均（単純平均）
                double r2 = 0, w = 0;
                for (int i = 0; i < len; i++)
                {
                    if (st + i >= 0 && st + i < ids.Count)
                    {
                        r2 += truer2[id2, ids[st + i].id].f1;
                        w += truer2[id2, ids[st + i].id].f2;
                    }
                }
                return r2 / (w + 1E-100);
            }


            /// <summary>
            /// Squared error between observed val and the interpolated curve over every member
            /// pair. ids[0] is fixed at 0 and pos[k] holds the position of ids[k + 1], the layout
            /// of a simplex point in ArrangeDownHill, so pos has ids.Count - 1 entries.
            /// </summary>
            private double SS(double[] pos)
            {
                double ss = 0;
                for (int j1 = 0; j1 < ids.Count; j1++)
                {
                    for (int j2 = j1 + 1; j2 < ids.Count; j2++)
                    {
                        double adjr2 = truer2[ids[j1].id, ids[j2].id].val;
                        double d2 = Getd2Interpolation((j1 == 0 ? 0 : pos[j1 - 1]) - pos[j2 - 1]);
                        ss += (adjr2 - d2) * (adjr2 - d2);
                    }
                }
                return ss;
            }
            /// <summary>
            /// Same error, taking positions from each entry's pos; only position differences enter,
            /// so shifting every position leaves the result unchanged.
            /// </summary>
            private double SS(List<_idpos> ids)
            {
                double ss = 0;
                for (int j1 = 0; j1 < ids.Count; j1++)
                {
                    for (int j2 = j1 + 1; j2 < ids.Count; j2++)
                    {
                        double adjr2 = truer2[ids[j1].id, ids[j2].id].val;
                        double d2 = Getd2Interpolation(ids[j1].pos - ids[j2].pos);
                        ss += (adjr2 - d2) * (adjr2 - d2);
                    }
                }
                return ss;
            }

            /// <summary>
            /// Places members by a downhill simplex (Nelder–Mead) search over the n = ids.Count - 1
            /// positions relative to the anchor. Each point is scored with li = -SS, so a larger li
            /// means a better fit. Groups smaller than locithreshold are left as they are.
            /// </summary>
            public void ArrangeDownHill(Random rnd)
            {
                if (ids.Count < locithreshold) { return; }
                int n = ids.Count - 1;
                POINT4[] pp = new POINT4[n + 1];
                //====================
                //Set Init points
                //====================
                int InitArrange = 4;
                // InitArrange is fixed at 4, so only the random case runs. Every case builds n + 1
                // vertices, and vertex i > 0 also moves its coordinate i - 1 by one, so the
                // simplex spans every coordinate.
                switch (InitArrange)
                {//set init point
                    case 1://gene based
                        for (int i = 0; i <= n; i++)
                        {
                            pp[i] = new POINT4(n);
                            for (int j = 0; j < n; j++)
                            {
                                // 物理位置は昇順に並んでいる
                                pp[i].real[j] = truepos[ids[j + 1].id] - truepos[ids[0].id];
                            }
                            if (i > 0)
                            {
                                pp[i].real[i - 1]++;
                            }
                            pp[i].li = -SS(pp[i].real);
                        }
                        break;

                    case 2://regular
                        for (int i = 0; i <= n; i++)
                        {
                            pp[i] = new POINT4(n);
                            for (int j = 0; j < n; j++)
                            {
                                pp[i].real[j] = j + 1;
                            }
                            if (i > 0)
                            {
                                pp[i].real[i - 1]++;
                            }
                            pp[i].li = -SS(pp[i].real);
                        }
                        break;
                    case 3://free
                        for (int i = 0; i <= n; i++)
                        {
                            pp[i] = new POINT4(n);
                            for (int j = 0; j < n; j++)
                            {
                                pp[i].real[j] = ids[j + 1].pos;
                            }
                            if (i > 0)
                            {
                                pp[i].real[i - 1]++;
                            }
                            pp[i].li = -SS(pp[i].real);
                        }
                        break;

                    case 4://random
                        for (int i = 0; i <= n; i++)
                        {
                            pp[i] = new POINT4(n);
                            for (int j = 0; j < n; j++)
                            {
                                // In this case each vertex draws its own coordinates in [0, n).
                                pp[i].real[j] = rnd.NextDouble() * n;
                            }
                            if (i > 0)
                            {
                                pp[i].real[i - 1]++;
                            }
                            pp[i].li = -SS(pp[i].real);
                        }
                        break;
                }
                //====================
                //Execute optimaize
                //====================
                double accuracy = 0.001;
                POINT4.order(pp);// 最大なものの順序に並び替える
                int count = 0;
                // Stops when POINT4.isbreak reports true for accuracy 0.001, or after 2000
                // iterations.
                while (POINT4.isbreak(pp, accuracy) == false && count < 2000)
                {
                    count++;
                    POINT4 pc = pp[0];//最大pointのRealを取得
                    // Sums vertices 0 to n - 1, every vertex except the worst one, pp[n].
                    for (int i = 1; i < n; i++)
                    {
                        pc += pp[i];
                    }
                    pc /= n;//PCは重心
                    // Reflection: the worst vertex mirrored through the centroid.
                    POINT4 pr = pc + (pc - pp[n]);
                    pr.li = -SS(pr.real);
                    // When the reflection ranks above the best vertex, a point twice as far is
                    // tried. The array shifts right by one, which drops the worst vertex, and the
                    // better of the two points becomes pp[0].
                    if (pr > pp[0])
                    {
                        POINT4 pe = pc + (pr - pc) * 2;
                        pe.li = -SS(pe.real);
                        Array.Copy(pp, 0, pp, 1, n);
                        pp[0] = pe > pr ? pe : pr;
                    }
                    else
                    {
                        // Otherwise a reflection ranking above the second-worst vertex replaces
                        // the worst.
                        if (pr > pp[n - 1])
                        {
                            pp[n] = pr;
                            POINT4.order(pp);
                        }
                        else
                        {
                            //Contract
                            POINT4 ps = pc + (pp[n] - pc) * 0.5;
                            ps.li = -SS(ps.real);
                            // The point halfway between the centroid and the worst vertex replaces
                            // the worst when it ranks above it.
                            if (ps > pp[n])
                            {
                                pp[n] = ps;
                                POINT4.order(pp);
                            }
                            else//多分局所解
                            {//Reduce
                                // Shrink: every vertex except the best moves halfway toward it and
                                // is rescored.
                                for (int i = 1; i <= n; i++)
                                {
                                    pp[i] = pp[0] + (pp[i] - pp[0]) * 0.5;
                                    pp[i].li = -SS(pp[i].real);
                                }
                                POINT4.order(pp);
                            }
                        }
                    }
                }
                POINT4.order(pp);
                // The best vertex becomes the layout, with the anchor at 0 and member i at
                // coordinate i - 1. Members are then sorted by position and shifted so the
                // leftmost sits at 0; the shift leaves SS unchanged.
                ids[0].pos = 0;
                for (int i = 1; i < ids.Count; i++)
                {
                    ids[i].pos = pp[0].real[i - 1];
                }
                ids = ids.OrderBy(o => o.pos).ToList();
                for (int i = 1; i < ids.Count; i++) { ids[i].pos -= ids[0].pos; }

                // The shift loop starts at index 1, so the first entry is zeroed here.
                ids[0].pos = 0;
            }
            /// <summary>
            /// Places members by simulated annealing: 100 independent runs, at most six at a time,
            /// each starting from random positions in [0, n1). The lowest error any run reaches
            /// becomes ids, sorted and shifted to start at 0. Before the runs, members take their
            /// truepos positions and truess records SS for that placement.
            /// </summary>
            public void ArrangeSNN(Random rnd)
            {
                // Temperature starts at 0.001 and is multiplied by 0.96 per stage until it falls
                // below 0.00001. That takes 113 stages, since 0.96^113 is about 0.0099, and each
                // stage makes 100*n1 moves.
                double t0 = 0.001;
                double tf = 0.00001;
                double td = 0.96;
                double bss = 1E+300;
                int n1 = ids.Count;
                int batch = 100 * n1;

                // bss and bpos are shared by every run. They change only under lock(this), and the
                // check is repeated inside the lock because another run may have lowered bss in
                // the meantime.
                List<_idpos> bpos = null;
                for (int i = 0; i < ids.Count; i++)
                {
                    ids[i].pos = truepos[ids[i].id];
                }
                truess = SS(ids);
                int npair = n1 * (n1 - 1) / 2;
                Parallel.For(0, 100, new ParallelOptions { MaxDegreeOfParallelism = 6 }, m =>
                   {
                       // rnd is shared by the runs and not thread-safe, so each run takes its
                       // own Random, seeded from rnd under a lock.
                       Random subrnd;
                       lock (this) { subrnd = new Random(rnd.Next()); }
                       // dm[i, j] holds the current squared residual of pair i, j, and ss their
                       // sum; dp holds the residuals of a proposed move, so a move costs O(n1)
                       // work instead of recomputing every pair.
                       double[,] dm = new double[n1, n1];
                       double[,] dp = new double[n1, n1];
                       double ss = 0; double ssp = 0;
                       // Each run works on its own copies of the entries, so runs don't disturb
                       // each other or ids.
                       var pos = ids.Select(o => new _idpos(o.id, o.pos)).ToList();
                       for (int i = 0; i < pos.Count; i++) { pos[i].pos = subrnd.NextDouble() * n1; }

                       ss = 0;
                       for (int i1 = 0; i1 < n1; i1++)
                       {
                           for (int i2 = i1 + 1; i2 < n1; i2++)
                           {
                               double adjr2 = truer2[pos[i1].id, pos[i2].id].val;
                               double dx = adjr2 - Getd2Interpolation(pos[i1].pos - pos[i2].pos);
                               dm[i2, i1] = dm[i1, i2] = dx * dx;
                               ss += dm[i1, i2];
                           }
                       }


                       double t = t0;
                       while (t > tf)
                       {
                           for (int b = 0; b < batch; b++)
                           {
                               //randomly pick 
                               //1 a beads and flip its positions with probability
                               //2 a pair of beads and change their order with probability
                               int p1 = -1, p2 = -1; double pos1 = -1, pos2 = -1;
                               double test;
                               // Half the moves swap the positions of two distinct beads. Drawing
                               // p2 from n1 - 1 values and stepping past p1 keeps them distinct:
                               // with n1 = 5 and p1 = 2, a draw of 3 gives p2 = 4.
                               if (subrnd.NextDouble() < 0.5)
                               {
                                   p1 = subrnd.Next(n1);
                                   p2 = subrnd.Next(n1 - 1);
                                   if (p2 >= p1) { p2++; }
                                   // pos1 is the new position for p1 and pos2 the new one for p2,
                                   // i.e. their current positions exchanged.
                                   pos1 = pos[p2].pos;
                                   pos2 = pos[p1].pos;
                                   ssp = ss;
                                   double dist2;
                                   double adjr22;
                                   for (int i = 0; i < n1; i++)
                                   {
                                       if (i != p1 && i != p2)
                                       {
                                           adjr22 = truer2[pos[p1].id, pos[i].id].val;
                                           dist2 = Getd2Interpolation(pos[i].pos - pos1);
                                           dp[p1, i] = dp[i, p1] = (adjr22 - dist2) * (adjr22 - dist2);

                                           adjr22 = truer2[pos[p2].id, pos[i].id].val;
                                           dist2 = Getd2Interpolation(pos[i].pos - pos2);
                                           dp[p2, i] = dp[i, p2] = (adjr22 - dist2) * (adjr22 - dist2);

                                           // Only pairs involving p1 or p2 change, so ssp is ss
                                           // plus their new residuals minus their old ones.
                                           ssp += dp[i, p1] + dp[i, p2] - dm[i, p1] - dm[i, p2];
                                       }
                                   }
                                   adjr22 = truer2[pos[p1].id, pos[p2].id].val;
                                   dist2 = Getd2Interpolation(pos2 - pos1);
                                   dp[p2, p1] = dp[p1, p2] = (adjr22 - dist2) * (adjr22 - dist2);

                                   ssp += dp[p1, p2] - dm[p1, p2];
                               }
                               else
                               {
                                   // The other half of the moves place one bead at a fresh random
                                   // position in [0, n1).
                                   p1 = subrnd.Next(n1);
                                   pos1 = subrnd.NextDouble() * n1;
                                   ssp = ss;
                                   double dist2;
                                   double adjr22;
                                   for (int i = 0; i < n1; i++)
                                   {
                                       if (i != p1)
                                       {
                                           adjr22 = truer2[pos[p1].id, pos[i].id].val;
                                           dist2 = Getd2Interpolation(pos[i].pos - pos1);
                                           dp[p1, i] = dp[i, p1] = (adjr22 - dist2) * (adjr22 - dist2);
                                           ssp += dp[i, p1] - dm[i, p1];
                                       }
                                   }
                               }
                               // test is the drop in error. Improvements are always taken; a worse
                               // move is taken with probability exp(test / (npair * t)), scaled
                               // per pair. Example: npair = 10, t = 0.001 and test = -0.005 give
                               // exp(-0.5), about 0.61.
                               test = ss - ssp;
                               if (test > 0 || (subrnd.NextDouble() < Math.Exp(test / (npair * t))))
                               {
                                   //take the new placement
                                   pos[p1].pos = pos1;
                                   // p2 stays -1 for single-bead moves, which is how the two cases
                                   // are told apart here.
                                   if (p2 >= 0)
                                   {
                                       pos[p2].pos = pos2;
                                       for (int i = 0; i < n1; i++)
                                       {
                                           if (i != p1 && i != p2)
                                           {
                                               // Accepted residuals move from dp to dm, so dm again
                                               // matches pos.
                                               dm[p1, i] = dm[i, p1] = dp[i, p1];
                                               dm[p2, i] = dm[i, p2] = dp[i, p2];
                                           }
                                       }
                                       dm[p1, p2] = dm[p2, p1] = dp[p1, p2];
                                   }
                                   else
                                   {
                                       for (int i = 0; i < n1; i++)
                                       {
                                           if (i != p1)
                                           {
                                               dm[p1, i] = dm[i, p1] = dp[i, p1];
                                           }
                                       }
                                   }
                                   ss = ssp;
                                   // bpos is a snapshot copy, because pos keeps changing as the
                                   // run goes on.
                                   if (ssp < bss)
                                   {
                                       lock (this)
                                       {
                                           if (ssp < bss)
                                           {
                                               bss = ssp;
                                               bpos = pos.Select(o => new _idpos(o.id, o.pos)).ToList();
                                           }
                                       }
                                   }
                                   if (Math.Abs(ss - GetWholeSS(pos)) > 0.001)
                                   {
                                       ss = ss;
                                   }
                               }
                           }
                           // Cooling happens once per full batch of moves.
                           t *= td;
                       }
                   });
                GetWholeSS(bpos);
                // bpos comes from whichever run reached the lowest error; the sort and shift
                // repeat ArrangeDownHill's final step.
                ids = bpos.OrderBy(o => o.pos).ToList();

                for (int i = 1; i < ids.Count; i++) { ids[i].pos -= ids[0].pos; }
                ids[0].pos = 0;
                GetWholeSS(ids);
            }
        }
        #endregion



    }
}
