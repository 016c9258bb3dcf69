namespace Game
{
	using Engine;

	/// <summary>
	/// A tile was added to a list.
	/// </summary>
	public delegate void ItemAddedHandler(TileList list, Tile tile);
}
