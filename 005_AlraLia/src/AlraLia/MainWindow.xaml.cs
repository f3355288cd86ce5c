using System.Windows;
using System.Windows.Controls;
using CommandLine;
using LibESign;
using LibESign.Certificates;
using LibINI;

namespace AlraLia
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// All content of this window is defined in the XAML.
		/// </summary>
		public MainWindow()
		{
			InitializeComponent();
		}
	}
}
