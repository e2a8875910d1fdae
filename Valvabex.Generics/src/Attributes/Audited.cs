using System;
using System.Runtime.Serialization;
namespace Valvabex.Generics.Attributes
{
    /// <summary>
    /// <para>
    ///   This attribute denotes classes which should record calls
    /// and events for tracing.  Externally these events will be handled by a
    /// recording mechanism.
    /// </para>
    /// <para>Audited instances should correspond to a service's contract features. Service contracts define essentially the
    /// entry point to a service, and as such at the very least one trace event should occur for a service call, to represent when the call occurred,
    /// and when it has concluded (on return). Special attention should be taken, by the implementors of a service, to detail in traces any pertinent
    /// exceptions that may occur. Other operations by the service might need to be also traced, and accordingly will require the decoration of
    /// service features that might not directly correspond to service contract members.
    /// </para>
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    [DataContract(Namespace = "")]
    public class Audited : Attribute
    {
    }
}
