/*
 * Stores the target pixel format in Properties under the key PixelFormat. It is written as a uint
 * and read back through AsInt, and Format24bppRgb is returned when the key is absent. Properties
 * must be assigned before either accessor runs.
 */
using System.Drawing.Imaging;
using System.Runtime.Serialization;

#region Using

using Valvabex.Generics;

#endregion

namespace Valvabex.Generics.Imaging
{
    [DataContractAttribute(Namespace = "")]
    public abstract class FilterPixelFormatDependant : Filter
    {
        public virtual PixelFormat FilterPixelFormat
        {
            get
            {
                IParameter lParameter;
                if (Properties.TryGetValue("PixelFormat", out lParameter))
                    return (PixelFormat)lParameter.AsInt;
                return PixelFormat.Format24bppRgb;
            }
            set
            {
                Properties.AddAsParameter("PixelFormat", (uint)value);
            }
        }
    }
}
