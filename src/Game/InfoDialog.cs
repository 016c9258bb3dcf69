namespace Game
{
	using System.Drawing;
	using System.Resources;
	using System.Windows.Forms;

	using B;

	/// <summary>
	/// The program's resources and the icons drawn from them.
	/// </summary>
	internal class InfoDialog
	{
		internal static ResourceManager GetResourceManager()
		{
			return new ResourceManager("Game.Resources", typeof(InfoDialog).Assembly);
		}

		/// <summary>
		/// A 32-pixel button: 0 close or back, 1 previous, 2 next.
		/// </summary>
		internal static Control CreateIcon(int index)
		{
			TileButton button = new TileButton();
			button.A = ToggleBar.LoadBitmap((short)(5 + index));
			button.Size = new Size(32, 32);
			return button;
		}

		internal static void DrawHintImage(Point location, PaintEventArgs e, Image image)
		{
			e.Graphics.DrawImage(image, new Rectangle(location, image.Size), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, InfoPanel.ColorKeyAttributes);
		}
	}
}
