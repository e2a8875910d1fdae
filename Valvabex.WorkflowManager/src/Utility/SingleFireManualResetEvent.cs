/*
 * ManualResetEventSlim whose Reset does nothing when called through this type, so a set event
 * stays set; calls through a ManualResetEventSlim reference still reach the base Reset.
 */
namespace Valvabex.WorkflowManager.Utility
{
    using System.Threading;

    public sealed class SingleFireManualResetEvent : ManualResetEventSlim
    {
        public SingleFireManualResetEvent(bool InitialState = false) : base(InitialState)
        {
        }

        //------------------------------------------------

        public new void Reset()
        {
        }
    }
}
