namespace A
{
	using System;
	using System.Threading;

	/// <summary>
	/// An event that threads wait on: A sets it, B resets it, G closes it and F waits for one or
	/// all of several.
	/// </summary>
	public class NamedMutex
	{
		private EventWaitHandle				handle;

		public NamedMutex(bool manualReset, bool initialState, string name)
		{
			this.handle = new EventWaitHandle(initialState, manualReset ? EventResetMode.ManualReset : EventResetMode.AutoReset, name);
		}

		public void A()
		{
			this.handle.Set();
		}

		public void B()
		{
			this.handle.Reset();
		}

		public void G()
		{
			this.handle.Close();
		}

		/// <summary>
		/// Returns the index of the signalled event (0 when all are waited for), 258 on time-out
		/// and 0xFFFFFFFF once a handle is closed. uint.MaxValue waits without end.
		/// </summary>
		public static uint F(int count, NamedMutex[] handles, bool waitAll, uint timeout)
		{
			WaitHandle[] waiters = new WaitHandle[count];
			for (int i = 0; i < count; i++)
				waiters[i] = handles[i].handle;
			int milliseconds = timeout == uint.MaxValue ? Timeout.Infinite : (int)timeout;
			try
			{
				if (waitAll)
					return WaitHandle.WaitAll(waiters, milliseconds) ? 0u : 258u;
				return (uint)WaitHandle.WaitAny(waiters, milliseconds);
			}
			catch (ObjectDisposedException)
			{
				return 0xFFFFFFFF;
			}
		}
	}
}
