/*
 * Contract for a type that offers a Detaching event using routed-event handlers.
 */
using System.Windows;

namespace Daltetec.Framework.Client.Core.Interactivity {

    public interface IBehaviorHost {
        event RoutedEventHandler Detaching;
    }
}
