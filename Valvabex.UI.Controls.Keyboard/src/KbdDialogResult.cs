namespace Valvabex.UI.Controls
{
    /// <summary>
    /// Outcome of a keyboard dialog: true for OK, false for Cancel, null when closed otherwise.
    /// </summary>
    public class KbdDialogResult
    {
        public KbdDialogResult(bool? result)
        {
            Result = result;
        }

        public bool? Result { get; private set; }
    }
}
