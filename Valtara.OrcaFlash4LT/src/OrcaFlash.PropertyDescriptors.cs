using Valvabex.Generics.Imaging.Interfaces;
using Valvabex.Generics.Imaging;
using Valvabex.Generics;
using Valvabex.Generics.Extensions;
using System;

namespace Valtara.OrcaFlash4LT
{
    /// <summary>
    /// Identifies properties that should be configured 
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class OrcaFlashProperty : Attribute
    {

    }

    /// <summary>
    /// Identifies properties that must be polled to establish their current value
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class OrcaFlashDynamicProperty : Attribute
    {
    }
}
