/*
 * User control whose constructor loads its XAML and logs the message of any exception from
 * InitializeComponent at debug level instead of letting it propagate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using static eSign.Core.Log;

namespace eSign.Components.Views
{
    /// <summary>
    /// Interaction logic for SignatureManagerControl.xaml
    /// </summary>
    public partial class SignatureManagerControl : UserControl
    {
        public SignatureManagerControl()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.Message);
            }
        }
    }
}
