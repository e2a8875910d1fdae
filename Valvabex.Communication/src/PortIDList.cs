/*
 * Holds port identities and compares this list against a baseline. Entries match by Name and
 * ClassName, not by reference, and CompareTo uses that same rule to build both difference lists.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Valvabex.Generics;

namespace Valvabex.Communication
{
    public class PortIDList : List<IPortID>, IPortIDList
    {
        #region IPortIDList Members

        /// <summary>
        /// Added gets entries of this list that BaseLine lacks, and Removed gets BaseLine entries
        /// this list lacks. Both are new lists, so neither input is changed.
        /// </summary>
        public void          CompareTo(IPortIDList BaseLine, out IPortIDList Added, out IPortIDList Removed)
        {
            Added = new PortIDList();
            Removed = new PortIDList();

            foreach (IPortID Exists in this)
                if (!BaseLine.Contains(Exists))
                    Added.Add(Exists);

            foreach (IPortID Removes in BaseLine)
                if (!this.Contains(Removes))
                    Removed.Add(Removes);
        }

        public bool Contains(IPortID Item)
        {
            return base.Find(delegate(IPortID bk)
            {
                return bk.Name == Item.Name && bk.ClassName == Item.ClassName;
            }) != null;
        }
        #endregion

        /// <summary>
        /// An empty list falls back to the default type-name text. Otherwise each entry is appended
        /// as ClassName.Name with nothing between entries.
        /// </summary>
        public override string ToString()
        {
            if (Count == 0)
                return base.ToString();

            StringBuilder sb = new StringBuilder();

            foreach (IPortID identity in this)
                sb.AppendFormat("{0}.{1}", identity.ClassName, identity.Name);

            return sb.ToString();
        }
    }
}
