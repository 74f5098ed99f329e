using System;
using System.IO;
using System.Threading;
using Xamarin.Forms.Platform.Headless;

namespace QuabeTro.Host
{
    /// <summary>
    /// Starts the app in the data folder QUABETRO_DATA (default: the user's local application data), prints the page
    /// that shows and runs the main-thread queue until stdin closes.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var app = PhoneHost.Start(Environment.GetEnvironmentVariable("QUABETRO_DATA"));
            Console.WriteLine("QuabeTro started, data in " + HeadlessPlatform.DataDirectory);
            Console.Write(PhoneHost.Describe(app));

            var closed = new CancellationTokenSource();
            new Thread(() =>
            {
                while (Console.In.ReadLine() != null) { }
                closed.Cancel();
            }) { IsBackground = true }.Start();
            HeadlessPlatform.Run(closed.Token);

            PhoneHost.Stop(app);
        }
    }
}
