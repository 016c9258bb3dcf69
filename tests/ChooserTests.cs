/*
 * Drive the help panel and the notice queue through an opened trick game, clicking menu items and
 * pager buttons by reflection. Painted and PaintedPanel draw a tile or the panel into an
 * off-screen bitmap and return one pixel, so a changed colour stands for a changed drawing,
 * checked before and after each action.
 */
using System.Drawing;
using System.Windows.Forms;
using E;
using Engine;
using Game;
using Xunit;

namespace Tests
{
    public class ChooserTests : Ui
    {
        [Fact]
        public void BackShownLastIsDrawnForFaceDownCards()
        {
            AppForm board = Open("OnNewTrickGame");
            Tile card = new Tile(1, 1);
            Color before = Painted(card, 8, 8);
            // Paging next, next, prev is a net move of one, so DynamicDialog.A() must end one step
            // on, wrapping modulo 4, e.g. from 3 to 0.
            int page = DynamicDialog.A();

            InfoPanel.HelpMenuItem.PerformClick();
            InfoPanel panel = (InfoPanel)board.Controls[0];
            ImagePager pager = (ImagePager)Get(panel, "pager");
            Click(pager.NextButton);
            Click(pager.NextButton);
            Click(pager.PrevButton);
            Assert.Equal((page + 1) % 4, DynamicDialog.A());
            Assert.Equal(before, Painted(card, 8, 8));

            // Every invalidated rectangle is unioned, so closing must repaint the whole client
            // area and not just the panel's bounds.
            Rectangle repainted = Rectangle.Empty;
            board.Invalidated += delegate(object sender, InvalidateEventArgs e) { repainted = Rectangle.Union(repainted, e.InvalidRect); };
            Click((Control)Get(panel, "closeButton"));
            Assert.True(panel.IsDisposed);
            Assert.NotEqual(before, Painted(card, 8, 8));
            Assert.Equal(board.ClientRectangle, repainted);
        }

        [Fact]
        public void InfoMenuItemSwitchesThePanelBetweenPictureAndFrame()
        {
            AppForm board = Open("OnNewTrickGame");
            InfoPanel.HelpMenuItem.PerformClick();
            InfoPanel panel = (InfoPanel)board.Controls[0];
            Color frame = PaintedPanel(panel);

            InfoPanel.InfoMenuItem.PerformClick();
            Assert.True(InfoPanel.InfoMenuItem.Checked);
            Assert.NotEqual(frame, PaintedPanel(panel));
            InfoPanel.InfoMenuItem.PerformClick();
            Assert.Equal(frame, PaintedPanel(panel));

            // backgroundImage is cleared before Dispose; the check is that disposing the panel
            // also disposes the pager's picture.
            Set(panel, "backgroundImage", null);
            panel.Dispose();
            Assert.True(((ImagePager)Get(panel, "pager")).Picture.IsDisposed);
        }

        [Fact]
        public void NoticeOfCollectedCardsReachesTheWindowTitle()
        {
            ToggleBar.LabelTable[(short)29] = "collected";
            AppForm board = Open("OnNewTrickGame");
            // Ticks advance the game to Resuming; the notice for label 29 then arrives through the
            // queue's worker, so messages are pumped until the title shows it.
            while (board.CurrentState != AppState.Resuming)
                Tick(1);
            Assert.True(Pump(delegate { return Window.Text == "collected"; }, 3000));

            NotificationQueue.QueueEmpty();
            Assert.True(Pump(delegate { return Window.Text == ""; }, 3000));
        }

        private static Color Painted(Tile tile, int x, int y)
        {
            using (Bitmap bitmap = new Bitmap(tile.L.Width, tile.L.Height))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    tile.Q(new PaintEventArgs(graphics, tile.L));
                return bitmap.GetPixel(x, y);
            }
        }

        private static Color PaintedPanel(Control panel)
        {
            using (Bitmap bitmap = new Bitmap(panel.Width, panel.Height))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    Call(panel, "OnPaint", new PaintEventArgs(graphics, panel.ClientRectangle));
                return bitmap.GetPixel(20, 60);
            }
        }
    }
}
