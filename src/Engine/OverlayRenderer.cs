/*
 * Holds the tile sheet image, drawn with one key colour made transparent, together with the static
 * cell size that GameBoard uses for layout. A background thread waits on two NamedMutex objects.
 * Each time the first one fires, the thread calls Y on the current tile, passing a flag that
 * depends on a second wait and on whether the tile changed. Dispose handles the waiters, stops the
 * thread, and releases the images and caches held here and in the static fields of Tile.
 */
namespace Engine
{
	using System;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Reflection;
	using System.Threading;
	using System.Windows.Forms;

	using A;
	using E;

	public class OverlayRenderer : IDisposable
	{
		/// <summary>
		/// Static, so the last renderer built sets the cell size for all users.
		/// </summary>
		public static int							CellWidth,
													CellHeight;

		#region Diskretne varijable
		internal Bitmap								SourceImage;

		public ImageAttributes						TransparentAttributes = new ImageAttributes();

		internal NamedMutex							PrimaryWaiter;
		private NamedMutex							secondaryWaiter;

		private Thread								watcher;

		/// <summary>
		/// These three are set together to the key colour by the full constructor.
		/// </summary>
		internal object								KeyColor;

		private Tile								currentTile;

		internal object								BackColor, ForeColor;
		#endregion

		public static Icon							DefaultIcon;
		public static Rectangle						Bounds = Rectangle.Empty;

		internal static ConstructorInfo				DialogConstructor;

		internal Tile CurrentTile
		{
			get
			{
				return this.currentTile;
			}
			set
			{
				this.currentTile = value;
			}
		}

		#region Prateće metode
		/// <summary>
		/// Handles the secondary waiter with A and yields before both waiters get G and are
		/// dropped. The thread is then stopped, and the static Tile callbacks and images are
		/// cleared.
		/// </summary>
		public void Dispose()
		{
			this.secondaryWaiter.A();
			Thread.Sleep(0);
			this.secondaryWaiter.G();
			this.PrimaryWaiter.G();
			this.secondaryWaiter = this.PrimaryWaiter = null;

			if (this.watcher != null && this.watcher.IsAlive)
                this.watcher.Abort();

            Tile.i = null;
            Tile.f = null;

			if(this.SourceImage != null)
			{
				this.SourceImage.Dispose();
				this.SourceImage = null;
			}

			ReleaseCache();
			this.TransparentAttributes.Dispose();
			if(Tile.g != null)
			{
				Tile.g.Dispose();
				Tile.g = null;
			}
			if(Tile.e != null)
			{
                Tile.e.Dispose();
				Tile.e = null;
			}

            if (!Bounds.IsEmpty)
                Bounds = Rectangle.Empty;
        }

        private void WatchLoop()
        {
            NamedMutex[] waiters = {PrimaryWaiter, this.secondaryWaiter};
            // Waits without a time limit on both waiters, and loops only while the result is 0.
            while(NamedMutex.F(2, waiters, false, uint.MaxValue) == 0)
            {
                Tile tile = this.CurrentTile;
                // The second wait lasts half the system double-click time. A result of 1 ends the
                // thread.
                uint timeout = (uint)(SystemInformation.DoubleClickTime >> 1);
                uint temp = NamedMutex.F(2, waiters, false, timeout);
                if(temp == 1)
                    return;

                // The tile captured before the wait gets true when the result is 258 or
                // CurrentTile has changed in the meantime, and false otherwise.
                tile.Y(temp == 258 || tile != this.CurrentTile);
                Application.DoEvents();
                this.PrimaryWaiter.B();
            }
        }
        #endregion

        /// <summary>
        /// Chains to the image constructor first, so the colour key is set before the waiters
        /// exist. The waiters are named from hash codes, and the watcher starts at once at
        /// above-normal priority.
        /// </summary>
        internal OverlayRenderer(Color keyColor, Bitmap image, int cellWidth, int cellHeight) : this(keyColor, image)
		{
			ForeColor = BackColor = KeyColor = keyColor;
            OverlayRenderer.CellWidth = cellWidth;
            OverlayRenderer.CellHeight = cellHeight;
			this.PrimaryWaiter = new NamedMutex(false, false, GetHashCode().ToString());
			this.secondaryWaiter = new NamedMutex(false, false, PrimaryWaiter.GetHashCode().ToString());
			watcher = new Thread(new ThreadStart(WatchLoop));
			watcher.Priority = ThreadPriority.AboveNormal;
			watcher.Start();
		}

        internal OverlayRenderer(Color keyColor, Bitmap image) : base()
        {
            this.SourceImage = image;
            // A key range of a single colour makes exactly that colour transparent when drawn with
            // these attributes.
            TransparentAttributes.SetColorKey(keyColor, keyColor);
        }

        /// <summary>
        /// Disposes the shared bitmap and sets it to null, so calling it twice is harmless.
        /// </summary>
        public static void ReleaseCache()
		{
			if (CachedBitmap != null)
			{
				CachedBitmap.Dispose();
				CachedBitmap = null;
			}
		}
        internal static Bitmap CachedBitmap = null;
    }
}
