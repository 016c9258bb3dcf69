namespace Engine
{
	using System.Drawing;

	/// <summary>
	/// The states of a board. Each tick of ScreenPanel.AnimationTimer runs the hook of the current
	/// state; Refresh, Ready, Closed and Mask wait for input.
	/// </summary>
	public enum AppState
	{
		None, Mask, Refresh, Ready, Stopping, Waiting, Resuming, Resetting,
		Finishing, Working, Starting, Closed, Restoring, Pulsing
	}

	/// <summary>
	/// A click on a tile.
	/// </summary>
	public delegate void Callback(Tile tile, SelectionEventArgs args);

	/// <summary>
	/// Repaints a rectangle of the active board.
	/// </summary>
	public delegate void Invalidator(Rectangle area);
}
