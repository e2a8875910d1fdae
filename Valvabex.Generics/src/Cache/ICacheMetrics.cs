/*
 * Exposes a cache's hit and miss counts as read-only integers.
 */
namespace Valvabex.Generics.Cache
{
    public interface ICacheMetrics
    {
        int Hits { get; }
        int Misses { get; }
    }
}
