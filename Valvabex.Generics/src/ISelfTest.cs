namespace Valvabex.Generics
{
    /// <summary>Interface to an object that can test itself</summary>
	public interface ISelfTest
    {
        /// <summary>Perform a self-test</summary>
        void SelfTest();
    }
}
