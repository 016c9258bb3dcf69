/*
 * Paints a panel over its GameBoard parent. It holds a back button that disposes the panel, draws
 * a hint that is cached in the static OverlayRenderer fields on the first paint and reused on
 * later paints, and can draw a board overlay and an icon picked by ToggleBar's static flags. The
 * parent must be a GameBoard, because painting and reparenting cast it directly.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Engine
{
    internal class OverlayPanel : Control
    {
        private bool drawOverlay;
        private Control backButton;

        /// \brief Конструктор.
        internal OverlayPanel(bool p)
        {
            BackColor = Tile.B(Tile.Palette.H);
            backButton = Game.InfoDialog.CreateIcon(0);
            backButton.Click += new EventHandler(OnBackClick);
            Controls.Add(backButton);
            // Reading Handle makes WinForms create the native window here, so the handle exists
            // before the panel is shown.
            B.OverlayRenderer.t = Handle;
            this.drawOverlay = p;
        }

        /// \brief Событие Click на кнопке Back.
        private void OnBackClick(Object a, EventArgs b)
        {
            this.backButton.Dispose();
            Dispose();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            bool hasBounds = !OverlayRenderer.Bounds.IsEmpty;

            if (hasBounds && OverlayRenderer.CachedBitmap != null)
                e.Graphics.DrawImage(OverlayRenderer.CachedBitmap, OverlayRenderer.Bounds.X, 
                                     OverlayRenderer.Bounds.Y);
            else
            {
                ((GameBoard)Parent).DrawHint(e.Graphics);

                // When there is no cached bitmap, the parent paints the hint. If bounds exist, a
                // bitmap built from them is stored, so the next paint takes the first branch.
                if (hasBounds)
                    using (B.OverlayRenderer animator = new B.OverlayRenderer())
                        OverlayRenderer.CachedBitmap = animator.M(OverlayRenderer.Bounds);
            }

            if (this.drawOverlay) 
                ((GameBoard)Parent).DrawOverlay(e.Graphics);

            if (Game.ToggleBar.ShowOverlay)
            {
                Image image = Game.ToggleBar.UseAltOverlay ? Game.InfoPanel.ActiveIcon : Game.InfoPanel.InactiveIcon;
                Game.InfoDialog.DrawHintImage(new Point(backButton.Left - 85, backButton.Top - 41),


                                                   e, 
                                                image);
            }

            base.OnPaint(e);
        }

        protected override void OnParentChanged(EventArgs args)
        {
            // Controls[0] is the back button, the only child the constructor adds. Parent is null
            // after removal, so the move is skipped then.
            if (Parent != null)
                Controls[0].Location = 

                      ((GameBoard)Parent).State.Origin;

            base.OnParentChanged(args);
        }
    }
}
