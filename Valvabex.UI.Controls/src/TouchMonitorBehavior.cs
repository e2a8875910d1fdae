namespace Valvabex.UI.Controls
{
    /// <summary>
    /// Tells the touch controls whether a click (and the start of a drag) is allowed now; set false
    /// while clicks must be ignored, e.g. during a multi-touch gesture.
    /// </summary>
    public static class TouchMonitorBehavior
    {
        static TouchMonitorBehavior()
        {
            IsClickEnabled = true;
        }

        public static bool IsClickEnabled { get; set; }
    }
}
