/*
 * Runs a solitaire round on a Windows Forms board. Each visible pile (four, or eight with a waste
 * area) is completed when a card of its finishing rank lands on it. GameState.Redeals counts the
 * piles still open, and the game ends when it reaches zero. Mouse and toolbar handlers act only
 * while CurrentState is Refresh and switch it to Ready while they work. EndAction restores Refresh
 * unless the game has been won and the state is Mask. CanPlaceCard accepts ranks one apart with
 * wraparound, and its first match while unlocked fixes the direction through GameState.Step.
 * MoveHistory keeps index pairs that OnProcess pops to undo moves, and OnWork redeals by gathering
 * the cards from the piles beyond the visible ones.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Collections;
using B;
using E;
using Game;

namespace Engine {
	public class SolitaireBoard : AppForm {
	/// <summary>
	/// OnProcess raises it when an undo returns a card to items, and lowers it when an undo returns
	/// a card from a visible pile to a pile while items is not empty. OnWork resets it to zero.
	/// </summary>
	protected int Strikes;
		protected GameState State;
	/// <summary>
	/// Set when the last visible pile is completed. It blocks undo in OnProcess and makes OnPaint
	/// draw the finished frame.
	/// </summary>
	protected bool IsFinished;
	protected int TileWidth;
	protected int TileHeight;

	protected TileList[] Piles;	//	Planszowe komórki

	/// <summary>
	/// Pile indices whose first slot gets the card bitmap and a label in OnPaintBackground.
	/// OnConfigure fills it with 0 up to VisiblePileCount - 1.
	/// </summary>
	protected ArrayList VisibleSlots = new ArrayList();
protected ArrayList MoveHistory = new ArrayList();

	/// <summary>
	/// Empty hook. UndoMove passes -1 here when the card came from a list outside the first
	/// PileCount piles.
	/// </summary>
	protected virtual void OnPileEmptied(int index) {}

	protected virtual void UndoMove(TileList target, Tile tile, int source) {
		TileList lockedCell = tile.C;
		lockedCell.Remove(tile);
		target.AddTile(tile);
		int pileIndex = IndexOfPile(lockedCell);
		OnPileEmptied(pileIndex);
		// The history holds pairs. OnProcess pops the last entry as the pile to take the card back
		// from, and the entry before it as the place the card goes back to. An index of PileCount
		// or more stands for items, so a card taken from any list but a pile goes back to items.
		MoveHistory.Add(pileIndex < 0 ? PileCount : pileIndex);
		MoveHistory.Add(source);
	}

	/// <summary>
	/// Pending messages are processed first. The state then returns to Refresh, the only state in
	/// which input is accepted, unless a win has set Mask.
	/// </summary>
	private void EndAction() {
		Application.DoEvents();

		if (CurrentState != AppState.Mask) {
			GC.Collect();
			GC.WaitForPendingFinalizers();
			CurrentState = AppState.Refresh;
		}
	}
	private void ReleaseCard(Tile tile, SelectionEventArgs args) {
		CurrentState = AppState.Ready;
		if (!tile.I) {
			if (DraggedCard != null) {
				DraggedCard.V();
				DraggedCard = null;
			} else {
				OnCardSelected(tile);
			}
		}
		EndAction();
	}

	private int GetDeckSize() { return display.a; }

	/// <summary>
	/// Searches only the first PileCount entries and gives -1 for any other list, such as items.
	/// </summary>
	protected int IndexOfPile(TileList pile) {
		return Array.IndexOf(Piles, pile, 0, PileCount);
	}

	/// <summary>
	/// OnWaiting hooks this on each visible pile, and it has effect only once the direction is
	/// locked. Redeals starts at the visible pile count, so with four piles the fourth completion
	/// sets Mask, sets the caption from label 35 and clears MoveHistory.
	/// </summary>
	private void OnTileAdded(TileList pile, Tile tile) {
		if (State.IsLocked) {
			// The first four piles, labelled in OnPaintBackground with Position, the rank they start
			// on, finish on Target, where a full run of wrapped ranks ends; the rest the other way.
			if (tile.O == (IndexOfPile(pile) < 4 ? State.Target : State.Position)) {
				tile.I = true;
				if (--State.Redeals == 0) {
					CurrentState = AppState.Mask;
					Caption = ToggleBar.GetLabel(35);
					IsFinished = true;
					MoveHistory.Clear();
				}
			}
		}
	}

	/// <summary>
	/// When false, OnPaint draws only the top card of each pile.
	/// </summary>
	protected virtual bool ShowAllCards { get { return false; } }

	protected Tile DraggedCard {
		get {return State.ActiveCard;}
		set {State.ActiveCard = value;}
	}

	protected SolitaireBoard(G[] items, int index, Module module) : base(items, index, module) {}

	/// <summary>
	/// GameState reads the waste test, deck size and maximum rank through delegates, so it always
	/// sees the board's current values. The view type is built with its bool constructor only to
	/// read the tile size and draw into CardBitmap after it is cleared to Tile.d; it is disposed
	/// right after.
	/// </summary>
	protected override void OnConfigure() {
		Piles = new TileList[PileCount];
		State = new GameState(
			delegate() { return HasWasteArea(); },
			delegate() { return GetDeckSize(); },
			delegate() { return GetMaxRank(); }
		);
		using (DynamicDialog info = (DynamicDialog) viewType.GetConstructor(new System.Type[]{typeof(bool)}).Invoke(new object[]{false})) {
			PuzzleFile file = (PuzzleFile) info;
			TileWidth = file.E;
			TileHeight = file.F;
			State.CardBitmap = new Bitmap(TileWidth, TileHeight);
			using (Graphics g = Graphics.FromImage(State.CardBitmap)) g.Clear(Tile.d);
			file.A(ref State.CardBitmap, BackColor);
		}

		for (int i = 0; i < State.VisiblePileCount; i++) VisibleSlots.Add(i);

		MouseUp += new MouseEventHandler(HandleMouseUp);
		MouseDown += new MouseEventHandler(HandleMouseDown);
	}

	protected virtual void HandleMouseUp(object sender, MouseEventArgs e) {
		// Toolbar button 3, which OnProcess also updates from the history, stays off when the
		// history is empty or the game is won.
		SetToolbarButtonEnabled(3, MoveHistory.Count > 0 && !(CurrentState == AppState.Mask));
	}

	/// <summary>
	/// Spans the first slots of the four piles ending before end, plus one tile. With end 4 it
	/// covers piles 0 to 3, and with end 8 piles 4 to 7.
	/// </summary>
	private Rectangle GetPileRowBounds(int end) {
		Point start = Piles[end - 4].IndexToPoint(0);
		Point last = Piles[end - 1].IndexToPoint(0);
		return new Rectangle(start.X, start.Y, last.X - start.X + TileWidth, last.Y - start.Y + TileHeight);
	}

	protected override void OnPaint(PaintEventArgs e) {
		base.OnPaint(e);
		foreach (TileList pile in Piles) {
			if (ShowAllCards) pile.PaintItems(e);
			else {
				int last = pile.Count - 1;
				if (last >= 0) pile[last].Q(e);
			}
		}

		if (IsFinished) {
			NotificationQueue.QueueThirdNotice();
			PaintFrame(e.Graphics);
		}
	}

	protected override void OnPaintBackground(PaintEventArgs e) {
		// Any exception while painting the background is dropped, and the method returns.
		try {
			base.OnPaintBackground(e);

			Graphics g = e.Graphics;
			// BackgroundBounds stays EmptyBounds, which has zero size, unless OnWaiting found a
			// waste area. Without one, nothing is filled.
			using (Brush brush = new SolidBrush(Tile.B(Tile.Palette.I))) g.FillRectangle(brush, State.BackgroundBounds);

			Rectangle defaultWidthHeight = new Rectangle(0, 0, TileWidth, TileHeight);
			using (Font font = new Font(ToggleBar.GetLabel(0), 28, FontStyle.Bold))
using (BoardPainter textDrawer = new BoardPainter(g)) {
foreach (int slot in VisibleSlots) {
	Point loc = Piles[slot].IndexToPoint(0);
	g.DrawImage(State.CardBitmap, loc.X, loc.Y);
	defaultWidthHeight.Location = loc;
	if (!State.LabelHidden && slot < State.VisiblePileCount) textDrawer.A(slot < 4 ? State.CurrentLabel : State.TargetLabel, Tile.B(Tile.Palette.M), font, defaultWidthHeight);
}
}
		} catch {}
	}
	protected override void OnParentChanged(EventArgs e) {
		// The click handler is kept in State so that Dispose can unhook the same delegate. After
		// base runs, OnWaiting computes the pile row bounds and hooks the pile handlers, and the
		// board is shifted below the toolbar.
		bool parentNotNull = Parent != null;
		if (parentNotNull) {
			AppSettings.MainToolBar.Size = new Size(Width, 28);
			AppSettings.MainToolBar.AutoSize = false;
			State.ToolbarClickHandler = new ToolBarButtonClickEventHandler(HandleToolbarClick);
			AppSettings.MainToolBar.ButtonClick += State.ToolbarClickHandler;
			SetState(true, true);
		}

		base.OnParentChanged(e);

		if (parentNotNull) {
			OnWaiting();
			AdjustForToolbar();
			bounds.Location = new Point(0, Height - 4 - TileHeight);
			if (isActive) ScreenPanel.AnimationTimer.Enabled = true;
		}
	}
	internal void AdjustForToolbar() {
		// Matches the 28 pixel toolbar height set in OnParentChanged. Each call shrinks the board
		// by that amount again.
		int shift = 28;
		Height -= shift;
		Location = new Point(0, shift);
	}

	private void HandleMouseDown(object sender, MouseEventArgs e) {
		if (CurrentState == AppState.Refresh) {
			CurrentState = AppState.Ready;
			int tries = 1;
			if (DraggedCard != null) {
				// tries records which row was hit. A stock hit short-circuits and leaves tries at
				// 1, while the waste test runs only after tries-- has made it 0. So IsSuppressed
				// is true only for a drop on the waste row.
				if (State.StockBounds.Contains(e.X, e.Y) || (tries-- > 0 && State.WasteBounds.Contains(e.X, e.Y))) {
					Tile pressed = DraggedCard;
					DraggedCard.V();
					DraggedCard = null;
					State.IsSuppressed = tries == 0;
					// DraggedCard is already null, so ReleaseCard passes the card to
					// OnCardSelected and calls EndAction itself, which is why this returns.
					ReleaseCard(pressed, new SelectionEventArgs(false));
					return;
				}
			}
			OnBoardClickAt(e.X, e.Y);
			EndAction();
		}
	}

	//	Do poprzedniej planszy
	protected override void OnProcess() {
		int index = MoveHistory.Count;
		// An empty history, or a finished game, takes the else branch instead of undoing.
		if (index-- != 0 && !IsFinished) {
			int pileIndex = (int) MoveHistory[index];
			MoveHistory.RemoveAt(index--);
			TileList cell = Piles[pileIndex];
			bool isCellPlayer_1 = pileIndex < State.VisiblePileCount;

			int sourceIndex = (int) MoveHistory[index];
			MoveHistory.RemoveAt(index);
			bool isLockedCell = sourceIndex < PileCount;
			TileList unlockedCell = (isLockedCell ? Piles[sourceIndex] : items);
			unlockedCell.TransferItem(ref cell, cell.Count - 1, isLockedCell);

			index = unlockedCell.Count - 1;
			Tile lastCell = unlockedCell[index];
			if (isLockedCell) {
				if (!isCellPlayer_1) {
					OnPileEmptied(pileIndex);
				} else {
// When items is empty, the Strikes decrement is skipped by short-circuit, and button 1 is disabled
// either way.
if (items.Count == 0 || (Strikes = Strikes - 1) == 0) SetToolbarButtonEnabled(1, false);

					// Mirrors OnTileAdded for the pile the card came off. If that card was its
					// finishing card, the completion is taken back.
					if (lastCell.O == (pileIndex < 4 ? State.Target : State.Position)) {
						State.Redeals++;
						lastCell.I = false;
					}
				}
				OnCardMoved(lastCell, sourceIndex, index);
			} else {
				OnPileEmptied(pileIndex);
Strikes++;
				SetToolbarButtonEnabled(1, true);
			}
		} else {
// With no waste area, the direction lock is dropped. Offset is set directly because the Step
// setter would lock it again. The rank labels are reset only when all visible piles are empty.
if (!HasWasteArea()) {
	State.Offset = 0;
	State.IsLocked = false;

	int size = 0;
	int i = 0;
	while (i < State.VisiblePileCount) size += Piles[i++].Count;
	if (size == 0) State.Reset();
}
		}
		AppSettings.MainToolBar.Buttons[3].Enabled = MoveHistory.Count > 0;
	}
	protected override void OnPrepare() {
		items.BindBothHandlers(new Callback(SelectCard), new Callback(ReleaseCard));
		// Stopping is not Refresh, so the mouse and toolbar handlers ignore input until the state
		// changes.
		CurrentState = AppState.Stopping;
	}
	/// <summary>
	/// When visible is true, every button is shown and, if disable is set, turned off. When it is
	/// false, only buttons 0 to 3 are hidden before the toolbar itself is hidden.
	/// </summary>
	internal override void SetState(bool visible, bool disable) {
		ToolBar.ToolBarButtonCollection buttons = AppSettings.MainToolBar.Buttons;
		if (visible) {
			foreach (ToolBarButton item in buttons) {
				if (disable && item.Enabled) item.Enabled = false;
				if (!item.Visible) item.Visible = true;
			}
		} else {
			for (int i = 3; i >= 0; i--) buttons[i].Visible = false;
		}
		AppSettings.MainToolBar.Visible = visible;
	}

	private void HandleToolbarClick(object sender, ToolBarButtonClickEventArgs e) {
		if (CurrentState == AppState.Refresh) {
			CurrentState = AppState.Ready;
			// Buttons are told apart by their image index, not by their position.
			switch (e.Button.ImageIndex) {
				// After a new deal OnWork leaves the state at Stopping, so this returns before
				// EndAction. When no deal is left, EndAction returns the state to Refresh.
				case 0: OnWork(); if (CurrentState == AppState.Stopping) return; break;
				case 1: OnResume(); break;
				case 2: OnProcess(); break;
			}
			if (DraggedCard != null) {
				DraggedCard.U();
				DraggedCard = null;
			}
			EndAction();
		} else if (CurrentState == AppState.Mask) {
			SetState(true, true);
		}
	}

	protected override void DetachHandlers() {
		base.DetachHandlers();

		SetState(false, false);
		State.Dispose();
	}
	public static void SetToolbarButtonEnabled(int index, bool enabled) {
		ToolBarButton button = AppSettings.MainToolBar.Buttons[index];
		if (button.Enabled != enabled) {
			button.Enabled = enabled;
		}
	}

	/// <summary>
	/// History and buttons are cleared before the early return, so undo is off either way.
	/// UndosLeft is decremented on every call, and once it drops below zero, or Redeals is 0, no
	/// new deal is made.
	/// </summary>
	internal override void OnWork() {
		MoveHistory.Clear();
		Strikes = 0;
		SetState(true, true);

		if (--State.UndosLeft < 0 || State.Redeals == 0) return;
		DraggedCard = null;
int pile = State.VisiblePileCount;
while (pile < PileCount) {
	TransferItems(Piles[pile++]);
}
		OnFinish();
		CurrentState = AppState.Stopping;

		// Only the area from the first item to the last is repainted.
		Invalidate(Rectangle.Union(items[0].L, items[items.Count - 1].L));
		CollectGarbage();
	}

	/// <summary>
	/// A match while the direction is still open assigns Step, which locks it. The first accepted
	/// move therefore fixes the direction.
	/// </summary>
	private bool MatchRank(int rank, int expected, int step) {
		if (rank == expected) {
			if (!State.IsLocked) State.Step = step;
			return true;
		}
		return false;
	}
	protected virtual void OnBoardClickAt(int x, int y) {}
	protected virtual void OnCardMoved(Tile tile, int source, int index) {}
	protected virtual bool HasWasteArea() { return false; }
	protected virtual bool CanDragCard(Tile tile) { return true; }

	private int GetMaxRank() { return display.b; }
	protected virtual void OnCardSelected(Tile tile) {}

	protected override void OnWaiting() {
		State.StockBounds = GetPileRowBounds(4);
		if (HasWasteArea()) {
			State.WasteBounds = GetPileRowBounds(State.VisiblePileCount);
			State.BackgroundBounds = new Rectangle(State.StockBounds.Right, State.StockBounds.Y, State.WasteBounds.X - State.StockBounds.Right, State.StockBounds.Height);
		}

		ItemAddedHandler behaviour = new ItemAddedHandler(OnTileAdded);
		for (int i = 0; i < State.VisiblePileCount; i++) {
			Piles[i].ItemAdded -= behaviour;
			Piles[i].ItemAdded += behaviour;
		}
	}

	private void SelectCard(Tile tile, SelectionEventArgs args) {
		CurrentState = AppState.Ready;

		if (DraggedCard != null) DraggedCard.V();
		Application.DoEvents();

		if (args.Selected) State.ActiveCard = null;
		else if (!tile.I && CanDragCard(tile)) {
			State.ActiveCard = tile;
			tile.V();
		}
		EndAction();
	}
/// <summary>
/// Fails on an empty pile, and on a suit mismatch unless anySuit is set. The ascending check runs
/// while Step is 0 or more, or after a drop on the waste row; once locked, a failed ascending check
/// returns false. With display.b 13, a 13 fits on a 1 ascending, and a 1 fits on a 13 descending.
/// </summary>
protected bool CanPlaceCard(TileList pile, Tile tile, bool anySuit) {
		int last = pile.Count;
		if (last-- == 0) return false;

		Tile top = pile[last];
		if (!anySuit && top.P != tile.P) return false;

		int topRank = top.O;
		int rank = tile.O;
		if (State.Step >= 0 || State.IsSuppressed) {
			if (MatchRank(topRank, (rank == display.b ? 1 : rank + 1), 1)) return true;
			if (State.IsLocked) return false;
		}
		return MatchRank(topRank, (rank == 1 ? display.b : rank - 1), -1);
	}

	/// <summary>
	/// OnWork empties the piles from VisiblePileCount up to this count back on each new deal.
	/// </summary>
	protected virtual int PileCount { get { return 16; } }
	protected override int DefaultLayout { get { return 1; } }

	#region Wnętrze klasy
		/// <summary>
		/// Holds a round's rank labels, direction and target, row areas, the card bitmap, and the
		/// toolbar handler it unhooks on Dispose.
		/// </summary>
		protected class GameState : IDisposable {
			public Rectangle WasteBounds;
			public Rectangle StockBounds;
			public Rectangle BackgroundBounds;

			public int UndosLeft;
			/// <summary>
			/// Starts at the visible pile count. OnTileAdded lowers it for each completed pile,
			/// undo raises it again, and zero ends the game.
			/// </summary>
			public int Redeals;
			internal bool IsLocked;
	/// <summary>
	/// Backs Step.
	/// </summary>
	internal int Offset;
	internal Tile ActiveCard;

			public Bitmap CardBitmap;
	internal ToolBarButtonClickEventHandler ToolbarClickHandler;

	private int position;
private int target;
private ConditionTest hasWaste;

private CountGetter deckSize;
private CountGetter maxRank;

private int visiblePileCount;

private bool suppressed;

		/// <summary>
		/// Off the board with zero size, so fills and Contains checks against it hit nothing.
		/// </summary>
		public static Rectangle EmptyBounds = new Rectangle(-1, -1, 0, 0);

		public int Target { get { return target; } }

		public int VisiblePileCount { get { return visiblePileCount; } }

		public void Dispose() {
			AppSettings.MainToolBar.ButtonClick -= ToolbarClickHandler;
			CardBitmap.Dispose();
		}
		/// <summary>
		/// Shows the labels and passes StockBounds to Tile.i when it is set. With a waste area, the
		/// direction is fixed downward at once through Step -1.
		/// </summary>
		public int Position {
			get {return position;}
			set {
				position = value;
				LabelHidden = false;
				CurrentLabel = FormatRank(value);
				if (Tile.i != null) Tile.i.Invoke(StockBounds);
				if (hasWaste()) Step = -1;
			}
		}

		/// <summary>
		/// With maxRank 13, position 13 and step 1 wrap the target to 1, position 1 and step -1
		/// wrap it to 13, and position 5 and step -1 give 4.
		/// </summary>
		public int Step {
			get {return Offset;}
			set {
				Offset = value;
				IsLocked = true;
				target = position + value;
				if (position == maxRank() && value > 0) target = 1;
				if (position == 1 && value < 0) target = maxRank();
				if (hasWaste()) {
					TargetLabel = FormatRank(target);
					if (Tile.i != null) Tile.i.Invoke(WasteBounds);
				}
			}
		}
		public bool IsSuppressed {
			get {return suppressed;}
			set {suppressed = value;}
		}
		public string CurrentLabel = "";	//	Napis na komórce
		public string TargetLabel = "";	//	Napis na komórce planszy

		public bool LabelHidden = true;	//	Informacja, czy nie powinno się wyświetlać napisów na komórkach planszy
		internal delegate bool ConditionTest();
		internal delegate int CountGetter();

		/// <summary>
		/// Clears both ranks and labels, but Offset and IsLocked are left unchanged.
		/// </summary>
		public void Reset() {
			position = 0;
			target = 0;

			LabelHidden = true;
			TargetLabel = CurrentLabel = "";
			if (Tile.i != null) Tile.i.Invoke(StockBounds);
		}

		/// <summary>
		/// In a 36 card deck, the rank is shifted by 13 - maxRank. With maxRank 9, rank 5 becomes 9
		/// and is shown as "10". Values of 10 or more go through BuildString instead.
		/// </summary>
		private string FormatRank(int rank) {
			int shown = rank;
			if (deckSize() == 36) shown += 13 - maxRank();
			return (shown >= 10 ? AppSettings.BuildString(38, shown) : (shown + 1).ToString());
		}

		internal GameState(ConditionTest wasteTest, CountGetter deckSizeGetter, CountGetter maxRankGetter) {
			WasteBounds = BackgroundBounds = EmptyBounds;
			hasWaste = wasteTest;
			deckSize = deckSizeGetter;
			maxRank = maxRankGetter;
			// Four visible piles without a waste area and eight with one. Redeals starts at the
			// same count.
			Redeals = visiblePileCount = (wasteTest() ? 8 : 4);
		}
	}
	#endregion
	}
}
