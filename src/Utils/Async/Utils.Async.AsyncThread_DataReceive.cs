namespace Telbetec.Utils.Async {
  /// <summary>
  /// Delegate to call when reader thread reads data.
  /// </summary>
  internal delegate void AsyncDataReadEventHandler(object sender, AsyncDataReadEventArgs e);
}
