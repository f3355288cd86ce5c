using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace eSign.Core.Signatures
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
        private const string itemExtension = ".sgn";
        private List<Signature> _items;
        private string _folder;
        private string _defaultSignature;

        public event EventHandler DefaultSignatureChanged;

        // Constructors
        private SignatureAppearanceStore()
        {
            // The placement starts as a default object, so LoadSettings only overwrites the fields
            // it can parse. A missing file leaves the defaults.
            SignaturePlacement = new SignaturePlacement();
        }
        /// <summary>
        /// Trả về thư mục chứa dữ liệu về mẫu của chữ ký số
        /// </summary>
        public string Folder
        {
            get { return _folder; }
        }

        /// <summary>
        /// Trả về danh sách các chữ ký được hiển thị
        /// </summary>
        public List<Signature> Items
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
        public SignaturePlacement SignaturePlacement { get; private set; }

        /// <summary>
        /// The item whose Id matches, or null. The id is compared exactly.
        /// </summary>
        public Signature GetById(string id)
        {
            return Items.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Xác định kiểu hiển thị chữ ký mặc định. Falls back to the first item when
        /// DefaultSignature is not set or names no item; null only for an empty store.
        /// </summary>
        public Signature GetDefaultOrFirst()
        {
            return (string.IsNullOrEmpty(DefaultSignature) ? null : GetById(DefaultSignature)) ?? Items.FirstOrDefault();
        }

        /// <summary>
        /// Trả về danh sách các mẫu hiển thị chữ ký
        /// </summary>
        /// <returns>Danh sách các mẫu hiển thị chữ ký số</returns>
        private List<Signature> GetItemsFromStore()
        {
            List<Signature> result = new List<Signature>();
            // A missing or empty folder gives an empty list, never null.
            if (!string.IsNullOrEmpty(_folder) && Directory.Exists(_folder))
            {
                string[] files = Directory.GetFiles(_folder, "*" + itemExtension);
                foreach (string file in files)
                {
                    Signature item = ReadItem(file);
                    // Files that cannot be read or parsed are skipped.
                    if (item != null) { result.Add(item); }
                }
            }
            return result;
        }

        /// <summary>
        /// Each .sgn file holds one Signature as JSON in DataSerializer's format. A file without
        /// an id takes its file name without the extension as the id.
        /// </summary>
        private static Signature ReadItem(string file)
        {
            try
            {
                Signature item = JsonConvert.DeserializeObject<Signature>(File.ReadAllText(file), DataSerializer.GetSettings());
                if (item != null && string.IsNullOrEmpty(item.Id))
                {
                    item.Id = Path.GetFileNameWithoutExtension(file);
                }
                return item;
            }
            catch
            {
                return null;
            }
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
                doc.DocumentElement.AppendChild(e);

                // Lưu lại các thông tin xuống file
                doc.Save(Path.Combine(Folder, settingsFileName));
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
                doc.Load(Path.Combine(Folder, settingsFileName));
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
                                try { SignaturePlacement.PageCountDirection = (PageOrder)int.Parse(e.GetAttribute("pcdirect")); }
                                catch { }
                                float value;
                                if (Helper.TryParseDataFloat(e.GetAttribute("x"), out value)) { SignaturePlacement.X = value; }
                                if (Helper.TryParseDataFloat(e.GetAttribute("y"), out value)) { SignaturePlacement.Y = value; }
                                if (Helper.TryParseDataFloat(e.GetAttribute("width"), out value)) { SignaturePlacement.Width = value; }
                                if (Helper.TryParseDataFloat(e.GetAttribute("height"), out value)) { SignaturePlacement.Height = value; }
                                try { SignaturePlacement.HAlignment = (Alignment)int.Parse(e.GetAttribute("halign")); }
                                catch { }
                                try { SignaturePlacement.VAlignment = (Alignment)int.Parse(e.GetAttribute("valign")); }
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
            // rewritten as Id + ".sgn". Items is loaded from disk here if it has not been read yet.
            string[] names = Directory.GetFiles(Folder, "*" + itemExtension);
            foreach (string name in names)
            {
                if (!KeepFile(name))
                {
                    // Delete errors are not caught and stop the save.
                    File.Delete(name);
                }
            }

            foreach (Signature item in Items)
            {
                File.WriteAllText(Path.Combine(Folder, item.Id + itemExtension), DataSerializer.Serialize(item));
            }
        }

        private bool KeepFile(string path)
        {
            foreach (Signature item in Items)
            {
                // Comparing whole file names keeps "a.sgn" from matching "ba.sgn". The comparison
                // ignores case.
                if (string.Equals(Path.GetFileName(path), item.Id + itemExtension, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        // Static methods
        /// <summary>
        /// With mustExist, a folder that does not exist gives null instead of a store, so a
        /// reader such as SignatureAppearanceProvider can tell a missing collection apart and fall
        /// back to another one. Without it the store opens empty and the folder is created on the
        /// first save.
        /// </summary>
        public static SignatureAppearanceStore OpenStore(string folder, bool mustExist)
        {
            if (mustExist && !Directory.Exists(folder)) { return null; }
            SignatureAppearanceStore store = new SignatureAppearanceStore();
            // The folder must be set before LoadSettings, which builds its path from Folder.
            store._folder = folder;
            store.LoadSettings();
            return store;
        }
    }
}
