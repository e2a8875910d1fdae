/*
 * Describes a session: its user identity, its properties, its attribute flags and its creation
 * time, along with an ID and validation.
 */
using System;
using Valvabex.Generics;
using Valvabex.Security;

namespace Valvabex.Sessions
{
    public interface ISession : IIdentifiable, IValidate
    {
        Identity UserIdentity { get; }
        SessionProperties Properties { get; }
        SessionAttributes Attributes { get; }
        DateTime Created { get; }
    }
}
