/*
 * Holds one file chosen for signing and reports changes to its signing state, status text and
 * signed-output path through INotifyPropertyChanged so listeners can update. The source path is
 * fixed at construction and cannot be changed afterwards. The document type is worked out lazily
 * from the file extension and cached in a field. The setters raise PropertyChanged only when the
 * new value differs from the stored one.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace eSign.UI.Models
{
    public class DocumentModel : INotifyPropertyChanged
    {
        private string _path;
        private string _signedPath;
        private DocumentSignedState _signedState;
        private string _statusText;
        /// <summary>
        /// Unknown serves both as a real result and as the "not yet computed" marker.
        /// </summary>
        private DocumentType _docType = DocumentType.Unknown;

        public DocumentModel(string fileName)
        {
            this._path = fileName;
        }

        /// <summary>
        /// Derived from Path on every read, for example a path ending in "\docs\a.pdf" gives
        /// "a.pdf".
        /// </summary>
        public string Name { get { return System.IO.Path.GetFileName(this.Path); } }
        /// <summary>
        /// The document type
        /// </summary>
        public DocumentType DocumentType
        {
            get
            {
                // Because Unknown also means "not computed", a file with an unrecognised extension
                // is re-checked on every read.
                if (_docType == DocumentType.Unknown)
                {
                    _docType = GetDocumentType(_path);
                }
                return _docType;
            }
        }

        /// <summary>
        /// Whether the document has been signed or not
        /// </summary>
        public DocumentSignedState SignedState
        {
            get => _signedState;
            set
            {
                if (_signedState != value)
                {
                    _signedState = value;
                    FirePropChanged(nameof(SignedState));
                }
            }
        }

        /// <summary>
        /// The signing result shown beside the file; like SignedState, a change raises
        /// PropertyChanged.
        /// </summary>
        public string StatusText
        {
            get => _statusText;
            set
            {
                if (_statusText != value)
                {
                    _statusText = value;
                    FirePropChanged(nameof(StatusText));
                }
            }
        }

        /// <summary>
        /// The path of the document
        /// </summary>
        public string Path { get => _path; }

        /// <summary>
        /// The path of the signed document
        /// </summary>
        public string SignedPath
        {
            get { return _signedPath; }
            set
            {
                if (value != _signedPath)
                {
                    _signedPath = value;
                    FirePropChanged(nameof(SignedPath));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when at least one handler is attached.
        /// </summary>
        private void FirePropChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        private DocumentType GetDocumentType(string fileName)
        {
            // Lower-casing makes the match case-insensitive, so "Report.PDF" yields ".pdf" and
            // maps to PDF. A name without an extension falls to the default branch.
            var ext = System.IO.Path.GetExtension(fileName).ToLower();
            switch (ext)
            {
                case ".pdf":
                    return DocumentType.PDF;
                // Word, Excel and PowerPoint extensions all map to MSOffice. XML is never returned
                // by this method.
                case ".doc":
                case ".docx":

                    return DocumentType.MSOffice;
                case ".xls":
                case ".xlsx":
                case ".ppt":
                case ".pptx":
                    return DocumentType.MSOffice;
                default:
                    return DocumentType.Unknown;
            }
        }
    }

    /// <summary>
    /// NeverSigned is the enum's default value, so a new model starts in that state without the
    /// setter being called.
    /// </summary>
    public enum DocumentSignedState
    {
        NeverSigned, Success, Error
    }

    /// <summary>
    /// General document types
    /// </summary>
    public enum DocumentType
    {
        PDF, MSOffice, XML, Unknown
    }
}
