/*
 * A control that stretches bitmap A over its whole client area when painting, and disposes A along
 * with itself.
 */
namespace B
{
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// A button that paints its bitmap A.
	/// </summary>
	public class TileButton : Control
	{
		public Bitmap						A;

		protected override void OnPaint(PaintEventArgs e)
		{
			// When A is null, nothing of its own is drawn, but base.OnPaint still runs.
			if (this.A != null)
				e.Graphics.DrawImage(this.A, ClientRectangle);
			base.OnPaint(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.A != null)
				this.A.Dispose();
			base.Dispose(disposing);
		}
	}
}
