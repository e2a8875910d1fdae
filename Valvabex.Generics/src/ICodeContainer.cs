namespace Valvabex.Generics
{
    /// <summary>An interface to an object that wraps a block of code</summary>
	public interface ICodeContainer
	{
        /// <summary>Gets or sets the block of code</summary>
		string Code { get; set; }
	}
}
