using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Valvabex.Generics.Business;
using Valvabex.Generics;

namespace Valvabex.Communication.Structures
{
    /// <summary>
    /// Abstract class SESSION from DynamicCommands
    /// </summary>
    public abstract class Session : SESSION, ICommandStructure, IFieldsContainer, INameable
    {
        #region IFieldsContainer Members

        public IList FieldsCommand
        {
            // Session structures carry no fields, and each access returns a new empty list.
            get { return new List<String>(); }
        }

        public IList FieldsQuery
        {
            get { return new List<String>(); }
        }

        #endregion

        #region INameable Members

        /// <summary>
        /// Each subclass supplies the name that is sent as the session keyword.
        /// </summary>
        public abstract String Name { get; }
        #endregion
    }

    /// <summary>
    /// Session initialization command structure. Used with 'HSESS' command.
    /// </summary>
    public class SessionInit : Session, ICommandStructure, IFieldsContainer, INameable
    {
        #region SESSION Members

        public override String Name
        {
            // Sent as the keyword with HSESS to open a session.
            get { return "HINIT"; }
        }
        #endregion
    }

    /// <summary>
    /// Session termination command structure. Used with 'HSESS' command.
    /// </summary>
    public class SessionTerm : Session, ICommandStructure, IFieldsContainer, INameable
    {
        #region SESSION Members

        public override String Name
        {
            // Sent as the keyword with HSESS to end a session.
            get { return "HTERM"; }
        }
        #endregion
    }

    /// <summary>
    /// Session ping command structure. Used with 'HSESS' command.
    /// </summary>
    public class SessionPing : Session, ICommandStructure, IFieldsContainer, INameable
    {
        #region SESSION Members

        public override String Name
        {
            // Sent as the keyword with HSESS to keep a session alive.
            get { return "HPING"; }
        }
        #endregion
    }

    /// <summary>
    /// Session debug command structure. Used with 'HSESS' command.
    /// </summary>
    public class SessionDebug : Session, ICommandStructure, IFieldsContainer, INameable
    {
        #region SESSION Members

        public override String Name
        {
            get { return "HDEBUG"; }
        }
        #endregion
    }

    /// <summary>
    /// Session Status command structure.
    /// </summary>
    public class SessionStatus : Session, ICommandStructure, IFieldsContainer, INameable
    {
        /// <summary>
        /// Actual session Status communication command.
        /// </summary>
        public const string Command = "HSESS";

        #region INameable Members

        public override String Name
        {
            // The status structure's name is the HSESS command itself.
            get { return SessionStatus.Command; }
        }

        #endregion
    }
}
