namespace Valvabex.Generics
{
    /// <summary>Interface to an object that needs to be compiled</summary>
	public interface ICompilable
	{
		/// <summary>Compile object</summary>
		void Compile ();
	}
}
