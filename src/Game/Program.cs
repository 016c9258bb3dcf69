/*
 * Sets up shared statics (label table, Tile.d, panel icons, notice worker), runs the window, and
 * disposes Tile.c once the message loop ends.
 */
namespace Game
{
	using System;
	using System.Collections;
	using System.Threading;
	using System.Windows.Forms;

	using Engine;

	internal class Program
	{
		[STAThread]
		private static void Main()
		{
			ToggleBar.LabelTable = new Hashtable();
			Tile.d = Tile.B(Tile.Palette.H);
			InfoPanel.ActiveIcon = ToggleBar.LoadBitmap(8);
			InfoPanel.InactiveIcon = ToggleBar.LoadBitmap(9);
			ScreenPanel window = new ScreenPanel();
			NotificationQueue.Worker = new WaitCallback(window.ShowNotice);
			Application.Run(window);
			Tile.c.Dispose();
		}
	}
}
