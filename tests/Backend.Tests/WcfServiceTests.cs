/*
 * Hosts two WCF services over net.tcp on a free local port with security off, and calls them
 * through their clients. The logging test sends messages before and after a threshold change, then
 * reads the log file once the host has closed. The animation test asks for the classic-device
 * properties of a temporary folder laid out like a device drive, both before and after the
 * properties file exists.
 */
using System;
using System.IO;
using System.ServiceModel;
using Animations.Client;
using App.Logging;
using Common.Animations.Contract.AnimationService;
using Common.Animations.Contract.LoggingService;
using Common.Core.Logging;
using Common.WinInterop.Logging;
using Stubs.AnimationService;
using Xunit;

namespace Backend.Tests
{
    public class WcfServiceTests
    {
        [Fact]
        public void LoggingClientReachesHostAndThresholdDropsLowerMessages()
        {
            string logPath = Path.GetTempFileName();
            var logger = new LoggerToTextFile(logPath);
            logger.Open();
            var address = new Uri($"net.tcp://127.0.0.1:{TestPorts.Free()}/logging");
            var binding = new NetTcpBinding(SecurityMode.None);
            // The host is given a ready service instance, so every call writes through the one
            // logger opened above.
            var host = new ServiceHost(new LoggingServiceHost(new LoggingBackend(logger)), address);
            host.AddServiceEndpoint(typeof(ILoggingService), binding, "");
            host.Open();
            try
            {
                var client = new LoggingServiceClient(binding, new EndpointAddress(address));
                client.Log("tests", "first kept", LogMessageLevel.Info);
                // From here on, Info falls below the Warning threshold and is dropped, while Error
                // still passes.
                client.SetLoggerTreshold(LogMessageLevel.Warning);
                client.Log("tests", "then dropped", LogMessageLevel.Info);
                client.Log("tests", "error kept", LogMessageLevel.Error);
                client.Close();
            }
            finally
            {
                host.Close();
            }

            // The log is read after the client and host are closed, once every call has returned.
            string log = TestPorts.ReadShared(logPath);
            Assert.Contains("[Info] tests: first kept", log);
            Assert.Contains("[Error] tests: error kept", log);
            Assert.DoesNotContain("then dropped", log);
        }

        [Fact]
        public void AnimationClientGetsClassicDevicePropertiesFromService()
        {
            // A fresh GUID-named folder serves as the drive root, so no file left by an earlier
            // run can be found there.
            string drive = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string deviceFolder = Path.Combine(drive, "iPod_Control", "Device");
            Directory.CreateDirectory(deviceFolder);
            var address = new Uri($"net.tcp://127.0.0.1:{TestPorts.Free()}/animations");
            var binding = new NetTcpBinding(SecurityMode.None);
            var host = new ServiceHost(typeof(AnimationServiceStub), address);
            host.AddServiceEndpoint(typeof(IAnimationService), binding, "");
            host.Open();
            try
            {
                var client = new AnimationServiceClient(binding, new EndpointAddress(address));
                // Before SysInfoExtended exists under iPod_Control/Device, the service returns
                // null.
                Assert.Null(client.GetClassicDeviceProperties(drive));

                File.WriteAllBytes(Path.Combine(deviceFolder, "SysInfoExtended"), new byte[] { 1, 2, 3 });
                // Once the file is written, its bytes come back unchanged.
                Assert.Equal(new byte[] { 1, 2, 3 }, client.GetClassicDeviceProperties(drive));
                client.Close();
            }
            finally
            {
                host.Close();
            }
        }
    }
}
