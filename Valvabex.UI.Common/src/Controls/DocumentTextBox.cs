/*
 * A templated control that shows a FlowDocument in the RichTextBox named "textBox" in its
 * template. A document is set either directly through Document or by setting Source to a resource
 * URI. Source's RTF stream is parsed into a new FlowDocument, which is then assigned to Document.
 * The Document change handler passes the document to the RichTextBox, first forcing one font size
 * if asked. A change made before the template exists is dropped, so OnApplyTemplate replays the
 * current document.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Windows.Resources;

namespace Valvabex.UI.Common.Controls
{
    public class DocumentTextBox : Control
    {
        public DocumentTextBox()
        {
            DefaultStyleKey = typeof(DocumentTextBox);

			// Once the template is applied, the change handler passes the empty document to the
			// RichTextBox, which detaches the previously shown document from it.
			Unloaded += (s, e) => { Document = new FlowDocument(); };
        }

        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.Register("Document", typeof(FlowDocument), typeof(DocumentTextBox),
            new PropertyMetadata(null, OnDocumentChanged));

        public FlowDocument Document
        {
            get { return (FlowDocument)GetValue(DocumentProperty); }
            set { SetValue(DocumentProperty, value); }
        }

        /// <summary>
        /// Does nothing before the template is applied (OnApplyTemplate hands the document in then)
        /// or for a null document.
        /// </summary>
        private static void OnDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
			DocumentTextBox documentTextBox = d as DocumentTextBox;
			FlowDocument newDoc = e.NewValue as FlowDocument;
            RichTextBox rtb = documentTextBox.CoreTextBox;

			if (rtb != null && newDoc != null)
            {
				// With UseUniformFontSize set, the whole document takes the RichTextBox's own font
				// size, overriding sizes loaded from RTF; the passed-in document itself is
				// changed.
				if (documentTextBox.UseUniformFontSize)
				{
					TextRange all = new TextRange(newDoc.ContentStart, newDoc.ContentEnd);
					all.ApplyPropertyValue(DocumentTextBox.FontSizeProperty, rtb.FontSize);
				}

				rtb.Document = newDoc;
            }
        }

        public static readonly DependencyProperty ShowScrollBarsProperty =
            DependencyProperty.Register("ShowScrollBars", typeof(bool), typeof(DocumentTextBox),
            new PropertyMetadata(true, OnShowScrollBarsChanged));

        public bool ShowScrollBars
        {
            get { return (bool)GetValue(ShowScrollBarsProperty); }
            set { SetValue(ShowScrollBarsProperty, value); }
        }

        private static void OnShowScrollBarsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(string), typeof(DocumentTextBox),
            new PropertyMetadata(string.Empty, OnSourceChanged));

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// A null or empty Source, including the empty default, leaves Document as it is. Otherwise
        /// Source must be an absolute URI, because new Uri(string) rejects relative ones. The
        /// stream is read as RTF into a fresh document and closed before assignment, and the
        /// assignment then runs through OnDocumentChanged.
        /// </summary>
        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string filename = e.NewValue as string;
            DocumentTextBox rtfHelpView = d as DocumentTextBox;

            if (filename != null && filename != string.Empty)
            {
                StreamResourceInfo resourceInfo = Application.GetResourceStream(new Uri(filename));
                FlowDocument flowDocument = new FlowDocument();
                TextRange all = new TextRange(flowDocument.ContentStart, flowDocument.ContentEnd);
                all.Load(resourceInfo.Stream, DataFormats.Rtf);
                resourceInfo.Stream.Close();

                rtfHelpView.Document = flowDocument;
            }
        }

		/// <summary>
		/// Defaults to false and is registered without a change callback, so toggling it affects
		/// only documents assigned afterwards.
		/// </summary>
		public static readonly DependencyProperty UseUniformFontSizeProperty =
			DependencyProperty.Register("UseUniformFontSize", typeof(bool), typeof(DocumentTextBox),
			new PropertyMetadata());
		static void OnUseUniformFontSizeChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
		{
		}

		public bool UseUniformFontSize
		{
			get { return (bool)GetValue(UseUniformFontSizeProperty); }
			set { SetValue(UseUniformFontSizeProperty, value); }
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			OnDocumentChanged(this, new DependencyPropertyChangedEventArgs(DocumentProperty, null, Document));
		}

		/// <summary>
		/// Looked up again on every access. It is null before the template is applied or when the
		/// template has no RichTextBox named "textBox", so PageDown and PageUp need an applied
		/// template.
		/// </summary>
		RichTextBox CoreTextBox
		{
			get { return GetTemplateChild("textBox") as RichTextBox; }
		}

		public void PageDown()
        {
            CoreTextBox.PageDown();
        }

        public void PageUp()
        {
            CoreTextBox.PageUp();
        }
    }
}
