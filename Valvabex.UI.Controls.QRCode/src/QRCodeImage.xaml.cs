using Valvabex.Common.Peripherals.QRCode;
using Valvabex.Generics.Business;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;

namespace Valvabex.UI.Controls.QRCode
{
    /// <summary>Interaction logic for QRCodeImage.xaml</summary>
    public partial class QRCodeImage : UserControl
    {

        /// <summary>
        /// Gets or sets the correction level.
        /// </summary>
        /// <value>The correction level.</value>
        public ErrorCorrectionLevel CorrectionLevel
        {
            // Settings pass straight to the model's encoder. They take effect on the next
            // CreateQRCode call, and an image already shown is not redrawn.
            get { return Model.CorrectionLevel; }
            set { Model.CorrectionLevel = value; }
        }

        /// <summary>
        /// Gets or sets the encode mode.
        /// </summary>
        /// <value>The encode mode.</value>
        public EncodeMode EncodeMode
        {
            get { return Model.EncodeMode; }
            set { Model.EncodeMode = value; }
        }

        /// <summary>
        /// Gets the image.
        /// </summary>
        /// <value>The image.</value>
        public Bitmap Image
        {
            // Null until one of the CreateQRCode overloads has run.
            get { return Model.QRCode; }
        }

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>The model.</value>
        internal QRCodeImageModel Model { get; private set; }

        /// <summary>
        /// Gets or sets the scale.
        /// </summary>
        /// <value>The scale.</value>
        public int Scale
        {
            get { return Model.Scale; }
            set { Model.Scale = value; }
        }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        public int Version
        {
            get { return Model.Version; }
            set { Model.Version = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QRCodeImage"/> class.
        /// </summary>
        public QRCodeImage()
        {
            // The model must exist before anything else runs, because every public property reads
            // or writes through it.
            Model = new QRCodeImageModel();
            InitializeComponent();
            // The XAML binding to QRCode resolves against this model, so each new code raised by
            // the model reaches the image.
            DataContext = Model;
        }

        /// <summary>
        /// Creates the qr code from the text.
        /// </summary>
        /// <param name="text">The text.</param>
        public void CreateQRCode(string text)
        {
            // Encoding uses whatever correction level, mode, scale and version are set at the time
            // of the call.
            Model.CreateQRCode(text);
        }

        /// <summary>
        /// Creates the qr code.
        /// </summary>
        /// <param name="info">The information.</param>
        /// <param name="volume">The volume.</param>
        public void CreateQRCode(SystemInfo info, string volume)
        {
            Model.CreateQRCode(info, volume);
        }

    }
}
