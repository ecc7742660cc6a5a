/*
 * Lets a BehaviorTemplate be set as an attached property and turns it into behavior copies on each
 * element. When the value changes, the handler first removes the clones it added for the old
 * template from the element's Interaction behaviors, then clones every behavior of the new
 * template and adds those. A private read-only attached property holds the container recording
 * which template the clones came from, so the next change removes exactly them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace Daltetec.Framework.Client.Core.Interactivity {

    public static class SupplementaryInteraction {

        public static readonly DependencyProperty BehaviorTemplateProperty = DependencyProperty.RegisterAttached("BehaviorTemplate", typeof(BehaviorTemplate), typeof(SupplementaryInteraction), new PropertyMetadata(OnBehaviorTemplateChanged));

        public static BehaviorTemplate GetBehaviorTemplate(DependencyObject obj) {
            return (BehaviorTemplate)obj.GetValue(BehaviorTemplateProperty);
        }

        public static void SetBehaviorTemplate(DependencyObject obj, BehaviorTemplate value) {
            obj.SetValue(BehaviorTemplateProperty, value);
        }

        static void OnBehaviorTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {

            var collection = Interaction.GetBehaviors(d);
            var cloneContainer = GetCloneContainer(d);

            // Cleanup runs before anything is added, and the recorded source must equal the old
            // value; otherwise it throws instead of removing clones that belong to another
            // template.
            if (cloneContainer != null || e.OldValue != null) {
                if (cloneContainer.BehaviorTemplateSource != e.OldValue) {
                    throw new InvalidOperationException("Fehler beim aufräumen von BehaviorTemplate");
                }

                foreach (Behavior item in cloneContainer.BehaviorClones) {
                    collection.Remove(item);
                }

                SetCloneContainer(d, null);
            }

            // Only a non-null new value builds clones, so setting null leaves the element with
            // just the old clones removed. Example: switching from template A to B removes A's
            // clones, then adds B's.
            if (e.NewValue is BehaviorTemplate template) {

                cloneContainer = new BehaviorCloneContainer(template);

                foreach (Behavior item in cloneContainer.BehaviorClones) {
                    collection.Add(item);
                }

                SetCloneContainer(d, cloneContainer);
            }
        }

        sealed class BehaviorCloneContainer {

            public BehaviorCloneContainer(BehaviorTemplate source) {
                this.BehaviorTemplateSource = source;

                source.Seal();

                var cloneList = new List<Behavior>();
                foreach (Behavior item in source.Behaviors) {
                    var clone = (Behavior)item.Clone();

                    cloneList.Add(clone);
                }

                // The clones are kept in a read-only list, so the set removed on the next change
                // is the same set that was added here.
                this.BehaviorClones = new
                    ReadOnlyCollection<Behavior>(cloneList);
            }

            public BehaviorTemplate BehaviorTemplateSource {
                get; private set;
            }

            public IEnumerable<Behavior> BehaviorClones {
                get; private set;
            }
        }

        /// <summary>
        /// Registered read-only with a private key, so only this class can set or replace the
        /// container.
        /// </summary>
        static readonly DependencyPropertyKey CloneContainerPropertyKey = DependencyProperty.RegisterAttachedReadOnly("CloneContainer", typeof(BehaviorCloneContainer), typeof(SupplementaryInteraction), new PropertyMetadata(null));

        static BehaviorCloneContainer GetCloneContainer(DependencyObject obj) { return (BehaviorCloneContainer)obj.GetValue(CloneContainerPropertyKey.DependencyProperty); }
        static void SetCloneContainer(DependencyObject obj, BehaviorCloneContainer value) { obj.SetValue(CloneContainerPropertyKey, value); }
    }
}
