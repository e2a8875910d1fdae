/*
 * Holds one help page. Document is built lazily from the RTF string the provider returns and
 * cached after the first success. Source is only stored, with change notification, and is never
 * loaded here.
 */
namespace Valvabex.UI.ViewModels
{
    using System;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Documents;

    /// <summary>
    /// One help page in rich text: either a Source URI of an RTF resource, or the RTF text given by
    /// a document provider, loaded into Document on first use.
    /// </summary>
    public class RTFHelpViewModel : ViewModelBase
    {
        private readonly Func<string> _documentProvider;
        private string _source;
        private FlowDocument _document;

        public RTFHelpViewModel()
        {
        }

        /// <summary>
        /// Without a provider, Document stays null.
        /// </summary>
        public RTFHelpViewModel(Func<string> documentProvider)
        {
            _documentProvider = documentProvider;
        }

        public string Source
        {
            get { return _source; }
            set
            {
                if (_source != value)
                {
                    _source = value;
                    OnPropertyChanged("Source");
                }
            }
        }

        public FlowDocument Document
        {
            get
            {
                // If the provider returns null or "", nothing is cached, so the provider is asked
                // again on the next read.
                if (_document == null && _documentProvider != null)
                {
                    var rtf = _documentProvider();
                    if (!string.IsNullOrEmpty(rtf))
                    {
                        var document = new FlowDocument();
                        var all = new TextRange(document.ContentStart, document.ContentEnd);
                        // The RTF text is encoded as UTF-8 bytes and loaded over the empty
                        // document's whole range, replacing its content.
                        using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(rtf)))
                            all.Load(stream, DataFormats.Rtf);
                        _document = document;
                    }
                }
                return _document;
            }
        }
    }
}
