namespace Valvabex.Generics
{
    /// <summary>Interface to an objec that can refresh itself</summary>
	public interface IRefreshable
	{
        /// <summary>Refresh the object</summary>
        void Refresh();
	}
}
