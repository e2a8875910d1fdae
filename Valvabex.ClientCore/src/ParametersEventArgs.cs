using System;
using log4net;
using Valvabex.Generics;
using Valvabex.ProtocolManager;
using Valvabex.Generics.Collections;

namespace Valvabex.ClientCore
{
    /// <summary>
    /// ParametersEventArgs
    /// </summary>
    public class ParametersEventArgs : EventArgs
    {
        #region Constructors

        /// <summary>
        /// Retunrs a new instance
        /// <param name="list">Parameters</param>
        /// </summary>
        public ParametersEventArgs(IParameters list)
        {
            // The reference is stored as given, with no null check and no copy, so later changes
            // to the list are seen by handlers.
            Parameters = list;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Returned parameters
        /// </summary>
        public IParameters Parameters { get; protected set; }

        #endregion Properties
    }
}
