/*
 * Wraps a stream in a continuous asynchronous read loop that raises a data event for each chunk
 * and a loss event at end of stream or when a read fails. The constructor starts the first read at
 * once. Each completion copies the received bytes into a new array, and reading resumes only if
 * the handler sets Continue. Data that arrives before any handler is attached is kept as a pending
 * length and delivered when the first handler subscribes.
 */
using System;
using System.IO;
using System.Threading;

namespace Telbetec.Utils.Async
{
	class AsyncRead
	{
		protected static readonly ThreadExceptionEventArgs noExcept = new ThreadExceptionEventArgs(null);

		protected IAsyncResult asRes;
		readonly object pendingLock = new object();
		int pendingLength;
		protected readonly object Client;
		readonly Stream stream;
		public readonly byte[] Buffer;

		protected virtual Stream Stream => this.stream;
		public int Size => this.Buffer.Length;

		#region Handling
		event AsyncDataReadEventHandler dataReceived;
		event ThreadExceptionEventHandler connectionLost;
		#endregion

		#region Constructors
		/// <summary>Initializes a new instance of the <see cref="AsyncRead" /> class.</summary>
		/// <param name="stream">The stream.</param>
		/// <param name="bufferSize">Size of the buffer.</param>
		public AsyncRead(Stream stream, int bufferSize = 0x100)
			: this(stream, stream, bufferSize)
		{
		}

		/// <summary>Initializes a new instance of the <see cref="AsyncRead" /> class.</summary>
		/// <param name="client">The client.</param>
		/// <param name="stream">The stream.</param>
		/// <param name="bufferSize">Size of the buffer.</param>
		public AsyncRead(object client, Stream stream, int bufferSize = 0x100)
		{
			this.connectionLost = null;
			this.dataReceived = null;
			this.Client = client;
			this.Buffer = new byte[bufferSize];
			this.stream = stream;

			this.asRes = this.BeginRead();
		}
		#endregion

		/// <summary>
		/// Returns the read already in flight, if there is one, so repeated calls never start a
		/// second concurrent read into the same buffer.
		/// </summary>
		public virtual IAsyncResult BeginRead()
			=> (this.asRes != null) ? this.asRes : (this.asRes = this.Stream.BeginRead(this.Buffer, 0, this.Buffer.Length, Callback, this));

		/// <summary>Callbacks the specified ar.</summary>
		/// <param name="ar">The ar.</param>
		protected virtual void Callback(IAsyncResult ar)
		{
			try
			{
				this.OnDataReceived(this.Stream.EndRead(ar));
			}
			catch (Exception ex)
			{
				this.OnConnectionLost(ex);
			}
		}

		protected virtual void OnDataReceived(int length)
		{
			// Clearing the pending result first lets BeginRead below start a fresh read.
			this.asRes = null;
			if (length > 0)
			{
				lock (this.pendingLock)
				{
					if (this.dataReceived == null)
					{
						// With no subscriber, the byte count is remembered and the bytes stay in
						// the buffer; no new read starts until the DataReceived add accessor
						// replays them.
						this.pendingLength = length;
						return;
					}
				}
				if (this.dataReceived != null)
				{
					// GetPart copies the bytes, so handlers keep their data after the buffer is
					// reused.
					var e = new AsyncDataReadEventArgs(Stream, this.Buffer.GetPart(0, length), false);
					this.dataReceived(Client, e);
					if (e.Continue)
						this.asRes = BeginRead();

					return;
				}
			}
			else this.connectionLost?.Invoke(Client, noExcept);
		}

		protected virtual void OnConnectionLost(Exception ex) => this.connectionLost?.Invoke(this.Client, new ThreadExceptionEventArgs(ex));

		/// <summary>Occurs when [data received].</summary>
		public event AsyncDataReadEventHandler DataReceived
		{
			add
			{
				int pending;
				lock (this.pendingLock)
				{
					this.dataReceived += value;
					// The pending count is taken and cleared under the same lock OnDataReceived
					// uses, so a held chunk is replayed at most once, and the replay runs outside
					// the lock.
					pending = this.pendingLength;
					this.pendingLength = 0;
				}
				if (pending > 0)
					this.OnDataReceived(pending);
			}
			remove { this.dataReceived -= value; }
		}

		public event ThreadExceptionEventHandler ConnectionLost
		{
			add { this.connectionLost += value; } remove { this.connectionLost -= value; }
		}
	}
}
