namespace Engine
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// An ordered list of tiles with a layout: tile i lies at origin + (dx, dy) * step * i, so dx
	/// and dy 0 make a stack. Add and Insert set a tile's C, Remove and RemoveAt clear it. Rows
	/// are suits.
	/// </summary>
	public class TileList : ArrayList
	{
		#region Diskretne varijable
		public event Game.ItemAddedHandler	ItemAdded;

		/// <summary>
		/// The click handler attached to the list's tiles.
		/// </summary>
		public Callback						PrimaryHandler;

		/// <summary>
		/// How many tiles the list is dealt.
		/// </summary>
		public int							Offset;

		private Point						origin;
		private int							dx, dy;
		private float						step;
		#endregion

		public new Tile this[int index]
		{
			get { return (Tile)base[index]; }
			set { base[index] = value; }
		}

		public override int Add(object value)
		{
			((Tile)value).C = this;
			return base.Add(value);
		}

		public override void Insert(int index, object value)
		{
			((Tile)value).C = this;
			base.Insert(index, value);
		}

		public override void RemoveAt(int index)
		{
			Tile tile = this[index];
			if (tile.C == this)
				tile.C = null;
			base.RemoveAt(index);
		}

		public override void Remove(object value)
		{
			int index = IndexOf(value);
			if (index >= 0)
				RemoveAt(index);
		}

		#region Raspored
		public void SetLayout(Point origin, int dx, float step, int dy)
		{
			this.origin = origin;
			this.dx = dx;
			this.step = step;
			this.dy = dy;
		}

		public Point IndexToPoint(int index)
		{
			return new Point(origin.X + (int)(dx * step * index), origin.Y + (int)(dy * step * index));
		}

		public void RelayoutAll()
		{
			for (int index = 0; index < Count; index++)
				MoveTo(this[index], index);
		}

		public void PaintItems(PaintEventArgs e)
		{
			foreach (Tile tile in this)
				tile.Q(e);
		}

		private void MoveTo(Tile tile, int index)
		{
			Repaint(tile.L);
			tile.L.Location = IndexToPoint(index);
			Repaint(tile.L);
		}

		private static void Repaint(Rectangle area)
		{
			if (Tile.i != null)
				Tile.i(area);
		}
		#endregion

		#region Premještanje
		/// <summary>
		/// Adds the tile at the end, lays it out and raises ItemAdded.
		/// </summary>
		public void AddTile(Tile tile)
		{
			Add(tile);
			MoveTo(tile, Count - 1);
			if (ItemAdded != null)
				ItemAdded(this, tile);
		}

		/// <summary>
		/// Moves from[index] to the end of this list, face up or down.
		/// </summary>
		public void TransferItem(ref TileList from, int index, bool faceUp)
		{
			Tile tile = from[index];
			from.RemoveAt(index);
			tile.N = faceUp;
			AddTile(tile);
		}

		public void ShuffleTiles()
		{
			for (int index = Count - 1; index > 0; index--)
			{
				int other = ScreenPanel.Rng.Next(index + 1);
				object temp = base[index];
				base[index] = base[other];
				base[other] = temp;
			}
			RelayoutAll();
		}

		/// <summary>
		/// Orders by suit, then rank.
		/// </summary>
		public override void Sort()
		{
			base.Sort(new Order(0, true, false));
			RelayoutAll();
		}

		/// <summary>
		/// Sorts strongest first (suit color first, then O, high first when descending), puts the
		/// strongest at the indexes in positions and the rest in order in the other places.
		/// </summary>
		public void ReorderByRule(bool descending, int color, ArrayList positions)
		{
			ArrayList sorted = new ArrayList(this);
			sorted.Sort(new Order(color, false, descending));
			object[] result = new object[Count];
			int next = 0, slot = 0;
			foreach (int position in positions)
				result[position] = sorted[next++];
			for (; next < sorted.Count; next++)
			{
				while (result[slot] != null)
					slot++;
				result[slot] = sorted[next];
			}
			for (slot = 0; slot < result.Length; slot++)
				base[slot] = result[slot];
		}

		/// <summary>
		/// Keeps each tile when a roll of 0-100 is at most chance. The tiles keep their C.
		/// </summary>
		public TileList SampleSubset(int chance)
		{
			ArrayList kept = new ArrayList();
			foreach (Tile tile in this)
				if (ScreenPanel.Rng.Next(101) <= chance)
					kept.Add(tile);
			TileList subset = new TileList();
			subset.AddRange(kept);
			return subset;
		}
		#endregion

		#region Rukovatelji
		/// <summary>
		/// p handles a click and s a double click on every tile of the list.
		/// </summary>
		public void BindBothHandlers(Callback p, Callback s)
		{
			foreach (Tile tile in this)
			{
				tile.a += p;
				tile.DoubleClick = s;
			}
			PrimaryHandler = p;
		}

		public void BindMoveHandler(Callback h)
		{
			DetachFirstHandler();
			foreach (Tile tile in this)
				tile.a += h;
			PrimaryHandler = h;
		}

		public void DetachFirstHandler()
		{
			if (PrimaryHandler != null)
				foreach (Tile tile in this)
					tile.a -= PrimaryHandler;
			PrimaryHandler = null;
		}

		/// <summary>
		/// The last tile holding the point becomes the renderer's current tile and wakes its
		/// watcher. Returns its index + 1, or 0 when no tile holds the point.
		/// </summary>
		public int ScanBackward(int x, int y)
		{
			for (int index = Count - 1; index >= 0; index--)
				if (this[index].L.Contains(x, y))
				{
					Tile.c.CurrentTile = this[index];
					Tile.c.PrimaryWaiter.A();
					return index + 1;
				}
			return 0;
		}
		#endregion

		#region Redovi
		public int SumRow(int row, ref int total)
		{
			int sum = 0;
			foreach (Tile tile in this)
				if (tile.P == row)
					sum += tile.O;
			total += sum;
			return sum;
		}

		public int CountInRow(int row)
		{
			int count = 0;
			foreach (Tile tile in this)
				if (tile.P == row)
					count++;
			return count;
		}

		public bool HasSelection(int suit, bool includeAll)
		{
			foreach (Tile tile in this)
				if (tile.P == suit && (includeAll || tile.N))
					return true;
			return false;
		}

		public bool HasTileAt(int row, int value)
		{
			return FindTile(row, value) != null;
		}

		public Tile FindTile(int row, int value)
		{
			foreach (Tile tile in this)
				if (tile.P == row && tile.O == value)
					return tile;
			return null;
		}

		public Tile FindMaxInRow(int row)
		{
			Tile found = null;
			foreach (Tile tile in this)
				if (tile.P == row && (found == null || tile.O > found.O))
					found = tile;
			return found;
		}

		public Tile FindMinInRow(int row)
		{
			Tile found = null;
			foreach (Tile tile in this)
				if (tile.P == row && (found == null || tile.O < found.O))
					found = tile;
			return found;
		}
		#endregion

		/// <summary>
		/// Puts tiles of suit color first (suit by suit when bySuit), then by O.
		/// </summary>
		private class Order : IComparer
		{
			private int color;
			private bool bySuit, descending;

			internal Order(int color, bool bySuit, bool descending)
			{
				this.color = color;
				this.bySuit = bySuit;
				this.descending = descending;
			}

			public int Compare(object x, object y)
			{
				Tile a = (Tile)x, b = (Tile)y;
				if ((a.P == color) != (b.P == color))
					return a.P == color ? -1 : 1;
				if (bySuit && a.P != b.P)
					return a.P - b.P;
				return descending ? b.O - a.O : a.O - b.O;
			}
		}
	}
}
