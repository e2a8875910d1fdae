namespace Valvabex.Generics
{
    /// <summary>Interface to an object that has a human-readable name specialized for display purposes</summary>
	public interface INameableForDisplay
    {
        /// <summary>Gets a human-readable name formatted for display</summary>
        string DisplayName { get; }
    }
}
