namespace B
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Captures what window t shows on the screen.
	/// </summary>
	public class OverlayRenderer : IDisposable
	{
		public static IntPtr				t;

		/// <summary>
		/// A copy of rectangle r of window t, taken from the screen.
		/// </summary>
		public Bitmap M(Rectangle r)
		{
			Bitmap bitmap = new Bitmap(r.Width, r.Height);
			Point origin = Control.FromHandle(t).PointToScreen(r.Location);
			using (Graphics graphics = Graphics.FromImage(bitmap))
				graphics.CopyFromScreen(origin, Point.Empty, r.Size);
			return bitmap;
		}

		/// <summary>
		/// The renderer holds nothing between captures: each bitmap belongs to its caller.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
