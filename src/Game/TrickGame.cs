namespace Game
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;

	using Engine;

	/// <summary>
	/// The trick game: three columns (0 the player), 32 cards, ten to a hand and a talon of two
	/// that the player takes and discards. Every column starts one round.
	/// </summary>
	public class TrickGame : GameBoard
	{
		private const int					HandSize = 10,
											TalonSize = 2,
											Fan = 12;

		public TrickGame() : base(CreatePlayers(), 32, typeof(TrickGame).Module)
		{
			this.menuHandlers[0] = new EventHandler(OnResultsClicked);
		}

		/// <summary>
		/// The player and two computer columns; C 0 makes a computer column always lead.
		/// </summary>
		private static G[] CreatePlayers()
		{
			G[] players = new G[3];
			for (int i = 0; i < players.Length; i++)
			{
				players[i] = new G();
				players[i].A = i == 0 ? 0 : 60;
				players[i].D = AppSettings.BuildString(7, i);
				players[i].E = AppSettings.BuildString(10, i);
			}
			return players;
		}

		protected override void OnConfigure()
		{
			base.OnConfigure();
			int width = OverlayRenderer.CellWidth, height = OverlayRenderer.CellHeight, line = AppSettings.PanelFont.Height;
			int right = Width - width - 10 - Fan * (HandSize - 1), middle = 20 + line + height;

			this.items.SetLayout(new Point((Width - width) >> 1, 10), 0, 0, 0);
			this.items.RelayoutAll();
			this.Columns[0].SetLayout(new Point(10, Height - height - 10), 1, width, 0);
			this.Columns[1].SetLayout(new Point(10, 10 + line), 1, Fan, 0);
			this.Columns[2].SetLayout(new Point(right, 10 + line), 1, Fan, 0);
			this.CursorPoints.Add(new Point(10, 10));
			this.CursorPoints.Add(new Point(right, 10));
			this.Tiles.SetLayout(new Point((Width - 3 * width - 20) >> 1, middle), 1, width + 10, 0);
			this.Reserve.SetLayout(new Point(Width - width - 10 - Fan, middle), 1, Fan, 0);
			this.State.Origin = new Point((Width - 32) >> 1, Height - 42);
			OverlayRenderer.Bounds = new Rectangle(20, 40, Width - 40, height + (line << 1) + 20);
		}

		/// <summary>
		/// A new round: the results of the last one can be shown again.
		/// </summary>
		protected override void OnRefresh()
		{
			if (this.ColumnHistory[0].Count != 0)
				ShowHint();
			base.OnRefresh();
		}

		/// <summary>
		/// Shuffles and deals the hands, column 0 face up, and the talon into Reserve.
		/// </summary>
		protected override void OnProcess()
		{
			this.items.ShuffleTiles();
			ReflowColumn(HandSize, ref this.Columns[0]);
			for (int card = 0; card < HandSize; card++)
				for (int column = 0; column < this.Columns.Length; column++)
					this.Columns[column].TransferItem(ref this.items, this.items.Count - 1, column == 0);
			this.Columns[0].Sort();
			this.Reserve.Offset = TalonSize;
			while (this.items.Count != 0)
				this.Reserve.TransferItem(ref this.items, this.items.Count - 1, false);
			base.OnProcess();
		}

		protected override void OnBoardCleared()
		{
			OnIdle();
		}

		/// <summary>
		/// At the round's first trick the starting column picks the trump.
		/// </summary>
		protected override void OnReset()
		{
			base.OnReset();
			if (this.State.Ready)
			{
				this.State.Ready = false;
				this.CurrentState = AppState.Ready;
				Size size = new Size(280, 140);
				ShowResultPanel(new Point((Width - size.Width) >> 1, (Height - size.Height) >> 1), size, Tile.B(Tile.Palette.C), Tile.B(Tile.Palette.E));
			}
		}

		protected override void OnSelectionCleared()
		{
			this.State.ActiveColor = ComputeRank(this.CurrentIndex, true);
		}

		/// <summary>
		/// A computer column leads a card that the solver finds no other column beats, else its
		/// lowest card.
		/// </summary>
		protected override void PopState()
		{
			TileList hand = this.Columns[this.CurrentIndex];
			Solver solver = new Solver();
			int value;
			for (int row = 1; row < 5 && this.Tiles.Count == 0; row++)
				if (TryFindMatch(ref hand, ref solver, row, out value, false))
					TryResolveMatch(row, value, true, ref solver);
			solver.Dispose();
			if (this.Tiles.Count == 0 && hand.Count != 0)
				RemoveTileFrom(Lowest(hand), ref hand);
		}

		/// <summary>
		/// A computer column follows with its lowest card that takes the trick, else its lowest
		/// allowed card.
		/// </summary>
		protected override void OnTileMatched()
		{
			if (this.CurrentIndex == 0)
				return;

			TileList hand = this.Columns[this.CurrentIndex];
			string caption = this.Caption;
			ArrayList allowed = new ArrayList(), winning = new ArrayList();
			Tile best = this.Tiles[0];
			foreach (Tile tile in this.Tiles)
				if (Beats(best, tile))
					best = tile;
			foreach (Tile tile in hand)
				if (CanPlaceTile(tile))
				{
					allowed.Add(tile);
					if (Beats(best, tile))
						winning.Add(tile);
				}
			this.Caption = caption;
			RemoveTileFrom(Lowest(winning.Count != 0 ? winning : allowed), ref hand);
		}

		/// <summary>
		/// The trick goes to its winner; when the hands are empty the round is recorded and its
		/// results are shown.
		/// </summary>
		protected override void OnPreload()
		{
			base.OnPreload();
			this.ColumnCounts[this.CurrentIndex]++;
			if (this.Columns[0].Count != 0)
			{
				this.CurrentState = AppState.Resetting;
				return;
			}
			for (int column = 0; column < this.Columns.Length; column++)
				this.ColumnHistory[column].Add(this.ColumnCounts[column]);
			IsReady();
		}

		protected override bool CanAdvance
		{
			get { return this.ColumnHistory[0].Count < this.entries.Length; }
		}

		/// <summary>
		/// The tricks each column took in the last round, as stacks of backs and as numbers.
		/// </summary>
		public override void DrawHint(Graphics graphics)
		{
			int count = this.entries.Length;
			Rectangle area = OverlayRenderer.Bounds;
			int[] counts = new int[count];
			Point[] origins = new Point[count], steps = new Point[count];
			using (B.BoardPainter painter = new B.BoardPainter(graphics))
				for (int column = 0; column < count; column++)
				{
					Rectangle cell = new Rectangle(area.X + column * area.Width / count, area.Y, area.Width / count, AppSettings.PanelFont.Height);
					counts[column] = GetCachedValue(column, this.ColumnHistory[column].Count - 1);
					painter.A(this.entries[column].D, this.accentColor, AppSettings.PanelFont, cell);
					cell.Offset(0, cell.Height);
					painter.A(counts[column].ToString(), this.accentColor, AppSettings.PanelFont, cell);
					origins[column] = new Point(cell.X + 10, cell.Bottom + 10);
					steps[column] = new Point(6, 0);
				}
			DrawTiles(counts, origins, steps, graphics);
			base.DrawHint(graphics);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			DrawCachedTiles(e);
		}

		/// <summary>
		/// The label-38 menu item shows the last round's results again.
		/// </summary>
		private void OnResultsClicked(object sender, EventArgs e)
		{
			OverlayRenderer.ReleaseCache();
			Control panel = new OverlayPanel(false);
			panel.Size = Parent.ClientSize;
			panel.Disposed += new EventHandler(OnBackRequested);
			ScreenPanel.AnimationTimer.Enabled = false;
			this.Controls.Add(panel);
			panel.BringToFront();
		}

		/// <summary>
		/// Whether tile takes the trick from best: same suit and higher, or a trump on another.
		/// </summary>
		private bool Beats(Tile best, Tile tile)
		{
			return (tile.P == best.P || tile.P == this.State.ActiveColor) && Tile.T(true, this.State.ActiveColor, best, tile);
		}

		private static Tile Lowest(IEnumerable tiles)
		{
			Tile lowest = null;
			foreach (Tile tile in tiles)
				if (lowest == null || tile.O < lowest.O)
					lowest = tile;
			return lowest;
		}
	}
}
