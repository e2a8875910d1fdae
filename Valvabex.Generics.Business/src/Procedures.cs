/*
 * Holds the method names and optional argument arrays that Procedure invokes by reflection. Each
 * name must be non-null and non-empty when it is constructed.
 */
using System.Collections.Generic;

namespace Valvabex.Generics.Business
{
    public class ProcedureMethod : INameable
    {
        public ProcedureMethod(string NamedAs)
        {
            Name = Validations.NotNullNorEmpty(NamedAs, "NamedAs");
        }

        public virtual string Name { get; set; }
        public virtual object[] Parameters { get; set; }
    }

    public class ProcedureMethods : List<ProcedureMethod>
    {
        public ProcedureMethods()
        { }

        public ProcedureMethods(params string[] MethodNames)
            : this()
        {
            // List order is the order in which Procedure calls the methods.
            foreach (var methodName in MethodNames)
            {
                Add(new ProcedureMethod(methodName));
            }
        }
    }
}
