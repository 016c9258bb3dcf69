/*
 * Runs a tile board as a state machine on an AppForm: each override does one step, then sets
 * CurrentState to choose the next step. OnWork deals tiles from items into Columns. The handlers
 * bound to Columns[0] move clicked tiles into Tiles, or out of the active column into Discards.
 * When every column has put one tile in Tiles, OnPreload advances CurrentIndex to a winning column
 * and moves the tiles to Discards. OnContinueClicked later returns the discards to items and moves
 * StartIndex on. CurrentIndex wraps to 0 after the last column, and BoardState holds the colour,
 * counters and highlight points that these steps share.
 */
namespace Engine
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Reflection;
	using System.Threading;
	using System.Windows.Forms;

	using B;
	using E;
	using Game;

	public class GameBoard : AppForm
	{
		#region Diskretne varijable
		/// <summary>
		/// Static, so all boards share it. OnPaint draws it at the hover point when it is set, and
		/// Dispose and OnContinueClicked dispose it and reset it to null.
		/// </summary>
		public static Bitmap			CachedImage;

		/// <summary>
		/// RemoveTileFrom moves played tiles into Tiles, and removed tiles go to a random position
		/// in Discards. OnResume moves the Reserve tiles into the active column, and Reserve.Offset
		/// seeds RemainingCount and the row count in DuplicateTiles.
		/// </summary>
		protected TileList Tiles, Discards, Reserve;

		/// <summary>
		/// CurrentIndex is the column whose turn it is, wrapping to 0 after the last one.
		/// StartIndex moves forward one column, with the same wrap, each time OnContinueClicked
		/// advances.
		/// </summary>
		protected int				CurrentIndex,
									StartIndex;
		#endregion

		/// <summary>
		/// OnConfigure creates one list per entry through CreateColumns, and the move handlers are
		/// bound to Columns[0].
		/// </summary>
		public TileList[] Columns;

		#region Diskretne varijable 2
		/// <summary>
		/// Holds one list per entry, which GetCachedValue unboxes as int.
		/// </summary>
		protected ArrayList[]		ColumnHistory;

		/// <summary>
		/// Set to zero per entry in OnConfigure and again whenever OnContinueClicked advances.
		/// </summary>
		protected int[]				ColumnCounts;

		/// <summary>
		/// Index of the column that OnResume, HandleTileRemoval and PruneMatchGroups work on.
		/// </summary>
		protected int				ActiveColumn;

		public BoardState					State = new BoardState();
		#endregion


		#region Virtualne metode
		/// <summary>
		/// Needs Tiles to hold at least Columns.Length tiles. Tile k replaces the leader only if it
		/// is not a lower O of the leader's P, and if its P either equals the leader's or is
		/// ActiveColor. For example, with ActiveColor 0, leader (P 1, O 3) loses to (P 1, O 5) but
		/// not to (P 2, O 9).
		/// </summary>
		protected override void OnPreload()
		{
			int leader = 0;

			for(int k = 1; k < Columns.Length; ++k)
				if(Tiles[leader].P != Tiles[k].P || Tiles[leader].O <= Tiles[k].O)
					if(Tiles[k].P == State.ActiveColor || Tiles[leader].P == Tiles[k].P)
						leader = k;

			// Moves CurrentIndex forward once per leader step. With 4 columns, CurrentIndex 3 and
			// leader 2, it goes 3, 0, 1.
			for(; leader != 0; leader--)
				if(++CurrentIndex == Columns.Length)
					CurrentIndex = 0;

			MoveTilesToDiscards();
		}

		/// <summary>
		/// Only column 0 is handled here, by switching to Refresh and reporting true; other columns
		/// defer to the base class.
		/// </summary>
		protected override bool RequestRetry()
		{
			if(CurrentIndex == 0)
			{
				CurrentState = AppState.Refresh;
                return true;
            }

			return base.RequestRetry();
		}

		/// <summary>
		/// Rewrites the last rows of items in place, one row of Columns.Length tiles at a time,
		/// reordered by ReorderByRule. It does this only when items divides evenly into rows, the
		/// previous column is not 0, and a random roll is at most half of that column's A.
		/// </summary>
		protected void DuplicateTiles(bool descending)
		{
			#region Pomocne varijable
			short	b  = 1,
					j;

			// last is the column before StartIndex, wrapping, so StartIndex 0 with 4 entries gives
			// 3. rows is Reserve.Offset, or 1 when that is zero.
			int		last = this.StartIndex == 0 ? this.entries.Length - b : this.StartIndex - b,
					rows = this.Reserve.Offset == 0 ? b : this.Reserve.Offset;

			// HasBonus is checked first, so a null HighlightColumns is never read.
			bool	bonus = this.State.HasBonus && this.State.HighlightColumns.Contains(last);

			int previous = this.CurrentIndex - 1;
			if(previous < 0)
				previous = this.entries.Length - 1;
			#endregion

			if(this.items.Count % this.entries.Length == 0 && previous != 0 && this.NextRandom(101) <= this.entries[previous].A >> 1)
			{
				ArrayList a_lijevi = null;

				if(bonus)
				{
					a_lijevi = (ArrayList) this.State.HighlightColumns.Clone();
					for(b = 0; b < a_lijevi.Count; ++b)
					{
						// Turns each highlighted column into its number of steps back from last,
						// wrapping. With 4 columns and last 1, column 3 gives 2 - 4 = ... that is,
						// 2 → 4 - 2 = 2, and column 1 gives 0. The sorted list is the offset list
						// passed to ReorderByRule.
						int distance = (int) a_lijevi[b] - last;
						if(distance > 0)
							distance = this.Columns.Length - distance;
						else
							distance = (-distance);
						a_lijevi[b] = distance;
					}
					a_lijevi.Sort();
				}
				else
				{
					// Without a bonus, the only offset is 0.
					a_lijevi = new ArrayList();
					a_lijevi.Add(0);
				}

				TileList[] a_lhero = new TileList[rows];
				// Index of the first tile in the last rows × Columns.Length items. For example, 12
				// items, 2 rows and 4 columns give 4.
				short tada = (short) (this.items.Count - rows * this.Columns.Length);
				j  = tada;
				for(short row = 0; row < rows; ++row)
				{
					a_lhero[row] = new TileList();
					for(b = 0; b < this.Columns.Length; ++b)
					{
						Tile temp = this.items[j++];
						// The reordering works on fresh copies of P and O, so items stays
						// unchanged until the write-back through R.
						a_lhero[row].Add(new Tile(temp.P, temp.O));
					}

					a_lhero[row].ReorderByRule(descending, State.ActiveColor, a_lijevi);
				}

				// The write-back is row-major, as the reads were, so each row keeps its place.
				j = tada;
				for(int row = 0; row < rows; ++row)
					for(b = 0; b < this.Columns.Length; ++b)
						this.items[j++].R(a_lhero[row][b]);
			}
		}
		#endregion

		#region Prateće metode
		/// <summary>
		/// Splits the width of 496 left after both margins and count cells into count - 1 gaps,
		/// then adds one cell to get the step between cell origins. With margin 8, count 5 and
		/// CellWidth 71, it gives (496 - 16 - 355) / 4 + 71 = 102.25. count must be at least 2 for
		/// a finite step.
		/// </summary>
		public static float ComputeSpacing(int margin, int count)
		{
			return ((float)(496 - (margin << 1) - count * OverlayRenderer.CellWidth) / (float)(count - 1)) + OverlayRenderer.CellWidth;
		}

		protected virtual void StartNewRound()
		{
			OnSelectionCleared();
			UpdateStatusText();
			CurrentState = AppState.Waiting;
			CollectGarbage();
		}

		/// <summary>
		/// Point.Empty means no highlight. The old 32×32 area is repainted only when the point
		/// moves, while the new one is repainted on every call that is not Empty.
		/// </summary>
		public void SetHighlightLocation(Point location)
		{
			Point previous = State.SelectedPoint;
			if (previous.X != location.X || previous.Y != location.Y)
			{
				State.SelectedPoint = location;
				if (previous != Point.Empty)
					Invalidate(new Rectangle(previous.X, previous.Y, 32, 32));
			}
			if (location != Point.Empty)
				Invalidate(new Rectangle(State.SelectedPoint.X, State.SelectedPoint.Y, 32, 32));
		}

		/// <summary>
		/// Clears ActiveColor so UpdateStatusText and Preview treat the board as having no active
		/// colour.
		/// </summary>
		protected override void OnRefresh()
		{
			CurrentState = AppState.Resuming;
			RefreshLayout();
			State.ActiveColor = 0;
			ScreenPanel.AnimationTimer.Interval = 150;
		}

		/// <summary>
		/// Walks from the end so RemoveAt never shifts a tile not yet visited. Each tile loses its
		/// N flag and is repainted at L before it goes to a random slot in Discards.
		/// </summary>
		protected virtual void MoveTilesToDiscards()
		{
			int index = Tiles.Count;
			while (index != 0)
			{
				Tile tile = Tiles[--index];
				tile.N = false;
				Tiles.RemoveAt(index);
				Invalidate(tile.L);
				Discards.Insert(this.NextRandom(Discards.Count), tile);
			}
		}

		protected virtual void ClearPending()
		{
		}

		/// <summary>
		/// Reports whether the current column has a selection of color. As a side effect it sets
		/// the caption for that colour.
		/// </summary>
		protected virtual bool TryDropColumn(int color)
		{
			if(this.Columns[CurrentIndex].HasSelection(color, true))
			{
				this.UpdateStatusFor(color);
				return true;
			}
			return false;
		}

		/// <summary>
		/// A tile whose P differs from the lead tile Tiles[0] is refused if the current column
		/// holds a selection of the lead colour. It is also refused if ActiveColor is set, the tile
		/// is not that colour, and the column holds ActiveColor. An empty round accepts any tile.
		/// </summary>
		protected virtual bool CanPlaceTile(Tile tile)
		{
			if (Tiles.Count > 0)
			{
				int leadColor = Tiles[0].P;
				if (tile.P != leadColor)
					if (this.TryDropColumn(leadColor) || (State.ActiveColor != 0 && tile.P != State.ActiveColor && this.TryDropColumn(State.ActiveColor)))
						return false;
			}
			return true;
		}

		protected virtual void HandleClick(MouseEventArgs e)
		{
			HitTest(e);
		}

		protected virtual void RemoveTileFrom(Tile tile, ref TileList source)
		{
			// Moves the tile from source into Tiles, then processes pending window messages before
			// returning.
			Tiles.TransferItem(ref source, source.IndexOf(tile), true);
			Application.DoEvents();
		}

		/// <summary>
		/// Label 45 alone when there is no ActiveColor. Otherwise it shows the message for
		/// ActiveColor - 1 followed by label 46.
		/// </summary>
		protected virtual void UpdateStatusText()
		{
			short tada = 45;
			if (State.ActiveColor == 0)
				Caption = ToggleBar.GetLabel(tada);
			else
				Caption = GetStatusMessage(State.ActiveColor - 1) + ToggleBar.GetLabel(++tada);
		}

		/// <summary>
		/// Takes the extreme tile of the row (the maximum when ascending, the minimum when
		/// descending) and offers its O ± 1 to SearchChain. For example, O 7 ascending tries 8. It
		/// returns true with value reset to O when the search fails or changes the value. It
		/// returns false when the row has no tile, or when the search keeps the tried value, which
		/// then stays in value.
		/// </summary>
		protected bool TryFindMatch(ref TileList list, ref Solver solver, int row, out int value, bool descending)
		{
			value = 0;

			Tile tada = FindTile(ref list, row, descending);
			if (tada != null)
			{
				value = tada.O;
				if (descending)
					--value;
				else
					++value;

				if (!solver.SearchChain(CurrentIndex, State.ActiveColor, 0, row, ref value, descending) || value != tada.O)
				{
					value = tada.O;
					return true;
				}
			}

			return false;
		}

		protected override void OnIdle()
		{
			// Every column is sorted before the state moves on to Resetting.
			foreach (TileList vazelina in this.Columns)
				vazelina.Sort();

			CurrentState = AppState.Resetting;
		}

		/// <summary>
		/// Appends the O of each tile whose P is color. When includeAll is false, only tiles with N
		/// set count. Duplicates are kept.
		/// </summary>
		public static void CollectValues(bool includeAll, int color, ref ArrayList values, ref TileList list)
		{
			foreach(Tile tile in list)
				if(tile.P == color)
					if(includeAll || tile.N)
						values.Add(tile.O);
		}

		protected override void Dispose(bool disposing)
		{
			// The image is static, so disposing any board releases it for all boards.
			if(GameBoard.CachedImage != null)
			{
				GameBoard.CachedImage.Dispose();
				GameBoard.CachedImage = null;
			}

			base.Dispose(disposing);
		}

		protected virtual void RestartRound()
		{
			UpdateStatusText();
			CurrentState = AppState.Refresh;
		}

		protected override void OnResume()
		{
			TileList column = this.Columns[ActiveColumn];
			// Reads the first tile's N flag before the move, so the column must not be empty.
			// Every Reserve tile then gets that flag.
			bool selected = column[0].N;

			// The layout is sized for the final count, that is the column plus the reserve.
			ReflowColumn(column.Count + Reserve.Count, ref column);

			// Transfers from the highest index down, so each removal leaves the lower indexes
			// still valid.
			for(int index = Reserve.Offset - 1; index >= 0; index--)
				column.TransferItem(ref Reserve, index, selected);

			column.Sort();

			CurrentState = AppState.Finishing;
		}

		/// <summary>
		/// The pre-increment makes this label 47, placed before the colour message.
		/// </summary>
		protected void UpdateStatusFor(int color)
		{
			short tada = 46;
			Caption = ToggleBar.GetLabel(++tada) + GetStatusMessage(color - 1);
		}

		/// <summary>
		/// Draws counts[column] copies of the cell image per column, starting at origins[column]
		/// and moving by steps[column] after each draw.
		/// </summary>
		protected void DrawTiles(int[] counts, Point[] origins, Point[] steps, Graphics graphics)
		{
			Rectangle rect = new Rectangle(0, 0, OverlayRenderer.CellWidth, OverlayRenderer.CellHeight);
			for (int column = 0; column < this.entries.Length; column++)
			{
				rect.Location = origins[column];
				Point step = steps[column];
                int drawn = 0;
				while (drawn < counts[column])
				{
                    try
                    {
                        graphics.DrawImage(Tile.c.SourceImage, rect, 0, 0, OverlayRenderer.CellWidth, OverlayRenderer.CellHeight, GraphicsUnit.Pixel, Tile.c.TransparentAttributes);
                        rect.Location = new Point(rect.Left + step.X, rect.Top + step.Y);
                    }
                    catch (ArgumentException)
                    {
                        if (Tile.c.SourceImage != null)
                            Tile.c.SourceImage.Dispose();
                        using (DynamicDialog dialog = (DynamicDialog)OverlayRenderer.DialogConstructor.Invoke(new object[] { true }))
							Tile.c.SourceImage = dialog.T;
						--drawn;
					}
					++drawn;
				}
			}
		}

		protected virtual void OnTileMatched()
		{
		}

		public virtual void DrawOverlay(Graphics graphics)
		{
		}

		protected virtual void OnBoardCleared()
		{
		}

		/// <summary>
		/// Sums rows 1 to 4 of the column. It sorts a copy, starts at the largest sum when fromTop
		/// and otherwise at the smallest, and moves up past zero sums. It returns the 1-based row
		/// of the first original entry with that sum. Sums [0, 5, 2, 5] give row 2 from the top,
		/// and row 3 from the bottom after the 0 is skipped.
		/// </summary>
		protected int ComputeRank(int column, bool fromTop)
		{
			short tada = 4;
			ArrayList a_zamke = new ArrayList(tada);
			int sum = 0;
			for(short zamek = 1; zamek <= tada; zamek++)
				a_zamke.Add(this.Columns[column].SumRow(zamek, ref sum));

			ArrayList a_nezamke = (ArrayList) a_zamke.Clone();
			tada = (short)(fromTop ? a_zamke.Count - 1 : 0);
			a_zamke.Sort();
			while ((int)a_zamke[tada] == 0)
				tada++;
			return a_nezamke.IndexOf(a_zamke[tada]) + 1;
		}

		/// <summary>
		/// Each column must hold a tile, and at least one top tile must have N set, because tops[0]
		/// is read.
		/// </summary>
		internal override void BuildSplashPanel()
		{
			ArrayList tops = new ArrayList();
			short zamek = 0;
			TileList jazamek;
			for (; zamek < this.entries.Length; zamek++)
			{
				jazamek = this.Columns[zamek];
				Tile tada = jazamek[jazamek.Count - 1];

				if(tada.N)
					tops.Add(tada);
			}

			Tile broz = (Tile) tops[0];
			zamek = 1;
			// A candidate replaces broz if it has P 5 while broz does not, or if it has a higher
			// O.
			for(; zamek < tops.Count; zamek++)
				if((((Tile) tops[zamek]).P == 5 && broz.P != 5) || ((Tile) tops[zamek]).O > broz.O)
					broz = (Tile) tops[zamek];

			tops.Clear();

			zamek = 0;
			for (int j = 0; j < this.entries.Length; j++)
			{
				jazamek = this.Columns[j];
				Tile tada = jazamek[jazamek.Count - 1];

				if (!tada.N)
					continue;

				// Flagged top tiles that pass Tile.T against broz are marked with W. The rest are
				// counted, and CurrentIndex keeps the last such column.
				if(Tile.T(true, 5, tada, broz))
					tada.W();
				else
				{
					CurrentIndex = j;
					zamek++;
				}
			}

			// A single remaining column sets the caption from labels 36 and 37 around that entry's
			// D, fixes StartIndex there and stops. Any other count restarts dealing from column 0.
			if(zamek == 1)
			{
				zamek = 36;
				Caption = ToggleBar.GetLabel(zamek) + this.entries[this.CurrentIndex].D + ToggleBar.GetLabel(++zamek);
				this.StartIndex = this.CurrentIndex;
				CurrentState = AppState.Stopping;
			}
			else if (zamek > this.items.Count)
			{
				RefreshLayout();
				this.CurrentIndex = 0;
				CurrentState = AppState.Working;
			}
			else
			{
				this.CurrentIndex = 0;
				CurrentState = AppState.Working;
			}
		}

		internal void ShowHint()
		{
			// Enables the menu item with label 38, and DrawHint disables it again.
			this.SetMenuItemEnabled(ToggleBar.GetLabel(38), true);
		}

		public virtual void DrawHint(Graphics graphics)
		{
			this.SetMenuItemEnabled(ToggleBar.GetLabel(38), false);
		}

		/// <summary>
		/// available starts as 1 to display.b. It removes every O of the given colour already in
		/// Discards or Tiles, then every value collected into taken from lists, where includeAll[h]
		/// applies to lists[h].
		/// </summary>
		public void SplitTilesForPlayer(int color, bool[] includeAll, TileList[] lists, out ArrayList available, out ArrayList taken)
		{
			available = BuildSequence(display.b);

			foreach (Tile b_O in this.Discards)
				if(b_O.P == color)
					available.Remove(b_O.O);

			foreach (Tile b_O in this.Tiles)
				if(b_O.P == color)
					available.Remove(b_O.O);

			taken = new ArrayList();
			for (int h = 0; h < includeAll.Length; h++)
				CollectValues(includeAll[h], color, ref taken, ref lists[h]);

			taken.Sort();
			foreach (int b_O in taken)
				available.Remove(b_O);
		}
		#endregion
		/// <summary>
		/// Entry c - 1 holds the point for column c, so column 0 has no entry. CursorLocation and
		/// DrawCachedTiles read it.
		/// </summary>
		protected ArrayList CursorPoints = new ArrayList();

		protected GameBoard(G[] args, int index, Module module) : base(args, index, module)
		{
			ToggleBar.UseAltOverlay = true;
			ToggleBar.ShowOverlay = true;
			InfoPanel.HelpMenuItem.Enabled = true;
		}

		#region Virtualne metode 2
		/// <summary>
		/// Releases the overlay cache, then covers the parent's client area with an OverlayPanel.
		/// Its first child's Click continues, and its disposal calls OnBackRequested. The animation
		/// timer stops while the panel is up. It always returns true.
		/// </summary>
		protected override bool IsReady()
		{
			if (!OverlayRenderer.Bounds.IsEmpty)
				OverlayRenderer.ReleaseCache();

			Control panel = new OverlayPanel(true);
			panel.Controls[0].Click += new System.EventHandler (this.OnContinueClicked);
			panel.Location = new Point(0, 0);
			panel.Size = Parent.ClientSize;
			panel.Disposed += new System.EventHandler (this.OnBackRequested);
			ScreenPanel.AnimationTimer.Enabled = false;
			this.Controls.Add(panel);
			this.BringToFront();
			panel.BringToFront();
			return true;
		}
		#endregion

		private void OnContinueClicked(object sender, EventArgs e)
		{
			// When the board can advance, the discards go back to items, and the next round begins
			// at the following StartIndex with counts cleared. Otherwise the board turns hints on,
			// disposes itself and posts message 1025 to the host.
			if(CanAdvance)
			{
				CurrentState = AppState.Stopping;
				if(GameBoard.CachedImage != null)
				{
					GameBoard.CachedImage.Dispose();
					GameBoard.CachedImage = null;
				}
				this.MoveDiscardsTo(ref items);
				if (++this.StartIndex == this.entries.Length)
					this.StartIndex = 0;
				CurrentIndex = this.StartIndex;
				for(int i = 0; i < this.entries.Length; i++)
					ColumnCounts[i] = 0;
			}
			else
			{
				AppSettings.ShowHints = true;
				base.Dispose();
				Messenger.PostToHost(1025, false, false);
			}
		}

		/// <summary>
		/// Repaints the 32×32 area at the cursor of the current column.
		/// </summary>
		protected void InvalidateCursor()
		{
			Point location = CursorLocation;
			Invalidate(new Rectangle(location.X, location.Y, 32, 32));
		}

		private void OnBoardMouseDown(object sender, MouseEventArgs e)
		{
			// Only Closed and Refresh react to clicks. Refresh moves to Ready at once and falls
			// back only if IsValidClick rejects the click.
			switch(CurrentState)
			{
				case AppState.Closed:
					Caption = null;
					this.HandleClick(e);
					break;
				case AppState.Refresh:
					CurrentState = AppState.Ready;
					Caption = null;
					if (!IsValidClick(e))
						CurrentState = AppState.Refresh;
					break;
			}
		}

		protected virtual void OnSelectionCleared()
		{
		}

		/// <summary>
		/// Returns 1 to count in order. A count of 0 or less gives an empty list.
		/// </summary>
		public static ArrayList BuildSequence(int count)
		{
			ArrayList sequence = new ArrayList(count);
			int value = 1;
			while(value <= count)
				sequence.Add(value++);
			return sequence;
		}

		protected virtual void OnRetryClicked(object sender, EventArgs e)
		{
			UpdateStatusText();
			CurrentState = AppState.Refresh;
		}

		/// <summary>
		/// Scans Columns[0] at the click point. IsValidClick treats a result of 0 as a miss.
		/// </summary>
		private int HitTest(MouseEventArgs e)
		{
			return this.Columns[0].ScanBackward(e.X, e.Y);
		}

		protected int GetCachedValue(int column, int index)
		{
			return (int)this.ColumnHistory[column][index];
		}

		/// <summary>
		/// The state goes to Ready before the move, and only returns to Closed while tiles remain.
		/// RemainingCount, seeded from Reserve.Offset in OnProcess, counts down. At zero the first
		/// handler is detached, the column is reflowed and OnBoardCleared runs.
		/// </summary>
		protected void HandleTileRemoval(Tile tile, SelectionEventArgs args)
		{
			if(!AllowTileMove(tile))
				return;

			CurrentState = AppState.Ready;
			TileList layer = Columns[ActiveColumn];
			// Unhooks the column handler so a tile that has left the column no longer raises it.
			tile.a -= layer.PrimaryHandler;
			tile.N = false;
			int index = layer.IndexOf(tile);
			State.RemainingCount--;
			layer.RemoveAt(index);
			Discards.Insert(this.NextRandom(Discards.Count), tile);
			// The static Tile.i callback, when set, receives the removed tile's L.
			if(Tile.i != null)
				Tile.i(tile.L);

			if(State.RemainingCount == 0)
			{
				layer.DetachFirstHandler();
				ReflowColumn(layer.Count, ref layer);
				OnBoardCleared();
			}
			else
				CurrentState = AppState.Closed;
		}

		protected override void OnConfigure()
		{
			// Runs before any other step reads these lists, because the other steps read them
			// without checking for null.
			Tiles = new TileList(); Discards = new TileList(); Reserve = new TileList(); Columns = CreateColumns();

			int count = this.entries.Length;
			this.ColumnHistory = new ArrayList[count];
			this.ColumnCounts = new int[count];

			int index = 0;
			while(index < count)
			{
				ColumnCounts[index] = 0;
				ColumnHistory[index++] = new ArrayList();
			}

			// With more than two entries, each column from 1 on is highlighted when its A beats a
			// roll of NextRandom(100). Fewer than two picks clears the list and the bonus. With
			// two or fewer entries, both are left as they were.
			if(count > 2)
			{
				State.HighlightColumns = new ArrayList();
				for(index = 1; index < count; ++index)
					if(this.entries[index].A > this.NextRandom(100))
						State.HighlightColumns.Add(index);
				if(State.HighlightColumns.Count < 2)
				{
					State.HighlightColumns = null;
					State.HasBonus = false;
				}
				else
					State.HasBonus = true;
			}

			// The overlay stays on only if the icon chosen by UseAltOverlay exists.
			ToggleBar.ShowOverlay = ToggleBar.ShowOverlay && (ToggleBar.UseAltOverlay ? InfoPanel.ActiveIcon : InfoPanel.InactiveIcon) != null;

			MouseDown += new MouseEventHandler(OnBoardMouseDown);
		}

		/// <summary>
		/// Moves tiles from the end, so their order reverses: discards [a, b, c] append c, b, a to
		/// the target.
		/// </summary>
		protected virtual void MoveDiscardsTo(ref TileList target)
		{
			int i = Discards.Count;
			while(i-- != 0)
			{
				Tile tile = Discards[i];
				Discards.RemoveAt(i);
				target.Add(tile);
			}
		}

		protected virtual TileList[] CreateColumns()
		{
			TileList[] columns = new TileList[entries.Length];
			for(int i = 0; i < entries.Length; ++i)
				columns[i] = new TileList();
			return columns;
		}

		protected Tile FindTile(ref TileList list, int row, bool descending)
		{
			if (!descending)
				return list.FindMaxInRow(row);
			return list.FindMinInRow(row);
		}


		/// <summary>
		/// Plays the tile (row, value) from the current column when it is there and some other
		/// column's solver list allows it. The first entry must exceed value when ascending, and
		/// the last entry must be below it when descending.
		/// </summary>
		protected bool TryResolveMatch(int row, int value, bool descending, ref Solver solver)
		{
			if (Columns[CurrentIndex].HasTileAt(row, value))
				for (int j = 0; j < Columns.Length; j++)
					if (j != CurrentIndex)
					{
						ArrayList candidates = solver.GetList(CurrentIndex, j, row);
						if (candidates.Count > 0)
							if ((!descending && (int) candidates[0] > value) || (descending && (int) candidates[candidates.Count - 1] < value))
							{
								RemoveTileFrom(Columns[CurrentIndex].FindTile(row, value), ref Columns[CurrentIndex]);
								return true;
							}
					}

			return false;
		}

		protected override void OnFinish()
		{
			TileList first = Columns[0];
			// Binds removal as the move handler, while OnReset binds HandleTileDrop instead.
			first.BindMoveHandler(new Callback(this.HandleTileRemoval));
			CurrentState = AppState.Closed;
		}

		protected void HandleTileDrop(Tile tile, SelectionEventArgs args)
		{
			// Only a tile with N set that CanPlaceTile accepts is played. A refused tile sends the
			// board back to Refresh.
			if(tile.N && CanPlaceTile(tile))
			{
				TileList column = tile.C;
				// The handler comes off the tile's own column C before the move into Tiles.
				tile.a -= column.PrimaryHandler;
				RemoveTileFrom(tile, ref column);
				this.ClearPending();
				Thread.Sleep(50);
				// Once every column has played, the next step is scheduled. Otherwise the board
				// waits for the next tile.
				if (IsBoardFull)
					ScheduleNextStep();
				else
					CurrentState = AppState.Waiting;
				Messenger.PostRefresh();
			}
			else
				CurrentState = AppState.Refresh;
		}

		protected string GetStatusMessage(int color)
		{
			// String 40 filled with the colour index.
			return AppSettings.BuildString(40, color);
		}

		public virtual Point CursorLocation
		{
			get
			{
				// Column 0 gets a fixed point at x 2, a cell height plus the bounds height plus 34
				// above the bottom.
				if (this.CurrentIndex == 0)
					return new Point(2, Height - 2 - OverlayRenderer.CellHeight - bounds.Height - 32);

				Point location = (Point) CursorPoints[CurrentIndex - 1];
				// Centres a 32-wide icon in the cell, so CellWidth 72 shifts it 20 right, and
				// moves it below one line of the panel font.
				location.Offset((OverlayRenderer.CellWidth - 32) >> 1, AppSettings.PanelFont.Height);
				return location;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Paint order is the columns, then Tiles, then Reserve, then the caption frame, then
			// the selection icon and the hover image on top.
			base.OnPaint(e);
			foreach (TileList layer in this.Columns)
				layer.PaintItems(e);
            Tiles.PaintItems(e);
            Reserve.PaintItems(e);
            if (Caption != null)
                PaintFrame(e.Graphics);
            Point hover = State.HoverPoint;
            Point temp = State.SelectedPoint;
            try
            {
                if (!temp.Equals(Point.Empty))
                    e.Graphics.DrawIcon(AppSettings.AppIcon, temp.X, temp.Y);
                if (GameBoard.CachedImage != null && !hover.Equals(Point.Empty))
                    e.Graphics.DrawImage(GameBoard.CachedImage, hover.X, hover.Y);
            }
            catch
            {
            }
        }

		/// <summary>
		/// On attaching to a parent it wires the first menu handler to the label-38 item and
		/// centres bounds vertically. The shift binds looser than the minus, so Height 400 and
		/// bounds.Height 100 move it down 150.
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);
			if (Parent != null)
			{
				MenuItem item = FindMenuItem(ToggleBar.GetLabel(38));
				if (item != null)
					item.Click += base.menuHandlers[0];
				bounds.Offset(0, Height - bounds.Height >> 1);
				if (this.isActive)
					ScreenPanel.AnimationTimer.Enabled = true;
			}
		}

		protected override void OnReset()
		{
			Columns[0].BindMoveHandler(new Callback(HandleTileDrop));
			CurrentState = CurrentIndex == 0 ? AppState.Refresh : AppState.Waiting;
		}

		protected virtual void RefreshLayout()
		{
			foreach (TileList column in this.Columns)
				TransferItems(column);
			// Moves each column's items, queues a notice and repaints the whole board.
			NotificationQueue.QueueSecondNotice();
			Invalidate();
		}

		protected virtual bool CanAdvance
		{
			get { return true; }
		}

		protected override void OnProcess()
		{
			// RemainingCount is the number of tiles HandleTileRemoval must take before the board
			// counts as cleared.
			CurrentState = AppState.Restoring;
			State.Ready = true;
			State.RemainingCount = Reserve.Offset;
		}

		/// <summary>
		/// For rows 1 to 4, it adds each list's row sum into sums[i] and lets SumRow accumulate
		/// into totals[i], so totals needs at least 4 entries.
		/// </summary>
		protected static int[] SumColumnWeights(ref int[] totals, params TileList[] lists)
		{
			int[] sums = new int[4];
			for (int i = 0; i < 4; ++i)
				foreach (TileList list in lists)
					sums[i] += list.SumRow(i + 1, ref totals[i]);
			return sums;
		}

		protected override void OnPrepare()
		{
			CurrentState = AppState.Working;
		}

		/// <summary>
		/// groups must hold lists under keys 1 to 4, and display.b is removed from each.
		/// </summary>
		protected void PruneMatchGroups(ref Hashtable groups)
		{
			int j = 5;
			for(int i = 1; i < j; ++i)
			{
				ArrayList temp = (ArrayList) groups[i];
				temp.Remove(display.b);
			}
			ArrayList available = Solver.AvailableValues(groups, --j);

			int k;
			// j is 4 after the decrement and 5 after this increment. A nonzero Stage with more
			// than two keys available is dropped, and its group emptied, when the active column
			// holds fewer than 5 tiles in that row.
			if((k = this.State.Stage) != 0 && available.Count > 2)
				if(this.Columns[ActiveColumn].CountInRow(k) < ++j)
				{
					available.Remove(k);
					((ArrayList)groups[k]).Clear();
				}

			// k becomes the total size of the available groups, used as a budget. Each group
			// holding both display.d and display.c costs 2 and loses that pair unless the budget
			// falls below 2. A total of 6 removes two pairs and stops at the third.
			k = 0;
			foreach(int a_i in available)
				k += ((ArrayList)groups[a_i]).Count;

			foreach(int a_i in available)
			{
				ArrayList a_j = (ArrayList) groups[a_i];
				if(a_j.Contains(display.d) && a_j.Contains(display.c))
				{
					if((k -= 2) < 2)
						break;

					a_j.Remove(display.d);
					a_j.Remove(display.c);
				}
			}
		}

		protected override void DetachHandlers()
		{
			base.DetachHandlers();
			// Removes the menu handler that OnParentChanged added and disposes the shared image.
			MenuItem item = FindMenuItem(ToggleBar.GetLabel(38));
			if (GameBoard.CachedImage != null)
				GameBoard.CachedImage.Dispose();
			if (item != null)
				item.Click -= base.menuHandlers[0];
		}

		protected bool IsFirstColumn
		{
			get { return ActiveColumn == 0; }
		}

		internal override void OnWork()
		{
			// Deals one tile per call. Starting at CurrentIndex, the first column that is empty or
			// whose top tile has N set takes the last item, flagged, and CurrentIndex moves past
			// it.
			for (;CurrentIndex != entries.Length; CurrentIndex++)
			{
				TileList tada = Columns[CurrentIndex];
				int count = tada.Count;
				if (count == 0 || tada[count - 1].N)
				{
					Columns[CurrentIndex++].TransferItem(ref items, items.Count - 1, true);
					break;
				}
			}

			// When no column takes a tile, dealing ends with a 300 interval and Starting.
			// Otherwise the interval returns to 150 for the next deal.
			if (CurrentIndex == entries.Length)
			{
				ScreenPanel.AnimationTimer.Interval = 300;
				CurrentState = AppState.Starting;
			}
			else
			{
				ScreenPanel.AnimationTimer.Interval = 150;
			}
		}

		/// <summary>
		/// Writes each entry's E, from column 1 on, in the accent colour inside a cell-wide,
		/// font-high box at that column's cursor point.
		/// </summary>
		protected void DrawCachedTiles(PaintEventArgs e)
		{
			Rectangle a_s = new Rectangle(0, 0, OverlayRenderer.CellWidth, AppSettings.PanelFont.Height);
			using (BoardPainter painter = new BoardPainter(e.Graphics))
				for (int c = 1; c < entries.Length; ++c)
				{
					a_s.Location = (Point)CursorPoints[c - 1];
					painter.A(this.entries[c].E, base.accentColor, AppSettings.PanelFont, a_s);
				}
		}

		protected void ReflowColumn(int count, ref TileList column)
		{
			// Only Columns[0] is re-spaced, keeping its first position and spreading count tiles
			// across the width. Every column is laid out again.
			if (column.Equals(this.Columns[0]))
			{
				Point p = column.IndexToPoint(0);
				column.SetLayout(p, 1, GameBoard.ComputeSpacing(p.X, count), 0);
			}
			column.RelayoutAll();
		}

		protected virtual void PopState()
		{
		}

		protected virtual void OnRoundEnd(bool empty)
		{
		}

		protected override bool CanExit()
		{
			// A round where this column played nothing may call PopState, when a roll of at least
			// entries[CurrentIndex].C comes up. OnRoundEnd runs only if Tiles is still empty
			// afterwards. A round with tiles calls OnTileMatched.
			if (Tiles.Count == 0)
			{
				if (CurrentIndex < entries.Length && NextRandom(100) >= entries[CurrentIndex].C)
					PopState();
				if (Tiles.Count == 0)
					OnRoundEnd(true);
			}
			else
				OnTileMatched();

			// The turn passes to the next column, wrapping, before the full-board check.
			if (++this.CurrentIndex == Columns.Length)
				this.CurrentIndex = 0;

			Thread.Sleep(50);
			if (IsBoardFull)
			{
				ScheduleNextStep();
				return false;
			}

			return RequestRetry();
		}

		protected virtual bool IsValidClick(MouseEventArgs e)
		{
			return HitTest(e) != 0;
		}

		protected virtual bool AllowTileMove(Tile tile)
		{
			return true;
		}

		protected virtual bool IsBoardFull
		{
			get
			{
				// Full means exactly one played tile per column.
				return Tiles.Count == Columns.Length;
			}
		}

		protected override void OnWaiting()
		{
			// Marks every Reserve tile with W before moving to Pulsing.
			foreach (Tile tile in this.Reserve)
				tile.W();
			CurrentState = AppState.Pulsing;
		}

		protected virtual void ShowResultPanel(Point location, Size size, Color backColor, Color foreColor)
		{
			// Only column 0 gets a ToggleBar, whose disposal restarts through OnRetryClicked. If
			// building it throws, the title is posted and the round restarts. Every other column
			// starts a new round.
			if (CurrentIndex == 0)
			{
				try
				{
					ToggleBar temp = new ToggleBar(location, size, backColor, foreColor);
					temp.Disposed += new EventHandler (OnRetryClicked);
					this.Controls.Add(temp);
				}
				catch
				{
					Messenger.PostWithPath(ToggleBar.GetTitle());
					RestartRound();
				}
			}
			else
				StartNewRound();
		}

		protected void ScheduleNextStep()
		{
			// The wait grows with the number of played tiles: a layout width of 20 and 4 tiles
			// give 80.
			ScreenPanel.AnimationTimer.Interval = AppSettings.GetLayoutWidth() * Tiles.Count;
			CurrentState = AppState.None;
		}

		/// <summary>
		/// Mutable state shared by the board steps. Stage and ActiveColor are the same value, and
		/// Ready and IsReady are the same flag.
		/// </summary>
		public class BoardState
		{
			public Point Origin;
			public bool IsLocked, HasBonus;
			public ArrayList HighlightColumns;

			internal int ActiveColor, RemainingCount;
			internal bool IsReady = true;

			private Point hoverPoint = Point.Empty, selectedPoint = Point.Empty;


			public int Stage
			{
				get { return this.ActiveColor; }
				set { this.ActiveColor = value; }
			}

			/// <summary>
			/// Each read disposes the shared CachedImage. It returns null with no ActiveColor, and
			/// otherwise a tinted image for that colour on the owner's background.
			/// </summary>
			public Bitmap Preview
			{
				get
				{
					if (GameBoard.CachedImage != null)
						GameBoard.CachedImage.Dispose();
					return this.ActiveColor == 0 ? null : Messenger.LoadTintedImage(this.ActiveColor, Messenger.owner.BackColor);
				}
			}

			public bool Ready
			{
				get { return this.IsReady; }
				set { this.IsReady = value; }
			}

			public Point HoverPoint
			{
				get { return this.hoverPoint; }
				set { this.hoverPoint = value; }
			}

			public Point SelectedPoint
			{
				get { return this.selectedPoint; }
				set { this.selectedPoint = value; }
			}
		}
	}
}
