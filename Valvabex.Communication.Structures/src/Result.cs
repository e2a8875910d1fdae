/*
 * Supplies the field lists and the name for the RES-derived result structure. Each get builds a
 * new list holding the one entry "r", so changing a returned list does not affect later reads.
 */
using System;
using System.Collections.Generic;
using Valvabex.Generics.Business;
using System.Collections;
using Valvabex.Generics;

namespace Valvabex.Communication.Structures
{
    public class Result : RES, ICommandStructure, IFieldsContainer, INameable
    {
        #region IFieldsContainer Members

        public IList FieldsCommand
        {
            get { List<String> RetVal = new List<String>(); RetVal.Add("r"); return RetVal; }
        }

        public IList FieldsQuery
        {
            get { List<String> RetVal = new List<String>(); RetVal.Add("r"); return RetVal; }
        }

        #endregion
        #region IEntity<string> Members

        public String Name
        {
            // Reports the base type's simple name, "RES", not "Result".
            get { return typeof(RES).Name; }
        }

        #endregion
    }
}
