/*
 * Marks cache keys as identifiable, adding no members of its own.
 */
namespace Valvabex.Generics.Cache
{
    public interface ICachedKey : IIdentifiable
    {
    }
}
