/*
 * Test the trick game through its board's non-public members: a whole game played by polling Play,
 * the follow-suit rule, who takes a trick, the cut for the starter, the discard after the talon,
 * the Solver's card lists and DuplicateTiles. Play makes one move for whatever the board shows and
 * returns false until Board is gone, so each Pump poll sees the previous move's result; rounds and
 * hinted carry progress between polls.
 */
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using Engine;
using Game;
using Xunit;

namespace Tests
{
    public class TrickGameTests : Ui
    {
        private int rounds;
        private bool hinted;

        [Fact]
        public void PlayerPlaysEveryRoundUntilTheWindowDropsTheBoard()
        {
            Window.Show();
            GameBoard board = (GameBoard)Board;

            // Pump polls Play for up to two minutes while pumping messages; the game must end with
            // three rounds, one hint and the window releasing its board.
            Assert.True(Pump(delegate { return Play(board); }, 120000));

            Assert.Equal(3, rounds);
            Assert.True(hinted);
            Assert.True(board.IsDisposed);
            Assert.Null(Board);
        }

        /// <summary>
        /// Does what the player would do next; true once the game is over.
        /// </summary>
        private bool Play(GameBoard board)
        {
            if (Board == null)
                return true;
            MenuItem hint = (MenuItem)Get(Window, "hintItem");
            // The hint is used once, in the second round (rounds is 1), the first time the board
            // reaches Refresh.
            if (rounds == 1 && !hinted && board.CurrentState == AppState.Refresh)
            {
                hinted = true;
                Assert.True(hint.Enabled);
                hint.PerformClick();
                return false;
            }
            // A ToggleBar or OverlayPanel on the board is handled before any card play; the bar's
            // second button is expected to set ActiveColor to 2.
            foreach (Control control in board.Controls)
            {
                if (control is ToggleBar)
                {
                    Click(((Control[])Get(control, "Buttons"))[1]);
                    Assert.Equal(2, board.State.ActiveColor);
                    return false;
                }
                // An OverlayPanel without its overlay drawn is clicked only once the hint item has
                // gone disabled.
                if (control.GetType().Name == "OverlayPanel" && !(bool)Get(control, "drawOverlay"))
                {
                    Assert.True(Pump(delegate { return !hint.Enabled; }, 3000));
                    Click(control.Controls[0]);
                    return false;
                }
                // One with its overlay drawn ends a round: entry rounds of every ColumnHistory
                // list must sum to 10 tricks before rounds moves on.
                if (control.GetType().Name == "OverlayPanel")
                {
                    int tricks = 0;
                    foreach (ArrayList history in (ArrayList[])Get(board, "ColumnHistory"))
                        tricks += (int)history[rounds];
                    Assert.Equal(10, tricks);
                    rounds++;
                    Click(control.Controls[0]);
                    return false;
                }
            }

            TileList hand = board.Columns[0];
            // In Closed the hand's top card is pressed and the hand must shrink.
            if (board.CurrentState == AppState.Closed)
            {
                int count = hand.Count;
                MouseDown(board, Centre(hand[hand.Count - 1]));
                Assert.True(Pump(delegate { return hand.Count < count; }, 3000));
            }
            else if (board.CurrentState == AppState.Refresh)
            {
                Assert.NotEqual(0, board.State.ActiveColor);
                // In Refresh a copy of the hand is pressed card by card until one leaves the hand;
                // the copy stays stable while the hand changes.
                foreach (Tile tile in hand.ToArray())
                {
                    MouseDown(board, Centre(tile));
                    Assert.True(Pump(delegate { return board.CurrentState != AppState.Ready; }, 3000));
                    if (tile.C != hand)
                        break;
                }
            }
            return false;
        }

        [Fact]
        public void CanPlaceTileMakesAColumnFollowSuitThenTrump()
        {
            ToggleBar.LabelTable[(short)47] = "follow ";
            ToggleBar.LabelTable[(short)40] = "suit 1";
            GameBoard board = (GameBoard)Open("OnNewTrickGame");
            TileList hand = board.Columns[0], played = (TileList)Get(board, "Tiles");
            Tile lead = Card(1, 3), follow = Card(1, 2), other = Card(2, 8), trump = Card(3, 1);
            // With nothing played any card is allowed; once suit 1 leads, the suit 2 card is
            // refused while the hand holds suit 1, and the caption joins labels 47 and 40.
            Assert.True(CanPlace(board, other));

            played.Add(lead);
            hand.AddRange(new[] { follow, other, trump });
            Assert.False(CanPlace(board, other));
            Assert.Equal("follow suit 1", board.Caption);
            Assert.True(CanPlace(board, follow));

            hand.Remove(follow);
            // With suit 1 gone and ActiveColor 3, the suit 3 card is required over suit 2; once
            // that is gone too, suit 2 is allowed.
            board.State.ActiveColor = 3;
            Assert.False(CanPlace(board, other));
            Assert.True(CanPlace(board, trump));

            hand.Remove(trump);
            Assert.True(CanPlace(board, other));
        }

        private static bool CanPlace(GameBoard board, Tile tile)
        {
            return (bool)Call(board, "CanPlaceTile", tile);
        }

        [Fact]
        public void OnPreloadGivesTheTrickToTheHigherCardOfTheLeadOrToTheTrump()
        {
            GameBoard board = (GameBoard)Open("OnNewTrickGame");
            board.Columns[0].Add(Card(4, 1));
            TileList discards = (TileList)Get(board, "Discards");

            // Trick plays from column 1, then 2, then 0. First, the 7 of the led suit beats the 5,
            // so column 2 takes it; with ActiveColor 2, column 0's 2 of suit 2 wins; in the third,
            // no other card matches the lead or ActiveColor 0, so column 1 wins.
            Assert.Equal(2, Trick(board, 1, 0, Card(1, 5), Card(1, 7), Card(2, 8)));
            Assert.Equal(3, discards.Count);
            Assert.False(discards[0].N);
            Assert.Equal(AppState.Resetting, board.CurrentState);
            Assert.Equal(0, Trick(board, 1, 2, Card(1, 5), Card(1, 7), Card(2, 2)));
            Assert.Equal(1, Trick(board, 1, 0, Card(1, 5), Card(2, 7), Card(3, 8)));
            Assert.Equal(new[] { 1, 1, 1 }, (int[])Get(board, "ColumnCounts"));
        }

        /// <summary>
        /// Plays the tiles in turn from leader and returns the column that takes the trick.
        /// </summary>
        private static int Trick(GameBoard board, int leader, int trump, params Tile[] tiles)
        {
            ((TileList)Get(board, "Tiles")).AddRange(tiles);
            Set(board, "CurrentIndex", leader);
            board.State.ActiveColor = trump;
            Call(board, "OnPreload");
            return (int)Get(board, "CurrentIndex");
        }

        [Fact]
        public void CutTurnsDownTheLowerCardsAndCutsTiesAgain()
        {
            GameBoard board = (GameBoard)Open("OnNewTrickGame");
            Tile first = Card(1, 5), second = Card(2, 5), low = Card(3, 2);
            board.Columns[0].Add(first);
            board.Columns[1].Add(second);
            board.Columns[2].Add(low);

            // The two 5s tie above the 2: only the tied cards keep N set and the state is Working;
            // cutting again, 6 over 4 picks column 1 and reaches Stopping.
            board.BuildSplashPanel();
            Assert.Equal(AppState.Working, board.CurrentState);
            Assert.True(first.N && second.N);
            Assert.False(low.N);

            board.Columns[1].Add(Card(2, 6));
            board.Columns[0].Add(Card(1, 4));
            board.BuildSplashPanel();
            Assert.Equal(AppState.Stopping, board.CurrentState);
            Assert.Equal(1, (int)Get(board, "StartIndex"));
        }

        [Fact]
        public void PlayerDiscardsAsManyCardsAsTheTalonHeld()
        {
            GameBoard board = (GameBoard)Open("OnNewTrickGame");
            while (board.CurrentState != AppState.Closed)
                Tick(1);
            TileList hand = board.Columns[0];
            // After the talon the hand holds 12; two Y(true) calls leave 10 in hand and 2 in
            // Discards, with the first leaving the state at Closed.
            Assert.Equal(12, hand.Count);

            hand[0].Y(true);
            Assert.Equal(AppState.Closed, board.CurrentState);
            hand[0].Y(true);
            Assert.Equal(10, hand.Count);
            Assert.Equal(2, ((TileList)Get(board, "Discards")).Count);
            Assert.Equal(AppState.Resetting, board.CurrentState);
        }

        [Fact]
        public void SolverExcludesKnownCardsAndPlayedCards()
        {
            GameBoard board = (GameBoard)Open("OnNewTrickGame");
            while (board.CurrentState != AppState.Closed)
                Tick(1);
            Tile known = board.Columns[2][0];
            Solver solver = new Solver();

            // With last argument 1 the known card stays in column 2's list; with 2 it leaves
            // column 0's but stays in column 2's.
            solver.ExcludeCell(1, List(known), 1);
            Assert.Contains(known.O, solver.GetList(1, 2, known.P).Cast<int>());
            solver.ExcludeCell(1, List(known), 2);
            Assert.DoesNotContain(known.O, solver.GetList(1, 0, known.P).Cast<int>());
            Assert.Contains(known.O, solver.GetList(1, 2, known.P).Cast<int>());

            TileList played = new TileList();
            // Once subscribed, adding a card to played removes it from every list of players 1 and
            // 2; after Dispose, additions no longer remove anything.
            solver.Subscribe(ref played);
            played.AddTile(known);
            for (int player = 1; player < 3; player++)
                for (int column = 0; column < 3; column++)
                    Assert.DoesNotContain(known.O, solver.GetList(player, column, known.P).Cast<int>());

            solver.Dispose();
            Tile other = board.Columns[1][0];
            played.AddTile(other);
            Assert.Contains(other.O, solver.GetList(1, 1, other.P).Cast<int>());

            // The chain from column 1 checks column 2, then column 0, which has no card of suit 2
            // but a higher card of suit 1, so it breaks the chain.
            Fill(solver.GetList(1, 1, 1), 5);
            Fill(solver.GetList(1, 2, 2), 3);
            Fill(solver.GetList(1, 0, 2));
            Fill(solver.GetList(1, 0, 1), 9);
            int bound = 0;
            Assert.False(solver.TrySearchChain(1, 1, 0, 2, ref bound));
            Assert.Equal(0, bound);
        }

        private static void Fill(ArrayList list, params int[] values)
        {
            list.Clear();
            list.AddRange(values);
        }

        [Fact]
        public void DuplicateTilesReordersEachRowOfTheLastBlockInPlace()
        {
            GameBoard board = (GameBoard)Open("OnNewTrickGame");
            TileList items = (TileList)Get(board, "items");
            // Six cards form two rows of three; DuplicateTiles(true) reorders each in place, 5, 9,
            // 7 becoming 9, 7, 5 and 3, 8, 4 becoming 8, 4, 3, with suits unchanged.
            items.Clear();
            items.AddRange(new[] { Card(1, 5), Card(1, 9), Card(1, 7), Card(2, 3), Card(2, 8), Card(2, 4) });
            ((TileList)Get(board, "Reserve")).Offset = 2;
            Set(board, "CurrentIndex", 2);
            board.entries[1].A = 202;

            Call(board, "DuplicateTiles", true);
            Assert.Equal(new[] { 9, 7, 5, 8, 4, 3 }, items.Cast<Tile>().Select(tile => tile.O));
            Assert.Equal(new[] { 1, 1, 1, 2, 2, 2 }, items.Cast<Tile>().Select(tile => tile.P));
        }
    }
}
