namespace Engine
{
	using System.Drawing;
	using System.Windows.Forms;

	using Game;

	/// <summary>
	/// The program's settings.
	/// </summary>
	public class AppSettings
	{
		public static ToolBar				MainToolBar;
		public static Font					PanelFont = new Font(FontFamily.GenericSansSerif, 9f);
		public static Icon					AppIcon = SystemIcons.Application;
		public static bool					ShowHints;

		/// <summary>
		/// The pause per played card, in milliseconds.
		/// </summary>
		internal static int					CardPause = 300;

		/// <summary>
		/// Label first + index.
		/// </summary>
		public static string BuildString(int first, int index)
		{
			return ToggleBar.GetLabel((short)(first + index));
		}

		public static int GetLayoutWidth()
		{
			return CardPause;
		}
	}
}
