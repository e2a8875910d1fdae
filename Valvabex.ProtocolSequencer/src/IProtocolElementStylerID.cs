using System;
using Valvabex.Generics;

namespace Valvabex.Protocols.Sequencer
{
    /// <summary>
    /// Identifies a styler by ID and name.
    /// </summary>
    public interface IProtocolElementStylerID : IIdentifiable, INameable, IValidate
    {
    }
}
