namespace Valvabex.Generics
{
    /// <summary>Interface to an object that can execute</summary>
	public interface IExecutable
	{
        /// <summary>Execute this instance</summary>
        void Execute();
	}
}
