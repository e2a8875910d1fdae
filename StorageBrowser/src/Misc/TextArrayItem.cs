/*
 * Shows an array-valued parameter as text with one element per line, and parses edited text back
 * into a new array of the same element type. The view model class exposes the item as a WPF
 * dependency property and forwards Text to it.
 */
using Valvabex.Generics;
using System;
using System.Text;
using System.Windows;

namespace StorageBrowser.Misc
{
    public class TextArrayItem : ItemBase
    {
        public string Text
        {
            get
            {
                StringBuilder val = new StringBuilder();
                foreach(var i in ( Parameter as IValue).Value as Array)
                {
                    val.AppendLine(i.ToString());
                }

                // Trimming newline characters drops the line break AppendLine adds after the last
                // element, so elements 1 and 2 come out as two lines with no trailing break.
                return val.ToString().TrimEnd(Environment.NewLine.ToCharArray());
            }
            set
            {
                Type t = (Parameter as IValue).Value.GetType().GetElementType();
                // Splitting on each newline character and dropping empty entries removes blank
                // lines, so the new array's length is the number of non-empty lines, not the old
                // length.
                var items = value.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                Array arr = Array.CreateInstance(t, items.Length);
                for (int i = 0; i < items.Length; i++)
                {
                    try
                    {
                        // Each line is trimmed and then converted by the same converter lookup
                        // that TextItem uses for single values.
                        arr.SetValue(TextItem.Convert(items[i].Trim(), t), i);
                    }
                    catch(Exception ex)
                    {
                        // A failed entry keeps the old element at the same index; entries past the
                        // end of the old array keep the element type's default value.
                        Array value1 = (Parameter as IValue).Value as Array;
                        if (i < value1.Length)
                            arr.SetValue(value1.GetValue(i), i);
                    }
                }
                
                (Parameter as IValue).Value = arr;
            }
        }

        public TextArrayItem()
        {
           
        }
    }

    public class TextArrayItemViewModel : FrameworkElement
    {
        public static readonly DependencyProperty ItemProperty = DependencyProperty.Register("Item", typeof(TextArrayItem), typeof(TextArrayItemViewModel));

        public TextArrayItem Item
        {
            get { return (TextArrayItem)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        public string Text
        {
            get { return Item.Text; }
            set { Item.Text = value; }
        }


    }
}
