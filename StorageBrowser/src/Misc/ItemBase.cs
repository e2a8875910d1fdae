/*
 * Wraps each IParameter in an editable text item for display, reading its name, display name and
 * attributes through casts of that parameter to the INameable, INameableForDisplay and IValue
 * interfaces. FromParameters is the entry point that builds and sorts the items.
 */
using Valvabex.Generics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace StorageBrowser.Misc
{
    public abstract class ItemBase
    {
        public string Name
        {
            get
            {
                return (Parameter as INameable).Name;
            }
        }

        public string DisplayName
        {
            get
            {
                return (Parameter as INameableForDisplay).DisplayName;
            }
        }

        public string Attributes
        {
            get
            {
                return Parameter.Attributes.ToString();
            }
        }

        public IParameter Parameter { get; set; }

        public static IEnumerable<ItemBase> FromParameters(IEnumerable<IParameter> properties)
        {
            List<ItemBase> vals = new List<ItemBase>();
            foreach (var p in properties)
            {
                ItemBase iv;
                // The choice follows the parameter's current value: an array gets the
                // one-element-per-line editor, and any other value gets the single-text editor.
                if ((p as IValue).Value is Array)
                {
                    iv = new TextArrayItem { Parameter = p };
                }
                else
                {
                    iv = new TextItem { Parameter = p };
                }
                vals.Add(iv);        
            }
            // Sorting by Name happens after all items are built, so the input order is not kept.
            return vals.OrderBy(i => i.Name);
        }
    }
}
