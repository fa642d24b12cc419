/*
 * Collects a module configuration that checks every insert, removal and move before applying it.
 * Each override copies the current items, applies the change to the copy, runs Validation.Validate
 * on it, and raises ModuleListValidationUpdated with the result. The change reaches the real
 * collection, and so its change notifications, only when no handler has set Deny. A negative index
 * makes the operation return without validating or raising anything.
 */
using System;
using System.Collections.ObjectModel;

namespace Zallevia.CPX.Control
{
    /// <summary>
    /// Carries the result of validating a changed configuration to handlers. Deny starts false, and
    /// a handler sets it to cancel the change.
    /// </summary>
    public class ModuleListValidationUpdatedEventArgs
    {
        public ModuleListValidationUpdatedEventArgs(CpxValidationError error)
        {
            this.Error = error;
            this.Deny = false;
        }

        /// <summary>
        /// Set to the inserted item on insert and to the removed item on remove. It is left null on
        /// move.
        /// </summary>
        public ModuleInstance NewItem { get; set; }

        public CpxValidationError Error { get; private set; }

        public Boolean Deny { get; set; }
    }

    public class ModuleList : AdvancedObservableCollection<ModuleInstance>
    {
        public delegate void ModuleListValidationUpdatedHandler(ModuleListValidationUpdatedEventArgs e);

        public event ModuleListValidationUpdatedHandler ModuleListValidationUpdated;

        protected override void InsertItem(int index, ModuleInstance item)
        {
            if (index < 0)
                return;

            //Validate new configuration
            var list = new ObservableCollection<ModuleInstance>(this);
            list.Insert(index, item);
            // The error returned by Validate for the changed copy is passed on as is; whether Deny
            // gets set is left to the handlers.
            var validationResult = new ModuleListValidationUpdatedEventArgs(Validation.Validate(list));
            validationResult.NewItem = item;

            if (this.ModuleListValidationUpdated != null)
                ModuleListValidationUpdated(validationResult);

            // With no subscriber, Deny stays false and the change is always applied.
            if(!validationResult.Deny)
                base.InsertItem(index, item);
        }

        /// <summary>
        /// Validates the list as it would be without the item at index.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            if (index < 0)
                return;

            //Validate new configuration            
            var list = new ObservableCollection<ModuleInstance>(this);
            list.RemoveAt(index);
            var validationResult = new ModuleListValidationUpdatedEventArgs(Validation.Validate(list));
            // Read before base.RemoveItem, so this is the item about to be removed.
            validationResult.NewItem = this[index];

            if (this.ModuleListValidationUpdated != null)
                ModuleListValidationUpdated(validationResult);

            if (!validationResult.Deny)
                base.RemoveItem(index);
        }

        /// <summary>
        /// Validates the order after the move; NewItem is not set for moves.
        /// </summary>
        protected override void MoveItem(int oldIndex, int newIndex)
        {
            if (oldIndex < 0 || newIndex < 0)
                return;

            //Validate new configuration            
            var list = new ObservableCollection<ModuleInstance>(this);
            list.Move(oldIndex, newIndex);
            var validationResult = new ModuleListValidationUpdatedEventArgs(Validation.Validate(list));

            if (this.ModuleListValidationUpdated != null)
                ModuleListValidationUpdated(validationResult);

            if (!validationResult.Deny)
                base.MoveItem(oldIndex, newIndex);
        }
    }
}
