namespace Engine
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	using Game;

	/// <summary>
	/// The main window: the menu, the solitaire's toolbar, the timer and the active board.
	/// </summary>
	public class ScreenPanel : Form
	{
		public static Timer					AnimationTimer = new Timer();
		public static Random				Rng = new Random();

		private AppForm						board;
		private MenuItem					hintItem;

		internal delegate void MessageHandler(int message);
		private delegate void TitleSetter(object text);

		public ScreenPanel()
		{
			Text = ToggleBar.GetTitle();
			Icon = AppSettings.AppIcon;
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			ClientSize = new Size(496, 440);
			BackColor = Tile.d;
			AppForm.Messenger = new HostMessenger(this);

			// The label-38 item comes first, so that FindMenuItem finds it by its label.
			this.hintItem = new MenuItem(ToggleBar.GetLabel(38));
			this.hintItem.Enabled = false;
			InfoPanel.InfoMenuItem = new MenuItem(ToggleBar.GetLabel(5), new EventHandler(OnInfoClicked));
			InfoPanel.HelpMenuItem = new MenuItem(ToggleBar.GetLabel(6), new EventHandler(OnHelpClicked));
			InfoPanel.HelpMenuItem.Enabled = false;
			Menu = new MainMenu(new MenuItem[] { this.hintItem, new MenuItem(ToggleBar.GetLabel(2), new MenuItem[] {
				new MenuItem(ToggleBar.GetLabel(3), new EventHandler(OnNewTrickGame)),
				new MenuItem(ToggleBar.GetLabel(4), new EventHandler(OnNewSolitaire)),
				InfoPanel.InfoMenuItem, InfoPanel.HelpMenuItem }) });

			// Image 0 deals anew, 1 deals from the stock and 2 undoes; the third button separates.
			ToolBar toolBar = new ToolBar();
			toolBar.ImageList = new ImageList();
			for (short image = 12; image < 15; image++)
				toolBar.ImageList.Images.Add(ToggleBar.LoadBitmap(image));
			for (int index = 0; index < 4; index++)
			{
				ToolBarButton button = new ToolBarButton();
				if (index == 2)
					button.Style = ToolBarButtonStyle.Separator;
				else
					button.ImageIndex = index < 2 ? index : 2;
				toolBar.Buttons.Add(button);
			}
			toolBar.Visible = false;
			AppSettings.MainToolBar = toolBar;
			Controls.Add(toolBar);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			OnNewTrickGame(this, e);
		}

		internal void OnNewTrickGame(object sender, EventArgs e)
		{
			DropBoard();
			Open(new TrickGame());
		}

		internal void OnNewSolitaire(object sender, EventArgs e)
		{
			DropBoard();
			Open(new SolitaireGame());
		}

		private void Open(AppForm next)
		{
			this.board = next;
			next.Size = ClientSize;
			next.Start();
			Controls.Add(next);
		}

		private void DropBoard()
		{
			if (this.board != null)
				this.board.Dispose();
			this.board = null;
			this.hintItem.Enabled = false;
			InfoPanel.HelpMenuItem.Enabled = false;
		}

		/// <summary>
		/// 1025: the game is over and the board is gone.
		/// </summary>
		internal void OnHostMessage(int message)
		{
			if (message == 1025)
				DropBoard();
		}

		/// <summary>
		/// Shows a notice in the title, on the window's thread; null clears it.
		/// </summary>
		internal void ShowNotice(object text)
		{
			BeginInvoke(new TitleSetter(SetTitle), new object[] { text });
		}

		private void SetTitle(object text)
		{
			Text = (string)text;
		}

		private void OnInfoClicked(object sender, EventArgs e)
		{
			InfoPanel.InfoMenuItem.Checked = !InfoPanel.InfoMenuItem.Checked;
			if (this.board != null)
				this.board.Invalidate(true);
		}

		/// <summary>
		/// Opens the card back chooser over the board.
		/// </summary>
		private void OnHelpClicked(object sender, EventArgs e)
		{
			InfoPanel panel = new InfoPanel(OverlayRenderer.DialogConstructor);
			panel.Size = new Size(300, 380);
			panel.Location = new Point((this.board.Width - panel.Width) / 2, (this.board.Height - panel.Height) / 2);
			panel.Disposed += new EventHandler(OnChooserClosed);
			this.board.Controls.Add(panel);
			panel.BringToFront();
		}

		/// <summary>
		/// Repaints the whole board, so that every face-down card shows the back chosen last.
		/// </summary>
		private void OnChooserClosed(object sender, EventArgs e)
		{
			if (this.board != null)
				this.board.Invalidate(true);
		}
	}
}
