namespace E
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;

	/// <summary>
	/// The program's card pictures, drawn by code: E by F cards on the key colour H.
	/// </summary>
	public class PuzzleFile : DynamicDialog
	{
		public int							E = 60,
											F = 84;
		public Color						H = Color.Magenta;

		private static Color[]				backColors = { Color.Navy, Color.DarkRed, Color.DarkGreen, Color.Indigo };
		private static HatchStyle[]			backPatterns = { HatchStyle.DiagonalCross, HatchStyle.Weave, HatchStyle.SmallCheckerBoard, HatchStyle.Trellis };
		private static string[]				marks = { "*", "A", "2", "3", "4", "5", "6", "7", "8", "9", "10", "J", "C", "Q", "K" };

		private Bitmap						back;
		private Font						font;

		/// <summary>
		/// Ready for faces and the back.
		/// </summary>
		public PuzzleFile() : this(true)
		{
			this.font = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold);
		}

		/// <summary>
		/// Ready for the back when loadBack is set; the sizes and A work either way.
		/// </summary>
		public PuzzleFile(bool loadBack)
		{
			if (loadBack)
				this.back = DrawBack(page);
		}

		public override Bitmap T
		{
			get { return new Bitmap(this.back); }
		}

		public override Bitmap B(int page)
		{
			DynamicDialog.page = (page % backColors.Length + backColors.Length) % backColors.Length;
			this.back.Dispose();
			this.back = DrawBack(DynamicDialog.page);
			return T;
		}

		/// <summary>
		/// A new face: picture 1 ace, 2-10, 11 jack, 12 knight, 13 queen, 14 king; suit 5 takes
		/// pictures 0-21.
		/// </summary>
		public Bitmap I(int suit, int picture)
		{
			Bitmap face = Blank(Color.White);
			Color color = suit == 5 ? Color.DarkBlue : (suit % 2 == 0 ? Color.Red : Color.Black);
			using (Graphics graphics = Graphics.FromImage(face))
			using (Brush brush = new SolidBrush(color))
			{
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				string mark = suit == 5 ? (picture == 0 ? marks[0] : picture.ToString()) : marks[picture];
				graphics.DrawString(mark, this.font, brush, 3, 2);
				if (suit == 5)
					graphics.DrawString(mark, this.font, brush, E / 2 - 8, F / 2 - 8);
				else
				{
					DrawMark(graphics, brush, suit, new Rectangle(4, 20, 12, 12));
					DrawMark(graphics, brush, suit, new Rectangle(E / 2 - 14, F / 2 - 10, 28, 28));
				}
			}
			return face;
		}

		/// <summary>
		/// Draws an empty pile's outline.
		/// </summary>
		public void A(ref Bitmap bitmap, Color back)
		{
			using (Graphics graphics = Graphics.FromImage(bitmap))
			using (Pen pen = new Pen(ControlPaint.Light(back), 2f))
				graphics.DrawRectangle(pen, 2, 2, bitmap.Width - 5, bitmap.Height - 5);
		}

		/// <summary>
		/// Label index of the label table.
		/// </summary>
		public static string D(short index)
		{
			return Game.ToggleBar.GetLabel(index);
		}

		public override void Dispose()
		{
			if (this.back != null)
				this.back.Dispose();
			if (this.font != null)
				this.font.Dispose();
		}

		private Bitmap DrawBack(int design)
		{
			Bitmap bitmap = Blank(Color.White);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			using (Brush brush = new HatchBrush(backPatterns[design], Color.White, backColors[design]))
				graphics.FillRectangle(brush, 5, 5, E - 10, F - 10);
			return bitmap;
		}

		/// <summary>
		/// A card of colour fill with a dark edge on the key colour.
		/// </summary>
		private Bitmap Blank(Color fill)
		{
			Bitmap bitmap = new Bitmap(E, F);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			using (Brush brush = new SolidBrush(fill))
			{
				graphics.Clear(H);
				graphics.FillRectangle(brush, 1, 1, E - 2, F - 2);
				graphics.DrawRectangle(Pens.DimGray, 1, 1, E - 3, F - 3);
			}
			return bitmap;
		}

		/// <summary>
		/// Suit 1 spade, 2 heart, 3 club, 4 diamond, drawn in area.
		/// </summary>
		private static void DrawMark(Graphics graphics, Brush brush, int suit, Rectangle area)
		{
			int x = area.X, y = area.Y, w = area.Width, h = area.Height, half = w / 2;
			switch (suit)
			{
				case 1:
					graphics.FillEllipse(brush, x, y + h / 3, half + 1, half);
					graphics.FillEllipse(brush, x + half - 1, y + h / 3, half + 1, half);
					graphics.FillPolygon(brush, new Point[] { new Point(x, y + h / 2), new Point(x + half, y), new Point(x + w, y + h / 2) });
					graphics.FillPolygon(brush, new Point[] { new Point(x + half, y + h / 2), new Point(x + half + w / 5, y + h), new Point(x + half - w / 5, y + h) });
					break;
				case 2:
					graphics.FillEllipse(brush, x, y, half + 1, half);
					graphics.FillEllipse(brush, x + half - 1, y, half + 1, half);
					graphics.FillPolygon(brush, new Point[] { new Point(x, y + h / 3), new Point(x + w, y + h / 3), new Point(x + half, y + h) });
					break;
				case 3:
					graphics.FillEllipse(brush, x + w / 4, y, half, half);
					graphics.FillEllipse(brush, x, y + h / 3, half, half);
					graphics.FillEllipse(brush, x + half, y + h / 3, half, half);
					graphics.FillPolygon(brush, new Point[] { new Point(x + half, y + h / 2), new Point(x + half + w / 5, y + h), new Point(x + half - w / 5, y + h) });
					break;
				default:
					graphics.FillPolygon(brush, new Point[] { new Point(x + half, y), new Point(x + w, y + h / 2), new Point(x + half, y + h), new Point(x, y + h / 2) });
					break;
			}
		}
	}
}
