namespace B
{
	using System;
	using System.Drawing;

	/// <summary>
	/// Draws frames and text on a Graphics.
	/// </summary>
	public class BoardPainter : IDisposable
	{
		private Graphics					graphics;
		private StringFormat				centred = new StringFormat();

		public BoardPainter(Graphics graphics)
		{
			this.graphics = graphics;
			this.centred.Alignment = this.centred.LineAlignment = StringAlignment.Center;
		}

		/// <summary>
		/// A frame of line colour on the edge of area, filled with fill when filled is set.
		/// </summary>
		public void B(Rectangle area, Color line, Color fill, bool filled)
		{
			if (filled)
				using (Brush brush = new SolidBrush(fill))
					this.graphics.FillRectangle(brush, area);
			using (Pen pen = new Pen(line))
				this.graphics.DrawRectangle(pen, area.X, area.Y, area.Width - 1, area.Height - 1);
		}

		/// <summary>
		/// text centred in area; null draws nothing.
		/// </summary>
		public void A(string text, Color color, Font font, Rectangle area)
		{
			if (text == null)
				return;
			using (Brush brush = new SolidBrush(color))
				this.graphics.DrawString(text, font, brush, area, this.centred);
		}

		/// <summary>
		/// The w by h rectangle centred in area.
		/// </summary>
		public Rectangle C(Rectangle area, int w, int h)
		{
			return new Rectangle(area.X + (area.Width - w) / 2, area.Y + (area.Height - h) / 2, w, h);
		}

		public void Dispose()
		{
			this.centred.Dispose();
		}
	}
}
