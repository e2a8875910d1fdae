/*
 * Defines a WPF control that draws no visuals of its own and takes its look from a theme style
 * keyed to its own type. It exposes three bindable dependency properties: an expanded flag, a
 * read-only flag and a data template for the operation-info column. Their registered change
 * callbacks take no action, so the values reach the screen only through bindings in that style.
 * The file also declares a small holder that pairs a protocol operation with an untyped list
 * passed in alongside it.
 */
using Valvabex.UI.InstrumentViewModel;
using Valvabex.UI.ViewModels;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Valvabex.UI.Controls
{
    public class ProtocolItemHeader : Control
    {
        static ProtocolItemHeader()
        {
            // Overriding the default style key makes WPF look up a theme style keyed by this type
            // rather than by Control; without it the control would get no template and would
            // render nothing.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProtocolItemHeader), new FrameworkPropertyMetadata(typeof(ProtocolItemHeader)));
        }

        /// <summary>
        /// The metadata gives no default value, so the property starts as false, the default of
        /// bool.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool),
            typeof(ProtocolItemHeader), new PropertyMetadata(new PropertyChangedCallback(OnIsExpandedChanged)));

        private static void OnIsExpandedChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Exposing a public property "IsExpanded" allows for databinding to protocolviewmodel.
        /// </summary>
        public bool IsExpanded
        {
            // The cast cannot fail on a stored value, because the property is registered with type
            // bool.
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }
        /// <summary>
        /// Used for the operations info column template
        /// </summary>
        public static readonly DependencyProperty OperationInfoTemplateProperty =
            DependencyProperty.Register("OperationInfoTemplate", typeof(DataTemplate), typeof(ProtocolItemHeader),
            new PropertyMetadata(new PropertyChangedCallback(OnOperationInfoTemplateChanged)));

        private static void OnOperationInfoTemplateChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        { 
        }

        /// <summary>
        /// This stays null until a template is bound or assigned, so the style must cope with a
        /// missing template.
        /// </summary>
        public DataTemplate OperationInfoTemplate
        {
            get { return (DataTemplate)GetValue(OperationInfoTemplateProperty); }
            set { SetValue(OperationInfoTemplateProperty, value); }
        }        
     
        // A dependency property called "IsReadonly" is defined here
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool),
            typeof(ProtocolItemHeader), new PropertyMetadata(new PropertyChangedCallback(OnIsReadOnlyChanged)));

        private static void OnIsReadOnlyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
    }

    /// <summary>
    /// Stores exactly the two references given to the constructor; nothing here checks them for
    /// null or links the operation to the list.
    /// </summary>
    public class OperationDataObject
    {
        public OperationDataObject(IList source, IProtocolOperation operation)
        {
            ProtocolOperation = operation;
            SourceList = source;
        }
        public IProtocolOperation ProtocolOperation { get; set; }
        public IList SourceList { get; set; }
    }
}
