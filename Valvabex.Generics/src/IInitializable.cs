namespace Valvabex.Generics
{
    /// <summary>Interface to an object that can initialize itself</summary>
	public interface IInitializable
	{
        /// <summary>Initialize the object</summary>
		void Initialize ();
	}
}
