/*
 * Defines arguments for commands raised as routed events. One carries the command parameter, and
 * the other adds a Cancel flag that handlers can set.
 */
using System.Windows;

namespace eSign.UI.ViewModels.Commands
{
    public delegate void CommandEventHandler(object sender, CommandEventArgs args);
    public class CommandEventArgs : RoutedEventArgs
    {
        public object Parameter { get; set; }
    }

    public delegate void CancelCommandEventHandler(object sender, CancelCommandEventArgs args);
    public class CancelCommandEventArgs : CommandEventArgs
    {
        public bool Cancel { get; set; }
    }
}
