/*
 * Runs each library once against local endpoints and prints what comes back. A WCF logging host
 * and its client run over net.tcp on loopback, and the log file is read back afterwards. A host
 * for AnimationServiceStub then reads device properties from a temporary folder built to match the
 * layout it expects. The method ends with an AES round trip, two big-endian reads and two Cocoa
 * time conversions.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Text;
using Animations.Client;
using App.Logging;
using App.Media;
using Common.Animations.Contract.AnimationService;
using Common.Animations.Contract.LoggingService;
using Common.Core.Logging;
using Common.WinInterop.Logging;
using Hashing;
using Stubs.AnimationService;

namespace Example
{
    /// <summary>
    /// Does each library's part once and prints what came back.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Both hosts and both clients share this binding, and a WCF client must use the same
            // security mode as its endpoint.
            var binding = new NetTcpBinding(SecurityMode.None);

            // App.Logging and Animations.Client: the logging service over WCF, and its client.
            string logPath = Path.Combine(Path.GetTempPath(), "example-logging.log");
            // Clears the log of an earlier run so the printout shows only this one. File.Delete
            // does not throw when the file is absent.
            File.Delete(logPath);
            var logger = new LoggerToTextFile(logPath);
            logger.Open();
            var loggingAddress = new Uri("net.tcp://127.0.0.1:18731/logging");
            // WCF only accepts a service instance, rather than a type, when that service class
            // runs as a single instance.
            var loggingHost = new ServiceHost(new LoggingServiceHost(new LoggingBackend(logger)), loggingAddress);
            loggingHost.AddServiceEndpoint(typeof(ILoggingService), binding, "");
            loggingHost.Open();
            var loggingClient = new LoggingServiceClient(binding, new EndpointAddress(loggingAddress));
            loggingClient.Log("example", "an info message", LogMessageLevel.Info);
            loggingClient.SetLoggerTreshold(LogMessageLevel.Warning);
            // The printed log shows whether the Warning threshold set just before keeps this Info
            // message out.
            loggingClient.Log("example", "an info message under the Warning threshold", LogMessageLevel.Info);
            loggingClient.Log("example", "a warning", LogMessageLevel.Warning);
            // Closes the client before its host, so the channel ends while the service is still
            // listening.
            loggingClient.Close();
            loggingHost.Close();
            // The logger is never closed, so the file is opened with FileShare.ReadWrite to read
            // it while the logger may still hold it.
            using (var reader = new StreamReader(new FileStream(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                Console.WriteLine("Log file " + logPath + ":");
                Console.Write(reader.ReadToEnd());
            }

            // Animations.Client: the animation client against the stand-in service.
            string drive = Path.Combine(Path.GetTempPath(), "example-classic-drive");
            Directory.CreateDirectory(Path.Combine(drive, "iPod_Control", "Device"));
            // GetClassicDeviceProperties reads drive/iPod_Control/Device/SysInfoExtended and
            // returns null when that file is missing.
            File.WriteAllText(Path.Combine(drive, "iPod_Control", "Device", "SysInfoExtended"), "<plist><dict><key>FamilyID</key><integer>11</integer></dict></plist>");
            var animationAddress = new Uri("net.tcp://127.0.0.1:18732/animations");
            var animationHost = new ServiceHost(typeof(AnimationServiceStub), animationAddress);
            animationHost.AddServiceEndpoint(typeof(IAnimationService), binding, "");
            animationHost.Open();
            var animationClient = new AnimationServiceClient(binding, new EndpointAddress(animationAddress));
            byte[] properties = animationClient.GetClassicDeviceProperties(drive);
            Console.WriteLine("Classic device properties: " + Encoding.UTF8.GetString(properties));
            // The temp folder itself normally has no iPod_Control folder, so this call prints
            // "none".
            Console.WriteLine("Properties of a drive with no device: " + (animationClient.GetClassicDeviceProperties(Path.GetTempPath()) == null ? "none" : "some"));
            animationClient.Close();
            animationHost.Close();

            // Hashing: AES.
            byte[] key = Encoding.ASCII.GetBytes("0123456789abcdef0123456789abcdef");
            byte[] iv = Encoding.ASCII.GetBytes("fedcba9876543210");
            byte[] plain = Encoding.UTF8.GetBytes("Hello, AES");
            // A 32-byte ASCII key and a 16-byte IV.
            byte[] encrypted = new AesCipher(key, iv).Encrypt(plain, plain.Length);
            Console.WriteLine("Encrypted: " + BitConverter.ToString(encrypted));
            Console.WriteLine("Decrypted: " + Encoding.UTF8.GetString(new AesCipher(key, iv).Decrypt(encrypted, encrypted.Length)));
            Console.WriteLine("Decrypted with key: " + Encoding.UTF8.GetString(AesCipher.DecryptWithKey(AesCipher.EncryptWithKey(plain, key, null, false), key, null, true)));

            // App.Media: big-endian numbers and Cocoa times.
            byte[] data = { 0x00, 0x01, 0x00, 0x00, 0x01, 0x00 };
            // Bytes 00 01 read big-endian give 1.
            Console.WriteLine("ReadInt16 at 0: " + BigEndianReader.ReadInt16(data, 0));
            // Bytes 00 00 01 00 from index 2 give 256.
            Console.WriteLine("ReadInt32 at 2: " + BigEndianReader.ReadInt32(data, 2));
            Console.WriteLine("Cocoa 0 in Unix seconds: " + CocoaTime.CocoaToUnix(0));
            // 86400 seconds is one day after the Cocoa reference instant.
            Console.WriteLine("Cocoa 86400 as a date: " + CocoaTime.CocoaSecondsToDateTime(86400).ToString("yyyy-MM-dd"));
        }
    }
}
