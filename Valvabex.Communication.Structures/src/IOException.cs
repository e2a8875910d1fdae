/*
 * Exposes the EXCP fields to the command layer. FieldsCommand and FieldsQuery return the names of
 * the fields to send or read, and Name reports the base name EXCP rather than IOException.
 */
using System.Collections;
using System.Collections.Generic;
using Valvabex.Generics;

namespace Valvabex.Communication.Structures
{
    public class IOException : EXCP, ICommandStructure, IFieldsContainer, INameable
    {
        public IOException()
        { }

        /// <summary>
        /// Lists code always and s only when it is non-empty; sts is never sent.
        /// </summary>
        public IList FieldsCommand
        {
            get
            {
                IList fields = new List<string>();
                fields.Add("code");
                if (!string.IsNullOrEmpty(s))
                    fields.Add("s");
                return fields;
            }
        }

        public IList FieldsQuery
        {
            get
            {
                List<string> fields = new List<string>();
                fields.Add("code");
                fields.Add("s");
                return fields;
            }
        }

        public string Name
        {
            get
            {
                return typeof(EXCP).Name;
            }
        }
    }
}
