using System;

namespace Valvabex.Instruments.Ares.ViewModels
{
    /// <summary>
    /// Kit status, containing not applicable, valid, invalid/expired status.
    /// </summary>
    [Flags]
    public enum KitStatus
    {
        /// <summary>
        /// The operation is not set, Lot number is not set in portal.
        /// </summary>
        NotSet = 0,

        /// <summary>
        /// The operation status is unknown yet; Do not clear the error flag yet.
        /// </summary>
        Unknown = 1,

        /// <summary>
        /// The operation is completed, Kit Status is valid and data exists in portal.
        /// </summary>
        Valid = 2,

        /// <summary>
        /// Expired status. or Kit barcode not found in server.
        /// </summary>
        Expired = 4
    };
}
