/*
 * Reads and writes values by key; ICache exposes one as its Provider.
 */
namespace Valvabex.Generics.Cache
{
    public interface ICacheProvider<TKey,TValue> 
        where TKey: CachedKey
        where TValue: ICached
    {
        TValue Read(TKey ToRetrieve);
        void Write(TKey ToRetrieve, TValue ToWrite);
    }
}
