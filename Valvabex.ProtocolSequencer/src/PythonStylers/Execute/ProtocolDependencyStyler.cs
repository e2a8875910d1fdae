/*
 * Styles a dependency-call element as a Runtime.Execute line that names another protocol. As a
 * side effect it records that protocol in the dependency list stored on the element, so the list
 * fills up while elements are being styled. A missing Protocol or Protocols key fails its check
 * before anything is added.
 */
using System;
using Valvabex.Generics;

namespace Valvabex.Protocols.Sequencer.PythonStylers.Execute
{
    public class ProtocolDependencyStyler : PythonStyler
    {
    	public ProtocolDependencyStyler()
        {
            Name = ProtocolStylerDefaults.Execute.Dependency.Name;
            ID = GuidFactory.FromString(typeof(ProtocolElementStyler), Name);
        }
        public override string Style(IProtocolElement ToStyle)
        {
            Validate();
            Validations.NotNull(ToStyle, "ToStyle").Validate();
            IParameter protocol, protocols;
            Validations.IsTrue(ToStyle.Parameters.TryGetValue(ProtocolStylerDefaults.Execute.Dependency.Value, out protocol), ProtocolStylerDefaults.Execute.Dependency.Value);
            Validations.IsTrue(ToStyle.Parameters.TryGetValue(ProtocolStylerDefaults.Execute.Dependency.Dependents, out protocols), ProtocolStylerDefaults.Execute.Dependency.Dependents);
            // A new Protocol is built from the stored one; that same instance is added to the
            // dependents list and supplies the emitted name.
            Protocol prot = new Protocol(protocol.AsTypeOf<Protocol>());
            protocols.AsTypeOf<ProtocolParameters>().AddDependentProtocol(prot);
            return string.Format("Runtime.Execute(\"\"\"{0}\"\"\")", prot.Name) + Environment.NewLine;
        }
    }
}
