using Valvabex.Generics;

namespace Valvabex.Utilities.PAdmin
{
    internal static class Extensions
    {
        /// <summary>
        /// The object's data contract XML.
        /// </summary>
        internal static string ToXML(this object ToSerialize)
        {
            return Serialization.ToXML(ToSerialize);
        }
    }
}
