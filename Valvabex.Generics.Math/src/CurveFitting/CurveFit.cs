#region

using System;
using Valvabex.Generics.Math.Extensions;
using CenterSpace.NMath.Core;
using CenterSpace.NMath.Stats;

#endregion

namespace Valvabex.Generics.Math.CurveFitting
{
    /// <summary>
    ///   Provides the base-class object definition for most curve-fitting classes.
    /// </summary>
    public abstract class CurveFit : BaseFit
    {
        #region Protected methods / constructors

        protected CurveFit() {}

        #endregion
    }
}
