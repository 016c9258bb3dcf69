namespace Game
{
	using System.Drawing;

	using Engine;

	/// <summary>
	/// The solitaire: 52 cards, four foundations built by suit from the rank of the first card
	/// placed, and twelve piles dealt from the stock.
	/// </summary>
	public class SolitaireGame : SolitaireBoard
	{
		public SolitaireGame() : base(new G[] { new G() }, 52, typeof(SolitaireGame).Module)
		{
		}

		/// <summary>
		/// Foundations 0-3 in the top row right of the stock, piles 4-15 in two rows below.
		/// </summary>
		protected override void OnConfigure()
		{
			base.OnConfigure();
			this.State.UndosLeft = 2;
			int step = this.TileWidth + 20;
			this.items.SetLayout(new Point(10, 10), 0, 0, 0);
			this.items.RelayoutAll();
			for (int pile = 0; pile < this.PileCount; pile++)
			{
				this.Piles[pile] = new TileList();
				int column = pile < 4 ? pile + 2 : (pile - 4) % 6, row = pile < 4 ? 0 : 1 + (pile - 4) / 6;
				this.Piles[pile].SetLayout(new Point(10 + column * step, 10 + row * (this.TileHeight + 16)), 0, 0, 0);
			}
		}

		/// <summary>
		/// Deals a card to each pile; the rest of the stock can be dealt while Strikes last.
		/// </summary>
		protected override void OnRefresh()
		{
			for (int pile = this.State.VisiblePileCount; pile < this.PileCount; pile++)
				this.Piles[pile].TransferItem(ref this.items, this.items.Count - 1, true);
			this.Strikes = this.items.Count;
			SetToolbarButtonEnabled(0, this.State.UndosLeft > 0);
			SetToolbarButtonEnabled(1, this.Strikes > 0);
			this.CurrentState = AppState.Refresh;
		}

		/// <summary>
		/// Deals a card from the stock to each pile, one strike a card.
		/// </summary>
		protected override void OnResume()
		{
			for (int pile = this.State.VisiblePileCount; pile < this.PileCount && this.Strikes > 0 && this.items.Count != 0; pile++, this.Strikes--)
			{
				this.Piles[pile].TransferItem(ref this.items, this.items.Count - 1, true);
				this.MoveHistory.Add(this.PileCount);
				this.MoveHistory.Add(pile);
			}
			SetToolbarButtonEnabled(1, this.Strikes > 0 && this.items.Count != 0);
			SetToolbarButtonEnabled(3, true);
		}

		/// <summary>
		/// Once the last move is undone, the direction lock and the labels are reset too.
		/// </summary>
		protected override void OnProcess()
		{
			base.OnProcess();
			if (this.MoveHistory.Count == 0)
				base.OnProcess();
		}

		protected override void OnBoardClickAt(int x, int y)
		{
			foreach (TileList pile in this.Piles)
				if (pile.ScanBackward(x, y) != 0)
					return;
		}

		/// <summary>
		/// Places tile on the first foundation that takes it. The first card placed sets the
		/// starting rank; after it an empty foundation takes that rank only.
		/// </summary>
		protected override void OnCardSelected(Tile tile)
		{
			for (int pile = 0; pile < this.State.VisiblePileCount; pile++)
			{
				TileList target = this.Piles[pile];
				if (target != tile.C && (target.Count == 0 ? this.State.Position == 0 || tile.O == this.State.Position : CanPlaceCard(target, tile, false)))
				{
					if (this.State.Position == 0)
						this.State.Position = tile.O;
					UndoMove(target, tile, pile);
					return;
				}
			}
		}
	}
}
