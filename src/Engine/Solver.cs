/*
 * For each player 1..boardSize-1, keeps a view of the board: one Hashtable per column, mapping the
 * keys 1..4 to an ArrayList of values still possible there. The constructor seeds the views from
 * the GameBoard and its entries. After that, ExcludeCell, PruneRandomly, RemoveByProbability,
 * ApplyRestrictions and the ItemAdded handler attached by Subscribe shrink the lists, and
 * TryReduce and the Search methods read them. The static helpers work on any such Hashtable and
 * leave the solver's state alone. Dispose detaches the handlers that Subscribe attached.
 */
using System;
using System.Collections;

namespace Engine
{
    /// \brief Отслеживает, какие значения ещё могут быть у каждого игрока.
    public class Solver : IDisposable
    {
        /// <summary>
        /// Indexed by player-1, since player numbers start at 1. Each entry holds boardSize
        /// Hashtables indexed by column, and a player's own column has the same index as the
        /// player.
        /// </summary>
        protected ArrayList candidateTables;
        protected int boardSize;
        protected ArrayList subscriptions = new ArrayList();

        public virtual int GroupCount
        {
            get { return 4; }
        }

        public Solver()
        {
            GameBoard board = (GameBoard)AppForm.Messenger.owner;
            boardSize = board.Columns.Length;
            candidateTables = new ArrayList();
            ArrayList others, own, values;

            for (int player = 1; player < boardSize; player++)
            {
                ArrayList tables = new ArrayList();

                for (int k = 0; k < boardSize; k++)
                    tables.Add(new Hashtable(4));

                for (int suit = 1; suit < 5; suit++)
                {
                    board.SplitTilesForPlayer(suit, new bool[] { true },
                        new TileList[] { board.Columns[player] }, out others, out own);

                    for (int m = 0; m < boardSize; m++)
                    {
                        // Only the player's own column takes the own list. Every other column gets
                        // a separate clone of others, so a removal in one column leaves the rest
                        // unchanged.
                        values = player == m ? own : (ArrayList)others.Clone();
                        ((Hashtable)tables[m]).Add(suit, values);
                    }
                }

                candidateTables.Add(tables);
            }

            // n is used as a player number, so board.entries.Length must not exceed boardSize.
            for (int n = 1; n < board.entries.Length; n++)
                for (int o = 0; o < boardSize; o++)
                    ExcludeCell(n, board.Columns[o].SampleSubset(board.entries[n].A), o);
        }

        /// <summary>
        /// Each tile's O goes into the list under its P. Any P outside 1..4 finds no list and Add
        /// throws.
        /// </summary>
        public static Hashtable BuildIndex(TileList list)
        {
            Hashtable index = new Hashtable();

            for (int suit = 1; suit < 5; suit++)
                index.Add(suit, new ArrayList());

            foreach (Tile tile in list)
                ((ArrayList)index[tile.P]).Add(tile.O);

            return index;
        }

        public Hashtable GetBucket(int player, int column)
        {
            return (Hashtable)((ArrayList)candidateTables[player - 1])[column];
        }

        /// <summary>
        /// values and items must be parallel lists. Returns the largest value and replaces items
        /// with the entries whose value equals it, keeping their order. Example: values [2,5,5]
        /// with items [a,b,c] returns 5 and leaves items [b,c]. An empty values list throws on the
        /// index.
        /// </summary>
        public static int ExtractMax(ArrayList values, ref ArrayList items)
        {
            ArrayList sorted = (ArrayList)values.Clone();
            sorted.Sort();
            int max = (int)sorted[sorted.Count - 1];
            ArrayList previous = items;
            items = new ArrayList();

            for (int i = 0; i < values.Count; i++)
                if ((int)values[i] == max)
                    items.Add(previous[i]);

            return max;
        }

        public static ArrayList SumsFor(Hashtable table, ArrayList keys)
        {
            ArrayList sums = new ArrayList();

            foreach (int key in keys)
                sums.Add(SumValues(table, key));

            return sums;
        }

        public static int CountContaining(Hashtable table, int skip, int value, ArrayList keys)
        {
            int count = 0;

            foreach (int key in keys)
                if (key != skip && ((ArrayList)table[key]).Contains(value))
                    count++;

            return count;
        }

        public void Dispose()
        {
            foreach (N entry in subscriptions)
                entry.a.ItemAdded -= entry.h;
        }

        public static int SumValues(Hashtable table, int key)
        {
            ArrayList values = (ArrayList)table[key];
            int sum = 0;

            foreach (int value in values)
                sum += value;

            return sum;
        }

        public static int CountMatching(Hashtable table, int skip, int first, int second, ArrayList keys)
        {
            int count = 0;
            ArrayList values;

            foreach (int key in keys)
            {
                if (key != skip)
                {
                    values = (ArrayList)table[key];

                    if (values.Contains(first) && values.Contains(second))
                        count++;
                }
            }

            return count;
        }

        public static ArrayList CountsFor(Hashtable table, ArrayList keys)
        {
            ArrayList counts = new ArrayList();

            foreach (int key in keys)
                counts.Add(((ArrayList)table[key]).Count);

            return counts;
        }

        /// <summary>
        /// Walks the sequence from the end and drops each value whose list in table is empty, so
        /// the lower indices still to visit do not shift. Every value must be a key of table.
        /// </summary>
        public static ArrayList AvailableValues(Hashtable table, int count)
        {
            ArrayList result = GameBoard.BuildSequence(count);
            int i = result.Count;

            while (i > 0)
            {
                int value = (int)result[--i];

                if (((ArrayList)table[value]).Count == 0)
                    result.Remove(value);
            }

            return result;
        }

        public ArrayList GetList(int player, int column, int suit)
        {
            return (ArrayList)((Hashtable)((ArrayList)candidateTables[player - 1])[column])[suit];
        }

        /// <summary>
        /// A tile added to any watched list has its O removed from the list under its P in every
        /// column of every player's view. ArrayList.Remove drops only the first match.
        /// </summary>
        private void OnItemAdded(TileList list, Tile tile)
        {
            foreach (ArrayList tables in candidateTables)
                foreach (Hashtable table in tables)
                    ((ArrayList)table[tile.P]).Remove(tile.O);
        }

        public void PruneRandomly(int player, ref TileList tiles, ref G[] chances, bool force)
        {
            for (int e = 1; e < chances.Length; e++)
            {
                // The threshold is 100 for the given player or when force is set, and chances[e].A
                // otherwise. A draw within it removes every tile from all columns of player e's
                // view. chances must not be longer than boardSize, since entry e reaches
                // candidateTables[e-1].
                if (ScreenPanel.Rng.Next(101) <= (force || player == e ? 100 : chances[e].A))
                {
                    ArrayList tables = (ArrayList)candidateTables[e - 1];

                    foreach (Hashtable table in tables)
                        foreach (Tile tile in tiles)
                            ((ArrayList)table[tile.P]).Remove(tile.O);
                }
            }
        }

        /// <summary>
        /// A tile known to be in column is dropped from every other column of the player's view
        /// except the player's own. Example: with boardSize 4, player 1 and column 2, columns 0 and
        /// 3 lose it.
        /// </summary>
        public void ExcludeCell(int player, TileList tiles, int column)
        {
            if (player == column)
                return;

            ArrayList tables = (ArrayList)candidateTables[player - 1];

            foreach (Tile tile in tiles)
                for (int g = 0; g < boardSize; g++)
                    if (g != column && g != player)
                        ((ArrayList)((Hashtable)tables[g])[tile.P]).Remove(tile.O);
        }

        /// <summary>
        /// Scans from the end and takes the first value below bound, which on an ascending list is
        /// the largest such value. bound changes only on success.
        /// </summary>
        private bool FindLower(ref ArrayList values, ref int bound)
        {
            int i = values.Count;

            while (i != 0)
            {
                int value = (int)values[--i];

                if (value < bound)
                {
                    bound = value;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Steps up through the player's own list under suit. For each candidate it walks the
        /// columns after start, with k wrapping at boardSize: with boardSize 4, player 3 and start
        /// 1, it visits columns 0 and 1. An empty list under other may raise current through that
        /// column's suit list, which ends the pass and moves to the next candidate. A pass that
        /// reaches the end succeeds and bound takes current.
        /// </summary>
        public bool TrySearchChain(int player, int suit, int start, int other, ref int bound)
        {
            ArrayList tables = (ArrayList)candidateTables[player - 1];
            ArrayList values = (ArrayList)((Hashtable)tables[player])[suit];
            int current = bound;
            bool found = false;

            while (!found && Step(ref values, ref current, true))
            {
                int j = start + 1;
                int k = player + 1;

                for (; j < boardSize; j++, k++)
                {
                    if (k == boardSize)
                        k -= boardSize;

                    ArrayList list = (ArrayList)((Hashtable)tables[k])[other];

                    if (list.Count == 0 && suit != other && suit != 0)
                    {
                        list = (ArrayList)((Hashtable)tables[k])[suit];

                        if (Step(ref list, ref current, true))
                            break;
                    }
                }

                if (j == boardSize)
                    found = true;
            }

            if (found)
                bound = current;

            return found;
        }

        /// <summary>
        /// values starts as the keys up to GroupCount whose own-column list is non-empty. Each
        /// other column then drops the keys it still holds, and the loop stops once none remain. A
        /// true result leaves only keys that no other column can have.
        /// </summary>
        public bool TryReduce(int player, out ArrayList values)
        {
            ArrayList tables = (ArrayList)candidateTables[player - 1];
            values = AvailableValues((Hashtable)tables[player], GroupCount);
            bool any = true;

            for (int g = 0; g < boardSize && any; g++)
            {
                if (g != player)
                {
                    Hashtable table = (Hashtable)tables[g];
                    int i = values.Count;

                    while (i > 0)
                    {
                        int value = (int)values[--i];

                        if (((ArrayList)table[value]).Count != 0)
                            values.Remove(value);
                    }

                    any = values.Count != 0;
                }
            }

            return any;
        }

        private bool Step(ref ArrayList values, ref int bound, bool up)
        {
            if (!up)
                return FindLower(ref values, ref bound);

            return FindHigher(ref values, ref bound);
        }

        private bool FindHigher(ref ArrayList values, ref int bound)
        {
            foreach (int value in values)
            {
                if (value > bound)
                {
                    bound = value;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks the other columns in the same wrapped order. In each non-empty list, current drops
        /// to the largest value below it, or takes that list's first value when none is lower. The
        /// own list must then hold a value below current. Example: bound 10, then [3,7] gives 7,
        /// then [8,9] gives 8, and own list [2,5] sets bound to 5.
        /// </summary>
        public bool SearchUp(int player, int suit, int start, ref int bound)
        {
            ArrayList tables = (ArrayList)candidateTables[player - 1];
            ArrayList values = (ArrayList)((Hashtable)tables[player])[suit];
            int current = bound;
            int i = start + 1;
            int j = player + 1;
            ArrayList list;

            while (i < boardSize)
            {
                if (j == boardSize)
                    j -= boardSize;

                list = (ArrayList)((Hashtable)tables[j])[suit];

                if (list.Count != 0 && !FindLower(ref list, ref current))
                    current = (int)list[0];

                i++;
                j++;
            }

            bool found = FindLower(ref values, ref current);

            if (found)
                bound = current;

            return found;
        }

        /// <summary>
        /// Same pass structure as TrySearchChain, but on the lists under other and in the direction
        /// up gives. Moving up, a column with an empty list under other, where suit differs from
        /// other and is non-zero, ends the search with false if its suit list is non-empty. bound
        /// changes only when a pass completes.
        /// </summary>
        public bool SearchChain(int player, int suit, int start, int other, ref int bound, bool up)
        {
            ArrayList tables = (ArrayList)candidateTables[player - 1];
            ArrayList values = (ArrayList)((Hashtable)tables[player])[other];
            int current = bound;
            bool found = false;

            while (!found && Step(ref values, ref current, up))
            {
                int k = start + 1;
                int l = player + 1;

                while (k < boardSize)
                {
                    if (l == boardSize)
                        l -= boardSize;

                    ArrayList list = (ArrayList)((Hashtable)tables[l])[other];

                    if (up && list.Count == 0 && suit != other && suit != 0)
                    {
                        list = (ArrayList)((Hashtable)tables[l])[suit];

                        if (list.Count != 0)
                            return found;
                    }
                    else if (Step(ref list, ref current, up))
                        break;

                    k++;
                    l++;
                }

                if (k == boardSize)
                    found = true;
            }

            if (found)
                bound = current;

            return found;
        }

        public int LastOf(int player, int column, int suit)
        {
            ArrayList values = GetList(player, column, suit);

            if (values.Count == 0)
                return 0;

            return (int)values[values.Count - 1];
        }

        public int FirstOf(int player, int column, int suit)
        {
            ArrayList values = GetList(player, column, suit);

            if (values.Count == 0)
                return 0;

            return (int)values[0];
        }

        /// <summary>
        /// In every player's view, column gains each tile's O, kept sorted and unique by AddValue,
        /// and all other columns lose it.
        /// </summary>
        public void ApplyRestrictions(int column, ref TileList tiles)
        {
            foreach (ArrayList tables in candidateTables)
            {
                for (int f = 0; f < boardSize; f++)
                {
                    ListUpdater update = f == column ? new ListUpdater(AddValue) : new ListUpdater(RemoveValue);
                    // 10 is not one of the keys 1..4, so the first tile always fetches its list.
                    // Later tiles refetch only when P changes.
                    int suit = 10;
                    ArrayList values = null;

                    foreach (Tile tile in tiles)
                    {
                        if (tile.P != suit)
                        {
                            suit = tile.P;
                            values = (ArrayList)((Hashtable)tables[f])[suit];
                        }

                        update(ref values, tile.O);
                    }
                }
            }
        }

        public void ClearValue(int column, int suit)
        {
            for (int e = 1; e < boardSize; e++)
                GetList(e, column, suit).Clear();
        }

        private void RemoveValue(ref ArrayList values, int value)
        {
            values.Remove(value);
        }

        /// <summary>
        /// Makes one draw per tile, player and column. For player f, a tile of columns[g] (g other
        /// than f) whose draw is within chances[f].A leaves player f's lists in every column except
        /// g and f. columns needs at least chances.Length entries.
        /// </summary>
        public void RemoveByProbability(ref TileList[] columns, ref G[] chances)
        {
            for (int e = chances.Length, f = 1; f < e; f++)
            {
                for (int g = 0; g < e; g++)
                {
                    if (f != g)
                    {
                        foreach (Tile tile in columns[g])
                        {
                            if (ScreenPanel.Rng.Next(101) <= chances[f].A)
                            {
                                for (int i = 0; i < boardSize; i++)
                                    if (i != g && i != f)
                                        GetList(f, i, tile.P).Remove(tile.O);
                            }
                        }
                    }
                }
            }
        }

        public void Subscribe(ref TileList list)
        {
            N entry = default(N);
            entry.a = list;
            entry.h = new Game.ItemAddedHandler(OnItemAdded);
            list.ItemAdded += entry.h;
            subscriptions.Add(entry);
        }

        /// <summary>
        /// Keeps the list ascending and free of duplicates. FindLower, FindHigher, FirstOf and
        /// LastOf depend on that order.
        /// </summary>
        private void AddValue(ref ArrayList values, int value)
        {
            if (values.Contains(value))
                return;

            values.Add(value);
            values.Sort();
        }

        private delegate void ListUpdater(ref ArrayList values, int value);
    }
}
