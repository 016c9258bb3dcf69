namespace Engine
{
	using System;
	using System.Drawing;

	using Game;

	/// <summary>
	/// Carries the active board's messages to the main window.
	/// </summary>
	public class HostMessenger
	{
		/// <summary>
		/// The active board.
		/// </summary>
		public AppForm						owner;

		private ScreenPanel					window;

		internal HostMessenger(ScreenPanel window)
		{
			this.window = window;
		}

		public void PostRefresh()
		{
			this.owner.Invalidate();
		}

		/// <summary>
		/// Shows text as the window's title.
		/// </summary>
		public void PostWithPath(string text)
		{
			this.window.ShowNotice(text);
		}

		/// <summary>
		/// Posts message to the window; 1025 ends the game.
		/// </summary>
		public void PostToHost(int message, bool wParam, bool lParam)
		{
			this.window.BeginInvoke(new ScreenPanel.MessageHandler(this.window.OnHostMessage), new object[] { message });
		}

		/// <summary>
		/// The trump button image of color on back.
		/// </summary>
		public Bitmap LoadTintedImage(int color, Color back)
		{
			Bitmap image = ToggleBar.LoadBitmap((short)(color - 1));
			Bitmap tinted = new Bitmap(image.Width, image.Height);
			using (Graphics graphics = Graphics.FromImage(tinted))
			{
				graphics.Clear(back);
				graphics.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height));
			}
			image.Dispose();
			return tinted;
		}
	}
}
