/*
 * Enumerates index tuples over first indexes 1..L and second indexes 1..N, building Expression
 * objects whose Terms name variables such as "x23" and "y23", then returns a string naming which
 * cells of a result grid are non-empty. A first pass visits every ordered pair of positions (a,u)
 * and (b,v), sorts it into one of three cases, and tallies each case in sameOddCount. It also adds
 * unshifted and index-shifted terms to two 3-by-4 grids, one row per case and one column per shift
 * pattern. A second pass fills 22 separate sets in T4_Theta, each term weighted by its set's tuple
 * count from indexCount. Next the grids are scaled by the case tallies, and rows 2 and 3 of the
 * first grid have combinations of sets 10, 11, 12, 15, 16 and 21 subtracted; only then is the
 * first grid read for output, so these steps must stay in this order.
 */
using System.Text;
using System.Windows.Forms;


namespace LDSymbolic
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Works only on local state, so each call repeats the whole enumeration. The returned
        /// string joins one "g[i,j]" label for each cell of the first grid that still holds terms
        /// after scaling and corrections, with no separator; if only cells [1,1] and [2,1] held
        /// terms it would be "g[1,1]g[2,1]".
        /// </summary>
        private string DeriveTheta()
        {
            // L bounds the first index of every variable name and N the second, and every loop and
            // indexCount product below derives from them. A name such as "x" + 2 + 3 = "x23" stays
            // distinct only while both bounds stay below 10. Set 20 needs L of at least 4, and set
            // 21 needs N of at least 4; below that, their loops add nothing and their counts come
            // out 0.
            int L = 4;
            int N = 5;

            // Sizing both grids [4,5] lets the case numbers 1..3 and column numbers 1..4 serve
            // directly as indexes; row 0 and column 0 stay null and are never read.
            Expression[,] T123_Theta_1 = new Expression[4, 5],
                                   T123_Theta_2 = new Expression[4, 5];

            // Every cell used later must hold an empty Expression before AddTerm, the scaling
            // multiplication or the final terms.Count check reaches it.
            for (int i = 1; i <= 3; i++)
            {
                for (int j = 1; j <= 4; j++)
                {
                    T123_Theta_1[i, j] = new Expression();
                    T123_Theta_2[i, j] = new Expression();
                }
            }

            // Counts how many (a,b,u,v) tuples land in each case. Slot 0 is never incremented
            // because the three tests below cover every tuple, and slots above 3 stay zero. With
            // L=4 and N=5 the counts end at 20, 80 and 300, which sum to (L*N)^2 = 400.
            int[] sameOddCount = new int[100];

            //'d' derivation in O(1/N^2) 

            for (int a = 1; a <= L; a++) {
                // Together with the enclosing loop on a, this visits every ordered pair of
                // positions (a,u) and (b,v), including a position paired with itself, so two
                // distinct positions are visited once in each order.
                for (int b = 1; b <= L; b++){
                    for (int u = 1; u <= N; u++){
                        for (int v = 1; v <= N; v++){
                            // Case 1 is the same position twice, case 2 is two different second
                            // indexes under one first index, and case 3 is different first indexes
                            // whatever u and v are. The tests are mutually exclusive, so exactly
                            // one assignment applies; for example, a=b=2, u=1, v=3 gives case 2.
                            int cTypes = 0;
                            if(a == b && u == v)
                                cTypes = 1;
                            if(a == b && u != v)
                                cTypes = 2;
                            if (a != b)
                                cTypes = 3;

                            // The tally is taken before any term filter, so it counts visited
                            // tuples, not kept terms.
                            sameOddCount[cTypes]++;

                            // Column 1 holds the unshifted term: both names of (a,u) and both
                            // names of (b,v), tagged "d2" with integer arguments 1 and 1. For a=1,
                            // u=2, b=3, v=4 the names are x12, y12, x34, y34.
                            Term v1234 = new Term(1, 1, "d2", 
                                string.Concat("x", a, u), 
                                string.Concat("y", a, u), 
                                string.Concat("x", b, v), 
                                string.Concat("y", b, v));
                            // A term joins a grid only if its symbols collection holds more than
                            // four entries after construction. The identical test guards the
                            // second grid, so column 1 of both grids receives the same terms.
                            if (v1234.symbols.Count > 4)
                                T123_Theta_1[cTypes, 1].AddTerm(v1234);

                            if (v1234.symbols.Count > 4)
                                T123_Theta_2[cTypes, 1].AddTerm(v1234);                                              

                            // Column 2 replaces the second index of one name of (a,u) with each
                            // other second index x under the same first index a.
                            for (int x = 1; x <= N; x++)
                            {
                                if (x == u)
                                    continue;
                                // The first grid shifts the y name to y{a}{x}. The second integer
                                // argument N-1 = 4 equals the number of x values this loop visits
                                // after skipping u, so all four shifted terms carry the same pair
                                // of arguments.
                                Term v1 = new Term(1, N - 1, "cd", 
                                    string.Concat("x", a, u), 
                                    string.Concat("y", a, x), 
                                    string.Concat("x", b, v), 
                                    string.Concat("y", b, v));

                                if (v1.symbols.Count > 4)
                                    T123_Theta_1[cTypes, 2].AddTerm(v1);

                                // The second grid shifts the x name to x{a}{x} instead, so from
                                // column 2 onward the two grids receive different terms.
                                Term v2 = new Term(1, N - 1, "cd", 
                                    string.Concat("x", a, x),
                                    string.Concat("y", a, u), 
                                    string.Concat("x", b, v), 
                                    string.Concat("y", b, v));
                                if (v2.symbols.Count > 4)
                                    T123_Theta_2[cTypes, 2].AddTerm(v2);
                            }


                            // Column 3 mirrors column 2 on the (b,v) side: y skips v, and again
                            // N-1 values remain.
                            for (int y = 1; y <= N; y++){
                                if (y == v)
                                    continue;
                                // The first grid shifts the y name of (b,v) to y{b}{y}.
                                Term v3 = new Term(1, N - 1, "cd", 
                                    string.Concat("x", a, u),
                                    string.Concat("y", a, u), 
                                    string.Concat("x", b, v),
                                    string.Concat("y", b, y));
                                if (v3.symbols.Count > 4)
                                    T123_Theta_1[cTypes, 3].AddTerm(v3);

                                // The second grid shifts the x name of (b,v) to x{b}{y}.
                                Term v4 = new Term(1, N - 1, "cd",
                                    string.Concat("x", a, u),
                                    string.Concat("y", a, u),
                                    string.Concat("x", b, y), 
                                    string.Concat("y", b, v));          
                                if (v4.symbols.Count > 4)
                                    T123_Theta_2[cTypes, 3].AddTerm(v4);
                            }

                            // Column 4 shifts both sides at once. x runs over the N-1 values other
                            // than u and y over the N-1 values other than v, giving (N-1)*(N-1) =
                            // 16 pairs, which is the second integer argument of v5 and v6.
                            for (int x = 1; x <= N; x++){
                                if (x == u)
                                    continue;
                                for (int y = 1; y <= N; y++){
                                    if (y == v)
                                        continue;
                                    // The tag is "c2" here, "cd" in columns 2 and 3 and "d2" in
                                    // column 1, so it follows the number of shifted sides: two,
                                    // one or none. The same tags reappear on the correction terms
                                    // below.
                                    Term v5 = new Term(1, (N - 1) * (N - 1), "c2", 
                                        string.Concat("x", a, u), 
                                        string.Concat("y", a, x), 
                                        string.Concat("x", b, v), 
                                        string.Concat("y", b, y));
                                    if (v5.symbols.Count > 4)
                                        T123_Theta_1[cTypes, 4].AddTerm(v5);

                                    Term v6 = new Term(1, (N - 1) * (N - 1), "c2",
                                        string.Concat("x", a, x),
                                        string.Concat("y", a, u),
                                        string.Concat("x", b, y), 
                                        string.Concat("y", b, v));
                                    if (v6.symbols.Count > 4)
                                        T123_Theta_2[cTypes, 4].AddTerm(v6);
                                }
                            }
                        }
                    }
                }
            }


            //'d' derivation in O(1/N^3) and O(1/N^4)

            Expression[] T4_Theta = new Expression[23];
            // For each set k from 1 to 22, indexCount[k] is exactly the number of index tuples
            // that set's loop visits, and every term added to the set carries it as second integer
            // argument. Sets that add two terms per tuple still use the tuple count, not the term
            // count.
            int[] indexCount = new int[23];

            for (int i = 1; i <= 22; i++){
                T4_Theta[i] = new Expression();
            }

            // Each product follows its loop's constraints: first indexes that must differ
            // contribute L, L-1, L-2, and so on, and each second index contributes N, or a falling
            // factor when it must differ from earlier ones. With L=4 and N=5, set 1 is 20, set 3
            // is 4*3*25 = 300 and set 20 is 4*3*2*1*625 = 15000.
            indexCount[1] = L * N;
            indexCount[2] = L * N * (N - 1);
            indexCount[3] = L * (L - 1) * N * N;
            indexCount[4] = L * N * (N - 1);
            indexCount[5] = L * (L - 1) * N * N * (N - 1);
            indexCount[6] = L * (L - 1) * N * N;
            indexCount[7] = L * (L - 1) * N * N * (N - 1);
            indexCount[8] = L * (L - 1) * (L - 2) * N * N * N;
            indexCount[9] = L * N * (N - 1) * (N - 2);
            indexCount[10] = L * N * (N - 1);
            indexCount[11] = L * (L - 1) * N * N;
            indexCount[12] = L * (L - 1) * N * N * (N - 1);
            indexCount[13] = L * (L - 1) * N * N * (N - 1);
            indexCount[14] = L * (L - 1) * (L - 2) * N * N * N;
            indexCount[15] = L * N * (N - 1) * (N - 2);
            indexCount[16] = L * (L - 1) * N * N * (N - 1) * (N - 1);
            indexCount[17] = L * (L - 1) * N * N * (N - 1) * (N - 1);
            indexCount[18] = L * (L - 1) * (L - 2) * N * N * N * (N - 1);
            indexCount[19] = L * (L - 1) * (L - 2) * N * N * N * (N - 1);
            indexCount[20] = L * (L - 1) * (L - 2) * (L - 3) * N * N * N * N;
            indexCount[21] = L * N * (N - 1) * (N - 2) * (N - 3);
            indexCount[22] = L * (L - 1) * N * N * (N - 1) * (N - 2);


            //SET SW
            for (int a = 1; a <= L; a++){
                // Set 1 pairs the x and y names of the same position, giving 20 single-tuple
                // terms.
                for (int u = 1; u <= N; u++){
                    T4_Theta[1].AddTerm(new Term(1, indexCount[1], 
                        string.Concat("x", a, u), 
                        string.Concat("y", a, u)));
                }
            }

            //SET NE
            for (int a = 1; a <= L; a++){
                for (int u = 1; u <= N; u++){
                    for (int v = 1; v <= N; v++){
                        if (u == v)
                            continue;
                        // Set 2 uses one first index with different second indexes for x and y:
                        // 4*5*4 = 80 terms.
                        T4_Theta[2].AddTerm(new Term(1, indexCount[2],
                            string.Concat("x", a, u), 
                            string.Concat("y", a, v)));
                    }
                }
            }

            //SET SE
            for (int a = 1; a <= L; a++){
                for (int b = 1; b <= L; b++){
                    if (a == b)
                        continue;
                    for (int u = 1; u <= N; u++){
                        for (int v = 1; v <= N; v++){
                            // Set 3 uses different first indexes for x and y with free second
                            // indexes: 300 terms.
                            T4_Theta[3].AddTerm(new Term(1, indexCount[3],
                                string.Concat("x", a, u),
                                string.Concat("y", b, v)));
                        }
                    }
                }
            }

            //SET SeOdd
            for (int a = 1; a <= L; a++){

                for (int u = 1; u <= N; u++){
                    for (int v = 1; v <= N; v++){
                        if (u == v)
                            continue;
                        // Set 4 adds two three-name terms per tuple, one ending in x{a}{v} and one
                        // in y{a}{v}. That puts 160 terms in the set, each weighted by the tuple
                        // count 80.
                        T4_Theta[4].AddTerm(new Term(1, indexCount[4],
                            string.Concat("x", a, u),
                            string.Concat("y", a, u),
                            string.Concat("x", a, v)));

                        T4_Theta[4].AddTerm(new Term(1, indexCount[4],
                            string.Concat("x", a, u),
                            string.Concat("y", a, u),
                            string.Concat("y", a, v)));
                    }
                }
            }

            //SET SeOddSW
            for (int a = 1; a <= L; a++){
                for (int b = 1; b <= L; b++){
                    if (a == b)
                        continue;
                    for (int u = 1; u <= N; u++){
                        for (int v = 1; v <= N; v++){
                            if (u == v)
                                continue;
                            for (int x = 1; x <= N; x++){
                                // Set 5 takes two names of one kind at (a,u) and (a,v) with u≠v,
                                // plus a name of the other kind at a different first index b; the
                                // second AddTerm swaps the roles of x and y. It has 1200 tuples,
                                // with two terms each.
                                T4_Theta[5].AddTerm(new Term(1, indexCount[5],
                                    string.Concat("x", a, u),
                                    string.Concat("x", a, v),
                                    string.Concat("y", b, x)));

                                T4_Theta[5].AddTerm(new Term(1, indexCount[5],
                                string.Concat("y", a, u),
                                string.Concat("y", a, v),
                                string.Concat("x", b, x)));
                            }
                        }
                    }
                }
            }

            //SET SeOddNE
            for (int a = 1; a <= L; a++){
                for (int b = 1; b <= L; b++){
                    if (a == b)
                        continue;
                    for (int u = 1; u <= N; u++){
                        for (int v = 1; v <= N; v++){
                            // Set 6 is the full pair at (a,u) plus one name from (b,v) with b≠a,
                            // either x or y, over 300 tuples.
                            T4_Theta[6].AddTerm(new Term(1, indexCount[6],
                                string.Concat("x", a, u),
                                string.Concat("y", a, u),
                                string.Concat("x", b, v)));

                            T4_Theta[6].AddTerm(new Term(1, indexCount[6],
                                string.Concat("x", a, u),
                                string.Concat("y", a, u),
                                string.Concat("y", b, v)));
                        }
                    }
                }
            }

            //SET SeOddNW
            for (int a = 1; a <= L; a++){
                for (int b = 1; b <= L; b++){
                    if (a == b)
                        continue;
                    for (int u = 1; u <= N; u++){
                        for (int v = 1; v <= N; v++){
                            if (u == v)
                                continue;
                            for (int x = 1; x <= N; x++){
                                // Set 7 is x{a}{u} and y{a}{v} with u≠v, plus one name at b≠a,
                                // either x or y.
                                T4_Theta[7].AddTerm(new Term(1, indexCount[7],
                                    string.Concat("x", a, u),
                                    string.Concat("y", a, v),
                                    string.Concat("x", b, x)));

                                T4_Theta[7].AddTerm(new Term(1, indexCount[7],
                                    string.Concat("x", a, u),
                                    string.Concat("y", a, v),
                                    string.Concat("y", b, x)));
                            }
                        }
                    }
                }
            }

            //Set SeOddNWSW
            for (int a = 1; a <= L; a++){
                for (int b = 1; b <= L; b++){
                    if (a == b)
                        continue;
                    for (int c = 1; c <= L; c++){
                        if (a == c || b == c)
                            continue;
                        for (int u = 1; u <= N; u++){
                            for (int v = 1; v <= N; v++){
                                for (int x = 1; x <= N; x++){
                                    // Set 8 needs three distinct first indexes; with L=4 there are
                                    // 24 ordered (a,b,c) triples, times 125 choices of (u,v,x).
                                    T4_Theta[8].AddTerm(new Term(1, indexCount[8],
                                        string.Concat("x", a, u),
                                        string.Concat("x", b, v),
                                        string.Concat("y", c, x)));

                                    T4_Theta[8].AddTerm(new Term(1, indexCount[8],
                                        string.Concat("x", a, u),
                                        string.Concat("y", b, v),
                                        string.Concat("y", c, x)));
                                }
                            }
                        }
                    }
                }
            }

            //Set SeOddNESW
            for (int a = 1; a <= L; a++){
                for (int u = 1; u <= N; u++){
                    for (int v = 1; v <= N; v++){
                        if (u == v)
                            continue;
                        for (int x = 1; x <= N; x++){
                            if (u == x || v == x)
                                continue;
                            // Set 9 uses three distinct second indexes under one first index:
                            // 4*5*4*3 = 240 tuples, with two terms each.
                            T4_Theta[9].AddTerm(new Term(1, indexCount[9],
                                string.Concat("x", a, u),
                                string.Concat("x", a, v),
                                string.Concat("y", a, x)));

                            T4_Theta[9].AddTerm(new Term(1, indexCount[9],
                                string.Concat("x", a, u),
                                string.Concat("y", a, v),
                                string.Concat("y", a, x)));
                        }
                    }
                }
            }

            //SET ODDNWSW
            for (int a = 1; a <= L; a++){
                for (int u = 1; u <= N; u++){
                    for (int v = 1; v <= N; v++){
                        if (u == v)
                            continue;

                        // Set 10 takes both names of two different positions under the same first
                        // index. It is subtracted from cell [2,1] and, with arguments 1 and
                        // (N-1)^2, from cell [2,4].
                        T4_Theta[10].AddTerm(new Term(1, indexCount[10],
                            string.Concat("x", a, u),
                            string.Concat("x", a, v),
                            string.Concat("y", a, u),
                            string.Concat("y", a, v)));
                    }
                }
            }

            //SET ODDNESW
            for (int a = 1; a <= L; a++){
                for (int b = 1; b <= L; b++){
                    if (a == b)
                        continue;
                    for (int u = 1; u <= N; u++){
                        for (int v = 1; v <= N; v++){
                            // Set 11 is both names of one position at a and both names of one
                            // position at b≠a; it is subtracted from cell [3,1].
                            T4_Theta[11].AddTerm(new Term(1, indexCount[11],
                                string.Concat("x", a, u),
                                string.Concat("y", a, u),
                                string.Concat("x", b, v),
                                string.Concat("y", b, v)));
                        }
                    }
                }
            }

            //SET ODDNWSE
            for (int a = 1; a <= L; a++){
                for (int b = 1; b <= L; b++){
                    if (a == b)
                        continue;
                    for (int u = 1; u <= N; u++){
                        for (int v = 1; v <= N; v++){
                            for (int x = 1; x <= N; x++){
                                if (v == x)
                                    continue;
                                // Set 12 is the full pair at (a,u) plus x{b}{v} and y{b}{x} with
                                // v≠x; it is subtracted from cells [3,2] and [3,3].
                                T4_Theta[12].AddTerm(new Term(1, indexCount[12],
                                    string.Concat("x", a, u),
                                    string.Concat("y", a, u),
                                    string.Concat("x", b, v),
                                    string.Concat("y", b, x)));
                            }
                        }
                    }
                }
            }

            //Set ODDNWNE
            for (int a = 1; a <= L; a++){
                for (int b = 1; b <= L; b++){
                    if (a == b)
                        continue;
                    for (int u = 1; u <= N; u++){
                        for (int v = 1; v <= N; v++){
                            if (u == v)
                                continue;
                            for (int x = 1; x <= N; x++){
                                // Set 13 is the full pair at (a,u) plus a third name at (a,v),
                                // either x or y, and a fourth name of the other kind at b≠a.
                                T4_Theta[13].AddTerm(new Term(1, indexCount[13],
                                    string.Concat("x", a, u),
                                    string.Concat("y", a, u),
                                    string.Concat("x", a, v),
                                    string.Concat("y", b, x)));

                                T4_Theta[13].AddTerm(new Term(1, indexCount[13],
                                    string.Concat("x", a, u),
                                    string.Concat("y", a, u),
                                    string.Concat("y", a, v),
                                    string.Concat("x", b, x)));
                            }
                        }
                    }
                }
            }

            //Set ODDSWNE
            for (int a = 1; a <= L; a++){
                for (int b = 1; b <= L; b++){
                    if (a == b)
                        continue;
                    for (int c = 1; c <= L; c++){
                        if (a == c || b == c)
                            continue;
                        for (int u = 1; u <= N; u++){
                            for (int v = 1; v <= N; v++){
                                for (int x = 1; x <= N; x++){
                                    
                                    // Set 14 is the full pair at (a,u), an x name at b and a y
                                    // name at c, with a, b and c distinct: 3000 tuples, one term
                                    // each.
                                    T4_Theta[14].AddTerm(new Term(1, indexCount[14],
                                        string.Concat("x", a, u),
                                        string.Concat("y", a, u),
                                        string.Concat("x", b, v),
                                        string.Concat("y", c, x)));
                                }
                            }
                        }
                    }
                }
            }


            //Set ODDNWSWSE
            for (int a = 1; a <= L; a++){
                for (int u = 1; u <= N; u++){
                    for (int v = 1; v <= N; v++){
                        if (u == v)
                            continue;
                        for (int x = 1; x <= N; x++){
                            if (u == x || v == x)
                                continue;

                            // Set 15 spreads four names over three distinct second indexes u, v
                            // and x under one first index. It feeds the corrections for cells
                            // [2,2], [2,3] and [2,4].
                            T4_Theta[15].AddTerm(new Term(1, indexCount[15],
                                string.Concat("x", a, u),
                                string.Concat("y", a, u),
                                string.Concat("x", a, v),
                                string.Concat("y", a, x)));
                        }
                    }
                }
            }

            //Set ODDNWNESW
            for (int a = 1; a <= L; a++){
                for (int b = 1; b <= L; b++){
                    if (a == b)
                        continue;
                    for (int u = 1; u <= N; u++){
                        for (int v = 1; v <= N; v++){
                            if (u == v)
                                continue;
                            for (int x = 1; x <= N; x++){
                                for (int y = 1; y <= N; y++){
                                    if (x == y)
                                        continue;
                                    // Set 16 is x and y at a with different second indexes, plus x
                                    // and y at b≠a with different second indexes: 12*20*20 = 4800
                                    // tuples. It is subtracted from cell [3,4].
                                    T4_Theta[16].AddTerm(new Term(1, indexCount[16],
                                      string.Concat("x", a, u),
                                      string.Concat("y", a, v),
                                      string.Concat("x", b, x),
                                      string.Concat("y", b, y)));
                                }
                            }
                        }
                    }
                }
            }

            //Set ODDNWSENE
            for (int a = 1; a <= L; a++){
                for (int b = 1; b <= L; b++){
                    if (a == b)
                        continue;
                    for (int u = 1; u <= N; u++){
                        for (int v = 1; v <= N; v++){
                            if (u == v)
                                continue;
                            for (int x = 1; x <= N; x++){
                                for (int y = 1; y <= N; y++){
                                    if (x == y)
                                        continue;
                                    // Set 17 puts both x names at a and both y names at b, with
                                    // each pair's second indexes different.
                                    T4_Theta[17].AddTerm(new Term(1, indexCount[17],
                                      string.Concat("x", a, u),
                                      string.Concat("x", a, v),
                                      string.Concat("y", b, x),
                                      string.Concat("y", b, y)));
                                }
                            }
                        }
                    }
                }
            }

            //Set ODDNWNESE
            for (int a = 1; a <= L; a++){
                for (int b = 1; b <= L; b++){
                    if (a == b)
                        continue;
                    for (int c = 1; c <= L; c++){
                        if (a == c || b == c)
                            continue;
                        for (int u = 1; u <= N; u++){
                            for (int v = 1; v <= N; v++){
                                if (u == v)
                                    continue;
                                for (int x = 1; x <= N; x++){
                                    for (int y = 1; y <= N; y++){

                                        // Set 18 has three distinct first indexes, with only u≠v
                                        // constrained: 24*20*25 = 12000 tuples.
                                        T4_Theta[18].AddTerm(new Term(1, indexCount[18],
                                          string.Concat("x", a, u),
                                          string.Concat("y", a, v),
                                          string.Concat("x", b, x),
                                          string.Concat("y", c, y)));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //Set ODDNWNESWSE
            for (int a = 1; a <= L; a++){
                for (int b = 1; b <= L; b++){
                    if (a == b)
                        continue;
                    for (int c = 1; c <= L; c++){
                        if (a == c || b == c)
                            continue;
                        for (int u = 1; u <= N; u++){
                            for (int v = 1; v <= N; v++){
                                if (u == v)
                                    continue;
                                for (int x = 1; x <= N; x++){
                                    for (int y = 1; y <= N; y++){
                                        // Set 19 has 12000 tuples with two terms each, so 24000
                                        // AddTerm calls, more than any other set.
                                        T4_Theta[19].AddTerm(new Term(1, indexCount[19], 
                                            string.Concat("x", a, u),
                                            string.Concat("x", a, v),
                                            string.Concat("y", b, x),
                                            string.Concat("y", c, y)));

                                        T4_Theta[19].AddTerm(new Term(1, indexCount[19], 
                                            string.Concat("y", a, u),
                                            string.Concat("y", a, v),
                                            string.Concat("x", b, x),
                                            string.Concat("x", c, y)));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //Set ODDNWNESWSE_1-8
            for (int a = 1; a <= L; a++){
                for (int b = 1; b <= L; b++){
                    if (a == b)
                        continue;
                    for (int c = 1; c <= L; c++){
                        if (a == c || b == c)
                            continue;
                        for (int d = 1; d <= L; d++){
                            if (a == d || b == d || c == d)
                                continue;
                            for (int u = 1; u <= N; u++){
                                for (int v = 1; v <= N; v++){
                                    for (int x = 1; x <= N; x++){
                                        for (int y = 1; y <= N; y++){
                                            // Set 20 uses four distinct first indexes with all
                                            // second indexes free: 24*625 = 15000 terms.
                                            T4_Theta[20].AddTerm(new Term(1, indexCount[20], 
                                                string.Concat("x", a, u),
                                                string.Concat("x", b, v),
                                                string.Concat("y", c, x),
                                                string.Concat("y", d, y)));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //ODDTHREE_123_DEN_1
            for (int a = 1; a <= L; a++){
                for (int u = 1; u <= N; u++){
                    for (int v = 1; v <= N; v++){
                        if (u == v)
                            continue;
                        for (int x = 1; x <= N; x++){
                            if (x == u || x == v)
                                continue;
                            for (int y = 1; y <= N; y++){
                                if (y == u || y == v || y == x)
                                    continue;
                                // Set 21 uses four distinct second indexes under one first index:
                                // 4*5*4*3*2 = 480 terms. It is used in the correction for cell
                                // [2,4].
                                T4_Theta[21].AddTerm(new Term(1, indexCount[21],
                                    string.Concat("x", a, u),
                                    string.Concat("x", a, v),
                                    string.Concat("y", a, x),
                                    string.Concat("y", a, y)));
                            }
                        }
                    }
                }
            }

            //ODDTHREE_123_DEN_2
            for (int a = 1; a <= L; a++){
                for (int b = 1; b <= L; b++){
                    if (a == b)
                        continue;
                    for (int u = 1; u <= N; u++){
                        for (int v = 1; v <= N; v++){
                            if (u == v)
                                continue;
                            for (int x = 1; x <= N; x++){
                                if (u == x || v == x)
                                    continue;
                                for (int y = 1; y <= N; y++){

                                    // Set 22 has u, v and x distinct at a, and y free at b≠a: 3600
                                    // tuples, two terms each, with the x and y roles swapped
                                    // between them.
                                    T4_Theta[22].AddTerm(new Term(1, indexCount[22],
                                        string.Concat("x", a, u),
                                        string.Concat("x", a, v),
                                        string.Concat("y", a, x),
                                        string.Concat("y", b, y)));

                                    T4_Theta[22].AddTerm(new Term(1, indexCount[22],
                                        string.Concat("y", a, u),
                                        string.Concat("y", a, v),
                                        string.Concat("x", a, x),
                                        string.Concat("x", b, y))); 
                                }
                            }
                        }
                    }
                }
            }


            
            // This must run after the first pass because it reads the final sameOddCount tallies.
            // Each cell in a row is multiplied by a symbol-free term built from that row's case
            // count; for example, row 2 cells by Term(1, 80) and row 3 cells by Term(1, 300). Each
            // product replaces its cell.
            for (int i = 1; i <= 3; i++){

                for (int j = 1; j <= 4; j++){
                    T123_Theta_1[i, j] = T123_Theta_1[i, j] * new Term(1, sameOddCount[i]);
                    T123_Theta_2[i, j] = T123_Theta_2[i, j] * new Term(1, sameOddCount[i]);
                }
            }

            // Corrections touch only rows 2 and 3 of the first grid; row 1 and the whole second
            // grid keep the scaled form. Each correction multiplies a set by a term carrying the
            // same tag as the column it is subtracted from.
            T123_Theta_1[2, 1] = T123_Theta_1[2, 1] -
                                                                         (T4_Theta[10] * new Term(1, 1, "d2"));

            // With u≠v, N-2 = 3 of the N-1 = 4 values of x in the column-2 loop avoid both u and v
            // and so give three distinct second indexes. That count is the first argument N-2 used
            // with set 15.
            T123_Theta_1[2, 2] = T123_Theta_1[2, 2] -
                                                                          (T4_Theta[15] * new Term(N - 2, N - 1, "cd"));

            // Column 3 uses the same set and factor as column 2, since its y loop likewise has N-2
            // of N-1 values that avoid both u and v.
            T123_Theta_1[2, 3] = T123_Theta_1[2, 3] -
                                                                            (T4_Theta[15] * new Term(N - 2, N - 1, "cd"));

            // The column-4 loop's 16 (x,y) pairs split by how many distinct second indexes they
            // give. x=v with y=u gives 1 pair with two indexes; exactly one of x=v or y=u gives
            // 2*(N-2) = 6 pairs with three; x and y outside {u,v} with x≠y gives (N-2)*(N-3) = 6
            // pairs with four. These are the first arguments paired with sets 10, 15 and 21,
            // covering 13 of the 16 pairs.
            T123_Theta_1[2, 4] = T123_Theta_1[2, 4] -
                                                                              ((T4_Theta[10] * new Term(1, (N - 1) * (N - 1), "c2")) +
                                                                              (T4_Theta[15] * new Term(2 * (N - 2), (N - 1) * (N - 1), "c2")) +
                                                                              (T4_Theta[21] * new Term((N - 2) * (N - 3), (N - 1) * (N - 1), "c2")));

            // Row 3 corrections use arguments 1 and 1 with sets 11, 12 and 16, whose tuple counts
            // (300, 1200 and 4800) all carry the case-3 factor L*(L-1).
            T123_Theta_1[3, 1] = T123_Theta_1[3, 1] -
                                                                          (T4_Theta[11] * new Term(1, 1, "d2"));

            T123_Theta_1[3, 2] = T123_Theta_1[3, 2] -
                                                                           (T4_Theta[12] * new Term(1, 1, "cd"));

            T123_Theta_1[3, 3] = T123_Theta_1[3, 3] -
                                                                            (T4_Theta[12] * new Term(1, 1, "cd"));

            T123_Theta_1[3, 4] = T123_Theta_1[3, 4] -
                                                                               (T4_Theta[16] * new Term(1, 1, "c2"));

            
            // Only the first grid is inspected. Each non-empty cell appends its label in row-major
            // order, so the caller receives cell labels, not the expressions themselves.
            StringBuilder thetaAssign = new StringBuilder();
            for (int i = 1; i <= 3; i++){
                for (int j = 1; j <= 4; j++){
                    if (T123_Theta_1[i,j].terms.Count > 0){
                        thetaAssign.Append(string.Concat("g[",i,",",j,"]"));
                    }
                }
            }

            string loopOutput = thetaAssign.ToString();
            return loopOutput;
        }
    }
}
