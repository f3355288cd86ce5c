/*
 * Code-behind for a user control whose constructor loads its XAML markup and writes any
 * exception's message to the console instead of letting construction fail.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AlraLia.ViewModels;

namespace AlraLia.Controls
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
            catch (Exception exp)
            {
                Console.WriteLine(exp.Message);
            }
        }
    }
}
