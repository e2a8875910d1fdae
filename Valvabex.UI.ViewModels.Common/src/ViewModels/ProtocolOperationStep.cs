/*
 * Keeps a step object of type T behind each operation view model, so the operation tree and the
 * step tree keep the same shape. The constructor creates a new T, and OnStepChanged then takes its
 * name as the operation Name. When an operation gets a new parent, its step is moved into the
 * parent's container step at the operation's position. GetStep with updateAll rebuilds a
 * container's child steps from Operations, recursively, and always copies Name back before
 * returning.
 */
using Valvabex.ClientCore;
using Valvabex.Security;
using Valvabex.UI.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Valvabex.UI.ViewModels
{
    /// <summary>
    /// Generic operation step.
    /// </summary>
    public class ProtocolOperationStep<T> : ProtocolOperationBase where T : Step,new()
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ProtocolOperationStep()
        {
            Step = new T();
        }


        /// <summary>
        /// Returns a <see cref="Step"/> object for the current operation.
        /// </summary>
        /// <param name="updateAll">When <b>true</b> indicates that a step for child operation needs to be created.</param>
        public override Step GetStep(bool updateAll)
        {
            if (updateAll)
            {
                // Only a ContainerStep holds child steps; for any other step, updateAll goes
                // straight to the name copy.
                ContainerStep parent = Step as ContainerStep;
                if (parent != null)
                {
                    // Clearing first and then re-adding each child's step in Operations order
                    // makes the step list match the operation list after reorders or removals.
                    parent.RemoveAll();
                    foreach (ProtocolOperationBase child in Operations)
                    {
                        parent.AddStep(child.GetStep(updateAll));
                    }
                }
            }
            // Name is copied on every call, so the returned step carries the current name even
            // when updateAll is false.
            Step.Name = Name;
            return Step;
        }

        /// <summary>
        /// Updates protocol step based on updated parent.
        /// </summary>
        protected override void OnParentOperationChanged(ProtocolOperationBase old)
        {
            base.OnParentOperationChanged(old);
            // While the protocol is loading, the step tree is left as it is and no steps are
            // moved.
            if (Protocol != null && Protocol.IsLoading)
            {
                return;
            }
            if (ParentOperation != null)
            {
                ContainerStep parentStep = ParentOperation.GetStep(false) as ContainerStep;
                if (parentStep != null)
                {
                    IList<Step> items = parentStep.Steps as IList<Step>;
                    if (items != null)
                    {
                        int index = ParentOperation.Operations.IndexOf(this);
                        // Removing first keeps the step from being listed twice. For example, an
                        // operation at index 3, with 2 steps left after removal, is appended
                        // instead of inserted.
                        if (items.Contains(Step))
                        {
                            items.Remove(Step);
                        }
                        if (index > items.Count - 1)
                        {
                            items.Add(Step);
                        }
                        else
                        {
                            items.Insert(index, Step);
                        }
                    }
                }
            }
            if (old != null)
            {
                ContainerStep oldParentStep = old.GetStep(false) as ContainerStep;
                if (oldParentStep != null)
                {
                    // The step is detached from the old parent's container only after it has been
                    // placed under the new parent.
                    oldParentStep.RemoveStep(Step);
                }
            }
        }


        #region Protocol dependencies

        /// <summary>
        /// Left empty, so base calls that refresh estimates leave EstimatedDuration unchanged for
        /// this step.
        /// </summary>
        public override void UpdateEstimatedDuration(object parameters=null)
        {
        }

        #endregion

        #region Protocol step binding properties
        /// <summary>
        /// Step to be used for this operation.
        /// </summary>
        public T Step
        {
            get
            {
                return _step;
            }
            set
            {
                if (_step != value)
                {
                    T old = _step;
                    _step = value;
                    OnStepChanged(old);
                }
            }
        }


        /// <summary>
        /// Binding to step expanded state.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                // Expanded state has no field here and lives on the step, so it travels with the
                // step returned by GetStep.
                return Step.IsExpanded;
            }
            set
            {
                if (Step.IsExpanded != value)
                {
                    Step.IsExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        /// <summary>
        /// Private implementation for <see cref="Step"/>.
        /// </summary>
        T _step;

        /// <summary>
        /// Updates UI and dependent properties when step changes.
        /// </summary>
        protected virtual void OnStepChanged(T oldStep)
        {
            // Assigning Name raises the base change notification, which refreshes ParametersInfo
            // and, when a protocol is set, marks it modified.
            Name = Step.Name;
        }
        #endregion

    }
}
