namespace Engine
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// A card. P is the suit (1-4, 5 for trumps and jokers), O the rank in game order, N face up,
	/// I fixed in place. L is its rectangle on the board and C the list holding it.
	/// </summary>
	public class Tile
	{
		/// <summary>
		/// The board colours, each value the colour's ARGB.
		/// </summary>
		public enum Palette
		{
			C = unchecked((int)0xFFFFD700),
			E = unchecked((int)0xFF1E5A32),
			F = unchecked((int)0xFFFFFFFF),
			H = unchecked((int)0xFF0B4A22),
			I = unchecked((int)0xFF145A2D),
			M = unchecked((int)0xFFE0E0E0)
		}

		#region Diskretne varijable
		/// <summary>
		/// The renderer holding the back image and the click watcher.
		/// </summary>
		internal static OverlayRenderer		c;

		/// <summary>
		/// The table colour.
		/// </summary>
		internal static Color				d;

		/// <summary>
		/// The face sheet (rank across, suit down) and the strip of suit 5.
		/// </summary>
		internal static Bitmap				e, g;

		/// <summary>
		/// i repaints a rectangle of the active board.
		/// </summary>
		internal static Invalidator			f, i;

		public int							P,
											O;
		public bool							N,
											I;
		public Rectangle					L;
		public TileList						C;

		public event Callback				a;

		/// <summary>
		/// The double-click handler bound by TileList.BindBothHandlers.
		/// </summary>
		internal Callback					DoubleClick;

		private Rectangle					cell;
		private bool						selected;
		#endregion

		private delegate void ClickRaiser(bool single);

		public static Color B(Palette p)
		{
			return Color.FromArgb((int)p);
		}

		/// <summary>
		/// True when b beats a: a tile of suit special beats any other, otherwise the higher O
		/// wins, or an equal one too when strict is false.
		/// </summary>
		public static bool T(bool strict, int special, Tile a, Tile b)
		{
			if ((a.P == special) != (b.P == special))
				return b.P == special;
			return strict ? b.O > a.O : b.O >= a.O;
		}

		/// <summary>
		/// The cell is (rank-1, suit-1) of the face sheet, or (rank-1) of the strip for suit 5.
		/// </summary>
		public Tile(int suit, int rank)
		{
			this.P = suit;
			this.O = rank;
			int width = OverlayRenderer.CellWidth, height = OverlayRenderer.CellHeight;
			this.cell = new Rectangle((rank - 1) * width, suit == 5 ? 0 : (suit - 1) * height, width, height);
			this.L = new Rectangle(0, 0, width, height);
		}

		/// <summary>
		/// Draws face into the tile's cell and disposes it.
		/// </summary>
		public Tile(int suit, int rank, Bitmap face) : this(suit, rank)
		{
			using (Graphics graphics = Graphics.FromImage(suit == 5 ? Tile.g : Tile.e))
				graphics.DrawImage(face, this.cell);
			face.Dispose();
		}

		/// <summary>
		/// Paints the face when N is set, else the back, keyed by the renderer's attributes.
		/// </summary>
		public void Q(PaintEventArgs e)
		{
			if (!this.L.IntersectsWith(e.ClipRectangle))
				return;

			if (this.N)
				e.Graphics.DrawImage(this.P == 5 ? Tile.g : Tile.e, this.L, this.cell.X, this.cell.Y, this.cell.Width, this.cell.Height, GraphicsUnit.Pixel, Tile.c.TransparentAttributes);
			else
				e.Graphics.DrawImage(Tile.c.SourceImage, this.L, 0, 0, OverlayRenderer.CellWidth, OverlayRenderer.CellHeight, GraphicsUnit.Pixel, Tile.c.TransparentAttributes);

			if (this.selected)
				using (Brush brush = new SolidBrush(Color.FromArgb(96, Tile.B(Palette.C))))
					e.Graphics.FillRectangle(brush, this.L);
		}

		/// <summary>
		/// Takes over the suit, rank and cell of from.
		/// </summary>
		public void R(Tile from)
		{
			this.P = from.P;
			this.O = from.O;
			this.cell = from.cell;
		}

		public void U()
		{
			this.selected = false;
			Repaint();
		}

		public void V()
		{
			this.selected = !this.selected;
			Repaint();
		}

		public void W()
		{
			this.N = false;
			Repaint();
		}

		/// <summary>
		/// Raises the click on the active board's thread. A double click goes to DoubleClick, or
		/// to a when there is none.
		/// </summary>
		public void Y(bool single)
		{
			Control host = AppForm.Messenger == null ? null : AppForm.Messenger.owner;
			if (host != null && host.InvokeRequired)
				host.Invoke(new ClickRaiser(Raise), new object[] { single });
			else
				Raise(single);
		}

		private void Raise(bool single)
		{
			SelectionEventArgs args = new SelectionEventArgs(this.selected);
			if (!single && this.DoubleClick != null)
				this.DoubleClick(this, args);
			else if (this.a != null)
				this.a(this, args);
		}

		private void Repaint()
		{
			if (Tile.i != null)
				Tile.i(this.L);
		}
	}
}
