/*
 * Lets only one process of a program run as the first instance and forwards the command lines of
 * later processes to it. Run tries, without waiting, to take a named system-wide semaphore. The
 * holder, or a process started with the force argument, starts receiving arguments and runs
 * RunFirstInstance; any other process sends its arguments and runs RunSecondInstance. The first
 * instance writes a port or its process id to an instance file in the temp folder. Later processes
 * read that file to connect over a loopback TCP socket or a WCF net.tcp service, as
 * ImplementationUsed selects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Common.Core.Logging;
using Common.Core.WCFHelpers;

namespace Common.WinInterop.SingleInstance
{
    /// <summary>
    /// Runs a program as a single instance. The first instance holds the semaphore named by
    /// OtherProcessesExecutionLockingSemaphoreName and runs RunFirstInstance; a later instance
    /// hands its arguments to the running one, where they arrive in OnExternalArgumentsArrived,
    /// then runs RunSecondInstance.
    /// </summary>
    public abstract class SingleInstanceProgramBase
    {
        #region Settings

        /// <summary>
        /// Socket selects the loopback TCP channel and every other value selects the WCF service;
        /// both sides must use the same value.
        /// </summary>
        public SingleInstanceImplementation ImplementationUsed { get; set; }

        /// <summary>
        /// Receives the program's log.
        /// </summary>
        public ILogger CurrentLogger
        {
            get { return Logger.Current; }
            set { Logger.Current = value; }
        }

        public abstract string ProgramId { get; set; }

        public abstract string OtherProcessesExecutionLockingSemaphoreName { get; set; }

        /// <summary>
        /// An instance started with this argument runs as the first one.
        /// </summary>
        public abstract string ForceFirstInstanceCommandLineArgument { get; }

        #endregion

        #region Program

        public abstract int RunFirstInstance(List<string> argsList);

        public abstract int RunSecondInstance(List<string> argsList);

        public abstract void OnExternalArgumentsArrived(string[] args);

        /// <summary>
        /// Called with the first instance's process id on both sides; null turns the WCF channel
        /// off, so nothing is hosted or sent.
        /// </summary>
        public abstract WCFUriBase GetSingleInstanceWcfUri(int processId);

        /// <summary>
        /// True when the exception has been handled; false to let it go on.
        /// </summary>
        public abstract bool OnUnhandledException(Exception ex);

        protected int GetStandardSuccessExitCode()
        {
            return 0;
        }

        #endregion

        #region Run

        private const int FailureExitCode = 1;

        public int Run(string[] args)
        {
            var argsList = new List<string>(args);
            // A handler is added on every call to Run, and its result is ignored there.
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => this.OnUnhandledException(e.ExceptionObject as Exception);
            try
            {
                bool forceFirst = argsList.Exists(arg => string.Equals(arg, this.ForceFirstInstanceCommandLineArgument, StringComparison.OrdinalIgnoreCase));
                // Count and maximum are both 1; when another process has already created a
                // semaphore under this name, this opens that one instead.
                using (var semaphore = new Semaphore(1, 1, this.OtherProcessesExecutionLockingSemaphoreName))
                {
                    // With a zero timeout this is true only when the semaphore is free right now,
                    // so a second process never waits.
                    bool holdsSemaphore = semaphore.WaitOne(0);
                    // A forced process goes on as the first instance without the semaphore, so it
                    // never releases it below.
                    if (!holdsSemaphore && !forceFirst)
                    {
                        this.SendArgumentsToFirstInstance(args);
                        return this.RunSecondInstance(argsList);
                    }

                    try
                    {
                        // Receiving starts before RunFirstInstance and stops when it returns or
                        // throws. A forced instance overwrites the instance file, so later
                        // processes reach it rather than the earlier one.
                        using (this.StartReceivingArguments())
                        {
                            return this.RunFirstInstance(argsList);
                        }
                    }
                    finally
                    {
                        if (holdsSemaphore)
                        {
                            semaphore.Release();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Also covers failures of RunSecondInstance and of setting up receiving. When
                // OnUnhandledException returns true the exit code is 1; otherwise the exception is
                // rethrown with its stack.
                if (!this.OnUnhandledException(ex))
                {
                    throw;
                }
                return FailureExitCode;
            }
        }

        /// <summary>
        /// Where the running instance leaves the port or the process id that later instances reach
        /// it through.
        /// </summary>
        private string InstanceFilePath
        {
            // For a ProgramId of Player this is Player.instance in the user's temp folder.
            get { return Path.Combine(Path.GetTempPath(), this.ProgramId + ".instance"); }
        }

        private IDisposable StartReceivingArguments()
        {
            if (this.ImplementationUsed == SingleInstanceImplementation.Socket)
            {
                // Port 0 lets the system pick a free port, which is read back after Start and
                // written to the instance file.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                File.WriteAllText(this.InstanceFilePath, ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
                // A background thread, so waiting for clients never keeps the process alive.
                new Thread(() => this.AcceptArguments(listener)) { IsBackground = true }.Start();
                // Stopping the listener makes the blocked AcceptTcpClient throw, which ends the
                // accepting thread.
                return new Stopper(listener.Stop);
            }

            int processId = Process.GetCurrentProcess().Id;
            WCFUriBase uri = this.GetSingleInstanceWcfUri(processId);
            if (uri == null)
            {
                return new Stopper(() => { });
            }
            // One ArgumentsReceiver serves every call, and its service behaviour lets calls run at
            // the same time.
            var host = new ServiceHost(new ArgumentsReceiver(this), uri.Uri);
            host.AddServiceEndpoint(typeof(ISingleInstanceArgumentsService), new NetTcpBinding(SecurityMode.None), "");
            host.Open();
            // Written only after the host is open, so a process that reads the id can connect.
            File.WriteAllText(this.InstanceFilePath, processId.ToString());
            return new Stopper(host.Close);
        }

        /// <summary>
        /// Reads one message per connection: an Int32 count, then that many length-prefixed strings
        /// in BinaryWriter's format, as SendArgumentsToFirstInstance writes them. Messages are
        /// handled one at a time on this thread.
        /// </summary>
        private void AcceptArguments(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (var reader = new BinaryReader(client.GetStream()))
                    {
                        var args = new string[reader.ReadInt32()];
                        for (int i = 0; i < args.Length; i++)
                        {
                            args[i] = reader.ReadString();
                        }
                        this.OnExternalArgumentsArrived(args);
                    }
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                // The listener was stopped.
            }
        }

        /// <summary>
        /// A failure to reach the running instance is logged; the arguments are then lost.
        /// </summary>
        private void SendArgumentsToFirstInstance(string[] args)
        {
            try
            {
                // The file holds the port in socket mode and the process id otherwise. A missing
                // file or a bad number throws, and the failure is logged below.
                int portOrProcessId = int.Parse(File.ReadAllText(this.InstanceFilePath));
                if (this.ImplementationUsed == SingleInstanceImplementation.Socket)
                {
                    using (var client = new TcpClient())
                    {
                        client.Connect(IPAddress.Loopback, portOrProcessId);
                        using (var writer = new BinaryWriter(client.GetStream()))
                        {
                            writer.Write(args.Length);
                            foreach (string arg in args)
                            {
                                writer.Write(arg);
                            }
                        }
                    }
                    return;
                }

                WCFUriBase uri = this.GetSingleInstanceWcfUri(portOrProcessId);
                if (uri == null)
                {
                    return;
                }
                // The same unsecured net.tcp binding as the host opened in
                // StartReceivingArguments.
                var factory = new ChannelFactory<ISingleInstanceArgumentsService>(new NetTcpBinding(SecurityMode.None), new EndpointAddress(uri.Uri));
                try
                {
                    factory.CreateChannel().SendArguments(args);
                }
                finally
                {
                    // Abort closes the factory and its channel at once, without a graceful close.
                    factory.Abort();
                }
            }
            catch (Exception ex)
            {
                Logger.Log($"Unable to hand the arguments to the running instance: {ex.Message}");
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A ServiceHost built from a ready-made object needs InstanceContextMode.Single.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
        private sealed class ArgumentsReceiver : ISingleInstanceArgumentsService
        {
            private readonly SingleInstanceProgramBase program;

            public ArgumentsReceiver(SingleInstanceProgramBase program)
            {
                this.program = program;
            }

            public void SendArguments(string[] args)
            {
                // Null arguments reach OnExternalArgumentsArrived as an empty array.
                this.program.OnExternalArgumentsArrived(args ?? new string[0]);
            }
        }

        /// <summary>
        /// Turns an action into an IDisposable so both receiving channels end through one using
        /// block; the action runs on every Dispose.
        /// </summary>
        private sealed class Stopper : IDisposable
        {
            private readonly Action stop;

            public Stopper(Action stop)
            {
                this.stop = stop;
            }

            public void Dispose()
            {
                this.stop();
            }
        }

        #endregion
    }
}
