using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace Telbetec.Utils.Async
{
	/// <summary>
	/// Extension helpers that wrap TcpClient operations in the async reader and connect-state
	/// classes.
	/// </summary>
	static class AsyncExtensions
	{
		/// <summary>Begins the asynchronous reader.</summary>
		/// <param name="client">The client.</param>
		/// <param name="bufferSize">Size of the buffer.</param>
		public static AsyncTcpRead BeginReader(this TcpClient client, int bufferSize = 0x100)
			=> new AsyncTcpRead(client, bufferSize);

		/// <summary>Writes the specified client.</summary>
		/// <param name="client">The client.</param>
		/// <param name="data">The data.</param>
		public static void Write(this TcpClient client, byte[] data)
			=> client.GetStream().Write(data, 0, data.Length);

		/// <summary>Asyncs the connect.</summary>
		/// <param name="client">The client.</param>
		/// <param name="address">The address.</param>
		/// <param name="port">The port.</param>
		/// <param name="wait">if set to <c>true</c> [wait].</param>
		public static void AsyncConnect(this TcpClient client, IPAddress address, int port, bool wait)
		{
			// With wait false this returns at once and the connect result is not passed back to
			// the caller.
			new AsyncTcpClientState(client).Connect(address, port, wait);
		}

		/// <summary>Asyncs the connect.</summary>
		/// <param name="client">The client.</param>
		/// <param name="addresses">The addresses.</param>
		/// <param name="port">The port.</param>
		/// <param name="wait">if set to <c>true</c> [wait].</param>
		public static void AsyncConnect(this TcpClient client, IPAddress[] addresses, int port, bool wait)
		{
			new AsyncTcpClientState(client).Connect(addresses, port, wait);
		}

		/// <summary>Asyncs the connect.</summary>
		/// <param name="client">The client.</param>
		/// <param name="host">The host.</param>
		/// <param name="port">The port.</param>
		/// <param name="wait">if set to <c>true</c> [wait].</param>
		public static void AsyncConnect(this TcpClient client, string host, int port, bool wait)
		{
			new AsyncTcpClientState(client).Connect(host, port, wait);
		}
	}
}
