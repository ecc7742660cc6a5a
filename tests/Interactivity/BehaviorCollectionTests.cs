/*
 * Checks that an element's behaviour collection attaches the behaviours it holds and detaches
 * those it drops. The test reads each behaviour's AssociatedObject after a replace by index and
 * after Clear.
 */
using System.Windows;
using Daltetec.Framework.Client.Core.Interactivity;
using Xunit;

namespace Backend.Tests.Interactivity
{
    /// <summary>
    /// An element's behaviours (Interaction.GetBehaviors) on Mono's WindowsBase: what the collection holds is what is attached.
    /// </summary>
    public class BehaviorCollectionTests
    {
        class TestBehavior : Behavior
        {
        }

        [Fact]
        public void SettingAndClearing_DetachTheBehavioursTheyDrop_AndAttachTheNewOne()
        {
            var element = new DependencyObject();
            BehaviorCollection behaviors = Interaction.GetBehaviors(element);
            TestBehavior first = new TestBehavior(), second = new TestBehavior();
            behaviors.Add(first);

            // Replacing the item at index 0 must detach the old behaviour and attach the new one
            // to the same element.
            behaviors[0] = second;
            Assert.Null(first.AssociatedObject);
            Assert.Same(element, second.AssociatedObject);

            behaviors.Clear();
            Assert.Null(second.AssociatedObject);
            // No assert follows, so this step passes as long as adding a cleared behaviour to
            // another element's collection does not throw.
            Interaction.GetBehaviors(new DependencyObject()).Add(second);
        }
    }
}
