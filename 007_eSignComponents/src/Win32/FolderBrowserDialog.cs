namespace eSign.Components.Win32
{
    /// <summary>
    /// Folder picker with the WPF dialog shape (bool? ShowDialog), shown through the Windows
    /// Forms folder dialog.
    /// </summary>
    public class FolderBrowserDialog
    {
        /// <summary>
        /// The folder the dialog opens at, and after OK the folder chosen.
        /// </summary>
        public string SelectedPath { get; set; }

        /// <summary>
        /// True when the user chose a folder; SelectedPath is left unchanged otherwise.
        /// </summary>
        public bool? ShowDialog()
        {
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                dlg.SelectedPath = SelectedPath;
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return false;
                }
                SelectedPath = dlg.SelectedPath;
                return true;
            }
        }
    }
}
