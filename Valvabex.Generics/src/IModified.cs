namespace Valvabex.Generics
{
    /// <summary>Interface to an object that can determine whether or not it has been modified</summary>
    public interface IModified
	{
        /// <summary>Gets a boolean value indicating whether or not the object has been modified</summary>
        bool      HasBeenModified  { get; }
	}
}
