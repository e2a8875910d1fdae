/*
 * Shows a single parameter value as its ToString text, and converts edited text back to the
 * value's current runtime type through a TypeDescriptor converter. The view model class wraps the
 * item for WPF binding and forwards Text to it.
 */
using Valvabex.Generics;
using System;
using System.ComponentModel;
using System.Windows;

namespace StorageBrowser.Misc
{
    public class TextItem : ItemBase
    {
        public string Text
        { 
            get
            {
                return (Parameter as IValue).Value.ToString();
            }
            set
            {
                // The target type comes from the current value, so the parameter keeps its type
                // across edits; if conversion throws, the old value stays in place.
                Type t = (Parameter as IValue).Value.GetType();
                try
                {
                    object val = Convert(value.Trim(), t);
                    (Parameter as IValue).Value = val;
                }
                catch (Exception ex)
                {
                }

            }
        
        }

        public static object Convert(string input, Type type)
        {
            TypeConverter cnv = TypeDescriptor.GetConverter(type);
            if (cnv == null)
            {
                throw new InvalidOperationException("Invalid type");
            }

            // For an Int32 value, the input "42" becomes the integer 42.
            return cnv.ConvertFromString(input);
        }

        public TextItem()
        {

        }
        
    }

    public class TextItemViewModel : FrameworkElement
    {
        public static readonly DependencyProperty ItemProperty = DependencyProperty.Register("Item", typeof(TextItem), typeof(TextItemViewModel));

        public TextItem Item
        {
            get { return (TextItem)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        public string Text
        {
            get { return Item.Text; }
            set { Item.Text = value; }
        }


    }
}
