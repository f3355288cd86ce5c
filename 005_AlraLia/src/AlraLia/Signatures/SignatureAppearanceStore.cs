using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace AlraLia.Signatures
{
    /// <summary>
    /// Đại diện cho một kho chứa các mẫu hiển thị chữ ký số.
    /// Chứa các cài đặt thể hiện rõ hơn trên chữ ký số
    /// </summary>
    public class SignatureAppearanceStore
    {
        /// <summary>
        /// The settings file has no extension, so the "*.sgn" scans never list it and SaveItems
        /// never deletes it.
        /// </summary>
        private const string settingsFileName = "conf";
        private List<SignatureAppearance> _items;
        private string _folder;
        private string _defaultSignature;

        public event EventHandler DefaultSignatureChanged;

        // Constructors
        private SignatureAppearanceStore()
        {
            // The placement starts as a default object, so LoadSettings only overwrites the fields
            // it can parse. A missing file leaves the defaults.
            SignaturePlacement = new LibESign.SignaturePlacement();
        }
        /// <summary>
        /// Trả về thư mục chứa dữ liệu về mẫu của chữ ký số
        /// </summary>
        public string Folder
        {
            get { return _folder; }
        }

        /// <summary>
        /// Only the DefaultSignature setter sets this. Nothing in this class resets it.
        /// </summary>
        public bool Changed { get; private set; }

        /// <summary>
        /// Trả về danh sách các chữ ký được hiển thị
        /// </summary>
        public List<SignatureAppearance> Items
        {
            get {
                // Templates are read from disk on first access. Files added or removed afterwards
                // are not seen.
                if (_items == null) { _items = GetItemsFromStore(); }
                return _items;
            }
        }

        /// <summary>
        /// Lấy/thiết lập định dạng chữ ký mặc định khi muốn hiển thị
        /// </summary>
        public string DefaultSignature
        {
            get { return _defaultSignature; }
            set
            {
                // The event fires only on a real change. OpenStore's LoadSettings also goes
                // through this setter, but no handler can be attached yet at that point.
                if (value != _defaultSignature)
                {
                    _defaultSignature = value;
                    Changed = true;
                    if (DefaultSignatureChanged != null)
                    {
                        DefaultSignatureChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Lấy/thiết lập vị trí hiển thị chuẩn cho chữ ký số, giá trị mặc định
        /// </summary>
        public LibESign.SignaturePlacement SignaturePlacement { get; private set; }

        /// <summary>
        /// Xác định kiểu hiển thị chữ ký mặc định
        /// </summary>
        /// <returns>Kiểu hiển thị chữ ký số đựoc đặt làm mẫu mặc định</returns>
        public SignatureAppearance GetDefault()
        {
            if (string.IsNullOrEmpty(DefaultSignature)) { return null; }
            // DefaultSignature is a file name inside the folder. The file is read again on each
            // call, so the result is a separate instance from any object in Items.
            return SignatureAppearance.FromFile(_folder + "\\" + DefaultSignature);
        }

        /// <summary>
        /// Trả về danh sách các mẫu hiển thị chữ ký
        /// </summary>
        /// <returns>Danh sách các mẫu hiển thị chữ ký số</returns>
        private List<SignatureAppearance> GetItemsFromStore()
        {
            List<SignatureAppearance> result = new List<SignatureAppearance>();
            // A missing or empty folder gives an empty list, never null.
            if (!string.IsNullOrEmpty(_folder) && Directory.Exists(_folder))
            {
                string[] files = Directory.GetFiles(_folder, "*.sgn");
                foreach (string file in files)
                {
                    SignatureAppearance item = SignatureAppearance.FromFile(file);
                    // Files that FromFile cannot read are skipped.
                    if (item != null) { result.Add(item); }
                }
            }
            return result;
        }

        /// <summary>
        /// Lưu lại các cài đặt cho việc hiển thị chữ ký số
        /// </summary>
        public void SaveSettings()
        {
            // This runs outside the try, so a failure to create the folder reaches the caller,
            // while write failures below are swallowed.
            if (!Directory.Exists(this.Folder)) { Directory.CreateDirectory(Folder); }
            try
            {
                // Khởi tạo dữ liệu dạng XML hình thành các cài đặt
                XmlDocument doc = new XmlDocument();
                // The <conf> root has to match what LoadSettings walks. It reads the root's child
                // elements by name, case-insensitively.
                doc.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?><conf></conf>");

                // Ghi thông tin mặc định tiến hành hiển thị thông tin về chữ ký số
                XmlElement e = doc.CreateElement("default");
                e.SetAttribute("value", DefaultSignature);
                doc.DocumentElement.AppendChild(e);

                // Thông tin chung về chữ ký số
                e = doc.CreateElement("place");
                e.SetAttribute("page", SignaturePlacement.Page.ToString());
                e.SetAttribute("pcdirect", ((int)SignaturePlacement.PageCountDirection).ToString());
                // Numbers are written with Helper.NumberToDataString and read back with
                // Helper.TryParseDataFloat. The two must stay paired.
                e.SetAttribute("x", Helper.NumberToDataString(SignaturePlacement.X));
                e.SetAttribute("y", Helper.NumberToDataString(SignaturePlacement.Y));
                e.SetAttribute("width", Helper.NumberToDataString(SignaturePlacement.Width));
                e.SetAttribute("height", Helper.NumberToDataString(SignaturePlacement.Height));
                e.SetAttribute("halign", ((int)SignaturePlacement.HAlignment).ToString());
                e.SetAttribute("valign", ((int)SignaturePlacement.VAlignment).ToString());
                // bool.ToString writes "True" or "False", which bool.Parse in LoadSettings
                // accepts.
                e.SetAttribute("intime", SignaturePlacement.PlaceInTime.ToString());
                doc.DocumentElement.AppendChild(e);
                
                // Lưu lại các thông tin xuống file
                doc.Save(Folder + "\\" + settingsFileName);
            }
            catch
            {
            }
        }

        private void LoadSettings()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities in the file are not fetched.
                doc.XmlResolver = null;
                // A missing or malformed file throws into the outer catch, leaving the defaults
                // from the constructor.
                doc.Load(Folder + "\\" + settingsFileName);
                foreach (XmlNode n in doc.DocumentElement.ChildNodes)
                {
                    XmlElement e = n as XmlElement;
                    if (e != null)
                    {
                        // Elements with any other name are ignored.
                        switch (e.Name.ToLower())
                        {
                            case "default":
                                DefaultSignature = e.GetAttribute("value");
                                break;
                            case "place":
                                // A bad page number resets the page to 1. The other fields keep
                                // their previous value when they fail to parse.
                                try { SignaturePlacement.Page = int.Parse(e.GetAttribute("page")); }
                                catch { SignaturePlacement.Page = 1; }
                                try { SignaturePlacement.PageCountDirection = (LibESign.PageCountDirection)int.Parse(e.GetAttribute("pcdirect")); }
                                catch { }
                                float num;
                                if (Helper.TryParseDataFloat(e.GetAttribute("x"), out num)) { SignaturePlacement.X = num; }
                                if (Helper.TryParseDataFloat(e.GetAttribute("y"), out num)) { SignaturePlacement.Y = num; }
                                if (Helper.TryParseDataFloat(e.GetAttribute("width"), out num)) { SignaturePlacement.Width = num; }
                                if (Helper.TryParseDataFloat(e.GetAttribute("height"), out num)) { SignaturePlacement.Height = num; }
                                try { SignaturePlacement.HAlignment = (LibESign.HAlignment)int.Parse(e.GetAttribute("halign")); }
                                catch { }
                                try { SignaturePlacement.VAlignment = (LibESign.VAlignment)int.Parse(e.GetAttribute("valign")); }
                                catch { }
                                try { SignaturePlacement.PlaceInTime = bool.Parse(e.GetAttribute("intime")); }
                                catch { }
                                break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Lưu mẫu chữ ký số
        /// </summary>
        public void SaveItems()
        {
            if (!Directory.Exists(Folder)) { Directory.CreateDirectory(Folder); }
            // Files on disk that no longer match an item are deleted first, then every item is
            // rewritten. Items is loaded from disk here if it has not been read yet.
            string[] names = Directory.GetFiles(Folder, "*.sgn");
            foreach (string name in names)
            {
                if (!KeepFile(name))
                {
                    // Delete errors are not caught and stop the save.
                    File.Delete(name);
                }
            }

            foreach (SignatureAppearance item in Items)
            {
                item.Save(Folder + "\\" + item.FileName);
            }
        }

        private bool KeepFile(string path)
        {
            foreach (SignatureAppearance item in Items)
            {
                // Matching on "\\" plus the name keeps "a.sgn" from matching "ba.sgn". The
                // comparison ignores case.
                if (path.EndsWith("\\" + item.FileName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        // Static methods
        public static SignatureAppearanceStore OpenStore(string folder)
        {
            SignatureAppearanceStore store = new SignatureAppearanceStore();
            // The folder must be set before LoadSettings, which builds its path from Folder.
            store._folder = folder;
            store.LoadSettings();
            return store;
        }
    }
}
