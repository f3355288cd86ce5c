/*
 * Declares two handler delegates taking a sender and command argument objects.
 */
namespace AlraLia.ViewModels.Commands
{
    public delegate void CancelCommandEventHandler(object sender, CancelCommandEventArgs args);

    public delegate void CommandEventHandler(object sender, CommandEventArgs args);
}
