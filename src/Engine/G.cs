namespace Engine
{
	/// <summary>
	/// One player, one per column. A is the skill (0-100), C the roll a leading column must reach
	/// to play, D the name and E the label drawn at the column's cursor point.
	/// </summary>
	public class G
	{
		public int							A,
											C;
		public string						D,
											E;
	}

	/// <summary>
	/// A list and the handler a solver attached to it.
	/// </summary>
	public struct N
	{
		public TileList						a;
		public Game.ItemAddedHandler		h;
	}
}
