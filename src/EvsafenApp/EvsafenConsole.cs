/*
 * Console entry point: it prints any unhandled exception to the console and returns CComApp's
 * result for the arguments as the exit code.
 */
using System;

namespace Telbetec.EvsafenApp
{
    static class Program
    {
        static int Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledException);
            CComApp app = new CComApp();
            return app.Execute(args);
        }

        static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
            Console.WriteLine("Not handled exception: " + ex.ToString());
        }
    }
}
