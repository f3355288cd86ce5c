/*
 * Edits the list of signature appearance templates held by a SignatureAppearanceStore. Each
 * template is wrapped in a SignatureAppearanceVM in Items, and templates from a built-in store are
 * wrapped as read-only. Commands add, delete and select templates, load images, and add, remove or
 * reorder the selected template's fields, all working only on Items and SelectedItem. Nothing
 * reaches the store until SaveAll copies the non-read-only templates back and saves them. Reload
 * drops unsaved edits by reopening the store from its folder.
 */
using eSign.Components.Helpers;
using eSign.Core.Signatures;
using eSign.Components.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace eSign.Components.Vms
{
	public class SignaturesVM : ViewModelBase
	{
		/// <summary>
		/// Folder the store was opened from; Reload reopens the store from it.
		/// </summary>
		private readonly string _folder;

		private SignatureAppearanceStore _store;

		private SignatureAppearanceVM _selectedItem;

		private ObservableCollection<SignatureAppearanceVM> _items;

		private bool _placeInTime;

		public SignatureAppearanceStore Store => _store;

		public SignaturePlacement Placement => Store.SignaturePlacement;

		public ObservableCollection<SignatureAppearanceVM> Items
		{
			get	{ return _items; }
			set
			{
				if (_items != value)
				{
					_items = value;
					NotifyPropertyChanged("Items");
				}
			}
		}

		/// <summary>
		/// Besides notifying, the setter enables or disables the selection commands. With no
		/// selection all three are off, and editing also needs the selected template to have an
		/// image.
		/// </summary>
		public SignatureAppearanceVM SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				if (_selectedItem != value)
				{
					_selectedItem = value;
					NotifyPropertyChanged("SelectedItem");
					NotifyPropertyChanged("IsDefault");
					if (value == null)
					{
						SelectImageCommand.CanExecute = false;
						EditImageCommand.CanExecute = false;
						DeleteCommand.CanExecute = false;
					}
					else
					{
						SelectImageCommand.CanExecute = true;
						EditImageCommand.CanExecute = value.Image != null;
						DeleteCommand.CanExecute = true;
					}
				}
			}
		}

		public bool PlaceInTime
		{
			get { return _placeInTime; }
			set
			{
				if (_placeInTime != value)
				{
					_placeInTime = value;
					NotifyPropertyChanged("PlaceInTime");
				}
			}
		}

		/// <summary>
		/// Both this and the next constructor subscribe to DefaultSignatureChanged, so IsDefault is
		/// re-announced whenever the store's default changes.
		/// </summary>
		public SignaturesVM(string sgnsFolder)
		{
			_folder = sgnsFolder;
			_store = SignatureAppearanceStore.OpenStore(sgnsFolder, false);
			_store.DefaultSignatureChanged += Store_DefaultSignatureChanged;
			_items = new ObservableCollection<SignatureAppearanceVM>(_store.Items.Select(x => new SignatureAppearanceVM(x, false)).ToList());
			InitCommands();
		}

		public SignaturesVM(SignatureAppearanceStore store)
		{
			_folder = store.Folder;
			_store = store;
			_store.DefaultSignatureChanged += Store_DefaultSignatureChanged;
			_items = new ObservableCollection<SignatureAppearanceVM>(_store.Items.Select(x => new SignatureAppearanceVM(x, false)).ToList());
			InitCommands();
		}

		/// <summary>
		/// Items holds the user templates first, then the built-in ones marked read-only. This
		/// constructor leaves _folder unset and does not subscribe to DefaultSignatureChanged.
		/// </summary>
		public SignaturesVM(SignatureAppearanceProvider provider, bool loadBuiltIn = true)
		{
			_store = provider.UserStore;
			IEnumerable<SignatureAppearanceVM> items = provider.UserStore.Items.Select(x => new SignatureAppearanceVM(x, false));
			if (loadBuiltIn)
			{
				items = items.Concat(provider.BuiltInStore.Items.Select(x => new SignatureAppearanceVM(x, true)));
			}
			_items = new ObservableCollection<SignatureAppearanceVM>(items);
			InitCommands();
		}

		private void InitCommands()
		{
			SelectImageCommand = new Command(DoSelectImage, true);
			EditImageCommand = new Command(DoEditImageCommand, false);
			// Edit and Delete start disabled because nothing is selected yet; the SelectedItem
			// setter toggles them afterwards.
			DeleteCommand = new Command(DoDeleteCommand, true)
			{
				CanExecute = false
			};
			AddCommand = new Command(DoAddCommand, true);
			SelectNoneCommand = new Command(DoSelectNone, true);
			AddFieldCommand = new Command(DoAddField, true);
			RemoveFieldCommand = new Command(DoRemoveField, true);
			FieldUpCommand = new Command(DoFieldUp, true);
			FieldDownCommand = new Command(DoFieldDown, true);
		}

		/// <summary>
		/// Replaces the selected template's image with a file the user picks. A file that fails to
		/// load is ignored and the old image stays.
		/// </summary>
		private void DoSelectImage()
		{
			if (SelectedItem == null)
			{
				return;
			}
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = ComponentsHelpers.GetImageFilter("png", out int filterIndex);
			dlg.FilterIndex = filterIndex;
			if (dlg.ShowDialog().GetValueOrDefault())
			{
				try
				{
					SelectedItem.Image = System.Drawing.Image.FromFile(dlg.FileName);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// No null check; it relies on EditImageCommand being disabled while nothing is selected.
		/// </summary>
		private void DoEditImageCommand()
		{
			WndImageEdit dlg = new WndImageEdit(SelectedItem.Signature);
			dlg.ShowDialog();
		}

		/// <summary>
		/// Removes the template only from Items; the store still holds it until SaveAll rewrites
		/// the list.
		/// </summary>
		private void DoDeleteCommand()
		{
			if (SelectedItem != null)
			{
				Items.Remove(SelectedItem);
				SelectedItem = null;
			}
		}

		/// <summary>
		/// Creates a template whose Id is "sgn" followed by the current DateTime.Ticks, with a
		/// default image and four fields in the order name, time, location and reason. The time
		/// field uses the "o" round-trip format. The new item is selected, which enables its
		/// commands.
		/// </summary>
		private void DoAddCommand()
		{
			Signature sgn = new Signature
			{
				Id = "sgn" + DateTime.Now.Ticks,
				Image = Resources.quochuy,
				Fields =
				{
					new SignatureField
					{
						Type = SignatureFieldType.Name,
						Caption = "Ký bởi: "
					},
					new SignatureField
					{
						Type = SignatureFieldType.Time,
						Caption = "Giờ ký: ",
						Format = "o"
					},
					new SignatureField
					{
						Type = SignatureFieldType.Location,
						Caption = "Địa điểm: "
					},
					new SignatureField
					{
						Type = SignatureFieldType.Reason,
						Caption = "Lý do: "
					}
				}
			};
			SignatureAppearanceVM item = new SignatureAppearanceVM(sgn, false);
			Items.Add(item);
			SelectedItem = item;
		}

		private void DoSelectNone()
		{
			SelectedItem = null;
		}

		/// <summary>
		/// Fields change in place on the selected template, and the field commands ignore
		/// parameters that are not a SignatureField.
		/// </summary>
		private void DoAddField()
		{
			if (SelectedItem != null)
			{
				SelectedItem.Fields.Add(new SignatureField());
			}
		}

		private void DoRemoveField(object field)
		{
			if (SelectedItem != null)
			{
				SignatureField sf = field as SignatureField;
				if (sf != null)
				{
					SelectedItem.Fields.Remove(sf);
				}
			}
		}

		/// <summary>
		/// A field that is not found gives index -1 and the first field gives 0; both are rejected.
		/// For fields A, B, C, moving B up gives B, A, C.
		/// </summary>
		private void DoFieldUp(object field)
		{
			if (SelectedItem != null)
			{
				SignatureField sf = field as SignatureField;
				if (sf != null)
				{
					int index = SelectedItem.Fields.IndexOf(sf);
					if (index > 0 && index < SelectedItem.Fields.Count)
					{
						SelectedItem.Fields.Move(index, index - 1);
					}
				}
			}
		}

		/// <summary>
		/// The last field is not moved: with three fields, index 2 fails the check against Count -
		/// 1 = 2.
		/// </summary>
		private void DoFieldDown(object field)
		{
			if (SelectedItem != null)
			{
				SignatureField sf = field as SignatureField;
				if (sf != null)
				{
					int index = SelectedItem.Fields.IndexOf(sf);
					if (index >= 0 && index < SelectedItem.Fields.Count - 1)
					{
						SelectedItem.Fields.Move(index, index + 1);
					}
				}
			}
		}

		public Command SelectImageCommand { get; private set; }

		public Command EditImageCommand { get; private set; }

		public Command DeleteCommand { get; private set; }

		public Command AddCommand { get; private set; }

		public Command SelectNoneCommand { get; private set; }

		public Command AddFieldCommand { get; private set; }

		public Command RemoveFieldCommand { get; private set; }

		public Command FieldUpCommand { get; set; }

		public Command FieldDownCommand { get; set; }

		public void Reload()
		{
			// Replaces the store and rewraps its templates, moving the DefaultSignatureChanged
			// subscription to the new store.
			_store.DefaultSignatureChanged -= Store_DefaultSignatureChanged;
			_store = SignatureAppearanceStore.OpenStore(_folder, false);
			_store.DefaultSignatureChanged += Store_DefaultSignatureChanged;
			Items = new ObservableCollection<SignatureAppearanceVM>(_store.Items.Select(x => new SignatureAppearanceVM(x, false)).ToList());
		}

		public void SaveAll()
		{
			// The store's list is replaced wholesale, so its order and membership follow the user
			// templates in Items; read-only built-in templates are not saved.
			_store.Items.Clear();
			foreach (SignatureAppearanceVM item in Items.Where(x => !x.IsReadOnly))
			{
				_store.Items.Add(item.Signature);
			}
			// Items are written first, then settings such as the default template.
			_store.SaveItems();
			_store.SaveSettings();
		}

		public void SaveSettings()
		{
			_store.SaveSettings();
		}

		/// <summary>
		/// True when the selected template's ID equals the store's default. Setting true with no
		/// selection changes nothing, while setting false clears the default whatever is selected.
		/// The setter raises no notification itself.
		/// </summary>
		public bool IsDefault
		{
			get
			{
				if (_store != null && SelectedItem != null)
				{
					return SelectedItem.ID == _store.DefaultSignature;
				}
				return false;
			}
			set
			{
				if (value)
				{
					if (SelectedItem != null)
					{
						_store.DefaultSignature = SelectedItem.ID;
					}
				}
				else
				{
					_store.DefaultSignature = null;
				}
			}
		}

		private void Store_DefaultSignatureChanged(object sender, EventArgs e)
		{
			NotifyPropertyChanged("IsDefault");
		}
	}
}
