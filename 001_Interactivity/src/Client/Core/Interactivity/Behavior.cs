using System;
using System.Windows;

namespace Daltetec.Framework.Client.Core.Interactivity {

    /// <summary>
    /// A behaviour that is attached to one element. It is a Freezable, so that a
    /// BehaviorTemplate can hand out a clone of it to every element it is set on.
    /// </summary>
    public abstract class Behavior : Freezable, IAttachedObject {

        /// <summary>
        /// Set only by Attach and Detach.
        /// </summary>
        public DependencyObject AssociatedObject {
            get; private set;
        }

        /// <summary>
        /// Attaching again to the same element is allowed; attaching to a different element throws
        /// until Detach has run.
        /// </summary>
        public virtual void Attach(DependencyObject dependencyObject) {
            if (this.AssociatedObject != null && this.AssociatedObject != dependencyObject) {
                throw new InvalidOperationException("Behavior ist bereits an ein anderes Element angehängt");
            }
            this.AssociatedObject = dependencyObject;
        }

        public virtual void Detach() {
            this.AssociatedObject = null;
        }

        /// <summary>
        /// Clone calls this, then copies the dependency properties; AssociatedObject is a plain
        /// property, so a clone starts unattached. Every subclass needs a public parameterless
        /// constructor.
        /// </summary>
        protected override Freezable CreateInstanceCore() {
            return (Freezable)Activator.CreateInstance(this.GetType());
        }
    }
}
