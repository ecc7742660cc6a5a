/*
 * Keeps a list of behaviours in step with one element: each behaviour is attached to that element
 * before it enters the list and detached when it leaves.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace Daltetec.Framework.Client.Core.Interactivity {

    /// <summary>
    /// The behaviours of one element: adding a behaviour attaches it to the element, removing it detaches it.
    /// </summary>
    public sealed class BehaviorCollection : Collection<Behavior> {

        readonly DependencyObject _AssociatedObject;

        internal BehaviorCollection(DependencyObject associatedObject) {
            _AssociatedObject = associatedObject;
        }

        protected override void InsertItem(int index, Behavior item) {
            // Attach runs before the insert, so a behaviour already attached to another element
            // throws and is never added to the list.
            item.Attach(_AssociatedObject);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, Behavior item) {
            Behavior old = this[index];
            item.Attach(_AssociatedObject);
            // Putting the same behaviour back into its own slot skips Detach, which would
            // otherwise clear the AssociatedObject that Attach just kept.
            if (old != item) {
                old.Detach();
            }
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index) {
            this[index].Detach();
            base.RemoveItem(index);
        }

        protected override void ClearItems() {
            foreach (Behavior item in this) {
                item.Detach();
            }
            base.ClearItems();
        }
    }
}
