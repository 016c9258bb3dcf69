/*
 * Carries whether a tile is selected to tile event handlers.
 */
namespace Engine
{
	using System;

	public class SelectionEventArgs : EventArgs
	{
		public bool							Selected;

		public SelectionEventArgs(bool selected)
		{
			this.Selected = selected;
		}
	}
}
