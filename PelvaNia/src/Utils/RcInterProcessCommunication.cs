using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace PelvaNia.Utils
{
    /// <summary>
    /// Hands a second instance's command line to the running one over a named pipe. The running
    /// instance's server channel receives the arguments, one per line, and runs
    /// App.ProcessCommandLine with them on the UI thread.
    /// </summary>
    public static class RcInterProcessCommunication
    {
        private const string ChannelName = "PelvaNia.{37B021F9-4AE0-41C5-960C-EF657B4A7EC9}";
        private const int ConnectTimeout = 5000;

        public static void OpenServerChannel()
        {
            Thread server = new Thread(ServerLoop);
            server.IsBackground = true;
            server.Start();
        }

        /// <summary>
        /// Sends this process's arguments, without the program path, to the running instance.
        /// </summary>
        public static void OpenClientChannel()
        {
            string[] args = Environment.GetCommandLineArgs();
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", ChannelName, PipeDirection.Out))
                {
                    pipe.Connect(ConnectTimeout);
                    StreamWriter writer = new StreamWriter(pipe);
                    for (int i = 1; i < args.Length; i++)
                    {
                        writer.WriteLine(args[i]);
                    }
                    writer.Flush();
                }
            }
            catch (Exception ex)
            {
                // The running instance may not have opened its channel yet; the arguments are lost.
                UTrace.TraceOut.Error(ex);
            }
        }

        private static void ServerLoop()
        {
            while (true)
            {
                try
                {
                    List<string> args = new List<string>();
                    using (NamedPipeServerStream pipe = new NamedPipeServerStream(ChannelName, PipeDirection.In))
                    {
                        pipe.WaitForConnection();
                        StreamReader reader = new StreamReader(pipe);
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            args.Add(line);
                        }
                    }
                    UTrace.TraceOut.Info("Received command line from another instance: {0}", String.Join(" ", args.ToArray()));
                    Application.Current.Dispatcher.BeginInvoke(new Action(delegate { App.ProcessCommandLine(args.ToArray()); }));
                }
                catch (Exception ex)
                {
                    UTrace.TraceOut.Error(ex);
                }
            }
        }
    }
}
