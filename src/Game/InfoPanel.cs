/*
 * A panel showing a title, an image pager with its previous and next buttons, and a close button
 * that disposes the panel. Its controls are positioned when it gets a parent. It paints either a
 * loaded background image, when the info menu item is checked, or a framed rectangle. Disposal
 * releases the close button, the image and the pager.
 */
namespace Game
{
	using System;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Reflection;
	using System.Windows.Forms;

	using A;
	using B;
	using Engine;

	internal class InfoPanel : Control
	{
		#region Diskretne varijable
		private const short TitleTextId = 27, FrameMargin = 2;

		private ImagePager pager;

		private Control closeButton;

		private Label titleLabel;

		public static MenuItem InfoMenuItem;
		internal static MenuItem HelpMenuItem;

		private Image backgroundImage;
		internal static Image ActiveIcon, InactiveIcon;
		internal static ImageAttributes ColorKeyAttributes = new ImageAttributes();
		#endregion
		#region Prateće metode 2
		private void OnCloseClick(object sender, EventArgs e)
		{
            base.Dispose();
        }

        /// <summary>
        /// Only runs with a parent. The title spans the width minus 4 on each side at (4, 20), so
        /// Width 400 gives 392. The close button sits as far from the right and bottom edges as the
        /// picture is from the left and top.
        /// </summary>
        private void LayoutControls(object sender, EventArgs e)
        {
            if (Parent != null)
            {
                short tada = 4;
                short tada_0 = 20;
                titleLabel.Size = new Size(Width - (tada << 1), (int)tada_0);
                titleLabel.Location = new Point((int)tada, (int)tada_0);
                this.closeButton.Location = new Point(Width - this.pager.Picture.Left - 32, Height - this.pager.Picture.Top - this.closeButton.Height);
            }
        }

        public InfoPanel(ConstructorInfo pagerConstructor) : base()
		{
			BackColor = Tile.B(Tile.Palette.E);
			titleLabel = new Label();
			titleLabel.Text = ToggleBar.GetLabel(TitleTextId);
			int offset = 55;
			titleLabel.TextAlign = ContentAlignment.TopCenter;
			titleLabel.Font = new Font(ToggleBar.GetLabel(0), 12, FontStyle.Bold | FontStyle.Italic);
			titleLabel.ForeColor = Tile.B(Tile.Palette.C);
			// The pager's picture is placed at (55, 110).
			this.pager = new ImagePager(pagerConstructor, new Point(offset, offset << 1));
			this.closeButton = InfoDialog.CreateIcon(0);
			this.closeButton.Click += OnCloseClick;
			Controls.Add(this.closeButton);
			Controls.Add(titleLabel);
			Controls.Add(this.pager.Picture);
			Controls.Add(this.pager.PrevButton);
			Controls.Add(this.pager.NextButton);
            ParentChanged += new EventHandler(this.LayoutControls);
            backgroundImage = ToggleBar.LoadBitmap(11);
			Paint += new PaintEventHandler(this.PaintPanel);
		}
		#endregion

		private void PaintPanel(object sender, PaintEventArgs e)
		{
			Graphics graphics = e.Graphics;
			// With the menu item checked and an image loaded, only the clip rectangle is copied
			// from the same area of the image. Otherwise a frame is drawn 2 pixels in from each
			// edge.
			if(InfoPanel.InfoMenuItem.Checked && backgroundImage != null)
				graphics.DrawImage(backgroundImage, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
			else
			{
				short inset = 4;
				using(BoardPainter painter = new BoardPainter(graphics))
					painter.B(new Rectangle(FrameMargin, FrameMargin, Width - inset, this.Height - inset), Tile.B(Tile.Palette.F), BackColor, true);
			}
		}

		protected override void Dispose(bool disposing)
        {
            // The child resources are released only on an explicit dispose, and the base always
            // runs.
            if (disposing)
            {
                closeButton.Dispose();
                if (backgroundImage != null)
                    backgroundImage.Dispose();
                pager.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
