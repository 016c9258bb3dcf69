namespace Engine
{
	using System;
	using System.Drawing;
	using System.Reflection;
	using System.Windows.Forms;

	using B;
	using E;
	using Game;

	/// <summary>
	/// Base of the boards: a control that fills the main window and runs its state on each tick
	/// of ScreenPanel.AnimationTimer. items holds the deck.
	/// </summary>
	public class AppForm : Control
	{
		#region Diskretne varijable
		public static HostMessenger			Messenger;

		internal G[]						entries;

		protected TileList					items;
		protected Display					display;
		protected Type						viewType;
		protected Rectangle					bounds;
		protected Color						accentColor;
		protected bool						isActive;
		protected EventHandler[]			menuHandlers = new EventHandler[1];

		private string						caption;
		private AppState					currentState;
		private EventHandler				tickHandler;
		#endregion

		/// <summary>
		/// entries are the players, index the deck size and module the one holding the card
		/// picture source.
		/// </summary>
		protected AppForm(G[] entries, int index, Module module)
		{
			this.entries = entries;
			foreach (Type type in module.GetTypes())
				if (type.IsSubclassOf(typeof(DynamicDialog)) && !type.IsAbstract)
					this.viewType = type;

			this.items = new TileList();
			LevelBuilder.CreateForLevel(index).FillBoard(ref this.items, this.viewType);

			// The alternate decks keep the knight, so their queen and king are the two top ranks.
			this.display.a = index;
			this.display.b = this.items.FindMaxInRow(1).O;
			this.display.c = LevelBuilder.IsAlternate ? this.display.b - 1 : this.display.b - 2;
			this.display.d = this.display.c + 1;

			OverlayRenderer.DialogConstructor = this.viewType.GetConstructor(new Type[] { typeof(bool) });
			Tile.i = new Invalidator(Invalidate);
			BackColor = Tile.d;
			this.accentColor = Tile.B(Tile.Palette.C);
		}

		/// <summary>
		/// Makes this the active board, called before the board is added to the window.
		/// </summary>
		public void Start()
		{
			Messenger.owner = this;
			this.isActive = true;
			this.bounds = new Rectangle(0, 0, Width, AppSettings.PanelFont.Height << 1);
			this.tickHandler = new EventHandler(OnTick);
			ScreenPanel.AnimationTimer.Tick += this.tickHandler;
			OnConfigure();
			OnPrepare();
		}

		private void OnTick(object sender, EventArgs e)
		{
			switch (this.currentState)
			{
				case AppState.Working:		OnWork(); break;
				case AppState.Starting:		BuildSplashPanel(); break;
				case AppState.Stopping:		OnRefresh(); break;
				case AppState.Resuming:		OnProcess(); break;
				case AppState.Pulsing:		CanExit(); break;
				case AppState.Restoring:	OnResume(); break;
				case AppState.Finishing:	OnFinish(); break;
				case AppState.Resetting:	OnReset(); break;
				case AppState.Waiting:		OnWaiting(); break;
				case AppState.None:			OnPreload(); break;
			}
		}

		#region Prateće metode
		public string Caption
		{
			get { return this.caption; }
			set
			{
				this.caption = value;
				Invalidate(this.bounds);
			}
		}

		public AppState CurrentState
		{
			get { return this.currentState; }
			set { this.currentState = value; }
		}

		protected int NextRandom(int max)
		{
			return ScreenPanel.Rng.Next(max);
		}

		/// <summary>
		/// Moves every tile of list back into items, face down.
		/// </summary>
		protected void TransferItems(TileList list)
		{
			while (list.Count != 0)
				this.items.TransferItem(ref list, list.Count - 1, false);
		}

		protected void CollectGarbage()
		{
			GC.Collect();
		}

		protected void PaintFrame(Graphics graphics)
		{
			using (BoardPainter painter = new BoardPainter(graphics))
			{
				painter.B(this.bounds, Tile.B(Tile.Palette.F), BackColor, true);
				painter.A(this.caption, this.accentColor, AppSettings.PanelFont, this.bounds);
			}
		}

		/// <summary>
		/// The first item of the window's menu, depth first, whose text is text.
		/// </summary>
		protected MenuItem FindMenuItem(string text)
		{
			Form form = FindForm();
			return form == null || form.Menu == null ? null : FindMenuItem(form.Menu.MenuItems, "" + text);
		}

		private static MenuItem FindMenuItem(Menu.MenuItemCollection menuItems, string text)
		{
			foreach (MenuItem item in menuItems)
			{
				if ("" + item.Text == text)
					return item;
				MenuItem found = FindMenuItem(item.MenuItems, text);
				if (found != null)
					return found;
			}
			return null;
		}

		protected void SetMenuItemEnabled(string text, bool enabled)
		{
			MenuItem item = FindMenuItem(text);
			if (item != null)
				item.Enabled = enabled;
		}

		/// <summary>
		/// An overlay was closed: the game goes on.
		/// </summary>
		protected void OnBackRequested(object sender, EventArgs e)
		{
			ScreenPanel.AnimationTimer.Enabled = true;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			this.items.PaintItems(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				DetachHandlers();
			base.Dispose(disposing);
		}
		#endregion

		#region Virtualne metode
		protected virtual void OnPreload()
		{
		}

		/// <summary>
		/// false keeps the state, so the next tick gives the next column its turn.
		/// </summary>
		protected virtual bool RequestRetry()
		{
			return false;
		}

		protected virtual void OnRefresh()
		{
		}

		protected virtual void OnIdle()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual bool IsReady()
		{
			return false;
		}

		protected virtual void OnConfigure()
		{
		}

		protected virtual void OnFinish()
		{
			this.items.ShuffleTiles();
		}

		protected virtual void OnReset()
		{
		}

		protected virtual void OnProcess()
		{
		}

		protected virtual void OnPrepare()
		{
		}

		/// <summary>
		/// Unhooks the board from the timer.
		/// </summary>
		protected virtual void DetachHandlers()
		{
			ScreenPanel.AnimationTimer.Tick -= this.tickHandler;
			if (this.isActive)
				ScreenPanel.AnimationTimer.Enabled = false;
			this.isActive = false;
		}

		protected virtual bool CanExit()
		{
			return false;
		}

		protected virtual void OnWaiting()
		{
		}

		internal virtual void OnWork()
		{
		}

		internal virtual void BuildSplashPanel()
		{
		}

		internal virtual void SetState(bool visible, bool disable)
		{
		}

		protected virtual int DefaultLayout
		{
			get { return 0; }
		}
		#endregion

		/// <summary>
		/// The deck: a its size, b the top rank, c and d the queen's and the king's rank.
		/// </summary>
		public struct Display
		{
			public int						a, b, c, d;
		}
	}
}
