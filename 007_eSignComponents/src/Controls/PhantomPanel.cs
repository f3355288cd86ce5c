/*
 * Declares a Panel subclass with no members of its own.
 */
using System.Windows.Controls;
using System.Windows;

namespace eSign.Components.Controls
{
    public class PhantomPanel: Panel
    {
    }
}
