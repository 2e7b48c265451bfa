/*
 * Subscribes to device connection notifications from the native MobileDevice library and turns
 * each native callback into a .NET event. StartDiscovery registers OnNotificationReceived through
 * a delegate kept in a static field and records the subscription handle in the shared
 * ControllerState. It then runs the CoreFoundation run loop on the calling thread. StopDiscovery
 * uses the recorded handle to unsubscribe. Each callback wraps the native device pointer in a new
 * SafeDeviceHandle and raises DeviceConnected, DeviceDisconnected or DeviceAttached according to
 * the notification type. Subscription changes and callback dispatch all lock the same
 * ControllerState instance, so they run one at a time.
 */
using System;
using System.Runtime.InteropServices;
using Common.Core;
using Common.Core.Logging;
using Common.WinInterop.NativeLibraries;

namespace App.Media
{
   public sealed class DeviceConnectionController
   {
      /// <summary>
      /// Internal structure used to store information for the status of the api
      /// and the notifypointer.
      /// </summary>
      private sealed class ControllerState
      {
         private IntPtr _subscriptionHandle = IntPtr.Zero;
         private bool _isSubscribed;

         public IntPtr SubscriptionHandle
         {
            get
            {
               // Each accessor locks the instance itself. Callers that already hold lock(_state)
               // simply re-enter the same monitor, which Monitor allows on one thread.
               lock (this)
               {
                  return _subscriptionHandle;
               }
            }
            set
            {
               lock (this)
               {
                  _subscriptionHandle = value;
               }
            }
         }

         public bool IsSubscribed
         {
            get
            {
               lock (this)
               {
                  return _isSubscribed;
               }
            }
            set
            {
               lock (this)
               {
                  _isSubscribed = value;
               }
            }
         }
      };

      #region Private variables

      /// <summary>
      /// This single shared instance is both the subscription record and the lock object for
      /// StartDiscovery, StopDiscovery and OnNotificationReceived.
      /// </summary>
      private static readonly ControllerState _state;
      /// <summary>
      /// Native code keeps only a function pointer to this delegate, so it is held in a static
      /// field to stay reachable for the whole life of the subscription. A delegate created inline
      /// in the subscribe call could be collected while callbacks still arrive.
      /// </summary>
      private static readonly NotificationCallback _notificationCallback;
      
      #endregion
      #region Structures

      [StructLayout(LayoutKind.Sequential, Pack=1)]
      private struct NotificationSubscription
      {
         internal UInt32 Reserved1;
         internal UInt32 Reserved2;
         internal UInt32 Reserved3;
         internal NotificationCallback Callback;
         internal UInt32 Options;
      }

      /// <summary>
      /// Mirrors the record the native callback passes by reference. Field order and Pack=1 must
      /// match the native layout, because the marshaller copies the fields by position.
      /// </summary>
      [StructLayout(LayoutKind.Sequential, Pack=1)]
      private struct NotificationCallbackInfo
      {
         internal IntPtr Handle;
         internal NotificationType Type;
         internal Double Time;
      }

      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      private delegate void NotificationCallback(ref NotificationCallbackInfo callbackInfo);

      /// <summary>
      /// Backed by uint so that Type reads the same 32 bits the native record carries.
      /// OnNotificationReceived dispatches only Connected, Disconnected and Other, so Unknown and
      /// unlisted values raise no event.
      /// </summary>
      private enum NotificationType : uint
      {
         Connected = 1,
         Disconnected = 2,
         Unknown = 3,
         Other = 4
      }

      #endregion
      #region Public events

      /// <summary>
      /// Fired on other device notifications.
      /// </summary>
      public static event Common.Core.Action<SafeDeviceHandle, UInt32> DeviceAttached;

      /// <summary>
      /// Fired when device is connected.
      /// </summary>
      public static event Action<DeviceNotificationArgs> DeviceConnected;

      /// <summary>
      /// Fired when device is disconnected.
      /// </summary>
      public static event Action<DeviceNotificationArgs> DeviceDisconnected;

      #endregion
      #region DllImports

      [DllImport("MobileDevice.dll", EntryPoint="AMDSetLogLevel", CallingConvention=CallingConvention.Cdecl)]
      private static extern Int32 AMDSetLogLevel(Int32 level);

      [DllImport("MobileDevice.dll", EntryPoint="AMDSetLogLevel", CallingConvention=CallingConvention.Cdecl)]
      private static extern Int32 AMDSetLogLevel(Int64 level);

      /// <summary>
      /// The out handle identifies this subscription and is the only argument
      /// AMDeviceNotificationUnsubscribe takes.
      /// </summary>
      [DllImport("MobileDevice.dll", EntryPoint="AMDeviceNotificationSubscribe", CallingConvention=CallingConvention.Cdecl)]
      private static extern Int32 AMDeviceNotificationSubscribe(NotificationCallback callback, UInt32 unused0, UInt32 unused1, UInt32 options, out IntPtr subscriptionHandle);

      [DllImport("MobileDevice.dll", EntryPoint="AMDeviceNotificationUnsubscribe", CallingConvention=CallingConvention.Cdecl)]
      private static extern Int32 AMDeviceNotificationUnsubscribe(IntPtr subscriptionHandle);

      /// <summary>
      /// Runs CFRunLoop. Blocks current thread.
      /// </summary>
      [DllImport("CoreFoundation.dll", EntryPoint="CFRunLoopRun", CallingConvention=CallingConvention.Cdecl)]
      public static extern UInt32 CFRunLoopRun();

      #endregion
      #region Public methods

      public static void StartDiscovery()
      {
         lock (_state)
         {
            // A repeated call while subscribed returns here, without subscribing twice and without
            // entering the run loop.
            if (_state.IsSubscribed)
            {
               return;
            }

            IntPtr subscriptionHandle;

            // Passes the static delegate rather than a new one, so the pointer that native code
            // stores stays valid.
            Int32 result = DeviceConnectionController.AMDeviceNotificationSubscribe(_notificationCallback, 0, 0, 3145, out subscriptionHandle);

            // Any nonzero result counts as failure. State stays unsubscribed, so a later call can
            // try again.
            if (result != 0)
            {
               throw new ApplicationException("Can't subscribe for AMDevices discovery");
            }

            _state.IsSubscribed = true;
            _state.SubscriptionHandle = subscriptionHandle;
         }
         
         // Called outside the lock, because the run loop holds this thread until it stops and
         // OnNotificationReceived needs to take the lock on _state in the meantime.
         CFRunLoopRun();

         // Reached only after CFRunLoopRun returns.
         ServiceStarter.c08bd19047b6bcc710ba2b38b410dfce7();
      }

      /// <summary>
      /// Unsubscribe from device connection notification.
      /// </summary>
      public static void StopDiscovery()
      {
         lock (_state)
         {
            // Returns quietly when nothing is subscribed, so a second call does nothing.
            if (!_state.IsSubscribed)
            {
               return;
            }

            // A nonzero result leaves IsSubscribed true and keeps the handle. A later
            // StopDiscovery can then retry, and StartDiscovery keeps returning early.
            if (DeviceConnectionController.AMDeviceNotificationUnsubscribe(_state.SubscriptionHandle) != 0)
            {
               return;
            }

            _state.IsSubscribed = false; 
            _state.SubscriptionHandle = IntPtr.Zero;
         }
      }

      #endregion
      #region Private methods

      private static void OnDeviceConnected(SafeDeviceHandle deviceHandle, UInt32 state)
      {
         // The event is copied to a local before the null check, so a handler removed on another
         // thread between the check and the call cannot cause a null invocation.
         Action<DeviceNotificationArgs> handler = DeviceConnected;

         if (handler != null)
         {
            handler(new DeviceNotificationArgs(deviceHandle, state));
         }
      }

      private static void OnDeviceDisconnected(SafeDeviceHandle deviceHandle, UInt32 state)
      {
         Action<DeviceNotificationArgs> handler = DeviceDisconnected;
         
         if (handler != null)
         {
            handler(new DeviceNotificationArgs(deviceHandle, state));
         }
      }

      /// <summary>
      /// Raises the two-argument event directly, without building a DeviceNotificationArgs.
      /// </summary>
      private static void OnDeviceAttached(SafeDeviceHandle deviceHandle, UInt32 state)
      {
         Common.Core.Action<SafeDeviceHandle, UInt32> handler = DeviceAttached;

         if (handler != null)
         {
            handler(deviceHandle, state);
         }
      }

      /// <summary>
      /// Called by AMDeviceNotificationSubscribe.
      /// </summary>
      private static void OnNotificationReceived(ref NotificationCallbackInfo callbackInfo)
      {
         // Handlers run inside this lock, so notifications are dispatched one at a time and never
         // interleave with StartDiscovery or StopDiscovery changing the state.
         lock (_state)
         {
            Logger.DebugLog(String.Format("DeviceConnectionController OnAMDeviceNotificationReceived type = {0}, handle = {1}", callbackInfo.Type, callbackInfo.Handle));

            // Exceptions from a handler or from creating the handle are logged and swallowed here
            // instead of escaping into the native caller.
            try
            {
               switch (callbackInfo.Type)
               {
                  case NotificationType.Connected:
                     // Each event gets a fresh SafeDeviceHandle around the raw pointer, which
                     // retains it. Disposing it, or finalizing it when no handler takes it, calls
                     // AMDeviceRelease.
                     OnDeviceConnected(new SafeDeviceHandle(callbackInfo.Handle), 0);
                     break;
                  case NotificationType.Disconnected:
                     // Every event raised from this switch carries state 0.
                     OnDeviceDisconnected(new SafeDeviceHandle(callbackInfo.Handle), 0);
                     break;
                  case NotificationType.Other:
                     OnDeviceAttached(new SafeDeviceHandle(callbackInfo.Handle), 0);
                     break;
               }
            }
            catch (Exception exception)
            {
               Logger.DebugLog(String.Format("DeviceConnectionController OnAMDeviceNotificationReceived type = {0}, handle = {1}, Exception = {2}", callbackInfo.Type, callbackInfo.Handle, exception));
            }        
         }
      }

      #endregion

      static DeviceConnectionController()
      {
         // Runs once before any static member is used, so _state and the delegate exist before
         // StartDiscovery or a callback touches them.
         _state = new ControllerState();

         _notificationCallback = new NotificationCallback(OnNotificationReceived);

         MobileDeviceLoader.c36c72f5f5ee7320079c4ddba448584a5(1);
      }
   }
}
