/*
 * Shows a keyboard dialog for some text and property name, reporting a KbdDialogResult to a
 * callback on close.
 */
using System;

namespace Valvabex.UI.Common
{
    public interface IKeyboardDialogService
    {
        string Text
        { get; set; }

        string PropertyName
        { get; set; }

        void Show(string text, string propertyName, Action<Valvabex.UI.Controls.KbdDialogResult> onClosedCallback);
    }
}
