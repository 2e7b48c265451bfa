using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using Common.Core.Collections;
using Common.Core.Logging;
using Common.Core.Synchronization;

namespace App.Media
{
    /// <summary>
    /// Represents AFC (Apple File Conduit) connection to iOS device. This class provides services for getting file/folder lists, removing/moving/renaming files and folders, and other AFC features.
	/// </summary>
    public sealed class HouseArrestClient : ServiceClient
    {
        /// <summary>
        /// AFC service name for system media partition
        /// </summary>
        public const string AfcServiceName = "com.apple.afc";
        /// <summary>
        /// AFC service name for system root partition
        /// </summary>
        public const string Afc2ServiceName = "com.apple.afc2";
        
        /// <summary>
        /// Bundle ID (bundle identifier) for iOS 8.x application sandbox ("All applications" domain)
        /// </summary>
        public const string AllAppsDomain = "AllApps";

        private string bundleId;
        private IntPtr afcConnection = IntPtr.Zero;
        /// <summary>
        /// Keys are the path strings exactly as passed to the open methods, compared ordinally.
        /// "a/b" and "a//b" are separate keys.
        /// </summary>
        private Dictionary<string, List<AfcFile>> openFiles = new Dictionary<string, List<AfcFile>>();
        /// <summary>
        /// How many symbolic links GetFileInfoCore is following now. It follows no more than
        /// MaxLinkDepth in a chain, so links that point at each other end.
        /// </summary>
        private int linkDepth;
        private const int MaxLinkDepth = 40;

        /// <summary>
        /// The service handle goes to the base class. The AFC connection handle is owned here and
        /// released by Close.
        /// </summary>
        private HouseArrestClient(AppleDevice device, string bundleId, IntPtr serviceHandle, IntPtr afcConnection)
            : base(device, serviceHandle)
        {
            this.bundleId = bundleId;
            this.afcConnection = afcConnection;
        }
        
        #region Properties
        /// <summary>
        /// [Read only] Gets bundle ID (bundle identifier, e.g. "com.apple.mobilephone") or AFC service name for which an instance of this class was opened.
        /// </summary>
        public string BundleId
        {
            get
            {
                return this.bundleId;
            }
            private set
            {
                this.bundleId = value;
            }
        }
        internal IntPtr AfcConnection
        {
            get
            {
                return afcConnection;
            }
        }
        #endregion
       
        #region Constructors/factory methods
        /// <summary>
        /// Creates new instance of HouseArrestClient class which can be used for AFC (Apple File Conduit) operations (read/write files)
        /// </summary>
        /// <param name="device">iOS device with which AFC client should work. Session with device should be established before call</param>
        /// <param name="bundleId">Bundle ID (bundle identifier) or AFC service name for which AFC connection should be opened</param>
        /// <returns>Either HouseArrestClient object working with specified device or null reference on error</returns>
        internal static HouseArrestClient Open(AppleDevice device, string bundleId)
        {
            // AreEqual is used instead of "==", which may be overloaded for AppleDevice.
            if (AppleDevice.AreEqual(device, null))
            {
                throw new System.ArgumentNullException("device");
            }
            if (!device.IsSessionStarted)
            {
                throw new System.ArgumentException("Session with device must be started.", "device");
            }
            // An empty bundle ID is rejected with ArgumentNullException, the same as a null one.
            if (String.IsNullOrEmpty(bundleId))
            {
                throw new System.ArgumentNullException("bundleId");
            }
            // The device's Invoke runs the open; OpenCore itself does no argument checks.
            return device.Invoke(
                new Common.Core.Func<HouseArrestClient,AppleDevice,string>(
                    OpenCore), device, bundleId);
            
        }
        /// <summary>
        /// Creates new instance of HouseArrestClient class which can be used for AFC (Apple File Conduit) operations (read/write files)
        /// </summary>
        /// <param name="device">iOS device with which AFC client should work. Session with device should be established before call</param>
        /// <param name="bundleId">Bundle ID (bundle identifier) or AFC service name for which AFC connection should be opened</param>
        /// <returns>Either HouseArrestClient object working with specified device or null reference on error</returns>
        private static HouseArrestClient OpenCore(AppleDevice device, string bundleId)
        {
            HouseArrestClient client;
            IntPtr serviceHandle;
            IntPtr connection;
            // The two AFC service names are started directly as services. Anything else is treated
            // as an app bundle ID and goes through house arrest.
            if (bundleId == AfcServiceName || bundleId == Afc2ServiceName)
            {
                if (ServiceClient.AMDeviceSecureStartService(device.Handle,
                    CoreFoundationBridge.CreateCFString(bundleId), 0, out serviceHandle) == 0)
                {
                    int socket;
                    socket = ServiceClient.AMDServiceConnectionGetSocket(serviceHandle);
                    
                    // A socket value of 0 is treated as failure, and no AFC connection is created.
                    if (socket == 0)
                    {
                        client = null;
                        if (AMDServiceConnectionInvalidate(serviceHandle) == 0)
                            CoreFoundationBridge.Release(serviceHandle);
                    }
                    else
                    {
                        connection = AFCConnectionCreate(IntPtr.Zero, socket, false, IntPtr.Zero, IntPtr.Zero);
                        if (connection == IntPtr.Zero)
                        {
                            client = null;
                            if (AMDServiceConnectionInvalidate(serviceHandle) == 0)
                                CoreFoundationBridge.Release(serviceHandle);
                        }
                        else
                        {
                            IntPtr secureContext;
                            secureContext = ServiceClient.AMDServiceConnectionGetSecureIOContext(serviceHandle);
                            
                            // The session's secure I/O context is attached to the new AFC
                            // connection before any operation uses it. If attaching fails, no
                            // client is returned.
                            if (ServiceClient.AFCConnectionSetSecureContext(connection, secureContext) == 0)
                            {
                                client = new HouseArrestClient(device,
                                    bundleId, serviceHandle, connection);
                            }
                            else
                            {
                                client = null;
                                AFCConnectionClose(connection);
                                if (AMDServiceConnectionInvalidate(serviceHandle) == 0)
                                    CoreFoundationBridge.Release(serviceHandle);
                            }
                        }
                    }
                }
                else
                {
                    client = null;
                }
            }
            else
            {
                bool paired;
                paired = device.IsPaired();
                
                System.Version version;
                // The Version constructor throws on a ProductVersion with fewer than two numeric
                // parts or with non-numeric text. That exception leaves this method without a
                // client.
                version = new Version(device.ProductVersion);
                
                // Devices below 8.2 get an AFC connection straight from
                // AMDeviceCreateHouseArrestService.
                if (version < new Version(8, 2, 0))
                {
                    client = OpenLegacyHouseArrest(device, bundleId);
                }
                else if (version < new Version(13, 0, 0))
                {
                    client = OpenHouseArrestService(device, bundleId);
                }
                else
                {
                    client = OpenSecureHouseArrestService(device, bundleId);
                }
            }
            return client;
        }
        /// <summary>
        /// Checks if AFC client connection is still valid and active (client can invalidate connection on device or be disconnected from a device)
        /// </summary>
        /// <returns>True if AFC connection is valid</returns>
        internal bool IsConnected()
        {
            return device.Invoke(new Common.Core.Func<bool>(
                IsConnectedCore));
        }
        /// <summary>
        /// Checks if AFC client connection is still valid and active (client can invalidate connection on device or be disconnected from a device)
        /// </summary>
        /// <returns>True if AFC connection is valid</returns>
        private bool IsConnectedCore()
        {
            // A non-zero return means the connection is still usable.
            return AFCConnectionIsValid(afcConnection) != 0;
        }
        /// <summary>
        /// Disconnect AFC client from device (if session with device is opened). This will close all opened files ('AfcFile' instances)
        /// </summary>
        internal void Close()
        {
            device.Invoke(new Common.Core.Action(
                CloseCore));
        }
        /// <summary>
        /// Disconnect AFC client from device (if session with device is opened). This will close all opened files ('AfcFile' instances)
        /// </summary>
        private void CloseCore()
        {
            if (afcConnection != IntPtr.Zero)
            {
                // The keys are copied first because CloseFilesCore removes entries from openFiles.
                // Enumerating the dictionary while it changes would throw
                // InvalidOperationException.
                List<string> paths = new List<string>(openFiles.Keys);
                int index = 0;
                while (index < paths.Count)
                {
                    CloseFilesCore(paths[index]);
                    index++;
                }
                // Open files are closed before the connection, since they use it. Per its
                // declaration, AFCConnectionClose also releases the connection reference.
                AFCConnectionClose(afcConnection);
                
                // Clearing the handle turns a second Close into a no-op, and the released
                // reference is not used again.
                afcConnection = IntPtr.Zero;
            }
        }
        #endregion
        #region Device information
        /// <summary>
        /// [Read only] Gets total file system size (in bytes) for device which is associated with AFC client.
        /// Only reads 'FSTotalBytes' property from device information
        /// </summary>
        /// <returns>Total FS size (in bytes) for associated device</returns>
        public ulong GetTotalBytes()
        {
            var deviceInfo = GetDeviceInfo();
            string valueText;
            ulong bytes;
            // Sizes arrive as decimal strings in the info dictionary, so they are parsed rather
            // than cast.
            if (deviceInfo == null || !deviceInfo.TryGetValue("FSTotalBytes", out valueText) || !UInt64.TryParse(valueText, out bytes))
            {//8gb
                // Fallback used when the info is missing or unparseable: 0x200000000 =
                // 8,589,934,592 bytes (8 GiB). Callers cannot tell this value from a real reading.
                bytes = 0x200000000;
            }
            return bytes;
        }
        /// <summary>
        /// [Read only] Gets free space on file system (in bytes) for device which is associated with AFC client.
        /// Only reads 'FSFreeBytes' property from device information
        /// </summary>
        /// <returns>Free FS size (in bytes) for associated device</returns>
        public ulong GetFreeBytes()
        {
            var deviceInfo = GetDeviceInfo();
            string valueText;
            ulong bytes;
            if (deviceInfo == null || !deviceInfo.TryGetValue("FSFreeBytes", out valueText) || !UInt64.TryParse(valueText, out bytes))
            {
                // Fallback used when the info is missing or unparseable: 4,294,967,296 bytes (4
                // GiB, 2^32). Like the total-size fallback, it looks like a real reading to
                // callers.
                bytes = 4294967296;
            }
            return bytes;
        }
        /// <summary>
        /// Gets device information dictionary, containing FSTotalBytes, FSBlockSize, FSFreeBytes, Model, OSName, etc keys
        /// </summary>
        /// <returns>Device information dictionary</returns>
        public Dictionary<string, string> GetDeviceInfo()
        {
            return device.Invoke(new Common.Core.Func<Dictionary<string, string>>(
                GetDeviceInfoCore));
        }
        /// <summary>
        /// Gets device information dictionary, containing FSTotalBytes, FSBlockSize, FSFreeBytes, Model, OSName, etc keys
        /// </summary>
        /// <returns>Device information dictionary</returns>
        private Dictionary<string, string> GetDeviceInfoCore()
        {
            Dictionary<string, string> result = null;
            IntPtr operation;
            operation = AFCOperationCreateGetDeviceInfo(IntPtr.Zero, IntPtr.Zero);
            
            if (operation != IntPtr.Zero)
            {
                if (ExecuteOperation(operation))
                {
                    Dictionary<object, object> values;
                    values = CoreFoundationBridge.ToDictionary(AFCOperationGetResultObject(operation), true);
                    
                    if (values != null)
                    {
                        result = new Dictionary<string, string>();
                        foreach (KeyValuePair<object, object> pair in values)
                        {
                            string key = pair.Key as string;
                            string value = pair.Value as string;
                            // Only string keys paired with string values are kept. Values of any
                            // other type are dropped.
                            if (key != null && value != null)
                            {
                                result[key] = value;
                            }
                        }
                    }
                }
                CoreFoundationBridge.Release(operation);
            }
            return result;
        }
        #endregion
       
        #region Files and directories
        /// <summary>
        /// Gets array of files and directories names under specified path
        /// </summary>
        /// <param name="path">Path for which contents should be enumerated, e.g. non-recursive container listing</param>
        /// <returns>List of files and directories at specified path</returns>
        public List<string> ListDirectory(string path)
        {
            return device.Invoke(new Common.Core.Func<List<string>,string>(
                ListDirectoryCore), path);
        }
        /// <summary>
        /// Gets array of files and directories names under specified path
        /// </summary>
        /// <param name="path">Path for which contents should be enumerated, e.g. non-recursive container listing</param>
        /// <returns>List of files and directories at specified path</returns>
        private List<string> ListDirectoryCore(string path)
        {
            // Null means the listing failed. An empty list means an existing, empty folder.
            // DeleteDirectoryCore relies on this difference.
            List<string> result = null;
            IntPtr pathRef;
            pathRef = CoreFoundationBridge.CreateCFString(path);
            IntPtr operation;
            operation = AFCOperationCreateReadDirectory(IntPtr.Zero, pathRef, IntPtr.Zero);
            
            if (operation != IntPtr.Zero)
            {
                if (ExecuteOperation(operation))
                {
                    object[] items;
                    items = CoreFoundationBridge.ToArray(AFCOperationGetResultObject(operation), true);
                    
                    if (items != null)
                    {
                        result = new List<string>();
                        for (int index = 0; index < items.Length; index++)
                        {
                            // Entries that do not convert to a string are skipped without notice.
                            string name = items[index] as string;
                            if (name != null)
                            {
                                // The "." and ".." entries are dropped, so callers that recurse
                                // over the result never revisit the same folder or its parent.
                                if (name != ".")
                                {
                                    if (name != "..")
                                    {
                                        result.Add(name);
                                    }
                                }
                            }
                        }
                    }
                }
                CoreFoundationBridge.Release(operation);
                CoreFoundationBridge.Release(pathRef);
            }
            return result;
        }
        /// <summary>
        /// Gets file or folder information for specified path
        /// </summary>
        /// <param name="path">Path for which should be obtained file information</param>
        /// <returns>Dictionary with st_size, st_blocks, st_nlink, st_birthtime, etc keys or null on error</returns>
        public Dictionary<string, string> GetFileInfo(string path)
        {
            return device.Invoke(new Common.Core.Func<Dictionary<string, string>, string>(
                GetFileInfoCore), path);
        }
        /// <summary>
        /// Gets file or folder information for specified path. Symbolic links are resolved to their targets
        /// </summary>
        /// <param name="path">Path for which should be obtained file information</param>
        /// <returns>Dictionary with st_size, st_blocks, st_nlink, st_birthtime, etc keys or null on error</returns>
        private Dictionary<string, string> GetFileInfoCore(string path)
        {
            Dictionary<string, string> result = null;
            IntPtr pathRef;
            pathRef = CoreFoundationBridge.CreateCFString(path);
            IntPtr operation;
            operation = AFCOperationCreateGetFileInfo(IntPtr.Zero, pathRef, IntPtr.Zero);
            
            if (operation != IntPtr.Zero)
            {
                if (ExecuteOperation(operation))
                {
                    Dictionary<object, object> values;
                    values = CoreFoundationBridge.ToDictionary(AFCOperationGetResultObject(operation), true);
                    
                    if (values != null)
                    {
                        result = new Dictionary<string, string>();
                        foreach (KeyValuePair<object, object> pair in values)
                        {
                            string key = pair.Key as string;
                            string value = pair.Value as string;
                            if (key != null && value != null)
                            {
                                result[key] = value;
                            }
                        }

                        string fileType;
                        if (result.TryGetValue("st_ifmt", out fileType))
                        {
                            if (fileType == "S_IFLNK")
                            {
                                string linkTarget;
                                // A link entry that has no LinkTarget key, or that is more than
                                // MaxLinkDepth links down a chain, is returned as-is, with
                                // st_ifmt still S_IFLNK.
                                if (linkDepth < MaxLinkDepth && result.TryGetValue("LinkTarget", out linkTarget))
                                {
                                    // A symbolic link is replaced by the information for its
                                    // target, and the call recurses, so a chain of links is
                                    // followed to its end. If the target cannot be read, the
                                    // result is null even though the link itself exists.
                                    linkDepth++;
                                    try
                                    {
                                        result = GetFileInfoCore(linkTarget);
                                    }
                                    finally
                                    {
                                        linkDepth--;
                                    }
                                    if (result != null)
                                    {
                                        // In a chain of links, the innermost call sets RealPath
                                        // first. Outer calls do not overwrite it, so RealPath
                                        // holds the target of the last link in the chain.
                                        if (!result.ContainsKey("RealPath"))
                                        {
                                            result.Add("RealPath", linkTarget);
                                        }
                                    }
                                }
                            }
                        }

                        
                    }
                }
                CoreFoundationBridge.Release(operation);
                CoreFoundationBridge.Release(pathRef);
            }
            return result;
        }
        /// <summary>
        /// Checks if file information denotes directory/folder
        /// </summary>
        /// <param name="fileInfo">File info dictionary</param>
        /// <returns>True if file information is refferenced to a directory</returns>
        public static bool IsDirectory(Dictionary<string, string> fileInfo)
        {
            // A null dictionary, meaning the path was missing or unreadable, counts as neither a
            // folder nor a regular file. The type is matched by exact string.
            if (fileInfo != null)
            {
                String fileType;
                if (fileInfo.TryGetValue("st_ifmt", out fileType))
                {
                    if (fileType == "S_IFDIR")
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Checks if file information denotes regular file
        /// </summary>
        /// <param name="fileInfo">File info dictionary</param>
        /// <returns>True if file information is refferenced to a regular file</returns>
        public static bool IsRegularFile(Dictionary<string, string> fileInfo)
        {
            if (fileInfo != null)
            {
                String fileType;
                if (fileInfo.TryGetValue("st_ifmt", out fileType))
                {
                    if (fileType == "S_IFREG")
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Gets file length (size) by file information dictionary
        /// </summary>
        /// <param name="fileInfo">File info dictionary or null if file does not exist or cannot be accessed</param>
        /// <returns>File size (in bytes)</returns>
        public static ulong GetFileSize(Dictionary<string, string> fileInfo)
        {
            // Only regular files report a size. Folders, unresolved links and a null dictionary
            // all give 0, and so does a missing or unparseable st_size. Because GetFileInfo
            // resolves links, a link to a file reports the target's size.
            if (IsRegularFile(fileInfo))
            {
                string sizeText;
                if (fileInfo.TryGetValue("st_size", out sizeText))
                {
                    ulong size;
                    if (UInt64.TryParse(sizeText, out size))
                    {
                        return size;
                    }
                }
                return 0LU;
            }
            else if (IsDirectory(fileInfo))
            {//folder length = 0
                return 0LU;
            }
            else
            {
                return 0LU;
            }
        }
        /// <summary>
        /// Gets file last modification date and time (or creation date when modification date is not available) in iPhone
        /// </summary>
        /// <param name="fileInfo">File info dictionary or null if file does not exist or cannot be accessed</param>
        /// <returns>File modification date or null if file does not exist</returns>
        public static DateTime? GetModifiedTime(Dictionary<string, string> fileInfo)
        {
            if (fileInfo == null)
            {
                return null;
            }
            // The epoch has DateTimeKind.Unspecified, and so does the returned value, even though
            // the value it holds is UTC.
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            string modifiedText;
            ulong modified;
            if (fileInfo.TryGetValue("st_mtime", out modifiedText))
            {
                if (UInt64.TryParse(modifiedText, out modified))
                {
                    // st_mtime is in nanoseconds since the Unix epoch, so it is divided by 1e9 to
                    // get seconds. For example, 86,400,000,000,000 becomes 86,400 seconds, one day
                    // after the epoch. Dividing as a double drops precision below roughly a
                    // microsecond for current times.
                    return new DateTime?(epoch.AddSeconds(modified / (double)1e9));
                }
            }
            // Reached only when st_mtime is missing or does not parse. The birth time uses the
            // same nanosecond scale.
            string birthText;
            if (fileInfo.TryGetValue("st_birthtime", out birthText))
            {
                ulong birth;
                if (UInt64.TryParse(birthText, out birth))
                {
                    return new DateTime?(epoch.AddSeconds(birth / (double)1e9));
                }
            }
            return null;
        }
        /// <summary>
        /// Creates a directory at specified path
        /// </summary>
        /// <param name="path">Path of the directory to create</param>
        /// <returns>True if directory was created</returns>
        public bool CreateDirectory(string path)
        {
            return device.Invoke(new Common.Core.Func<bool, string>(
                CreateDirectoryCore), path);
        }
        /// <summary>
        /// Creates a directory at specified path
        /// </summary>
        /// <param name="path">Path of the directory to create</param>
        /// <returns>True if directory was created</returns>
        private bool CreateDirectoryCore(string path)
        {
            bool result = false;
            IntPtr pathRef;
            pathRef = CoreFoundationBridge.CreateCFString(path);
            IntPtr operation;
            operation = AFCOperationCreateMakeDirectory(IntPtr.Zero, pathRef, IntPtr.Zero);
            
            if (operation != IntPtr.Zero)
            {
                result = ExecuteOperation(operation);
                CoreFoundationBridge.Release(operation);
                CoreFoundationBridge.Release(pathRef);
            }
            return result;
        }
        /// <summary>
        /// Deletes file or empty folder at specified path
        /// </summary>
        /// <param name="path">Path to delete</param>
        /// <returns>True if file or folder was deleted</returns>
        public bool DeletePath(string path)
        {
            return device.Invoke(new Common.Core.Func<bool, string>(
                DeletePathCore), path);
        }
        /// <summary>
        /// Deletes file or empty folder at specified path
        /// </summary>
        /// <param name="path">Path to delete</param>
        /// <returns>True if file or folder was deleted</returns>
        private bool DeletePathCore(string path)
        {
            bool result = false;
            IntPtr pathRef;
            pathRef = CoreFoundationBridge.CreateCFString(path);
            IntPtr operation;
            operation = AFCOperationCreateRemovePath(IntPtr.Zero, pathRef, IntPtr.Zero);
            
            if (operation != IntPtr.Zero)
            {
                result = ExecuteOperation(operation);
                CoreFoundationBridge.Release(operation);
                CoreFoundationBridge.Release(pathRef);
            }
            return result;
        }
        /// <summary>
        /// Deletes folder at specified (remote) path, including all subdirectories and files
        /// </summary>
        /// <param name="path">Remote path which should be deleted</param>
        /// <returns>True if folder was successfully deleted</returns>
        public bool DeleteDirectory(string path)
        {
            return device.Invoke(new Common.Core.Func<bool, string>(
                DeleteDirectoryCore), path);
        }
        /// <summary>
        /// Deletes folder at specified (remote) path, including all subdirectories and files
        /// </summary>
        /// <param name="path">Remote path which should be deleted</param>
        /// <returns>True if folder was successfully deleted</returns>
        private bool DeleteDirectoryCore(string path)
        {
            bool result = true;
            List<string> children;
            children = ListDirectoryCore(path);
            
            if (children != null)
            {
                int index = 0;
                // The non-short-circuit "&" gives the same result as "&&" here. The loop stops at
                // the first child that fails to delete, and the remaining children are left in
                // place.
                while (index < children.Count & result)
                {
                    string childPath;
                    // Child paths are built by joining with "/". The parent path is used exactly
                    // as the caller passed it.
                    childPath = path + "/" + children[index];
                    
                    Dictionary<string, string> childInfo;
                    childInfo = GetFileInfoCore(childPath);
                    
                    // Children are removed before their folder, because removal works only on
                    // files and empty folders. A link to a folder (its info has RealPath) is
                    // removed itself, and what it points at is left alone.
                    if (IsDirectory(childInfo) && !childInfo.ContainsKey("RealPath"))
                    {
                        result &= DeleteDirectoryCore(childPath);
                    }
                    else if (IsRegularFile(childInfo) || IsDirectory(childInfo))
                    {
                        result &= DeletePathCore(childPath);
                    }
                    index++;
                }
            }
            else
            {
                // A path that cannot be listed counts as failure, and the path itself is not
                // removed.
                result = false;
            }
            // The folder itself is removed only after every child was deleted.
            if (result)
            {
                result &= DeletePathCore(path);
            }
            return result;
        }
        /// <summary>
        /// Renames or moves file or folder to new path
        /// </summary>
        /// <param name="sourcePath">Path of item which should be renamed (source path)</param>
        /// <param name="destinationPath">Destination path (new name) of file or folder which should be renamed</param>
        /// <returns>True if file or folder was successfully renamed</returns>
        public bool RenamePath(string sourcePath, string destinationPath)
        {
            return device.Invoke(new Common.Core.Func<bool, string, string>(
                RenamePathCore), sourcePath, destinationPath);
        }
        /// <summary>
        /// Renames or moves file or folder to new path
        /// </summary>
        /// <param name="sourcePath">Path of item which should be renamed (source path)</param>
        /// <param name="destinationPath">Destination path (new name) of file or folder which should be renamed</param>
        /// <returns>True if file or folder was successfully renamed</returns>
        private bool RenamePathCore(string sourcePath, string destinationPath)
        {
            bool result = false;
            IntPtr sourceRef;
            sourceRef = CoreFoundationBridge.CreateCFString(sourcePath);
            IntPtr destinationRef;
            destinationRef = CoreFoundationBridge.CreateCFString(destinationPath);
            IntPtr operation;
            operation = AFCOperationCreateRenamePath(IntPtr.Zero, sourceRef, destinationRef, IntPtr.Zero);
            
            if (operation != IntPtr.Zero)
            {
                result = ExecuteOperation(operation);
                CoreFoundationBridge.Release(operation);
                CoreFoundationBridge.Release(sourceRef);
                CoreFoundationBridge.Release(destinationRef);
            }
            return result;
        }
        /// <summary>
        /// Sets last modified date time (content modified date) for file or folder located at specified path
        /// </summary>
        /// <param name="path">Path to file or folder for which modified date should be changed</param>
        /// <param name="modifiedTime">New modified date and time (content modified date)</param>
        /// <returns>True if change has been applied</returns>
        public bool SetModificationTime(string path, DateTime modifiedTime)
        {
            return device.Invoke(new Common.Core.Func<bool, string, DateTime>(
                SetModificationTimeCore), path, modifiedTime);
        }
        /// <summary>
        /// Sets last modified date time (content modified date) for file or folder located at specified path
        /// </summary>
        /// <param name="path">Path to file or folder for which modified date should be changed</param>
        /// <param name="modifiedTime">New modified date and time (content modified date)</param>
        /// <returns>True if change has been applied</returns>
        private bool SetModificationTimeCore(string path, DateTime modifiedTime)
        {
            bool result = false;
            IntPtr pathRef;
            pathRef = CoreFoundationBridge.CreateCFString(path);
            // The inverse of the conversion in GetModifiedTime. One second after the epoch gives
            // 1,000,000,000. The subtraction ignores DateTimeKind, so a local time is sent as
            // though it were UTC. The value is expected to be at or after the epoch.
            ulong nanoseconds = (ulong)((modifiedTime - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds * 1e9);
            IntPtr operation;
            operation = AFCOperationCreateSetModTime(IntPtr.Zero, pathRef, nanoseconds, IntPtr.Zero);
            
            if (operation != IntPtr.Zero)
            {
                result = ExecuteOperation(operation);
                CoreFoundationBridge.Release(operation);
                CoreFoundationBridge.Release(pathRef);
            }
            return result;
        }
        #endregion
       
        #region File system access
        
        /// <summary>
        /// Opens file at specified path on the device and returns file object to read from (or write to) it. Note: reading/writing may fail at any time, client has to check IO exceptions.
        /// </summary>
        /// <param name="path">Remote path to the file which should be open</param>
        /// <param name="access">Access rights (FileAccess.Read or FileAccess.Write) how to access opened remote file</param>
        /// <param name="share">Target file share (recommended to use FileShare.Read for read-only access, FileShare.None for write)</param>
        /// <param name="mode">File creation/open mode</param>
        /// <returns>'AfcFile' object which can be used to access remote file (read or write) or null reference on errror</returns>
        public AfcFile OpenFile(string path, FileAccess access, FileShare share, FileMode mode)
        {
            return device.Invoke(new Common.Core.Func<AfcFile,string,FileAccess,FileShare,FileMode,Common.Core.Func<AfcFile,HouseArrestClient,string,IntPtr,bool,bool,FileShare>>(
                OpenFileCore), path, access, share, mode, null);
        }
        /// <summary>
        /// Opens file at specified path on the device and returns file object to read from (or write to) it. Note: reading/writing may fail at any time, client has to check IO exceptions.
        /// </summary>
        /// <param name="path">Remote path to the file which should be open</param>
        /// <param name="access">Access rights (FileAccess.Read or FileAccess.Write) how to access opened remote file</param>
        /// <param name="share">Target file share (recommended to use FileShare.Read for read-only access, FileShare.None for write)</param>
        /// <param name="mode">File creation/open mode</param>
        /// <param name="keepOpen">Option passed to the created file stream</param>
        /// <returns>'AfcFile' object which can be used to access remote file (read or write) or null reference on errror</returns>
        public AfcFile OpenFileWithOptions(string path, FileAccess access, FileShare share, FileMode mode, bool keepOpen)
        {
            // Each call builds its own factory, so concurrent opens with different keepOpen values
            // do not share state.
            Common.Core.Func<AfcFile, HouseArrestClient, string, IntPtr, bool, bool, FileShare> streamFactory = new Common.Core.Func<AfcFile, HouseArrestClient, string, IntPtr, bool, bool, FileShare>(
                new FileStreamFactory() { keepOpen = keepOpen }.CreateFileStream);
            return device.Invoke(new Common.Core.Func<AfcFile,string,FileAccess,FileShare,FileMode,Common.Core.Func<AfcFile,HouseArrestClient,string,IntPtr,bool,bool,FileShare>>(
                OpenFileCore), path, access, share, mode, streamFactory);
        }
        /// <summary>
        /// Opens file at specified path on the device and registers it in the list of open files.
        /// </summary>
        /// <param name="path">Remote path to the file which should be open</param>
        /// <param name="access">Access rights (FileAccess.Read or FileAccess.Write) how to access opened remote file</param>
        /// <param name="share">Target file share (recommended to use FileShare.Read for read-only access, FileShare.None for write)</param>
        /// <param name="mode">File creation/open mode</param>
        /// <param name="streamFactory">Optional factory which creates the file stream object, or null</param>
        /// <returns>'AfcFile' object which can be used to access remote file (read or write) or null reference on errror</returns>
        private AfcFile OpenFileCore(string path, FileAccess access, FileShare share, FileMode mode, Common.Core.Func<AfcFile,HouseArrestClient,string,IntPtr,bool,bool,FileShare> streamFactory)
        {
            AfcFile file;
            try
            {
                file = AfcFile.Open(this, path, access, share, mode, streamFactory);

                if (file != null)
                {
                    List<AfcFile> files = null;
                    // Several handles may be open on one path at once. Each is registered so that
                    // CloseFiles and Close can reach it.
                    if (this.openFiles.TryGetValue(path, out files))
                    {
                        files.Add(file);
                    }
                    else
                    {
                        files = new System.Collections.Generic.List<AfcFile>();
                        files.Add(file);
                        this.openFiles.Add(path, files);
                    }
                }
            }
            catch (System.Exception)
            {
                // Any exception from AfcFile.Open is swallowed, and the caller sees null, the same
                // as for an ordinary open failure.
                file = null;
            }
            return file;
        }
       
        /// <summary>
        /// Downloads remote file on the device to the specified stream (destination Stream for file content). This function may block application for a long time
        /// </summary>
        /// <param name="path">Source path to the file which should be downloaded (copied)</param>
        /// <param name="output">Destination stream for file content which should be downloaded from device, for example MemoryStream or FileStream</param>
        /// <param name="chunkSize">Reading chunk size (buffer size)</param>
        /// <param name="resetPosition">True if output stream position should be reset to 0 before writing</param>
        /// <param name="cancelation">Custom (optional) cancelation object</param>
        /// <returns>True if file was sucessfully downloaded</returns>
        public bool DownloadFile(string path, Stream output, int chunkSize = 4096, bool resetPosition = false, CancelationObject cancelation = null)
        {
            return device.Invoke(new Common.Core.Func<bool,string,Stream,int,bool,CancelationObject>(
                DownloadFileCore), path, output, chunkSize, resetPosition, cancelation);
        }
        /// <summary>
        /// Downloads remote file on the device to the specified stream (destination Stream for file content). This function may block application for a long time
        /// </summary>
        /// <param name="path">Source path to the file which should be downloaded (copied)</param>
        /// <param name="output">Destination stream for file content which should be downloaded from device, for example MemoryStream or FileStream</param>
        /// <param name="chunkSize">Reading chunk size (buffer size)</param>
        /// <param name="resetPosition">True if output stream position should be reset to 0 before writing</param>
        /// <param name="cancelation">Custom (optional) cancelation object</param>
        /// <returns>True if file was sucessfully downloaded</returns>
        private bool DownloadFileCore(string path, Stream output, int chunkSize, bool resetPosition, CancelationObject cancelation = null)
        {
            bool result;
            try
            {
                // The read handle is opened with FileShare.None and FileMode.Open. A file that
                // does not exist gives null, and the method returns false.
                AfcFile file = OpenFileCore(path, FileAccess.Read, FileShare.None, FileMode.Open, null);
                if (file != null)
                {
                    result = DownloadFileFromHandleCore(file, output, chunkSize, resetPosition, cancelation);
                    // The file is closed and removed from the open-file table whatever the
                    // download result was.
                    CloseFileCore(file);
                }
                else
                {
                    result = false;
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Downloads remote file on the device to the specified stream (destination Stream for file content). This function may block application for a long time
        /// </summary>
        /// <param name="file">Opened remote file which should be read</param>
        /// <param name="output">Destination stream for file content which should be downloaded from device, for example MemoryStream or FileStream</param>
        /// <param name="chunkSize">Reading chunk size (buffer size)</param>
        /// <param name="resetPosition">True if output stream position should be reset to 0 before writing</param>
        /// <param name="cancelation">Custom (optional) cancelation object</param>
        /// <returns>True if file was sucessfully downloaded</returns>
        public bool DownloadFileFromHandle(AfcFile file, Stream output, int chunkSize = 4096, bool resetPosition = false, CancelationObject cancelation = null)
        {
            return device.Invoke(new Common.Core.Func<bool, AfcFile, Stream, int, bool, CancelationObject>(
                DownloadFileFromHandleCore), file, output, chunkSize, resetPosition, cancelation);
        }
        /// <summary>
        /// Downloads remote file on the device to the specified stream (destination Stream for file content). This function may block application for a long time
        /// </summary>
        /// <param name="file">Opened remote file which should be read</param>
        /// <param name="output">Destination stream for file content which should be downloaded from device, for example MemoryStream or FileStream</param>
        /// <param name="chunkSize">Reading chunk size (buffer size)</param>
        /// <param name="resetPosition">True if output stream position should be reset to 0 before writing</param>
        /// <param name="cancelation">Custom (optional) cancelation object</param>
        /// <returns>True if file was sucessfully downloaded</returns>
        private bool DownloadFileFromHandleCore(AfcFile file, Stream output, int chunkSize, bool resetPosition, CancelationObject cancelation)
        {
            // A missing cancellation object is replaced by a private one, so the loop can test
            // IsCancelationRequested without null checks. No caller can cancel that instance.
            if (cancelation == null)
                cancelation = new CancelationObject();
            bool result;
            try
            {
                if (file != null)
                {
                    long length;
                    // The length is read once, before the loop. Data appended to the remote file
                    // during the download is not fetched, and the loop stops at this length.
                    length = file.GetLength();

                    if (resetPosition)
                    {
                        if (output.CanSeek)
                        {
                            // Only the position is reset; the length of the output stream is left
                            // as it was. If the stream already held more bytes than the file, the
                            // bytes past the downloaded end keep their old values. A stream that
                            // cannot seek is written from its current position.
                            output.Position = 0;
                        }
                    }
                    
                    bool proceed;
                    proceed = !cancelation.IsCancelationRequested;
                    
                    long offset = 0L;
                    
                    // Sizes the first request as the smaller of one chunk and the whole file. With
                    // a 10,000-byte file and chunkSize 4096, the requests are 4096, 4096 and 1808,
                    // after which toRead becomes 0 and the loop ends.
                    int toRead = (length - offset) > chunkSize ? chunkSize : (int)(length - offset);
                    
                    // A zero-length file, or a chunkSize of 0, gives toRead 0, so the loop never
                    // runs. The method then returns true with nothing written, unless cancellation
                    // was already requested.
                    while ((toRead > 0) & proceed)
                    {
                        byte[] data;
                        if (file.Read(offset, (uint)toRead, out data))
                        {
                            output.Write(data, 0, data.Length);
                            
                            // The offset advances by the bytes actually returned, not by the
                            // amount requested. After a short read, the next request starts where
                            // the data stopped and asks for the remainder.
                            offset += data.Length;
                            
                            // Recomputes the next request from the bytes still missing. Using ">="
                            // here and ">" above gives the same size, because the two only differ
                            // when exactly one chunk remains.
                            toRead = (length - offset) >= chunkSize ? chunkSize : (int)(length - offset);
                            
                            proceed = !cancelation.IsCancelationRequested;

                            // Raised after the next cancellation check, so the last chunk read
                            // before a cancellation is still reported. Here transferred is the
                            // running offset and total is the length sampled at the start.
                            OnTransferProgress(file.Path, (uint)data.Length, offset, length);
                        }
                        else
                        {
                            proceed = false;
                        }
                    }
                    // Returns true only when the loop stopped because every byte up to the sampled
                    // length was read. A cancellation or a failed read leaves proceed false.
                    // Output already written stays in the stream in both cases.
                    result = proceed;
                }
                else
                {
                    result = false;
                }
            }
            catch
            {
                result = false;
            }
            // Runs after the try/catch, so the cancellation object is marked finished on every
            // path: success, failure, cancellation, a thrown exception or a null file.
            cancelation.SetFinished();
            return result;
        }
        /// <summary>
        /// Downloads remote file on the device to the specified stream (destination Stream for file content). This function may block application for a long time
        /// </summary>
        /// <param name="path">Source path (iOS device) to the file which should be downloaded (copied)</param>
        /// <param name="output">Destination stream for file content which should be downloaded from device, for example MemoryStream or FileStream</param>
        /// <param name="chunkSize">Reading chunk size (buffer size)</param>
        /// <param name="resetPosition">True if output stream position should be reset to 0 before writing</param>
        /// <param name="cancelation">Custom (optional) cancelation object</param>
        /// <returns>True if file was sucessfully downloaded</returns>
        public bool ReadToStream(string path, Stream output, int chunkSize = 4096, bool resetPosition = false, CancelationObject cancelation = null)
        {
            bool result;
            try
            {
                // Opens and closes through the public wrappers, so each call goes through
                // device.Invoke separately, while the copy loop runs on the caller's thread.
                AfcFile file = OpenFile(path, FileAccess.Read, FileShare.None, FileMode.Open);
                if (file != null)
                {
                    result = ReadToStreamFromHandle(file, output, chunkSize, resetPosition, cancelation);
                    CloseFile(file);
                }
                else
                {
                    result = false;
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Downloads remote file on the device to the specified stream (destination Stream for file content). This function may block application for a long time
        /// </summary>
        /// <param name="file">Opened remote file which should be read</param>
        /// <param name="output">Destination stream for file content which should be downloaded from device, for example MemoryStream or FileStream</param>
        /// <param name="chunkSize">Reading chunk size (buffer size)</param>
        /// <param name="resetPosition">True if output stream position should be reset to 0 before writing</param>
        /// <param name="cancelation">Custom (optional) cancelation object</param>
        /// <returns>True if file was sucessfully downloaded</returns>
        public bool ReadToStreamFromHandle(AfcFile file, Stream output, int chunkSize = 4096, bool resetPosition = false, CancelationObject cancelation = null)
        {
            
            // Calls the copy loop directly, without device.Invoke; its reads go through the
            // AfcFile handle.
            return DownloadFileFromHandleCore(file, output, chunkSize, resetPosition, cancelation);
            
            
        }

        /// <summary>
        /// Uploads stream content as a file at specified remote path located at the device (writes content of device). This function is blocking and may run for a long time. Target file will be created or overwritten.
        /// </summary>
        /// <param name="path">Target remote path to file where stream content should be uploaded at the iPhone</param>
        /// <param name="input">Source stream for file content, for example MemoryStream or FileStream</param>
        /// <param name="chunkSize">Writing chunk size (buffer size)</param>
        /// <param name="resetPosition">True if input stream position should be reset to 0 before reading</param>
        /// <param name="cancelation">Custom (optional) cancelation object</param>
        /// <returns>True if file was sucessfully uploaded</returns>
        public bool UploadFile(string path, Stream input, int chunkSize = 4096, bool resetPosition = true, CancelationObject cancelation = null)
        {
            return device.Invoke(new Common.Core.Func<bool, string, Stream, int, bool, CancelationObject>(
                UploadFileCore), path, input, chunkSize, resetPosition, cancelation);
        }
        /// <summary>
        /// Uploads stream content as a file at specified remote path located at the device (writes content of device). This function is blocking and may run for a long time. Target file will be created or overwritten.
        /// </summary>
        /// <param name="path">Target remote path to file where stream content should be uploaded at the iPhone</param>
        /// <param name="input">Source stream for file content, for example MemoryStream or FileStream</param>
        /// <param name="chunkSize">Writing chunk size (buffer size)</param>
        /// <param name="resetPosition">True if input stream position should be reset to 0 before reading</param>
        /// <param name="cancelation">Custom (optional) cancelation object</param>
        /// <returns>True if file was sucessfully uploaded</returns>
        private bool UploadFileCore(string path, Stream input, int chunkSize, bool resetPosition, CancelationObject cancelation = null)
        {
            bool result;
            try
            {
                // FileMode.Create creates the remote file or truncates an existing one before
                // writing starts. After a cancellation or a failed write, the file is still closed
                // and keeps whatever was written up to that point.
                AfcFile file = OpenFileCore(path, FileAccess.Write, FileShare.None, FileMode.Create, null);

                if (file != null)
                {
                    result = UploadFileFromHandleCore(file, input, chunkSize, resetPosition, cancelation);
                    // The file is closed and unregistered whatever the upload result was.
                    CloseFileCore(file);
                }
                else
                {
                    result = false;
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Uploads stream content to an opened remote file located at the device (writes content of device). This function is blocking and may run for a long time.
        /// </summary>
        /// <param name="file">Opened remote file for writing data</param>
        /// <param name="input">Source stream for file content, for example MemoryStream or FileStream</param>
        /// <param name="chunkSize">Writing chunk size (buffer size)</param>
        /// <param name="resetPosition">True if input stream position should be reset to 0 before reading</param>
        /// <param name="cancelation">Custom (optional) cancelation object</param>
        /// <returns>True if file was sucessfully uploaded</returns>
        public bool UploadFileFromHandle(AfcFile file, Stream input, int chunkSize = 4096, bool resetPosition = true, CancelationObject cancelation = null)
        {
            return device.Invoke(new Common.Core.Func<bool, AfcFile, Stream, int, bool, CancelationObject>(
                UploadFileFromHandleCore), file, input, chunkSize, resetPosition, cancelation);
        }
        /// <summary>
        /// Uploads stream content to an opened remote file located at the device (writes content of device). This function is blocking and may run for a long time.
        /// </summary>
        /// <param name="file">Opened remote file for writing data</param>
        /// <param name="input">Source stream for file content, for example MemoryStream or FileStream</param>
        /// <param name="chunkSize">Writing chunk size (buffer size)</param>
        /// <param name="resetPosition">True if input stream position should be reset to 0 before reading</param>
        /// <param name="cancelation">Custom (optional) cancelation object</param>
        /// <returns>True if file was sucessfully uploaded</returns>
        private bool UploadFileFromHandleCore(AfcFile file, Stream input, int chunkSize, bool resetPosition, CancelationObject cancelation)
        {
            // As in the download loop, a missing cancellation object is replaced by a private one
            // that nobody can cancel.
            if (cancelation == null)
                cancelation = new CancelationObject();
            bool result;
            try
            {
                if (file != null)
                {
                    if (resetPosition)
                    {

                        // A non-seekable input is read from its current position, even when
                        // resetPosition is true.
                        if (input.CanSeek)
                        {
                            input.Position = 0;
                        }
                    }
                    bool proceed;
                    proceed = !cancelation.IsCancelationRequested;
                                        
                    // The buffer is exactly chunkSize bytes. A negative chunkSize throws here and
                    // the method returns false. A chunkSize of 0 makes input.Read return 0 at
                    // once, so the method returns true and nothing is written.
                    byte[] buffer = new byte[chunkSize];

                    long offset = 0L;

                    int read;
                    // Cancellation is checked before the next Read. A canceled upload therefore
                    // does not consume another chunk from the input stream.
                    while (proceed && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Each chunk is written at the running offset, so chunks land back to back
                        // even if Read returns fewer bytes than the buffer holds.
                        if (file.Write(buffer, offset, (uint)read))
                        {
                            offset += read;

                            proceed = !cancelation.IsCancelationRequested;
                        }
                        else
                        {
							proceed = false;
                        }
                    }
                    // True only when the input was read to its end and every write succeeded. A
                    // cancellation or a failed write gives false.
                    result = proceed;

                }
                else
                {
                    result = false;
                }

            }
            catch
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Uploads stream content as a file at specified remote path located at the device (writes content of device). This function is blocking and may run for a long time. Target file will be created or overwritten.
        /// </summary>
        /// <param name="path">Target remote path to file where stream content should be uploaded</param>
        /// <param name="input">Source stream for file content, for example MemoryStream or FileStream</param>
        /// <param name="chunkSize">Writing chunk size (buffer size)</param>
        /// <param name="resetPosition">True if input stream position should be reset to 0 before reading</param>
        /// <param name="cancelation">Custom (optional) cancelation object</param>
        /// <returns>True if file was sucessfully uploaded</returns>
        public bool UploadStream(string path, Stream input, int chunkSize = 4096, bool resetPosition = true, CancelationObject cancelation = null)
        {
            bool result;
            try
            {
                AfcFile file = OpenFile(path, FileAccess.Write, FileShare.None, FileMode.Create);

                if (file != null)
                {
                    result = UploadStreamFromHandle(file, input, chunkSize, resetPosition, cancelation);
                    CloseFile(file);
                }
                else
                {
                    result = false;
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Uploads stream content to an opened remote file located at the device (writes content of device). This function is blocking and may run for a long time.
        /// </summary>
        /// <param name="file">Opened remote file for writing data ('create' or 'open' for write)</param>
        /// <param name="input">Source stream for file content, for example MemoryStream or FileStream</param>
        /// <param name="chunkSize">Writing chunk size (buffer size)</param>
        /// <param name="resetPosition">True if input stream position should be reset to 0 before reading</param>
        /// <param name="cancelation">Custom (optional) cancelation object</param>
        /// <returns>True if file was sucessfully uploaded</returns>
        public bool UploadStreamFromHandle(AfcFile file, Stream input, int chunkSize = 4096, bool resetPosition = true, CancelationObject cancelation = null)
        {
            // Like ReadToStreamFromHandle, this bypasses device.Invoke and runs the copy loop on
            // the caller's thread.
            return UploadFileFromHandleCore(file, input, chunkSize, resetPosition, cancelation);
        }
        #endregion
       
        #region SECURE/INTERNAL methods
        /// <summary>
        /// [SECURE/INTERNAL] Gets array of open files by remote file path.
        /// </summary>
        /// <param name="path">Remote file path for which all open files should be returned</param>
        /// <returns>Array of opened file objects</returns>
        public AfcFile[] GetOpenFiles(string path)
        {
            return device.Invoke(new Common.Core.Func<AfcFile[],string>(
                GetOpenFilesCore), path);
        }
        /// <summary>
        /// [SECURE/INTERNAL] Gets array of open files by remote file path.
        /// </summary>
        /// <param name="path">Remote file path for which all open files should be returned</param>
        /// <returns>Array of opened file objects</returns>
        private AfcFile[] GetOpenFilesCore(string path)
        {
            List<AfcFile> files;
            // Never returns null. An unknown path gives an empty array, and the array is a copy
            // that the caller may keep.
            if (!this.openFiles.TryGetValue(path, out files) || files == null)
            {
                files = new List<AfcFile>();
            }
            return files.ToArray();
        }
        /// <summary>
        /// [SECURE/INTERNAL] Closes the specified file and removes it from the list of open files
        /// </summary>
        /// <param name="file">File which should be closed</param>
        public void CloseFile(AfcFile file)
        {
            // Closes the handle and unregisters it. A file that was not opened through this client
            // only gets closed.
            device.Invoke(new Action<AfcFile>(
                CloseFileCore), file);
        }
        /// <summary>
        /// [SECURE/INTERNAL] Closes the specified file and removes it from the list of open files
        /// </summary>
        /// <param name="file">File which should be closed</param>
        private void CloseFileCore(AfcFile file)
        {
            // The path is read before Close so the registry entry can still be found afterwards.
            string path = file.Path;
            file.Close();
            List<AfcFile> files;
            if (this.openFiles.TryGetValue(path, out files))
            {
                if (files != null)
                {
                    bool removed;
                    removed = files.Remove(file);
                    
                    // An empty list is removed along with its key, so the table never holds paths
                    // without open files.
                    if (files.Count == 0)
                    {
                        bool pathRemoved;
                        pathRemoved = this.openFiles.Remove(path);
                    }
                }
            }
        }
        /// <summary>
        /// [SECURE/INTERNAL] Force closes all open files for specified remote path
        /// </summary>
        /// <param name="path">Remote file path for which all open files should be closed</param>
        public void CloseFiles(string path)
        {
            device.Invoke(new Action<string>(
                CloseFilesCore), path);
        }
        /// <summary>
        /// [SECURE/INTERNAL] Force closes all open files for specified remote path
        /// </summary>
        /// <param name="path">Remote file path for which all open files should be closed</param>
        private void CloseFilesCore(string path)
        {
            // Iterates over a copied array, so changes made to the stored list while files close
            // do not break the loop.
            foreach (var file in this.GetOpenFilesCore(path))
            {
                file.Close();
            }
            bool removed;
            // The path is dropped even if no files were registered under it; Remove then simply
            // returns false.
            removed = this.openFiles.Remove(path);
        }
        /// <summary>
        /// [SECURE/INTERNAL] Processes specified AFC operation and checks its result status
        /// </summary>
        /// <param name="operation">AFC operation to process</param>
        /// <returns>True if operation was processed successfully</returns>
        internal bool ExecuteOperation(IntPtr operation)
        {
            return device.Invoke(new Common.Core.Func<bool,IntPtr>(
                ExecuteOperationCore), operation);
        }
        /// <summary>
        /// [SECURE/INTERNAL] Processes specified AFC operation and checks its result status
        /// </summary>
        /// <param name="operation">AFC operation to process</param>
        /// <returns>True if operation was processed successfully</returns>
        private bool ExecuteOperationCore(IntPtr operation)
        {
            try
            {
                bool succeeded;
                // A zero timeout asks for the default timeout. Success needs both the transport
                // call and the operation's own status to return 0.
                if (AFCConnectionProcessOperation(afcConnection, operation, 0.0) == 0)
                {
                    succeeded = AFCOperationGetResultStatus(operation) == 0;
                }
                else
                {
                    succeeded = false;
                }
                return succeeded;
            }
            catch
            {
                // Exceptions from the native calls, such as a missing MobileDevice.dll, count as a
                // failed operation.
                return false;
            }
        }
        /// <summary>
        /// [SECURE/INTERNAL] Gets operation result object
        /// </summary>
        /// <param name="operation">AFC operation</param>
        /// <returns>AFC operation result object</returns>
        internal IntPtr GetOperationResultObject(IntPtr operation)
        {
            return device.Invoke(new Common.Core.Func<IntPtr,IntPtr>(
                GetOperationResultObjectCore), operation);
        }
        /// <summary>
        /// [SECURE/INTERNAL] Gets operation result object
        /// </summary>
        /// <param name="operation">AFC operation</param>
        /// <returns>AFC operation result object</returns>
        private IntPtr GetOperationResultObjectCore(IntPtr operation)
        {
            return AFCOperationGetResultObject(operation);
        }
        #endregion
       
        #region Progress events
        /// <summary>
        /// [Event] Fires when a chunk of data from remote file is received
        /// </summary>
        public event Common.Core.Action<string, uint, float, float> TransferProgress;

        private void OnTransferProgress(string path, uint chunkLength, long transferred, long total)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot turn the call into a null dereference.
            Common.Core.Action<string, uint, float, float> progressEvent = this.TransferProgress;
            if (progressEvent != null)
            {
                // The long byte counts are narrowed to float for the event. Above 16,777,216
                // (2^24) bytes, neighbouring values can collapse: 16,777,217 is reported as
                // 16,777,216.
                progressEvent(path, chunkLength, transferred, total);
            }
        }
        #endregion

        private static HouseArrestClient OpenForBundle(AppleDevice device, string bundleId)
        {

            if (AppleDevice.AreEqual(device, null) || String.IsNullOrEmpty(bundleId))
                return null;
            var version = new Version(device.ProductVersion);
            if (version < new Version(8, 0, 0))
            {
                return OpenLegacyHouseArrest(device, bundleId);
            }
            else if (version < new Version(13, 0, 0))
            {
                return OpenHouseArrestService(device, bundleId);
            }
            else
            {
                return null;
            }
        }
        
        private static HouseArrestClient OpenLegacyHouseArrest(AppleDevice device, string bundleId)
        {
            IntPtr connection;
            // The legacy call yields the AFC connection directly, with no service handle.
            if (AMDeviceCreateHouseArrestService(device.Handle, CoreFoundationBridge.CreateCFString(bundleId), IntPtr.Zero, out connection) != 0)
            {
                return null;
            }
            // IntPtr.Zero is passed as the service handle, since no separate service was started.
            return new HouseArrestClient(device, bundleId, IntPtr.Zero, connection);
        }
        
        private static HouseArrestClient OpenHouseArrestService(AppleDevice device, string bundleId)
        {
            bool vended = false;
            IntPtr serviceHandle;
            if (ServiceClient.AMDeviceStartService(device.Handle, CoreFoundationBridge.CreateCFString("com.apple.mobile.house_arrest"), out serviceHandle) != 0)
                return null;

            // The raw service handle is wrapped in a service connection. Zero or a negative value
            // means failure, and no request is sent.
            long connectionValue = AMDServiceConnectionCreate(serviceHandle, IntPtr.Zero, IntPtr.Zero);
            if (connectionValue <= 0)
                return null;
            
            IntPtr serviceConnection = new IntPtr(connectionValue);
            string request;
            // VendDocuments asks house arrest to expose the app's container for the given bundle
            // ID.
            request = PlistSerializer.Serialize(new System.Collections.Generic.Dictionary<string, string>() { { "Command", "VendDocuments" }, { "Identifier", bundleId } });
            string command = request;


            HouseArrestClient client;
            if (SendPlist(serviceConnection, command))
            {
                object response;
                response = ServiceClient.ReceivePlist(serviceConnection);
                
                if (response != null)
                {
                    try
                    {
                        System.Collections.Generic.Dictionary<string, object> values = response as System.Collections.Generic.Dictionary<string, object>;
                        if (values != null)
                        {
                            string status = String.Empty;
                            if (values.ContainsKey("Status"))
                            {
                                status = values["Status"] != null ? values["Status"].ToString() : String.Empty;
                            }
                            // Only an exact, case-sensitive "Complete" status counts as success.
                            // Any other reply, or no Status key, leaves vended false.
                            if (status == "Complete")
                            {
                                vended = true;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        vended = false;
                        Logger.CurrentLogger.Log("HouseArrestService exception:" + e.Message, Common.Core.Logging.LogMessageLevel.Error);
                    }
                }
            }
            client = null;
            
            if (!vended)
            {
                if (connectionValue > 0)
                {
                    // The connection is invalidated before it is released, and is released only
                    // when invalidation returns 0.
                    if (AMDServiceConnectionInvalidate(serviceConnection) == 0 && connectionValue > 0)
                    {
                        CoreFoundationBridge.Release(serviceConnection);
                    }
                }
            }
            else
            {
                IntPtr connection = IntPtr.Zero;
                int openResult = 0;
                try
                {
                    connection = IntPtr.Zero;
                    openResult = AFCConnectionOpen(serviceHandle, 0, out connection);
                }
                catch(Exception ex)
                {
                    Common.Core.Logging.Logger.CurrentLogger.Log("Read App Share Document AFC Close Exception, StackTrace:" + ex.StackTrace + "\r\nMessage:" + ex.Message, Common.Core.Logging.LogMessageLevel.Error);
                }

                if (openResult == 0)
                {
                    client = new HouseArrestClient(device, bundleId, serviceHandle, connection);
                }
            }
            return client;
        }
        
        private static HouseArrestClient OpenSecureHouseArrestService(AppleDevice device, string bundleId)
        {
            bool vended = false;
            IntPtr serviceHandle;
            // Same request as OpenHouseArrestService, but started through the secure start call,
            // and the secure context comes from the service handle.
            if (ServiceClient.AMDeviceSecureStartService(device.Handle, CoreFoundationBridge.CreateCFString("com.apple.mobile.house_arrest"), 0, out serviceHandle) != 0)
                return null;

            IntPtr secureContext = ServiceClient.AMDServiceConnectionGetSecureIOContext(serviceHandle);
            // Without a secure context the connection cannot be attached later, so the method
            // gives up before sending the request.
            if (secureContext == IntPtr.Zero)
            {
                Logger.CurrentLogger.Log("AMDServiceConnectionGetSecureIOContext Ref:" + secureContext.ToString(), Common.Core.Logging.LogMessageLevel.Error);
                return null;
            }
            
            string request;
            request = PlistSerializer.Serialize(new System.Collections.Generic.Dictionary<string, string>() { { "Command", "VendDocuments" }, { "Identifier", bundleId } });

            string command = request;
            
            HouseArrestClient client;
            if (SendPlist(serviceHandle, command))
            {
                object response;
                response = ServiceClient.ReceivePlist(serviceHandle);
                
                if (response != null)
                {
                    try
                    {
                        System.Collections.Generic.Dictionary<string, object> values = response as System.Collections.Generic.Dictionary<string, object>;
                        if (values != null)
                        {
                            string status = "";
                            if (values.ContainsKey("Status"))
                            {
                                status = values["Status"] != null ? values["Status"].ToString() : "";
                            }
                            if (status == "Complete")
                            {
                                vended = true;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        vended = false;
                        Logger.CurrentLogger.Log("Analyze house arrest result exception:" + e.Message, Common.Core.Logging.LogMessageLevel.Error);
                    }
                }
            }
            client = null;
            
            if (!vended)
            {
                // Only a positive handle is invalidated and released. A handle that failed to
                // start is never passed to AMDServiceConnectionInvalidate.
                if (serviceHandle.ToInt64() > 0)
                {
                    if (AMDServiceConnectionInvalidate(serviceHandle) == 0)
                    {
                        if (serviceHandle.ToInt64() > 0)
                        {
                            CoreFoundationBridge.Release(serviceHandle);
                        }
                    }
                }
            }
            else
            {
                IntPtr connection = IntPtr.Zero;
                long openResult = 0;
                try
                {
                    // The AFC connection is opened on the same handle that carried the
                    // VendDocuments request. The secure context is then attached before the client
                    // is built.
                    openResult = AFCConnectionOpen(serviceHandle, 0, out connection);
                    if (openResult == 0)
                    {
                        openResult = ServiceClient.AFCConnectionSetSecureContext(connection, secureContext);
                    }
                    if (openResult != 0)
                    {
                        if (connection != IntPtr.Zero)
                            AFCConnectionClose(connection);
                        if (AMDServiceConnectionInvalidate(serviceHandle) == 0)
                            CoreFoundationBridge.Release(serviceHandle);
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    Common.Core.Logging.Logger.CurrentLogger.Log("Read App Share Document AFC Close Exception, StackTrace:" + ex.StackTrace + "\r\nMessage:" + ex.Message, Common.Core.Logging.LogMessageLevel.Error);
                }

                if (openResult == 0)
                {
                    client = new HouseArrestClient(device, bundleId, serviceHandle, connection);
                }
            }
            return client;
        }

        private static bool SendPlist(IntPtr connection, object plist)
        {
            // Serialized text that is empty returns false before anything is written. The caller
            // then sees the same failure as a failed send.
            if (String.IsNullOrEmpty(plist.ToString()))
                return false;

            // The prefix counts UTF-8 bytes, not characters, so it is taken from the encoded array
            // and not from the string. A plist holding "é" is one character longer but two bytes
            // longer, and a prefix built from string length would fall short of the bytes actually
            // sent.
            byte[] payload = System.Text.Encoding.UTF8.GetBytes(plist.ToString());
            int length = payload.Length;
            byte[] header = BitConverter.GetBytes(length);
            // The length goes out as a 4-byte prefix in big-endian order. BitConverter gives the
            // host's byte order, which is little-endian on x86, so the bytes are reversed before
            // sending. For example, a 300-byte payload gives 2C 01 00 00 from BitConverter and is
            // sent as 00 00 01 2C.
            header = BigEndianReader.CopyReversed(header, 0, 4);

            // The header must go out in full before the payload is sent. A short send of either
            // part returns false. The payload check compares against the byte length that was
            // written into the header.
            if (ServiceClient.AMDServiceConnectionSend(connection, header, 4) == 4)
            {
                if (ServiceClient.AMDServiceConnectionSend(connection, payload, payload.Length) == length)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        #region P/Invoke functions for MobileDevice.dll
        /// <summary>
        /// Invalidates an "AMDServiceConnection" instance (AMDServiceConnectionRef)
        /// </summary>
        /// <param name="serviceConnection">AMDServiceConnection reference object (AMDServiceConnectionRef)</param>
        /// <returns>Function error code (usually 0x00)</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AMDServiceConnectionInvalidate", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionInvalidate(IntPtr serviceConnection);

        /// <summary>
        /// This function creates a "AMDServiceConnection" object with a connection object, connection ID, and SSLContext.
        /// </summary>
        /// <param name="socket">Service socket or connection</param>
        /// <param name="connectionId">An identifier</param>
        /// <param name="sslContext">an 'SSLContext'</param>
        /// <returns>A pointer to the instantiated 'AMDServiceConnection' (AMDServiceConnectionRef)</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AMDServiceConnectionCreate", CallingConvention = CallingConvention.Cdecl)]
        public static extern long AMDServiceConnectionCreate(IntPtr socket, IntPtr connectionId, IntPtr sslContext);

        /// <summary>
        /// Starts the house arrest service for the specified application bundle.
        /// </summary>
        /// <param name="device">Device handle</param>
        /// <param name="bundleId">Bundle identifier (CFStringRef)</param>
        /// <param name="options">Options dictionary, may be NULL</param>
        /// <param name="serviceConnection">Receives the started service connection</param>
        /// <param name="flags">Flags</param>
        /// <returns>iOS error codes, e.g. 0xe8000007 = device was disconnected</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AMDeviceStartHouseArrestService", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceStartHouseArrestService(SafeDeviceHandle device, IntPtr bundleId, IntPtr options, out IntPtr serviceConnection, int flags);

        /// <summary>
        /// Creates an AFC connection to the house arrest service for the specified application bundle.
        /// </summary>
        /// <param name="device">Device handle</param>
        /// <param name="bundleId">Bundle identifier (CFStringRef)</param>
        /// <param name="options">Options dictionary, may be NULL</param>
        /// <param name="afcConnection">Receives the AFC connection</param>
        /// <returns>iOS error codes, e.g. 0xe8000007 = device was disconnected</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AMDeviceCreateHouseArrestService", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceCreateHouseArrestService(SafeDeviceHandle device, IntPtr bundleId, IntPtr options, out IntPtr afcConnection);

        /// <summary>
        /// Opens a client connection to the AFC service.
        /// </summary>
        /// <param name="serviceHandle">Service handle of the started service</param>
        /// <param name="timeout">timeout in seconds. Pass 0 if you don't want timeout</param>
        /// <param name="afcConnection">Receives an AFCConnectionRef</param>
        /// <returns>Apple iPhone function result code</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AFCConnectionOpen", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCConnectionOpen(IntPtr serviceHandle, uint timeout, out IntPtr afcConnection);

        /// <summary>
        /// Checks if AFC connection is valid
        /// </summary>
        /// <param name="afcConnection">AFC connection</param>
        /// <returns>Non-zero if connection state is valid</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AFCConnectionIsValid", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCConnectionIsValid(IntPtr afcConnection);

        /// <summary>
        /// Invalidates the socket and shuts down SSL for the AFCConnectionRef.
        /// </summary>
        /// <param name="afcConnection">AFC connection</param>
        /// <returns>Apple iPhone function result code</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AFCConnectionInvalidate", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCConnectionInvalidate(IntPtr afcConnection);

        /// <summary>
        /// Invalidates the socket and shuts down SSL for the AFCConnectionRef.  WARNING:  Releases AFCConnectionRef.
        /// </summary>
        /// <param name="afcConnection">AFC connection</param>
        /// <returns>Apple iPhone function result code</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AFCConnectionClose", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCConnectionClose(IntPtr afcConnection);

        /// <summary>
        /// Creates a client connection object to the AFC service.
        /// </summary>
        /// <param name="allocator">CFAllocatorRef; if NULL is passed, kCFAllocatorDefault is used.</param>
        /// <param name="socket">The socket of the started service</param>
        /// <param name="useSsl">A boolean signifying whether or not you want SSL.</param>
        /// <param name="callback">Unknown, pass NULL.</param>
        /// <param name="context">Unknown, pass NULL.</param>
        /// <returns>NULL or an AFCConnectionRef</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AFCConnectionCreate", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCConnectionCreate(IntPtr allocator, int socket, bool useSsl, IntPtr callback, IntPtr context);

        /// <summary>
        /// Gets last AFC operation error info, or NULL if no error or last operation does not report error info
        /// </summary>
        /// <param name="afcConnection">AFC connection</param>
        /// <returns>AFC operation error info or NULL</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AFCConnectionCopyLastErrorInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCConnectionCopyLastErrorInfo(IntPtr afcConnection);

        /// <summary>
        /// Processes (executes) specified AFC operation
        /// </summary>
        /// <param name="afcConnection">AFC connection</param>
        /// <param name="operation">AFC operation to process</param>
        /// <param name="timeout">Timeout in seconds, 0 = default value</param>
        /// <returns>Apple iPhone function result code</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AFCConnectionProcessOperation", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCConnectionProcessOperation(IntPtr afcConnection, IntPtr operation, double timeout);

        /// <summary>
        /// Gets AFC operation result status (0 for success)
        /// </summary>
        /// <param name="operation">AFC operation</param>
        /// <returns>AFC operation result status (zero for success)</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AFCOperationGetResultStatus", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCOperationGetResultStatus(IntPtr operation);

        /// <summary>
        /// Gets AFC operation's result object (-> CFDictionaryRef) if the operation does not have a file handle to return.
        /// </summary>
        /// <param name="operation">AFC operation</param>
        /// <returns>AFC operation result object (-> CFDictionaryRef)</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AFCOperationGetResultObject", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCOperationGetResultObject(IntPtr operation);

        /// <summary>
        /// Opens device information.
        /// </summary>
        /// <param name="afcConnection">AFC connection</param>
        /// <param name="info">Receives the device information reference</param>
        /// <returns>Apple iPhone function result code</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AFCDeviceInfoOpen", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCDeviceInfoOpen(IntPtr afcConnection, out IntPtr info);

        /// <summary>
        /// Create an operation to get device file system and sector info.
        /// </summary>
        /// <param name="allocator">The allocator to use to allocate memory for the operation.</param>
        /// <param name="context">Pass NULL (0x00)</param>
        /// <returns>AFC operation object or NULL on error</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AFCOperationCreateGetDeviceInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCOperationCreateGetDeviceInfo(IntPtr allocator, IntPtr context);

        /// <summary>
        /// Opens file information.
        /// </summary>
        /// <param name="afcConnection">AFC connection</param>
        /// <param name="path">File path on the iPhone to get file information</param>
        /// <param name="info">Receives the file information reference</param>
        /// <returns>Apple iPhone function result code</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AFCFileInfoOpen", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCFileInfoOpen(IntPtr afcConnection, byte[] path, out IntPtr info);

        /// <summary>
        /// Create an operation to get file info.
        /// </summary>
        /// <param name="allocator">The allocator to use to allocate memory for the operation.</param>
        /// <param name="path">Path on device to get info about</param>
        /// <param name="context">Pass NULL (0x00)</param>
        /// <returns>AFC operation object or NULL on error</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AFCOperationCreateGetFileInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCOperationCreateGetFileInfo(IntPtr allocator, IntPtr path, IntPtr context);

        /// <summary>
        /// Create an operation to calculate the total size of a directory tree rooted at the specified path.
        /// </summary>
        /// <param name="allocator">The allocator to use to allocate memory for the operation.</param>
        /// <param name="path">Path to the file or directory to size.</param>
        /// <param name="context">Always NULL.</param>
        /// <returns>AFC op for this operation</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AFCOperationCreateGetSizeOfPathContents", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCOperationCreateGetSizeOfPathContents(IntPtr allocator, IntPtr path, IntPtr context);

        /// <summary>
        /// Opens the directory for reading.
        /// </summary>
        /// <param name="afcConnection">AFC connection object</param>
        /// <param name="path">Path to open</param>
        /// <param name="directory">AFCIODirectory object for subsequent file operations</param>
        /// <returns>Apple iPhone function result code</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AFCDirectoryOpen", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCDirectoryOpen(IntPtr afcConnection, byte[] path, out IntPtr directory);

        /// <summary>
        /// Reads a file name from the opened directory.
        /// </summary>
        /// <param name="afcConnection">AFC connection instance</param>
        /// <param name="directory">The directory instance previously allocated by 'AFCDirectoryOpen'</param>
        /// <param name="entry">Receives one directory item</param>
        /// <returns>AFC operation status (0 = OK)</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AFCDirectoryRead", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCDirectoryRead(IntPtr afcConnection, IntPtr directory, out IntPtr entry);

        /// <summary>
        /// Closes the directory.
        /// </summary>
        /// <param name="afcConnection">AFC connection instance</param>
        /// <param name="directory">The directory instance previously allocated by 'AFCDirectoryOpen'</param>
        /// <returns>AFC operation status (0 = OK)</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AFCDirectoryClose", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCDirectoryClose(IntPtr afcConnection, IntPtr directory);

        /// <summary>
        /// Create an operation to list files in a directory.
        /// </summary>
        /// <param name="allocator">The allocator to use to allocate memory for the operation.</param>
        /// <param name="path">Path to the directory on device (e.g. 'DCIM/100APPLE')</param>
        /// <param name="context">Pass NULL (0x00)</param>
        /// <returns>AFC operation object or NULL on error</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AFCOperationCreateReadDirectory", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCOperationCreateReadDirectory(IntPtr allocator, IntPtr path, IntPtr context);

        /// <summary>
        /// Creates a directory.
        /// </summary>
        /// <param name="afcConnection">AFC connection</param>
        /// <param name="path">Path to the directory to create</param>
        /// <returns>Apple iPhone function result code</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AFCDirectoryCreate", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCDirectoryCreate(IntPtr afcConnection, byte[] path);

        /// <summary>
        /// Create an operation to make a directory. This attempts to create only one directory.  To create nested directories, you will have to perform this operation for each individual directory you wish to create.
        /// </summary>
        /// <param name="allocator">The allocator to use to allocate memory for the operation.</param>
        /// <param name="path">Path to the directory to create</param>
        /// <param name="context">Pass NULL (0x00)</param>
        /// <returns>AFC operation object or NULL on error</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AFCOperationCreateMakeDirectory", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCOperationCreateMakeDirectory(IntPtr allocator, IntPtr path, IntPtr context);

        /// <summary>
        /// Rename a file
        /// </summary>
        /// <param name="afcConnection">AFC connection</param>
        /// <param name="sourcePath">Original file name</param>
        /// <param name="destinationPath">New file name</param>
        /// <returns>Apple iPhone function result code</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AFCRenamePath", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCRenamePath(IntPtr afcConnection, byte[] sourcePath, byte[] destinationPath);

        /// <summary>
        /// Create an operation to rename or move a file or folder.
        /// </summary>
        /// <param name="allocator">The allocator to use to allocate memory for the operation</param>
        /// <param name="sourcePath">Path to the file on the device</param>
        /// <param name="destinationPath">Destination path string to rename or move the object at sourcePath to.</param>
        /// <param name="context">Pass NULL (0x00)</param>
        /// <returns>AFC operation object or NULL on error</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AFCOperationCreateRenamePath", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCOperationCreateRenamePath(IntPtr allocator, IntPtr sourcePath, IntPtr destinationPath, IntPtr context);

        /// <summary>
        /// Remove a file from iPhone
        /// </summary>
        /// <param name="afcConnection">AFC connection</param>
        /// <param name="path">File path to delete</param>
        /// <returns>Apple iPhone function result code</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AFCRemovePath", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCRemovePath(IntPtr afcConnection, byte[] path);

        /// <summary>
        /// Create an operation to remove a file or empty folder.
        /// </summary>
        /// <param name="allocator">The allocator to use to allocate memory for the operation.</param>
        /// <param name="path">Path to the file on the iPhone</param>
        /// <param name="context">Always NULL.</param>
        /// <returns>AFC operation object or NULL on error</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AFCOperationCreateRemovePath", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCOperationCreateRemovePath(IntPtr allocator, IntPtr path, IntPtr context);

        /// <summary>
        /// Update a file's modification time.
        /// </summary>
        /// <param name="allocator">The allocator to use to allocate memory for the operation</param>
        /// <param name="path">Path to the file on the device</param>
        /// <param name="modificationTime">The new mtime to set for the item at the specified 'path', in nanoseconds since unix epoch (Jan 1 1970 in UTC)</param>
        /// <param name="context">Pass NULL (0x00)</param>
        /// <returns>AFC operation object or NULL on error</returns>
        [DllImport("MobileDevice.dll", EntryPoint = "AFCOperationCreateSetModTime", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCOperationCreateSetModTime(IntPtr allocator, IntPtr path, ulong modificationTime, IntPtr context);

        #endregion
       
        /// <summary>
        /// Holds keepOpen because the factory delegate's signature has no slot for it. The bound
        /// instance method carries the value into AfcFile.Open.
        /// </summary>
        private sealed class FileStreamFactory
        {
            public bool keepOpen;

            public FileStreamFactory()
            {
            }

            internal AfcFile CreateFileStream(HouseArrestClient client, string path, IntPtr handle, bool canRead, bool canWrite, FileShare share)
            {
                return new AfcFileStream(client, path, handle, canRead, canWrite, share, this.keepOpen);
            }
        }
    }
}
