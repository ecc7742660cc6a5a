/*
 * Contract for an object that attaches to one DependencyObject, exposes it as AssociatedObject,
 * and can detach again.
 */
using System.Windows;

namespace Daltetec.Framework.Client.Core.Interactivity {

    public interface IAttachedObject {
        DependencyObject AssociatedObject { get; }
        void Attach(DependencyObject dependencyObject);
        void Detach();
    }
}
