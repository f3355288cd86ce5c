/*
 * Presents the pages of a loaded PDF as a read-only IList<PdfPageVM> without holding any pages
 * itself. Count and the indexer forward to the PageVmFactory given at construction. The nested
 * enumerator walks indices from 0 up to the factory's page count and asks the factory for each
 * page view model. PdfDocumentVM builds a new list each time it loads pages, so bindings see a new
 * Pages object for every document.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace eSign.Components.Vms
{
    public class PdfPageList : IList<PdfPageVM>
    {
        private readonly PageVmFactory _factory;

        public PdfPageList(PageVmFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// Read from the factory on every access, so it follows the factory's current page count
        /// rather than a value captured when the list was built.
        /// </summary>
        public int Count
        {
            get
            {
                return _factory.PageCount;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        public void Add(PdfPageVM item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(PdfPageVM item)
        {
            return false;
        }

        public void CopyTo(PdfPageVM[] array, int arrayIndex)
        {
        }

        public IEnumerator<PdfPageVM> GetEnumerator()
        {
            return new PageEnumerator(_factory);
        }

        public bool Remove(PdfPageVM item)
        {
            throw new NotSupportedException();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public PdfPageVM this[int index]
        {
            get
            {
                // Each access asks the factory for the page at this zero-based index, and any
                // range checking happens there.
                return _factory.GetPageVm(index);
            }
            set
            {

            }
        }

        public int IndexOf(PdfPageVM item)
        {
            // Returns the page index stored on the view model itself rather than searching the
            // list for the item.
            return item.Page;
        }

        public void Insert(int index, PdfPageVM item)
        {
        }

        public void RemoveAt(int index)
        {
        }

        class PageEnumerator : IEnumerator<PdfPageVM>
        {
            private readonly PageVmFactory _factory;
            private PdfPageVM _current;
            /// <summary>
            /// Starting at -1 puts the enumerator before the first page, so the first MoveNext
            /// moves to index 0.
            /// </summary>
            private int _position = -1;

            public PageEnumerator(PageVmFactory factory)
            {
                _factory = factory;
            }

            public PdfPageVM Current
            {
                get
                {
                    return _current;
                }
            }

            object IEnumerator.Current
            {
                get
                {
                    return _current;
                }
            }

            public void Dispose()
            {

            }

            public bool MoveNext()
            {
                _position++;
                // The count is read on each call. With 3 pages, MoveNext returns true for
                // positions 0, 1 and 2, then returns false at 3 and leaves Current null.
                var count = _factory.PageCount;
                if (_position >= count)
                {
                    _current = null;
                    return false;
                }
                else
                {
                    _current = _factory.GetPageVm(_position);
                    return true;
                }
            }

            public void Reset()
            {
                _position = -1;
            }
        }
    }
}
