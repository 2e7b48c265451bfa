using System;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;

namespace App.Media
{
   /// <summary>
   /// Holds AMDevice handle and state with which it notified.
   /// </summary>
   public sealed class DeviceNotificationArgs
   {
      private SafeDeviceHandle _deviceHandle;
      private UInt32 _state;

      public SafeDeviceHandle AMDeviceHandle
      {
         get { return _deviceHandle; }
         private set { _deviceHandle = value; }
      }

      public UInt32 State
      {
         get { return _state; }
         private set { _state = value; }
      }

      /// <summary>
      /// The controller always passes 0 as the state.
      /// </summary>
      public DeviceNotificationArgs(SafeDeviceHandle deviceHandle, UInt32 state)
      {
         AMDeviceHandle = deviceHandle;
         State = state;
      }
   }

   /// <summary>
   /// Represents AMDevice handle.
   /// </summary>
   public sealed class SafeDeviceHandle : SafeHandleZeroOrMinusOneIsInvalid
   {
      #region DLLImports

      [DllImport("MobileDevice.dll", EntryPoint = "AMDeviceRelease", CallingConvention = CallingConvention.Cdecl)]
      private static extern void AMDeviceRelease(IntPtr device);
      [DllImport("MobileDevice.dll", EntryPoint = "AMDeviceRetain", CallingConvention = CallingConvention.Cdecl)]
      private static extern void AMDeviceRetain(IntPtr device);

      #endregion

      #region Constructors

      /// <summary>
      /// ownsHandle is true, so disposal or finalization runs ReleaseHandle.
      /// </summary>
      public SafeDeviceHandle()
         : base(true)
      {
      }

      /// <summary>
      /// Creates new object.
      /// </summary>
      /// <param name="deviceHandle">pointer to AMDevice structure</param>
      public SafeDeviceHandle(IntPtr deviceHandle)
         : base(true)
      {
         // A valid pointer is retained, since the notification that hands it in keeps its own
         // reference. ReleaseHandle gives this one back. Zero and -1 are invalid and are never
         // retained or released.
         handle = deviceHandle;
         if (!IsInvalid)
         {
            AMDeviceRetain(handle);
         }
      }

      #endregion 

      #region SafeHandleZeroOrMinusOneIsInvalid members

      protected override bool ReleaseHandle()
      {
         if (!IsInvalid)
         {
            try
            {
               AMDeviceRelease(handle);
            }
            catch
            {
            }

            handle = IntPtr.Zero; // to prevent "double-free"
         }

         // Always reports success. An exception from AMDeviceRelease is swallowed above.
         return true;
      }

      #endregion

      /// <summary>
      /// Determines if handle is open
      /// </summary>
      public Boolean IsOpen
      {
         get
         {
            // A zero or -1 handle counts as not open, as does a closed one.
            if (!IsInvalid)
            {
               return !IsClosed;
            }

            return false;
         }
      }
   }
}
