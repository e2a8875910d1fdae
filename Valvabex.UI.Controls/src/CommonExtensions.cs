/*
 * Extension helpers for WPF visual-tree work: reading a pointer position from mouse or touch
 * input, hit testing for the nearest ancestor of a given type, searching descendants and
 * ancestors, copying bindings, and fetching named template parts. Every tree walker goes through
 * VisualTreeHelper, so it sees only visual children and parents, not logical ones.
 * GetVisualParent<T> is built on the predicate overload, and Clone calls itself for the inner
 * bindings of multi and priority bindings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Valvabex.UI.Controls
{
    public static class CommonExtensions
    {
        /// <summary>
        /// The event must be a TouchEventArgs or a MouseEventArgs. Touch input reads the touch
        /// point relative to the element, and every other event is treated as mouse input.
        /// </summary>
        public static Point GetPosition(this IInputElement inputElement, InputEventArgs e)
        {
            var touchEventArgs = e as TouchEventArgs;

            var previewPosition = new Point();
            if (touchEventArgs != null)
                previewPosition = touchEventArgs.GetTouchPoint(inputElement).Position;
            else
                previewPosition = (e as System.Windows.Input.MouseEventArgs).GetPosition(inputElement);

            return previewPosition;
        }

        /// <summary>
        /// Hit tests at p, given in the reference's coordinates, then walks from the hit visual up
        /// through its visual parents. It returns the first one that is a T, including the hit
        /// visual itself, or null.
        /// </summary>
        public static T GetTopmostVisual<T>(this Visual reference, Point p) where T : class
        {
            HitTestResult hitTestResult = VisualTreeHelper.HitTest(reference, p);
            if (hitTestResult != null)
            {
                DependencyObject current = hitTestResult.VisualHit;
                var uiElement = current as UIElement;
                // A hit on a UIElement that is not visible ends the search with null instead of
                // climbing to its ancestors.
                if (uiElement != null)
                {
                    if (!uiElement.IsVisible)
                        return null;
                }
                while (current != null)
                {
                    T castedParent = current as T;
                    if (castedParent != null) return castedParent;
                    current = VisualTreeHelper.GetParent(current);
                }
            }
            return null;
        }


        /// <summary>
        /// Depth-first, pre-order search: each node is checked before its children, and children
        /// are visited in index order, so the first match in tree order wins. Recursive calls use
        /// the default, so with checkParentType false only the starting node itself is excluded.
        /// </summary>
        public static T GetFirstChild<T>(this DependencyObject parent, bool checkParentType = true) where T : class
        {
            T castedParent = parent as T;
            if (checkParentType && castedParent != null)
                return castedParent;

            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; ++i)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                castedParent = child.GetFirstChild<T>();
                if (castedParent != null)
                    return castedParent;
            }

            return null;
        }



        /// <summary>
        /// Collects matching nodes, placing each node after its own descendants; the starting node
        /// is tested only when it has no children. Example: a Grid holding a Border that holds a
        /// TextBlock, with a predicate accepting all three, yields TextBlock then Border, and the
        /// Grid is never tested.
        /// </summary>
        public static IEnumerable<DependencyObject> GetChildren(this DependencyObject parent,
            Predicate<DependencyObject> predicate, bool skipNotVisibleParent = true)
        {
            List<DependencyObject> children = new List<DependencyObject>();
            int count = VisualTreeHelper.GetChildrenCount(parent);
            // A parent that is a UIElement not set to Visible gets count -1, which skips both
            // branches and returns an empty list, so its subtree is pruned. The nested calls below
            // use the default, so this pruning applies at every deeper level even when the caller
            // passes false.
            if (skipNotVisibleParent)
            {
                var visualParent = parent as UIElement;
                if (visualParent != null && visualParent.Visibility != Visibility.Visible)
                    count = -1;
            }

            // A node without visual children is tested against the predicate itself. This is how
            // leaves enter the list, including the starting node when it is a leaf.
            if (count == 0)
            {
                if (predicate(parent))
                    children.Add(parent);
            }
            else
            {
                for (int i = 0; i < count; ++i)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);
                    children.AddRange(child.GetChildren(predicate));
                    // The last-item check stops a childless child from being added twice, since
                    // its own recursive call already added it. A hidden child is still tested here
                    // even though its descendants were pruned.
                    if (predicate(child) && (children.Count == 0 || children[children.Count - 1] != child))
                        children.Add(child);
                }
            }
            return children;
        }

        /// <summary>
        /// Searches strict ancestors only, so the element itself is never returned.
        /// </summary>
        public static T GetVisualParent<T>(this DependencyObject child) where T : class
        {
            return child.GetVisualParent(p => p is T) as T;
        }

        /// <summary>
        /// Null input gives null. Otherwise the method climbs visual parents until the predicate
        /// accepts one or the root has been passed.
        /// </summary>
        public static DependencyObject GetVisualParent(this DependencyObject child, Predicate<DependencyObject> predicate)
        {
            if (child == null)
                return null;
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            while (parent != null)
            {
                if (predicate(parent))
                    return parent;
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }

        /// <summary>
        /// Builds a new binding of the same kind and copies its settings. Converters, paths,
        /// validation rules and other object-valued settings are shared by reference, not
        /// duplicated. A type other than Binding, MultiBinding or PriorityBinding, or a null
        /// argument, ends in NotSupportedException.
        /// </summary>
        public static BindingBase Clone(this BindingBase bindingBase)
        {
            Binding binding = bindingBase as Binding;
            if (binding != null)
            {
                Binding newBinding = new Binding();
                // A WPF Binding accepts only one of Source, RelativeSource and ElementName, so
                // just one is copied, preferred in that order.
                if (binding.Source != null)
                    newBinding.Source = binding.Source;
                else if (binding.RelativeSource != null)
                    newBinding.RelativeSource = binding.RelativeSource;
                else if (binding.ElementName != null)
                    newBinding.ElementName = binding.ElementName;

                newBinding.AsyncState = binding.AsyncState;
                newBinding.BindingGroupName = binding.BindingGroupName;
                newBinding.BindsDirectlyToSource = binding.BindsDirectlyToSource;
                newBinding.Converter = binding.Converter;
                newBinding.ConverterCulture = binding.ConverterCulture;
                newBinding.ConverterParameter = binding.ConverterParameter;
                newBinding.FallbackValue = binding.FallbackValue;
                newBinding.IsAsync = binding.IsAsync;
                newBinding.Mode = binding.Mode;
                newBinding.NotifyOnSourceUpdated = binding.NotifyOnSourceUpdated;
                newBinding.NotifyOnTargetUpdated = binding.NotifyOnTargetUpdated;
                newBinding.NotifyOnValidationError = binding.NotifyOnValidationError;
                newBinding.Path = binding.Path;
                newBinding.StringFormat = binding.StringFormat;
                newBinding.TargetNullValue = binding.TargetNullValue;
                newBinding.UpdateSourceExceptionFilter = binding.UpdateSourceExceptionFilter;
                newBinding.UpdateSourceTrigger = binding.UpdateSourceTrigger;
                newBinding.ValidatesOnDataErrors = binding.ValidatesOnDataErrors;
                newBinding.ValidatesOnExceptions = binding.ValidatesOnExceptions;
                newBinding.XPath = binding.XPath;
                foreach (var validationRule in binding.ValidationRules)
                {
                    newBinding.ValidationRules.Add(validationRule);
                }
                return newBinding;
            }

            MultiBinding multiBinding = bindingBase as MultiBinding;
            if (multiBinding != null)
            {
                MultiBinding newMultiBinding = new MultiBinding();
                newMultiBinding.BindingGroupName = multiBinding.BindingGroupName;
                newMultiBinding.Converter = multiBinding.Converter;
                newMultiBinding.ConverterCulture = multiBinding.ConverterCulture;
                newMultiBinding.ConverterParameter = multiBinding.ConverterParameter;
                newMultiBinding.FallbackValue = multiBinding.FallbackValue;
                newMultiBinding.Mode = multiBinding.Mode;
                newMultiBinding.NotifyOnSourceUpdated = multiBinding.NotifyOnSourceUpdated;
                newMultiBinding.NotifyOnTargetUpdated = multiBinding.NotifyOnTargetUpdated;
                newMultiBinding.NotifyOnValidationError = multiBinding.NotifyOnValidationError;
                newMultiBinding.StringFormat = multiBinding.StringFormat;
                newMultiBinding.TargetNullValue = multiBinding.TargetNullValue;
                newMultiBinding.UpdateSourceExceptionFilter = multiBinding.UpdateSourceExceptionFilter;
                newMultiBinding.UpdateSourceTrigger = multiBinding.UpdateSourceTrigger;
                newMultiBinding.ValidatesOnDataErrors = multiBinding.ValidatesOnDataErrors;
                newMultiBinding.ValidatesOnExceptions = multiBinding.ValidatesOnExceptions;
                foreach (var validationRule in multiBinding.ValidationRules)
                {
                    newMultiBinding.ValidationRules.Add(validationRule);
                }
                // Inner bindings are cloned recursively, so the copy does not share them with the
                // original.
                foreach (var innerBinding in multiBinding.Bindings)
                {
                    newMultiBinding.Bindings.Add(innerBinding.Clone());
                }
                return newMultiBinding;
            }

            PriorityBinding priorityBinding = bindingBase as PriorityBinding;
            if (priorityBinding != null)
            {
                // A priority binding carries over only these four settings plus its inner
                // bindings.
                PriorityBinding newPriorityBinding = new PriorityBinding
                {
                    BindingGroupName = priorityBinding.BindingGroupName,
                    FallbackValue = priorityBinding.FallbackValue,
                    StringFormat = priorityBinding.StringFormat,
                    TargetNullValue = priorityBinding.TargetNullValue
                };
                foreach (var innerBinding in priorityBinding.Bindings)
                {
                    newPriorityBinding.Bindings.Add(innerBinding.Clone());
                }
                return newPriorityBinding;
            }
            throw new NotSupportedException("Failed to clone binding");
        }

        /// <summary>
        /// Returns null for a null control, for a missing part name, or when the part found is not
        /// a T.
        /// </summary>
        public static T GetTemplateChild<T>(this Control control, string childName, bool applyTemplateIfNeed) where T : class
        {
            if (control == null)
                return null;

            // Apply template if need
            if (!control.IsLoaded && applyTemplateIfNeed)
            {
                // FindName cannot see parts of a template whose tree has not been built, which can
                // be the case before the control loads. ApplyTemplate builds that tree.
                control.ApplyTemplate();
            }
            return control.Template.FindName(childName, control) as T;
        }

            
    }
}
