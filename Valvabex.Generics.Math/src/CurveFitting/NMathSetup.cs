namespace Valvabex.Generics.Math.CurveFitting
{
    /// <summary>
    ///   One-time set-up of the numerics library before the first fit.
    /// </summary>
    public static class NMathSetup
    {
        private static bool _initialized;

        public static void Initialize()
        {
            if (_initialized)
            {
                return;
            }
            CenterSpace.NMath.Core.NMathConfiguration.Init();
            _initialized = true;
        }
    }
}
