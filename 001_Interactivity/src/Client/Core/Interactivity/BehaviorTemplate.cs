using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Markup;

namespace Daltetec.Framework.Client.Core.Interactivity {

    /// <summary>
    /// The behaviours that SupplementaryInteraction.BehaviorTemplate clones onto every element it is set on.
    /// Once used, the template is sealed and its list can no longer change.
    /// </summary>
    [ContentProperty(nameof(Behaviors))]
    public sealed class BehaviorTemplate {

        public IList<Behavior> Behaviors {
            get; private set;
        } = new List<Behavior>();

        /// <summary>
        /// Copies the list, so later changes to the old list don't show, and Add afterwards throws
        /// NotSupportedException. A second call does nothing.
        /// </summary>
        public void Seal() {
            if (!(this.Behaviors is ReadOnlyCollection<Behavior>)) {
                this.Behaviors = new ReadOnlyCollection<Behavior>(new List<Behavior>(this.Behaviors));
            }
        }
    }
}
