namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Barcode Operation types
    /// </summary>
    public enum BarcodeOperationType
    {
        /// <summary>
        /// Lock scanner and try to read a Barcode
        /// </summary>
        Read = 1,

        /// <summary>
        /// Soft reset Barcode Scanner
        /// </summary>
        Reset = 2
    }
}
