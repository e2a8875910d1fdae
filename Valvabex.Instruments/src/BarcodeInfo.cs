/*
 * Mutable holder that pairs the barcode text with its status. The parameterless constructor leaves
 * Data null and Status at the enum's default value, and both properties can be reassigned after
 * construction.
 */
namespace Valvabex.Instruments
{
    public class BarcodeInfo
    {
        string m_barcodeData;
        BarcodeStatus m_barcodeStatus;

        public BarcodeInfo(string data, BarcodeStatus status)
        {
            this.m_barcodeData = data;
            this.m_barcodeStatus = status;
        }

        public BarcodeInfo()
        {
        }

        public string Data
        {
            get
            {
                return m_barcodeData;
            }
            set
            {
                this.m_barcodeData = value;
            }
        }

        public BarcodeStatus Status
        {
            get
            {
                return m_barcodeStatus;
            }
            set
            {
                this.m_barcodeStatus = value;
            }
        }
    }
}
