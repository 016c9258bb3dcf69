/*
 * Check how games start: the window opening a trick game that cuts for a starter, the timing that
 * separates TileList single and double clicks, and LevelBuilder's decks with the pictures drawn
 * onto Tile.e. Timer-driven steps use Tick with the animation timer stopped; timing steps pump
 * messages in real time. AssertCellShows compares every third pixel of one sheet cell with a
 * PuzzleFile picture scaled to the cell size.
 */
using System;
using System.Drawing;
using E;
using Engine;
using Game;
using Xunit;

namespace Tests
{
    public class StartTests : Ui
    {
        [Fact]
        public void WindowStartsATrickGameThatCutsForTheStarterAndCollects()
        {
            // Labels 7 to 9 give column indexes 0 to 2 a text, and 36 and 37 wrap the starter's,
            // so starter 1 gives the caption "<player8>".
            for (short label = 7; label < 10; label++)
                ToggleBar.LabelTable[label] = "player" + label;
            ToggleBar.LabelTable[(short)36] = "<";
            ToggleBar.LabelTable[(short)37] = ">";
            Window.Show();
            GameBoard board = Assert.IsType<TrickGame>(Board);
            ScreenPanel.AnimationTimer.Enabled = false;

            // Three ticks give each column one card with N set; the loop then ticks until
            // Stopping, and only the starter's top card keeps N set.
            Tick(3);
            foreach (TileList column in board.Columns)
                Assert.True(((Tile)Assert.Single(column)).N);
            while (board.CurrentState != AppState.Stopping)
                Tick(1);

            int starter = (int)Get(board, "StartIndex");
            Assert.Equal("<player" + (7 + starter) + ">", board.Caption);
            for (int column = 0; column < board.Columns.Length; column++)
            {
                TileList list = board.Columns[column];
                Assert.Equal(column == starter, list[list.Count - 1].N);
            }

            Tick(1);
            Assert.Equal(AppState.Resuming, board.CurrentState);
            Assert.All(board.Columns, delegate(TileList column) { Assert.Empty(column); });
            Assert.Equal(32, ((TileList)Get(board, "items")).Count);
        }

        [Fact]
        public void OneClickIsASingleClickAndTwoQuickClicksOneDoubleClick()
        {
            Open("OnNewTrickGame");
            Tile tile = Card(1, 1);
            TileList list = List(tile);
            int single = 0, twice = 0;
            list.BindBothHandlers(delegate { single++; }, delegate { twice++; });

            // ScanBackward(5, 5) is a press on the tile; a lone press fires the single handler
            // after the double-click wait, while two presses 100 ms apart fire only the double
            // handler.
            list.ScanBackward(5, 5);
            Assert.True(Pump(delegate { return single == 1; }, 3000));
            list.ScanBackward(5, 5);
            Pump(delegate { return false; }, 100);
            list.ScanBackward(5, 5);
            Assert.True(Pump(delegate { return twice == 1; }, 3000));
            // Waiting 600 ms lets any late single fire before the count is checked.
            Pump(delegate { return false; }, 600);
            Assert.Equal(1, single);
            Assert.Equal(0, list.ScanBackward(200, 5));
        }

        /// <summary>
        /// Each row gives size, alternate flag, the picture for ranks 1 upward in every suit, and
        /// the row-5 count; e.g. 106 is two copies of 13 pictures in 4 suits, 104, plus 2 in row 5.
        /// </summary>
        [Theory]
        [InlineData(24, false, new[] { 9, 10, 11, 13, 14, 1 }, 0)]
        [InlineData(32, false, new[] { 7, 8, 9, 10, 11, 13, 14, 1 }, 0)]
        [InlineData(36, false, new[] { 6, 7, 8, 9, 10, 11, 13, 14, 1 }, 0)]
        [InlineData(52, false, new[] { 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 14, 1 }, 0)]
        [InlineData(54, false, new[] { 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 14, 1 }, 2)]
        [InlineData(104, false, new[] { 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 14, 1 }, 0)]
        [InlineData(106, false, new[] { 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 14, 1 }, 2)]
        [InlineData(78, false, new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14 }, 22)]
        [InlineData(52, true, new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 14 }, 0)]
        [InlineData(106, true, new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 14 }, 2)]
        [InlineData(54, true, new[] { 7, 8, 9, 10, 11, 12, 13, 14 }, 22)]
        public void LevelBuilderBuildsEachDeckWithTheCardsOfItsLayout(int size, bool alternate, int[] layout, int trumps)
        {
            LevelBuilder.IsAlternate = alternate;
            TileList deck = new TileList();
            LevelBuilder.CreateForLevel(size).FillBoard(ref deck, typeof(PuzzleFile));

            Assert.Equal(size, deck.Count);
            Assert.Equal(trumps, deck.CountInRow(5));
            int copies = size > 100 ? 2 : 1;
            for (int suit = 1; suit < 5; suit++)
            {
                // Alternate 54 alone gives suits 3 and 4 a different eight-picture layout, while
                // suits 1 and 2 keep the row's: 8 × 4 + 22 = 54.
                int[] pictures = suit > 2 && alternate && size == 54 ? new[] { 4, 3, 2, 1, 11, 12, 13, 14 } : layout;
                Assert.Equal(pictures.Length * copies, deck.CountInRow(suit));
                for (int rank = 1; rank <= pictures.Length; rank++)
                    AssertCellShows(Tile.e, suit, rank, pictures[rank - 1]);
            }
        }

        [Fact]
        public void LoadBoardRedrawsTheSheets()
        {
            TileList deck = new TileList();
            LevelBuilder builder = LevelBuilder.CreateForLevel(32);
            builder.FillBoard(ref deck, typeof(PuzzleFile));
            // Tile.e is painted black first so a stale sheet would fail: LoadBoard must put a new
            // bitmap in Tile.e, showing picture 1 at suit 3, rank 8.
            Bitmap old = Tile.e;
            using (Graphics graphics = Graphics.FromImage(old))
                graphics.Clear(Color.Black);

            builder.LoadBoard(typeof(PuzzleFile));

            Assert.NotSame(old, Tile.e);
            AssertCellShows(Tile.e, 3, 8, 1);

            LevelBuilder.IsAlternate = true;
            builder = LevelBuilder.CreateForLevel(54);
            builder.FillBoard(ref deck, typeof(PuzzleFile));
            builder.LoadBoard(typeof(PuzzleFile));
            AssertCellShows(Tile.e, 3, 1, 4);
        }

        /// <summary>
        /// The sheet's cell (rank-1, suit-1) holds the face of picture, drawn as a Tile draws it.
        /// </summary>
        private static void AssertCellShows(Bitmap sheet, int suit, int rank, int picture)
        {
            // The cell for suit 3, rank 8 starts at x = 7 × width, y = 2 × height in the sheet.
            int width = OverlayRenderer.CellWidth, height = OverlayRenderer.CellHeight;
            using (PuzzleFile file = new PuzzleFile())
            using (Bitmap expected = new Bitmap(width, height))
            {
                using (Graphics graphics = Graphics.FromImage(expected))
                    graphics.DrawImage(file.I(suit, picture), new Rectangle(0, 0, width, height));
                for (int x = 0; x < width; x += 3)
                    for (int y = 0; y < height; y += 3)
                        Assert.Equal(expected.GetPixel(x, y), sheet.GetPixel((rank - 1) * width + x, (suit - 1) * height + y));
            }
        }
    }
}
