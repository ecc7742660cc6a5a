/*
 * Gives each element one BehaviorCollection, created on the first GetBehaviors call and stored in
 * a private attached property, so later calls return that same collection bound to the element.
 */
using System.Windows;

namespace Daltetec.Framework.Client.Core.Interactivity {

    public static class Interaction {

        static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached("Behaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        public static BehaviorCollection GetBehaviors(DependencyObject obj) {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null) {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
