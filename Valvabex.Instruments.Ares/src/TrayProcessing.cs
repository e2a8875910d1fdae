/*
 * Holds what the pre-processing screen shows about one tray: kit, barcode, status, and a
 * kit-expiry check that writes a message for the user.
 */
using System;
using Valvabex.Instruments.Ares.ViewModels;

namespace Valvabex.Instruments.Ares
{
    public class TrayProcessing
    {
        public int ID { get; set; }
        public string KitID { get; set; }
        public string Barcode { get; set; }
        public DateTime DateModified { get; set; }
        public TrayType Type { get; set; }
        public TrayStatus Status { get; set; }
        public string Description { get; set; }
        public KitStatus KitStatus { get; set; }
        public string StatusMessage { get; set; }

        public bool IsKitExpirationOK
        {
            // Only Expired counts as not OK; Unknown and other statuses pass.
            get { return KitStatus != KitStatus.Expired; }
        }

        /// <summary>
        /// Only Expired returns false. Valid leaves StatusMessage empty, while Unknown and any
        /// other status return true with an explanatory message.
        /// </summary>
        public bool ValidateKitExpirationDate()
        {
            StatusMessage = "";

            if (KitStatus == KitStatus.Valid)
            {
                return true;
            }

            if (KitStatus == KitStatus.Expired)
            {
                StatusMessage = Properties.Resources.PreprocessingInfoKitExpired;
                return false;
            }

            if (KitStatus == KitStatus.Unknown)
            {
                StatusMessage = Properties.Resources.PreprocessingInfoNoKitInfo;
                return true;
            }

            // Reached for any KitStatus other than Valid, Expired or Unknown.
            StatusMessage = Properties.Resources.PreprocessingInfoMixedKitErrors;
            return true;
        }
    }
}
