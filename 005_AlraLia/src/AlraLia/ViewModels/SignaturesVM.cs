/*
 * Lets a user edit a set of signature appearances loaded from a SignatureAppearanceStore. Both
 * constructors copy the store's items into an observable collection, and the add, delete and image
 * commands then change only that collection and the selected item. The store's own list is
 * rewritten and saved only when SaveAll runs, while Reload throws away local edits by reopening
 * the store from the saved folder. SelectedItem decides which commands are enabled. IsDefault
 * links the selection to the store's default signature by file name and is re-announced whenever
 * the store reports a default change.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using AlraLia.Signatures;
using System.Drawing.Imaging;

using LibESign;
using AlraLia.ViewModels.Commands;

namespace AlraLia.ViewModels
{
    public class SignaturesVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Kept so Reload can reopen the store from the same folder.
        /// </summary>
        private string _folder;
        SignatureAppearanceStore _store;

        /// <summary>
        /// Opens the store from the folder, then copies its items into a new collection, so adding
        /// or removing in Items leaves the store's list alone until SaveAll.
        /// </summary>
        public SignaturesVM(string sgnsFolder)
        {
            _folder = sgnsFolder;
            _store = SignatureAppearanceStore.OpenStore(sgnsFolder);
            // Subscribing here lets bindings to IsDefault refresh when the default changes,
            // including changes not made through this view model.
            _store.DefaultSignatureChanged += new EventHandler(_store_DefaultSignatureChanged);
            _items = new ObservableCollection<SignatureAppearance>(_store.Items);

            // Runs after the items are loaded; the SelectedItem setter uses the command objects,
            // so they must exist before any selection is made.
            InitCommands();
        }

        /// <summary>
        /// Takes an already opened store; its Folder is kept so Reload can open it again.
        /// </summary>
        public SignaturesVM(SignatureAppearanceStore store)
        {
            _folder = store.Folder;
            _store = store;
            _store.DefaultSignatureChanged += new EventHandler(_store_DefaultSignatureChanged);
            _items = new ObservableCollection<SignatureAppearance>(_store.Items);

            InitCommands();
        }

        public AlraLia.Signatures.SignatureAppearanceStore Store
        {
            get { return _store; }
        }

        /// <summary>
        /// Passes the store's placement through directly; no change notification is raised for it.
        /// </summary>
        public LibESign.SignaturePlacement Placement
        {
            get { return Store.SignaturePlacement; }
        }

        /// <summary>
        /// Builds a new dictionary on each read, keyed by the enum value to bind and holding the
        /// Vietnamese label to show.
        /// </summary>
        public Dictionary<SignatureRenderingMode, string> RenderingModeSource
        {
            get
            {
                Dictionary<SignatureRenderingMode, string> dict = new Dictionary<SignatureRenderingMode, string>();
                dict.Add(SignatureRenderingMode.Description, "Thông tin");
                dict.Add(SignatureRenderingMode.Graphics, "Hình ảnh");
                dict.Add(SignatureRenderingMode.DescriptionAtRight, "Thông tin bên phải hình ảnh");
                dict.Add(SignatureRenderingMode.DescriptionAtBottom, "Thông tin bên dưới hình ảnh");

                return dict;
            }
        }

        /// <summary>
        /// Keys are .NET date format strings and values are display text; "o" is the standard
        /// round-trip format.
        /// </summary>
        public Dictionary<string, string> DateTimeFormatSource
        {
            get
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("yyyy-MM-dd", "ISO 8601 (yyyy-MM-dd)");
                dict.Add("o", "ISO 8601 (yyyy-MM-ddTHH:mm:ssZ)");
                dict.Add("dd/MM/yyyy HH:mm:ss", "dd/MM/yyyy HH:mm:ss");
                dict.Add("MM/dd/yyyy HH:mm:ss", "MM/dd/yyyy HH:mm:ss");
                dict.Add("yyyy.MM.dd HH:mm:ss zzz", "yyyy.MM.dd HH:mm:ss zzz");
                return dict;
            }
        }

        /// <summary>
        /// Maps each page count direction to a Vietnamese display label, built anew on each read.
        /// </summary>
        public Dictionary<PageCountDirection, string> PageCountDirectionSource
        {
            get
            {
                Dictionary<PageCountDirection, string> dict = new Dictionary<PageCountDirection, string>();
                dict.Add(PageCountDirection.Down, "Từ trên xuống");
                dict.Add(PageCountDirection.Up, "Từ dưới lên");
                return dict;
            }
        }

        ObservableCollection<SignatureAppearance> _items;

        public ObservableCollection<SignatureAppearance> Items
        {
            get { return _items; }
            set
            {
                // Notifies only when a different collection reference is assigned, not when items
                // inside it change.
                if (_items != value)
                {
                    _items = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("Items"));
                }
            }
        }

        SignatureAppearance _selectedItem;

        public SignatureAppearance SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("SelectedItem"));
                        // IsDefault is also raised because its value depends on which item is
                        // selected.
                        PropertyChanged(this, new PropertyChangedEventArgs("IsDefault"));
                    }
                    if (value == null)
                    {
                        // With no selection, the image, edit and delete commands are all turned
                        // off.
                        SelectImageCommand.CanExecute = false;
                        EditImageCommand.CanExecute = false;
                        DeleteCommand.CanExecute = false;
                    }
                    else
                    {
                        SelectImageCommand.CanExecute = true;
                        // Editing needs an existing image, so an item without one can only have an
                        // image selected.
                        EditImageCommand.CanExecute = (value.Image != null);
                        DeleteCommand.CanExecute = true;
                    }
                }
            }
        }

        bool _placeInTime;
        public bool PlaceInTime
        {
            get { return _placeInTime; }
            set
            {
                if (_placeInTime != value)
                {
                    _placeInTime = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("PlaceInTime"));
                }
            }
        }

        private void InitCommands()
        {
            SelectImageCommand = new Command(DoSelectImage, true);
            EditImageCommand = new Command(DoEditImageCommand, true);
            DeleteCommand = new Command(DoDeleteCommand, true);
            AddCommand = new Command(DoAddCommand, true);
            SelectNoneCommand = new Command(DoSelectNone, true);
        }

        private void DoSelectImage()
        {
            if (SelectedItem == null)
                return;

            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                int index;
                // The helper builds the filter and returns which entry matches "png", so that
                // entry is preselected.
                dlg.Filter = Helper.GetImageFilter("png", out index);
                dlg.FilterIndex = index;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        SelectedItem.Image = Image.FromFile(dlg.FileName);
                    }
                    catch { }
                }
            }
        }

        private void DoEditImageCommand()
        {
            if (SelectedItem == null)
                return;

            // Opens the editor on the selected item's signature and blocks until the window
            // closes.
            WndImageEdit wnd = new WndImageEdit(SelectedItem.GetSignature());
            wnd.ShowDialog();
        }

        private void DoDeleteCommand()
        {
            if (SelectedItem == null)
                return;

            // Removes the item only from the local collection; the store's list changes on the
            // next SaveAll.
            Items.Remove(SelectedItem);
            // Clearing the selection turns off the selection-dependent commands through the
            // setter.
            SelectedItem = null;
        }

        private void DoAddCommand()
        {
            SignatureAppearance item = new SignatureAppearance();
            // The name comes from the current tick count, for example ticks 5 give "sgn5.sgn".
            item.FileName = string.Format("sgn{0}.sgn", DateTime.Now.Ticks);
            item.LocationCaption = "Địa điểm";
            item.ReasonCaption = "Lý do";
            Items.Add(item);
            // Selecting the new item turns on its commands; editing is still off because it has no
            // image yet.
            SelectedItem = item;
        }

        private void DoSelectNone()
        {
            SelectedItem = null;
        }

        public Command SelectImageCommand { get; private set; }
        public Command EditImageCommand { get; private set; }
        public Command DeleteCommand { get; private set; }
        public Command AddCommand { get; private set; }
        public Command SelectNoneCommand { get; private set; }

        /// <summary>
        /// Replaces the store and the collection from disk, raising Items by hand because the
        /// setter is bypassed; unsaved local edits are lost.
        /// </summary>
        public void Reload()
        {
            _store = SignatureAppearanceStore.OpenStore(_folder);
            _items = new ObservableCollection<SignatureAppearance>(_store.Items);
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("Items"));
        }

        public void SaveAll()
        {
            // The store's list is cleared and refilled from Items in their current order, so
            // deletions and additions both reach it before saving.
            _store.Items.Clear();
            foreach (var item in Items)
            {
                _store.Items.Add(item);
            }
            _store.SaveItems();
            _store.SaveSettings();
        }

        /// <summary>
        /// Saves only the store settings; item changes made since the last SaveAll are not written.
        /// </summary>
        public void SaveSettings()
        {
            _store.SaveSettings();
        }

        public bool IsDefault
        {
            get
            {
                // Returns false when nothing is selected; otherwise it compares the selected
                // item's file name with the store's default.
                return _store != null && SelectedItem != null && SelectedItem.FileName == _store.DefaultSignature;
            }

            set
            {
                // Setting true with no selection does nothing, while setting false clears the
                // default whatever is selected. No PropertyChanged is raised here; the view
                // updates only through the store's DefaultSignatureChanged event.
                if (value)
                {
                    if (SelectedItem != null)
                        _store.DefaultSignature = SelectedItem.FileName;
                }
                else
                    _store.DefaultSignature = null;
            }
        }

        /// <summary>
        /// Raises only IsDefault, because the store's default is the only thing that event reports.
        /// </summary>
        void _store_DefaultSignatureChanged(object sender, EventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("IsDefault"));
        }
    }
}
