/*
 * Tests one cached item against criteria; ICache.Query takes one of these.
 */
namespace Valvabex.Generics.Cache
{
    public interface ICacheQuery
    {
        bool Matches(ICached Other);
    }
}
