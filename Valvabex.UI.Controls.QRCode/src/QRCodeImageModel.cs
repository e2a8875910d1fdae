using Valvabex.Common.Peripherals.QRCode;
using Valvabex.Generics.Business;
using Valvabex.UI.ViewModels;
using System.Drawing;

namespace Valvabex.UI.Controls.QRCode
{
    /// <seealso cref="Valvabex.UI.ViewModels.ViewModelBase" />
    internal class QRCodeImageModel : ViewModelBase
    {
        /// <summary>
        /// The encoder
        /// </summary>
        readonly QREncoder encoder = new QREncoder();

        /// <summary>
        /// The qr code
        /// </summary>
        private Bitmap _QRCode;

        /// <summary>
        /// Gets or sets the QR code.
        /// </summary>
        /// <value>Gets the QR code.</value>
        public Bitmap QRCode
        {
            // Holds the most recently encoded image; null before the first encode.
            get => _QRCode;
            set
            {
                _QRCode = value;
                // The change notification makes the view binding run the converter again and show
                // the new image.
                OnPropertyChanged(nameof(QRCode));
            }
        }

        /// <summary>
        /// Gets or sets the correction level.
        /// </summary>
        /// <value>The correction level.</value>
        public ErrorCorrectionLevel CorrectionLevel
        {
            get => encoder.ErrorCorrectionLevel;
            set
            {
                // Only the encoder setting changes here, and no new code is generated. The
                // notification just keeps bindings to this property current.
                encoder.ErrorCorrectionLevel = value;
                OnPropertyChanged(nameof(CorrectionLevel));
            }
        }

        /// <summary>
        /// Gets or sets the encode mode.
        /// </summary>
        /// <value>The encode mode.</value>
        public EncodeMode EncodeMode
        {
            get => encoder.EncodeMode;
            set
            {
                encoder.EncodeMode = value;
                OnPropertyChanged(nameof(EncodeMode));
            }
        }

        /// <summary>
        /// Gets or sets the scale.
        /// </summary>
        /// <value>The scale.</value>
        public int Scale
        {
            get => encoder.Scale;
            set
            {
                encoder.Scale = value;
                OnPropertyChanged(nameof(Scale));
            }
        }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        public int Version
        {
            get => encoder.Version;
            set
            {
                encoder.Version = value;
                OnPropertyChanged(nameof(Version));
            }
        }

        /// <summary>
        /// Creates the qr code.
        /// </summary>
        /// <param name="text">The text.</param>
        public void CreateQRCode(string text)
        {
            // Replaces the displayed image with the code for this text, using the encoder's
            // current settings.
            QRCode = encoder.Encode(text);
        }

        /// <summary>
        /// Creates the qr code.
        /// </summary>
        /// <param name="info">The information.</param>
        /// <param name="volume">The volume.</param>
        public void CreateQRCode(SystemInfo info, string volume)
        {
            // The system details and the volume are combined into one payload, so a single code
            // carries both.
            QRCodeInfo qrcodeInfo = new QRCodeInfo(info, volume);
            QRCode = encoder.Encode(qrcodeInfo);
        }
    }
}
