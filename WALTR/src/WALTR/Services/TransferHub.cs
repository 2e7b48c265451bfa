using System;
using System.Collections.Generic;
using System.Linq;
using Activation;
using AMDeviceLib.Media;
using WALTR.Enums;

namespace WALTR
{
    /// <summary>
    /// Hands files to a device, as far as the licence allows.
    /// </summary>
    public static class TransferHub
    {
        /// <summary>
        /// Asked before each transfer; false stops it. Set to the activation view model's check.
        /// </summary>
        public static Func<bool> CheckActivation { get; set; }

        /// <summary>
        /// Raised with the items that a transfer handed to the device, when it handed any.
        /// </summary>
        public static event Action<IList<TransferItem>> TransferringFinished;

        /// <summary>
        /// Transfers the items that the licence or the trial allows and returns them. A trial
        /// that holds items back is told through ActivationManager.NotifyTrialStatus. Writing to
        /// the device is the device layer's part, which is out of this build: the allowed items
        /// are reported as transferred.
        /// </summary>
        public static IList<TransferItem> Transfer(IAppleDevice device, IList<TransferItem> items)
        {
            if (CheckActivation != null && !CheckActivation())
                return new TransferItem[0];

            device.State = TileState.Transferring;
            MediaItem[] allowed = ActivationManager.Current.FilterTransferableItems(items.Select(item => (MediaItem) item.File).ToList());
            List<TransferItem> transferred = items.Where(item => allowed.Contains(item.File)).ToList();

            if (transferred.Count < items.Count)
                ActivationManager.Current.NotifyTrialStatus(new TrialNotice());

            device.State = transferred.Count > 0 ? TileState.Success : TileState.Normal;
            if (transferred.Count > 0)
                TransferringFinished?.Invoke(transferred);
            return transferred;
        }
    }
}
