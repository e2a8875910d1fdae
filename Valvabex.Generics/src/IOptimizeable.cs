namespace Valvabex.Generics
{
    /// <summary>Interface to an object that can be optimized</summary>
	public interface IOptimizeable
	{
        /// <summary>Optimize this instance</summary>
		void Optimize ();
	}
}
