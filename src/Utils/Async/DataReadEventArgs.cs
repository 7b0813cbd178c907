using System.IO;

namespace Telbetec.Utils.Async
{
	sealed class AsyncDataReadEventArgs
	{
		#region Implementing
		/// <summary>The received data.</summary>
		public readonly byte[] Data;

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="AsyncDataReadEventArgs"/> class.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <param name="data">The data.</param>
		/// <param name="cnt">if set to <c>true</c> [CNT].</param>
		public AsyncDataReadEventArgs(Stream stream, byte[] data, bool cnt = false)
		{
			// The array is stored as given, so the receiver sees any later changes made to it.
			this.Data = data;
			// Continue is false unless the caller passes true.
			this.Continue = cnt;
			this.Stream = stream;
		}
		#endregion
		#endregion


		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="AsyncDataReadEventArgs"/> is continue.
		/// </summary>
		/// <value><c>true</c> if CNT; otherwise, <c>false</c>.</value>
		public bool Continue { get; set; }

		/// <summary>Gets the stream.</summary>
		/// <value>The stream.</value>
		public Stream Stream { get; }
	}
}
