/*
 * Adds Shake extension methods to IMotionController. The single-axis overload wraps the axis in a
 * one-element list and forwards it to the list overload. The list overload packs the shake
 * definition and axes into ShakeParameters and calls the controller's own Shake with them.
 */
using Valvabex.Communication;
using Valvabex.Instruments.Parameters;
using Valvabex.Generics;
using Valvabex.Instruments;
using System.Collections.Generic;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Exposes instrument specific extensions
    /// </summary>
    public static class ProxyExtensions
    {
        public static void Shake(this Instruments.IMotionController motionController, Shake shakeDef, ShakedAxis axis)
        {
            Shake(motionController, shakeDef, new List<ShakedAxis> { axis });
        }

        public static void Shake(this Instruments.IMotionController motionController, Shake shakeDef, List<ShakedAxis> axes)
        {
            ShakeParameters motionShakeParameters = new ShakeParameters(shakeDef, axes);
            motionController.Shake(motionShakeParameters);
        }
    }
}
