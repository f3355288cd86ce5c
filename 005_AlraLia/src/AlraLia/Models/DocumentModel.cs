/*
 * Holds one file chosen by the user and derives its display name, icon and document type from its
 * path, so a WPF view can bind to it. The Path setter finds the name after the last backslash and
 * the extension after the last dot. It hands the extension to SetIcon, which maps it to a packed
 * resource image and a DocumentType. Name, DocumentType, SignedState, Path and SignedPath raise
 * PropertyChanged only when their value actually changes. Icon raises it only through the Path
 * setter and SetIcon, and StatusText never raises it.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;

namespace AlraLia.Models
{
    class DocumentModel : INotifyPropertyChanged
    {
        #region private members

        private string _path;
        private string _signedPath;
        private string _name;
        private string _ext;
        private DocumentSignedState _signedState;
        private DocumentType _docType;

        #endregion

        /// <summary>
        /// Assigning through the Path setter fills in Name, Icon and DocumentType at once, because
        /// the backing field starts as null and any non-null file name counts as a change.
        /// </summary>
        public DocumentModel(string fileName)
        {
            Path = fileName;
        }

        #region public properties

        public string Name 
        {
            get { return _name; }
            set 
            {
                if (_name != value)
                {
                    _name = value;
                    FirePropChanged("Name");
                }
            }
        }
        public DocumentType DocumentType
        {
            get { return _docType; }
            set
            {
                if (_docType != value)
                {
                    _docType = value;
                    FirePropChanged("DocumentType");
                }
            }
        }
        /// <summary>
        /// The auto-property raises no notification itself, so code that assigns Icon must call
        /// FirePropChanged("Icon") afterwards, as the Path setter and SetIcon do.
        /// </summary>
        public ImageSource Icon { get; set; }
        public DocumentSignedState SignedState
        {
            get { return _signedState; }
            set
            {
                if (_signedState != value)
                {
                    _signedState = value;
                    FirePropChanged("SignedState");
                }
            }
        }
        public string StatusText { get; set; }
        public string Path 
        { 
            get { return _path; }
            set
            {
                if (value != _path)
                {
                    _path = value;
                    // A null path clears only the path, keeping the previous Name, Icon and
                    // DocumentType, and raises only the "Path" notification.
                    if (value != null)
                    {
                        // Name changes only when the path contains a backslash, so a bare "a.pdf"
                        // leaves Name as it was, while "C:\docs\a.pdf" gives "a.pdf".
                        int pos = value.LastIndexOf("\\");
                        if (pos > -1)
                            Name = value.Substring(pos + 1);
                        // The last dot is searched across the whole path, not just the name, so
                        // "C:\my.dir\file" yields the extension "dir\file" and falls to the
                        // default icon.
                        pos = value.LastIndexOf(".");
                        if (pos > -1)
                        {
                            var ext = value.Substring(pos + 1);
                            SetIcon(ext);
                        }
                        else
                        {
                            Icon = null;
                            // Clearing _ext makes sure a later path with an extension is not
                            // skipped by the equality check in SetIcon.
                            _ext = null;
                            DocumentType = DocumentType.Unknow;
                            FirePropChanged("Icon");
                        }
                    }
                    FirePropChanged("Path");
                }
            }
        }

        public string SignedPath
        {
            get { return _signedPath; }
            set
            {
                if (value != _signedPath)
                {
                    _signedPath = value;
                    FirePropChanged("SignedPath");
                }
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region private methods
        private void FirePropChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        

        private void SetIcon(string ext)
        {
            // Lower-casing lets "PDF" match "pdf", and the comparison with _ext skips rebuilding
            // the bitmap: going from a.pdf to b.PDF keeps the icon and raises no "Icon" event.
            ext = ext.ToLower();
            if (ext != _ext)
            {
                _ext = ext;
                switch (ext)
                {
                    case "pdf":
                        Icon = new BitmapImage(new Uri("pack://application:,,,/Resources/pdf.png"));
                        DocumentType = DocumentType.PDF;
                        break;
                    case "docx":
                        Icon = new BitmapImage(new Uri("pack://application:,,,/Resources/doc.png"));
                        DocumentType = DocumentType.MSOffice;
                        break;
                    case "xlsx":
                        Icon = new BitmapImage(new Uri("pack://application:,,,/Resources/xsl.png"));
                        DocumentType = DocumentType.MSOffice;
                        break;
                    // Every extension other than pdf, docx and xlsx, including "doc" and "xls",
                    // gets the generic file icon and the Unknow type.
                    default:
                        Icon = new BitmapImage(new Uri("pack://application:,,,/Resources/file.png"));
                        DocumentType = DocumentType.Unknow;
                        break;                        
                }
                FirePropChanged("Icon");
            }
        }
        #endregion
    }    
}
