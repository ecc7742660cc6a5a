/*
 * Raises a routed event on a sender typed only as object. It tests the sender against UIElement,
 * ContentElement and UIElement3D in turn, since each declares its own RaiseEvent. Any other sender
 * type ends in a NotImplementedException naming that type.
 */
using System;
using System.Windows;

namespace Daltetec.Framework.Client.Core.Interactivity {

    public static class RoutedEventHelper {

        public static void RaiseEvent(
            object sender,
            RoutedEventArgs e) {

            if (sender is UIElement element) {
                element.RaiseEvent(e);
                return;
            }

            if (sender is ContentElement contentElement) {
                contentElement.RaiseEvent(e);
                return;
            }

            if (sender is UIElement3D element3D) {
                element3D.RaiseEvent(e);
                return;
            }

            throw new NotImplementedException("TODO: RaiseEvent für " + sender.GetType().FullName);
        }
    }
}
