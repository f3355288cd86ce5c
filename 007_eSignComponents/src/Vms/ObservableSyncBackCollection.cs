using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace eSign.Components.Vms
{
    /// <summary>
    /// Observable copy of a list that writes every change back to that list, so views can edit a
    /// model's plain list through change notifications.
    /// </summary>
    public class ObservableSyncBackCollection<T> : ObservableCollection<T>
    {
        private readonly IList<T> _source;

        public ObservableSyncBackCollection(IList<T> source)
            : base(source)
        {
            _source = source;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    _source.Insert(e.NewStartingIndex, (T)e.NewItems[0]);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    _source.RemoveAt(e.OldStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    _source[e.NewStartingIndex] = (T)e.NewItems[0];
                    break;
                case NotifyCollectionChangedAction.Move:
                    _source.RemoveAt(e.OldStartingIndex);
                    _source.Insert(e.NewStartingIndex, (T)e.NewItems[0]);
                    break;
                default:
                    // Reset (Clear): the list is rebuilt from this collection.
                    _source.Clear();
                    foreach (var item in this)
                    {
                        _source.Add(item);
                    }
                    break;
            }
            base.OnCollectionChanged(e);
        }
    }
}
