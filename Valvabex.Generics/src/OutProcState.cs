using System.ServiceModel;

namespace Valvabex.Generics
{
    public enum OutProcState
    {
        Unknown = 0,
        Idle = 1,
        /// <summary>The master writes its request while the context is still idle.</summary>
        Write = Idle,
        Ready = 2,
        Busy = 3,
        Complete = 10
    }

}
