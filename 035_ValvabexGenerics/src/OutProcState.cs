using System.ServiceModel;

namespace Valvabex.Generics
{
    public enum OutProcState
    {
        Unknown = 0,
        Idle = 1,
        Ready = 2,
        Busy = 3,
        Complete = 10
    }

}
