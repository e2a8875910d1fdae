namespace Valvabex.Generics
{
    /// <summary>Interface to an object that has tags attached</summary>
	public interface ITagged
    {
        /// <summary>Gets list of tags associated with this instance of an object</summary>
        ParameterList      Tags { get; }
    }
}
