/*
 * Lets an IEditorContext be read or assigned as the keyboard editor context.
 */
using Valvabex.UI.ViewModels;

namespace Valvabex.UI.Common
{
    public interface IKeyboardPropertyEditor
    {
        IEditorContext KeyboardEditorContext
        { get; set; }
    }
}
