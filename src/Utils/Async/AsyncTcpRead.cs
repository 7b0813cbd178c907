using System.IO;
using System.Net.Sockets;

namespace Telbetec.Utils.Async
{
	sealed class AsyncTcpRead : AsyncRead
	{
		#region Properties
		readonly TcpClient client;

		/// <summary>
		/// The stream is fetched from the client on every access. With no client it is null.
		/// </summary>
		protected override Stream Stream => this.client?.GetStream();
		#endregion

		#region Constructors
		/// <summary>Initializes a new instance of the <see cref="AsyncTcpRead"/> class.</summary>
		/// <param name="client">The client.</param>
		/// <param name="bufferSize">Size of the buffer.</param>
		public AsyncTcpRead(TcpClient client, int bufferSize = 0x100)
			: base(client, null, bufferSize)
		{
			this.client = client;

			// The first read is started as soon as the object is built. A null client gives no
			// pending read.
			this.asRes = this.BeginRead();
		}
		#endregion

		public override System.IAsyncResult BeginRead()
		{
			if (this.client == null)
				return null;
			return base.BeginRead();
		}
	}
}
