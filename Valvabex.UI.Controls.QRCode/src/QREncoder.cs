// The QR encoder the control uses. The encoding itself is handed on to the QRCoder package.
using System.Drawing;
using Valvabex.Generics.Business;

namespace Valvabex.Common.Peripherals.QRCode
{
    /// <summary>
    /// Error correction level: L (7%), M (15%), Q (25%), H (30%) of the code may be restored.
    /// </summary>
    public enum ErrorCorrectionLevel
    {
        L,
        M,
        Q,
        H
    }

    /// <summary>
    /// How the text is encoded. Numeric and AlphaNumeric are used when the text allows them;
    /// Byte always encodes the text as UTF-8 bytes.
    /// </summary>
    public enum EncodeMode
    {
        Numeric,
        AlphaNumeric,
        Byte
    }

    /// <summary>
    /// Encodes text into a QR code bitmap with Scale pixels per module. Version 0 picks the
    /// smallest version the text fits in.
    /// </summary>
    public class QREncoder
    {
        public QREncoder()
        {
            ErrorCorrectionLevel = ErrorCorrectionLevel.M;
            EncodeMode = EncodeMode.Byte;
            Scale = 4;
        }

        public ErrorCorrectionLevel ErrorCorrectionLevel { get; set; }

        public EncodeMode EncodeMode { get; set; }

        public int Scale { get; set; }

        public int Version { get; set; }

        public Bitmap Encode(string text)
        {
            using (var generator = new QRCoder.QRCodeGenerator())
            using (var data = generator.CreateQrCode(text, (QRCoder.QRCodeGenerator.ECCLevel)ErrorCorrectionLevel,
                EncodeMode == EncodeMode.Byte, false, QRCoder.QRCodeGenerator.EciMode.Default, Version > 0 ? Version : -1))
            using (var code = new QRCoder.QRCode(data))
            {
                return code.GetGraphic(Scale);
            }
        }

        public Bitmap Encode(QRCodeInfo info)
        {
            return Encode(info.ToString());
        }
    }

    /// <summary>
    /// The instrument's identity and a volume name, as the text of a QR code: one "name=value"
    /// line each.
    /// </summary>
    public class QRCodeInfo
    {
        public QRCodeInfo(SystemInfo info, string volume)
        {
            Info = info;
            Volume = volume;
        }

        public SystemInfo Info { get; private set; }

        public string Volume { get; private set; }

        public override string ToString()
        {
            return string.Format("AppName={0}\nInstrumentName={1}\nInstrumentSerialNo={2}\nSoftwareVersion={3}.{4}.{5}.{6}\nVolume={7}",
                Info.AppName, Info.InstrumentName, Info.InstrumentSerialNo,
                Info.SoftwareMajorVersion, Info.SoftwareMinorVersion, Info.SoftwareRevision, Info.SoftwareBuildNumber, Volume);
        }
    }
}
