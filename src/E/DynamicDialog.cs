namespace E
{
	using System;
	using System.Drawing;

	/// <summary>
	/// A source of card pictures with several back designs; the current design is shared.
	/// </summary>
	public abstract class DynamicDialog : IDisposable
	{
		protected static int				page;

		/// <summary>
		/// A new bitmap of the current back, owned by the caller.
		/// </summary>
		public abstract Bitmap T { get; }

		/// <summary>
		/// Makes back page current and returns it.
		/// </summary>
		public abstract Bitmap B(int page);

		/// <summary>
		/// The current back design.
		/// </summary>
		public static int A()
		{
			return page;
		}

		public abstract void Dispose();
	}
}
