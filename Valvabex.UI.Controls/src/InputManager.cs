/*
 * Provides the attached property that enrolls an element with a KeyboardFocusManager. Setting it
 * registers the element with the new manager and unregisters it from the previous one, so moving
 * an element between managers leaves it in one.
 */
using System.Windows;

namespace Valvabex.UI.Controls
{
    public static class InputManager
    {
        #region KeyboardFocusManager attached properties (Read/Write)

        public static readonly DependencyProperty KeyboardFocusManagerProperty =
        DependencyProperty.RegisterAttached("KeyboardFocusManager",
                                            typeof(KeyboardFocusManager),
                                            typeof(InputManager),
                                            new FrameworkPropertyMetadata(OnKeyboardFocusManagerChanged));

        private static void OnKeyboardFocusManagerChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            // The element is cast to FrameworkElement because the manager tracks that type. It is
            // added to the new manager before it is removed from the old one.
            var newInputManager = e.NewValue as KeyboardFocusManager;
            var frameworkElement = element as FrameworkElement;
            if (newInputManager != null)
            {
                newInputManager.AddElement(frameworkElement);
            }

            var oldInputManager = e.OldValue as KeyboardFocusManager;
            if (oldInputManager != null)
            {
                oldInputManager.RemoveElement(frameworkElement);
            }
        }

        public static KeyboardFocusManager GetKeyboardFocusManager(DependencyObject element)
        {
            return (KeyboardFocusManager)element.GetValue(KeyboardFocusManagerProperty);
        }

        public static void SetKeyboardFocusManager(DependencyObject element, KeyboardFocusManager value)
        {
            element.SetValue(KeyboardFocusManagerProperty, value);
        }

        #endregion
    }
}
