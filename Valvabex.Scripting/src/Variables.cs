/*
 * Named values that a script reads and writes. Variable is a named parameter, and VariableList
 * holds variables keyed by name, copying their values into a script scope before a run and back
 * out afterwards.
 */
using System;
using System.Text;

using Valvabex.Generics;
using Valvabex.Generics.Collections;
using Valvabex.Generics.Extensions;

using Microsoft.Scripting.Hosting;

namespace Valvabex.Scripting
{
    public class Variable : Parameter
    {
        /// <summary>
        /// Converts to the variable's name, not its value: a Variable named "count" with value 5
        /// becomes "count".
        /// </summary>
        public static implicit operator string(Variable ToCast)
        {
            Validations.NotNull(ToCast, "ToCast");
            return Validations.NotNullNorEmpty(ToCast.Name, "ToCast.Name");
        }

        /// <summary>
        /// Every public constructor chains here, so a null or empty name is rejected before any
        /// value is set.
        /// </summary>
        protected Variable(string Name)
        {
            Validations.NotNullNorEmpty(Name, "Name");
            base.Name = Name;
        }

        public Variable(string Name, int InitialValue)
            : this(Name)
        {
            base.Value = InitialValue;
        }

        public Variable(string Name, string InitialValue)
            : this(Name)
        {
            base.Value = InitialValue;
        }

        public Variable(string Name, object InitialValue)
            : this(Name)
        {
            this.Value = InitialValue;
        }
    }

    public class VariableList : ParameterList
    {
        public override string ToString()
        {
            Validations.NotNull(this.Values, "Values");

            StringBuilder ToReturn = new StringBuilder();

            // One line per entry in the form name = value; count holding 5 gives "count = 5"
            // followed by a newline.
            foreach (Parameter ParamToOutput in this.Values)
                ToReturn.AppendFormat("{0} = {1}" + Environment.NewLine, ParamToOutput.Name, ParamToOutput.Value);

            return ToReturn.ToString();
        }

        public virtual void LoadIntoScope(ScriptScope Scope, bool SkipExisting)
        {
            lock (this)
            {
                // Uses each dictionary key as the scope name, not the parameter's Name property.
                foreach (string ParameterName in this.Keys)
                {
                    ScriptUtils.AddToScope(Scope, ParameterName, this[ParameterName].Value, SkipExisting);
                }
            }
        }

        public virtual void SaveFromScope(ScriptScope Scope)
        {
            lock (this)
            {
                // Only keys already in the list are refreshed; a value the script created under a
                // new name is ignored, and a listed name missing from the scope keeps its old
                // value.
                foreach (string ParameterName in this.Keys)
                {
                    if (Scope.ContainsVariable(ParameterName))
                    {
                        //Checking If the script has a variable does a deep scan through the script execution stack, whereas ContainsKey
                        //checks the flat dictionary at the top of the data stack, not the script's potentially deep stack
                        this[ParameterName].Value = Scope.GetVariable<object>(ParameterName);
                    }
                }
            }
        }
    }
}
