using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;

namespace Draviza.Common.Services
{
    /// <summary>
    /// Lets one instance of an application run per user. The first launch holds a named mutex and
    /// listens on a named pipe; a later launch sends its command line through the pipe and exits.
    /// The first instance hands that command line to its application's SignalExternalCommandLineArgs
    /// on the thread that registered it. The application is the type's static Current (a WPF
    /// application's Application.Current), so that this class uses no WPF type.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : class, ISingleInstanceApp
    {
        private const string ChannelNameSuffix = "SingleInstanceChannel";
        private const int ConnectTimeout = 5000;

        private static readonly object SyncRoot = new object();
        private static Mutex _singleInstanceMutex;
        private static NamedPipeServerStream _channel;
        private static string _channelName;
        private static Dispatcher _dispatcher;

        /// <summary>
        /// True for the first instance, which then listens for later launches until Cleanup. A later
        /// launch sends its command line to the first instance and gets false.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            string applicationIdentifier = uniqueName + Environment.UserName;
            string channelName = applicationIdentifier + ChannelNameSuffix;
            bool firstInstance;
            var mutex = new Mutex(true, applicationIdentifier, out firstInstance);
            if (!firstInstance)
            {
                mutex.Close();
                SignalFirstInstance(channelName, Environment.GetCommandLineArgs());
                return false;
            }
            _singleInstanceMutex = mutex;
            _dispatcher = Dispatcher.CurrentDispatcher;
            _channelName = channelName;
            Listen();
            return true;
        }

        /// <summary>
        /// Releases the registration (the channel and the mutex), so that a later launch starts as
        /// the first instance. Called on the thread that registered.
        /// </summary>
        public static void Cleanup()
        {
            lock (SyncRoot)
            {
                _channelName = null;
                if (_channel != null)
                {
                    _channel.Dispose();
                    _channel = null;
                }
            }
            if (_singleInstanceMutex != null)
            {
                _singleInstanceMutex.ReleaseMutex();
                _singleInstanceMutex.Close();
                _singleInstanceMutex = null;
            }
        }

        private static void Listen()
        {
            lock (SyncRoot)
            {
                if (_channelName == null)
                {
                    return;
                }
                _channel = new NamedPipeServerStream(_channelName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                _channel.BeginWaitForConnection(OnConnected, _channel);
            }
        }

        private static void OnConnected(IAsyncResult result)
        {
            var channel = (NamedPipeServerStream)result.AsyncState;
            try
            {
                channel.EndWaitForConnection(result);
                var reader = new BinaryReader(channel);
                var args = new string[reader.ReadInt32()];
                for (int i = 0; i < args.Length; i++)
                {
                    args[i] = reader.ReadString();
                }
                _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<IList<string>>(ActivateFirstInstance), args);
            }
            catch (ObjectDisposedException)
            {
                // Cleanup closed the channel.
                return;
            }
            catch (IOException)
            {
                // The launch broke off before its command line was through.
            }
            finally
            {
                channel.Dispose();
            }
            Listen();
        }

        private static void SignalFirstInstance(string channelName, IList<string> args)
        {
            using (var client = new NamedPipeClientStream(".", channelName, PipeDirection.Out))
            {
                client.Connect(ConnectTimeout);
                var writer = new BinaryWriter(client);
                writer.Write(args.Count);
                foreach (string arg in args)
                {
                    writer.Write(arg);
                }
                writer.Flush();
            }
        }

        private static void ActivateFirstInstance(IList<string> args)
        {
            PropertyInfo current = typeof(TApplication).GetProperty("Current", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            var application = current.GetValue(null, null) as TApplication;
            if (application != null)
            {
                application.SignalExternalCommandLineArgs(args);
            }
        }
    }
}
