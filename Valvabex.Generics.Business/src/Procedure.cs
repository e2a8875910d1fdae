/*
 * Calls a list of methods in list order on a target object, by reflection. The default target is
 * the procedure itself. Each call passes the method's stored parameters, or none.
 */
using System;
using System.Reflection;

namespace Valvabex.Generics.Business
{
    public abstract class Procedure : IProcedure
    {
        public Procedure()
        { }

        public Procedure(params string[] MethodNames)
        {
            Methods = new ProcedureMethods(MethodNames);
        }

        public virtual ProcedureMethods Methods { get; set; }

        public virtual void ExecuteFor(object ToExecuteFor)
        {
            if (Methods == null) { return; }

            foreach (var method in Methods)
            {
                MethodInfo mi = null;
                try
                {
                    // Searches public and non-public instance methods. Overloads with the same
                    // name make the lookup throw, which is reported as a resolve failure.
                    mi = ToExecuteFor.GetType().GetMethod(method.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                }
                catch
                {
                    throw new InvalidOperationException(string.Format("'{0}' failed to resolve", method.Name));
                }
                if (null == mi)
                {
                    throw new InvalidOperationException(string.Format("'{0}' not found or is inaccessible", method.Name));
                }
                else
                {
                    // An exception inside the invoked method propagates wrapped by reflection, and
                    // the remaining methods do not run.
                    mi.Invoke(ToExecuteFor, method.Parameters != null ? method.Parameters : new object[0]);
                }
            }
        }

        public virtual void Execute()
        {
            ExecuteFor(this);
        }
    }
}
