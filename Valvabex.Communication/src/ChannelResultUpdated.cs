using Valvabex.Communication.Structures;

namespace Valvabex.Communication
{
    /// <summary> Simple deletgate type for implementing callback
    /// on channel result updated notification </summary>
    public delegate void ChannelResultUpdated(ResultBuffer Updated);
}
