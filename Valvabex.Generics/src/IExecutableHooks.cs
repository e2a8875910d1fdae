namespace Valvabex.Generics
{
    /// <summary>Defines hook for an object instance that supports pre and post execution hooks</summary>
	public interface IExecutableHooks
    {
        /// <summary>Pre-execution hook</summary>
        void PreExecution();

        /// <summary>Post-execution hook</summary>
        void PostExecution();
    }
}
