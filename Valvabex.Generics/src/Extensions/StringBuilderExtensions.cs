using System.Text;

namespace Valvabex.Generics.Extensions
{
    /// <summary>
    /// Appends under a lock on the builder, so writers and a reader that drains the builder under
    /// the same lock do not interleave.
    /// </summary>
    public static class StringBuilderExtensions
    {
        public static StringBuilder AppendSafe(this StringBuilder Builder, string Text)
        {
            lock (Builder)
                return Builder.Append(Text);
        }

        public static StringBuilder ClearSafe(this StringBuilder Builder)
        {
            lock (Builder)
                return Builder.Clear();
        }
    }
}
