/*
 * Runtime parameters for a script, declared to contain a Channel under 'CommunicationChannel',
 * that can copy every value into a script scope by key.
 */
using System;

using Valvabex.Generics;
using Valvabex.Generics.Attributes;

using Microsoft.Scripting.Hosting;

using Valvabex.Communication;
using System.Runtime.Serialization;

namespace Valvabex.Scripting
{
    [KnownType(typeof(Channel))]
    [Contains(Key = "CommunicationChannel", Type = typeof(Channel))]
    public class ScriptParameters : RuntimeParameters
    {
        public virtual void LoadIntoScope(ScriptScope Scope, bool SkipExisting)
        {
            // With SkipExisting true, variables already in the scope are kept; with false, they
            // are overwritten. The lock serialises the copy with other code that locks this list.
            lock (this)
            {
                foreach (string ParameterName in this.Keys)
                {
                    ScriptUtils.AddToScope(Scope, ParameterName, this[ParameterName].Value, SkipExisting);
                }
            }
        }
    }
}
