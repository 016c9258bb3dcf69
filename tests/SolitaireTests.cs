/*
 * Exercise SolitaireBoard through reflection: Deal opens a solitaire game from the window's menu
 * handler, ticks once and captures Piles and items, replacing them when called again mid-test, and
 * State reads a member of the board's State object. The tests play a game to its finish, check the
 * placement rule's wrap and direction, and run undos, strikes and redeals.
 */
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Engine;
using Game;
using Xunit;

namespace Tests
{
    public class SolitaireTests : Ui
    {
        private SolitaireBoard board;
        private TileList[] piles;
        private TileList items;

        private void Deal()
        {
            board = (SolitaireBoard)Open("OnNewSolitaire");
            Tick(1);
            piles = (TileList[])Get(board, "Piles");
            items = (TileList)Get(board, "items");
        }

        private object State(string name)
        {
            return Get(Get(board, "State"), name);
        }

        [Fact]
        public void GameIsPlayedThroughToItsFinish()
        {
            ToggleBar.LabelTable[(short)35] = "done";
            Deal();
            Call(board, "OnWaiting");
            Assert.Equal(AppState.Refresh, board.CurrentState);
            Assert.All(piles, delegate(TileList pile) { Assert.Equal(IndexOf(pile) < 4 ? 0 : 1, pile.Count); });

            // Every card on pile 4, so that its top card is always the next one to place: each
            // suit from the king down to the ace, the first card setting the starting rank.
            ArrayList all = new ArrayList(items);
            foreach (TileList pile in piles)
                all.AddRange(pile);
            all.Sort(new Order());
            // All cards are taken out of the list in their C before any is added to pile 4, so no
            // card ends up in two lists.
            foreach (Tile tile in all)
                tile.C.Remove(tile);
            foreach (Tile tile in all)
                piles[4].Add(tile);

            Tile first = piles[4][51];
            first.Y(true);
            Assert.Same(first, State("ActiveCard"));
            Rectangle row = (Rectangle)State("StockBounds");
            // A press inside StockBounds moves the active card to pile 0, after which Position
            // reads 13; Y(false) on pile 4's bottom card then leaves it there.
            MouseDown(board, new Point(row.X + 5, row.Y + 5));
            Assert.Same(piles[0], first.C);
            Assert.Equal(13, State("Position"));
            Tile refused = piles[4][0];
            refused.Y(false);
            Assert.Same(piles[4], refused.C);

            // Y(false) on the top card is expected to take it off pile 4 each time, since the sort
            // always offers the next card; a card that stayed would make this loop never end.
            while (piles[4].Count != 0)
                piles[4][piles[4].Count - 1].Y(false);

            Assert.All(piles, delegate(TileList pile) { Assert.Equal(IndexOf(pile) < 4 ? 13 : 0, pile.Count); });
            Assert.Equal(AppState.Mask, board.CurrentState);
            Assert.Equal("done", board.Caption);
            Assert.Equal(0, State("Redeals"));
        }

        private int IndexOf(TileList pile)
        {
            return System.Array.IndexOf(piles, pile);
        }

        /// <summary>
        /// Suit 4 first, each suit from the ace up, so that suit 1's king ends on top.
        /// </summary>
        private class Order : IComparer
        {
            public int Compare(object x, object y)
            {
                Tile a = (Tile)x, b = (Tile)y;
                // Different P sorts descending (b.P - a.P), equal P sorts ascending by O: P 4
                // comes before P 1, and O 1 before O 13 within one P.
                return a.P != b.P ? b.P - a.P : a.O - b.O;
            }
        }

        [Fact]
        public void CanPlaceCardWrapsTheRanksAndKeepsTheFirstDirection()
        {
            Deal();
            // A change of suit is refused; 1 on 13 in suit 1 is allowed as a wrap and records Step
            // -1, after which 4 on 5 is refused and 2 on 1 allowed.
            Assert.False(CanPlace(Ui.List(Ui.Card(1, 13)), Ui.Card(2, 12)));
            Assert.True(CanPlace(Ui.List(Ui.Card(1, 13)), Ui.Card(1, 1)));
            Assert.Equal(-1, State("Step"));
            Assert.False(CanPlace(Ui.List(Ui.Card(1, 5)), Ui.Card(1, 4)));
            Assert.True(CanPlace(Ui.List(Ui.Card(1, 1)), Ui.Card(1, 2)));

            Deal();
            Assert.True(CanPlace(Ui.List(Ui.Card(1, 1)), Ui.Card(1, 13)));
            Assert.Equal(1, State("Step"));
            Assert.False(CanPlace(Ui.List(Ui.Card(1, 5)), Ui.Card(1, 6)));
        }

        private bool CanPlace(TileList pile, Tile tile)
        {
            return (bool)Call(board, "CanPlaceCard", pile, tile, false);
        }

        [Fact]
        public void UndoTakesBackPlacingsAndDealsInOrderUntilTheLabelsReset()
        {
            Deal();
            Call(board, "OnResume");
            Tile dealt = piles[15][1];
            int strikes = (int)Get(board, "Strikes");

            Tile placed = piles[4][1];
            Call(board, "OnCardSelected", placed);
            Assert.Same(piles[0], placed.C);
            Assert.False((bool)State("LabelHidden"));

            // The first OnProcess undoes the placing: the card returns to pile 4 with N set and
            // Strikes falls by one.
            Call(board, "OnProcess");
            Assert.Same(piles[4], placed.C);
            Assert.True(placed.N);
            Assert.Equal(strikes - 1, Get(board, "Strikes"));

            // Twelve more OnProcess calls each raise Strikes by one, from its noted value minus 1
            // to plus 11, and bring the dealt card back to items.
            for (int deal = 0; deal < 12; deal++)
                Call(board, "OnProcess");
            Assert.Same(items, dealt.C);
            Assert.False(dealt.N);
            Assert.Equal(strikes + 11, Get(board, "Strikes"));
            Assert.True((bool)State("LabelHidden"));
            Assert.Equal(0, State("Position"));
            Assert.False(AppSettings.MainToolBar.Buttons[3].Enabled);

            Deal();
            Tile stock = items[items.Count - 1];
            Call(board, "OnCardSelected", stock);
            Assert.Same(piles[0], stock.C);
            Call(board, "OnProcess");
            Assert.Same(items, stock.C);
        }

        [Fact]
        public void DealsStopWithTheStrikesAndRedealsWithUndosLeft()
        {
            Deal();
            for (int deal = 0; deal < 4; deal++)
            {
                Assert.True(AppSettings.MainToolBar.Buttons[1].Enabled);
                Call(board, "OnResume");
            }
            Assert.Equal(0, Get(board, "Strikes"));
            Assert.False(AppSettings.MainToolBar.Buttons[1].Enabled);
            Assert.Empty(items);

            // Each OnWork returns all 52 cards to items and one tick deals 12 out, leaving 40;
            // after two redeals button 0 is disabled.
            for (int redeal = 0; redeal < 2; redeal++)
            {
                board.OnWork();
                Assert.Equal(52, items.Count);
                Tick(1);
                Assert.Equal(40, items.Count);
            }
            Assert.False(AppSettings.MainToolBar.Buttons[0].Enabled);
            // Clicking that disabled button through HandleToolbarClick leaves the board in Refresh
            // with 40 cards and UndosLeft at -1.
            Call(board, "HandleToolbarClick", AppSettings.MainToolBar, new ToolBarButtonClickEventArgs(AppSettings.MainToolBar.Buttons[0]));
            Assert.Equal(AppState.Refresh, board.CurrentState);
            Assert.Equal(40, items.Count);
            Assert.Equal(-1, State("UndosLeft"));
        }
    }
}
