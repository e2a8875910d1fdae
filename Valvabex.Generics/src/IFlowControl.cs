namespace Valvabex.Generics
{
    /// <summary>Generalized handling of execution flow</summary>
	public interface IFlowControl
    {
        /// <summary>Abort execution</summary>
        void Abort();

        /// <summary>Pause execution for specified number of milliseconds</summary>
        /// <param name="MSec">Duration of pause in milliseconds</param>
        void Pause(int MSec);

        /// <summary>Pause execution, wait for call to Continue</summary>
        void Pause ();

        /// <summary>Continue execution, if paused</summary>
        void Continue();

        /// <summary> Fires when execution is paused </summary>
		event FlowControlHandler OnPaused;
    }
}
