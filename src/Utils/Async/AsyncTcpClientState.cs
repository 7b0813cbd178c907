/*
 * Starts an asynchronous TCP connect and, when asked, blocks until it finishes while still pumping
 * the Windows Forms message loop. The callback records any connect failure and signals the event
 * in every case, so the waiting caller always wakes and then rethrows that failure.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Telbetec.Utils.Async
{
	sealed class AsyncTcpClientState
	{
		public readonly TcpClient Client;
		public readonly ManualResetEvent waitHandle;

		#region Constructors
		/// <summary>Initializes a new instance of the <see cref="AsyncTcpClientState" /> class.</summary>
		/// <param name="client">The client.</param>
		public AsyncTcpClientState(TcpClient client)
		{
			this.Client = client;
			this.Exception = null;
			this.waitHandle = new ManualResetEvent(false);
		}
		#endregion

		public Exception Exception { get; set; }
		public WaitHandle WaitHandle => this.waitHandle;

		public void Connect(IPAddress address, int port, bool wait)
		{
			this.Client.BeginConnect(address, port, TcpClinetCallBack, this);
			if (wait)
				WaitForConnect();
		}

		public void Connect(IPAddress[] addresses, int port, bool wait)
		{
			this.Client.BeginConnect(addresses, port, TcpClinetCallBack, this);
			if (wait)
				WaitForConnect();
		}

		public void Connect(string host, int port, bool wait)
		{
			this.Client.BeginConnect(host, port, TcpClinetCallBack, this);
			if (wait)
				WaitForConnect();
		}

		/// <summary>Waits for connect.</summary>
		void WaitForConnect()
		{
			// Each pass waits 20 ms on the event, then pumps UI messages and sleeps 100 ms, so a
			// UI thread stays responsive; there is no timeout.
			while (!this.waitHandle.WaitOne(20))
			{
				System.Windows.Forms.Application.DoEvents();
				Thread.Sleep(100);
			}

			if (this.Exception != null)
				throw this.Exception;
		}

		/// <summary>Callbacks the specified ar.</summary>
		/// <param name="ar">The ar.</param>
		void TcpClinetCallBack(IAsyncResult ar)
		{
			// Completions whose state object is not this instance are ignored.
			if (ar.AsyncState != this)
				return;
			try
			{
				this.Client.EndConnect(ar);
			}
			catch (Exception e)
			{
				Exception = e;
			}
			finally
			{
				this.waitHandle.Set();
			}
		}
	}
}
