namespace Valvabex.Generics
{
    /// <summary>Interface to an object that is identified by a human-readable name</summary>
	public interface INameable
	{
        /// <summary>Gets the human-readable name</summary>
        string Name { get; }
	}
}
