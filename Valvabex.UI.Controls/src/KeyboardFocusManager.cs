/*
 * Keeps keyboard focus on one of a set of registered elements as they show and hide. The manager
 * handles IsVisibleChanged for each registered element, and the handler queues UpdateFocus on the
 * element's dispatcher. UpdateFocus either keeps the visible element that already has keyboard
 * focus or moves focus to the visible element with the lowest Priority. Elements join and leave
 * through AddElement and RemoveElement, which the InputManager attached property calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Valvabex.UI.Controls
{
    public class KeyboardFocusManager : DependencyObject
    {
        #region Attached Properties

        /// <summary>
        /// Lower values win when focus is reassigned, because UpdateFocus sorts in ascending order.
        /// </summary>
        public static readonly DependencyProperty PriorityProperty =
            DependencyProperty.RegisterAttached("Priority",
                                                typeof (int),
                                                typeof (KeyboardFocusManager),
                                                new FrameworkPropertyMetadata(OnPriorityChanged));

        private static void OnPriorityChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
        }

        public static int GetPriority(DependencyObject element)
        {
            return (int) element.GetValue(PriorityProperty);
        }

        public static void SetPriority(DependencyObject element, int value)
        {
            element.SetValue(PriorityProperty, value);
        }

        #endregion

        #region Invalidation attached property

        /// <summary>
        /// When set on an element whose visibility changes, focus is reassigned by priority even if
        /// a managed element already holds keyboard focus.
        /// </summary>
        public static readonly DependencyProperty InvalidatesFocusProperty =
            DependencyProperty.RegisterAttached("InvalidatesFocus",
                                                typeof (bool),
                                                typeof (KeyboardFocusManager),
                                                new FrameworkPropertyMetadata(OnInvalidatesFocusChanged));

        private static void OnInvalidatesFocusChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
        }

        public static bool GetInvalidatesFocus(DependencyObject element)
        {
            return (bool) element.GetValue(InvalidatesFocusProperty);
        }

        public static void SetInvalidatesFocus(DependencyObject element, bool value)
        {
            element.SetValue(InvalidatesFocusProperty, value);
        }

        #endregion

        /// <summary>
        /// The list and the IsVisibleChanged subscription keep a reference to each element until
        /// RemoveElement is called.
        /// </summary>
        private List<FrameworkElement> _managedElements = new List<FrameworkElement>();

        public void AddElement(FrameworkElement element)
        {
            // The Contains check stops an element from being subscribed twice.
            if (!_managedElements.Contains(element))
            {
                element.IsVisibleChanged += Element_IsVisibleChanged;
                _managedElements.Add(element);
            }
        }

        public void RemoveElement(FrameworkElement element)
        {
            if (_managedElements.Contains(element))
            {
                _managedElements.Remove(element);
                element.IsVisibleChanged -= Element_IsVisibleChanged;
            }
        }

        protected virtual void OnManagedElementIsVisibleChanged(FrameworkElement element)
        {
            // BeginInvoke runs the update later, after the current handler returns, and
            // InvalidatesFocus is read at that time.
            element.Dispatcher.BeginInvoke(new System.Action(() => { UpdateFocus(element, GetInvalidatesFocus(element)); }));
        }

        protected void UpdateFocus(FrameworkElement element, bool forceRefresh)
        {
            // Find the visible managed element that currently has keyboard focus
            var topElement = _managedElements.FirstOrDefault(p => p.IsVisible && p.IsKeyboardFocused);


            if (topElement == null || forceRefresh)
            {
                // OrderBy is stable, so elements with equal priorities fall back to registration
                // order.
                var newTopElement = _managedElements.OrderBy(p => GetPriority(p)).FirstOrDefault(p => p.IsVisible);
                if (newTopElement != null)
                {
                    newTopElement.Focus();
                }
            }
            else
            {
                // When a different visible managed element has logical focus, keyboard focus is
                // set on that element and then taken back by the keyboard-focused element, which
                // ends up with keyboard focus.
                var focusedElement = _managedElements.FirstOrDefault(p => p.IsVisible && p.IsFocused);
                if (focusedElement != null && topElement != null && topElement != focusedElement)
                {
                    Keyboard.Focus(focusedElement);
                    topElement.Focus(); //Now we override the focused control
                }
            }
        }

        private void Element_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            OnManagedElementIsVisibleChanged(sender as FrameworkElement);
        }
    }
}
