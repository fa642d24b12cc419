/*
 * Keeps a list of items together with a single selected position and raises events when the list
 * or the selection changes. The selection is stored only as an index into the inner List, and
 * SelectedItem is always read through that index. Every mutating member moves the index so the
 * same item stays selected where it can. Callers should subscribe to ListChanged,
 * SelectedIndexChanged and SelectedItemChanged, because this class does not stop anyone from
 * editing the list. When an operation fires more than one event, ListChanged comes first and the
 * selection events follow.
 */
using System.Collections;
using System.Collections.Generic;

namespace Zallevia.CPX.Control
{
    /// <summary>
    /// A list with a SelectedIndex, SelectedItem, and event fired when the item selection changes
    /// </summary>
    public class SelectableList<T> : IList<T>
    {
        /// <summary>
        /// Raised with the new index after the selection moves, including -1 when nothing is
        /// selected.
        /// </summary>
        public delegate void SelectableIndexChangedHandler(SelectableList<T> list, int index);
        public event SelectableIndexChangedHandler SelectedIndexChanged;

        /// <summary>
        /// Raised with the item now selected, or default(T) when the index is -1.
        /// </summary>
        public delegate void SelectableItemChangedHandler(SelectableList<T> list, T item);
        public event SelectableItemChangedHandler SelectedItemChanged;

        /// <summary>
        /// Raised after the contents change, before any selection event that the same change
        /// causes.
        /// </summary>
        public delegate void SelectableListChangedHandler(SelectableList<T> list);
        public event SelectableListChangedHandler ListChanged;

        /// <summary>
        /// FromList swaps in the caller's list by reference, so later edits that bypass this
        /// wrapper raise no events.
        /// </summary>
        private List<T> baseList = new List<T>();
        /// <summary>
        /// -1 means nothing is selected; other values are expected to be valid indexes into
        /// baseList.
        /// </summary>
        private int _selectedIndex = -1;

        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                // Setting the current value again raises no events. No range check is made here,
                // so an out-of-range index only fails later, when SelectedItem is read.
                if (_selectedIndex == value) return;
                _selectedIndex = value;

                if (SelectedIndexChanged != null) SelectedIndexChanged(this, _selectedIndex);
                if (SelectedItemChanged != null) SelectedItemChanged(this, SelectedItem);
            }
        }

        public T SelectedItem
        {
            get
            {
                // With no selection the getter returns default(T) instead of indexing at -1.
                if (_selectedIndex == -1) return default(T);
                return baseList[_selectedIndex];
            }
            set
            {
                // An item that is not in the list gives -1 from IndexOf, so the selection is
                // cleared. With duplicates, the first match wins.
                int index = baseList.IndexOf(value);
                if (index == _selectedIndex) return;
                _selectedIndex = index;

                if (SelectedIndexChanged != null) SelectedIndexChanged(this, _selectedIndex);
                if (SelectedItemChanged != null) SelectedItemChanged(this, SelectedItem);
            }
        }

        /// <summary>
        /// Select an item
        /// </summary>
        public void Select(T element)
        {
            // Works the same as the SelectedItem setter: a missing element clears the selection,
            // and selecting the current item raises nothing.
            if (baseList.IndexOf(element) == _selectedIndex) return;

            _selectedIndex = baseList.IndexOf(element);

            if (SelectedIndexChanged != null) SelectedIndexChanged(this, _selectedIndex);
            if (SelectedItemChanged != null) SelectedItemChanged(this, SelectedItem);
        }

        /// <summary>
        /// Replaces the whole list and tries to keep the same item selected. Example: old list
        /// [A,B,C] with C selected (index 2), new list [A,B]. IndexOf(C) gives -1, the old index 2
        /// is not below Count 2, so the selection becomes 1 (B). An empty new list gives Count-1,
        /// which is -1.
        /// </summary>
        public void FromList(List<T> newList)
        {
            var oldIndex = _selectedIndex;
            // SelectedItem must be read here, before baseList is replaced, so the lookup uses the
            // item that was selected in the old list.
            _selectedIndex = newList.IndexOf(SelectedItem);

            baseList = newList;
            if (_selectedIndex == -1)
            {
                // If the item is gone, the old position is kept when it still fits, and otherwise
                // the last index is used. An old index of -1 stays -1.
                if (oldIndex < baseList.Count)
                    _selectedIndex = oldIndex;
                else
                    _selectedIndex = baseList.Count - 1;
            }

            if (ListChanged != null) ListChanged(this);
            // Selection events fire only when the index number changes. Moving the same item to a
            // new position fires them; a different item at the same index does not.
            if (oldIndex != _selectedIndex && SelectedIndexChanged != null) SelectedIndexChanged(this, _selectedIndex);
            if (oldIndex != _selectedIndex && SelectedItemChanged != null) SelectedItemChanged(this, SelectedItem);
        }

        #region List implementation

        public int IndexOf(T item)
        {
            return baseList.IndexOf(item);
        }

        /// <summary>
        /// If the insertion lands at or before the selected index, the index is shifted up so the
        /// same item stays selected. SelectedItemChanged is not raised, because the item itself has
        /// not changed.
        /// </summary>
        public void Insert(int index, T item)
        {
            baseList.Insert(index, item);

            if (ListChanged != null) ListChanged(this);

            if (index <= _selectedIndex)
            {
                _selectedIndex++;
                if (SelectedIndexChanged != null) SelectedIndexChanged(this, _selectedIndex);
            }
        }

        public void RemoveAt(int index)
        {
            int oldCnt = baseList.Count;
            baseList.RemoveAt(index);

            // Returns early if the count did not change, so no events are raised.
            if (oldCnt == baseList.Count) return;

            bool fireSelectedIndexChanged = false;

            // Removing the last remaining item clears the selection.
            if (baseList.Count == 0)
            {
                _selectedIndex = -1;
                fireSelectedIndexChanged = true;
            }
            else
            {
                // If the selected item was removed, choose the previous item if the removed item was at the end of the list
                if (index == _selectedIndex)
                {
                    // When the selected item is removed, the index stays where it is, so the item
                    // that moved into that slot becomes selected. It only steps back when the slot
                    // is now past the end. Example: [A,B,C] with C selected at index 2; removing
                    // index 2 leaves Count 2, so the selection becomes 1.
                    if (index >= baseList.Count)
                    {
                        _selectedIndex--;
                        fireSelectedIndexChanged = true;
                    }
                }
                else if (index < _selectedIndex)
                {
                    // Removing an item before the selection shifts the index down so the same item
                    // stays selected.
                    _selectedIndex--;
                    fireSelectedIndexChanged = true;
                }
            }

            if (ListChanged != null) ListChanged(this);
            if (fireSelectedIndexChanged && SelectedIndexChanged != null) SelectedIndexChanged(this, _selectedIndex);
            // SelectedItemChanged is raised after every successful removal, even when the selected
            // item did not change.
            if (SelectedItemChanged != null) SelectedItemChanged(this, SelectedItem);

        }

        /// <summary>
        /// Not ideal, but selection can be unpredicatable since item are replaced rather than altered
        /// </summary>
        public T this[int index]
        {
            get
            {
                return baseList[index];
            }
            // Replacing an item raises only ListChanged. If the selected slot is overwritten,
            // SelectedItem returns the new item without any selection event.
            set
            {
                baseList[index] = value;

                if (ListChanged != null) ListChanged(this);
            }
        }

        /// <summary>
        /// Appending never moves the selection, so only ListChanged is raised.
        /// </summary>
        public void Add(T item)
        {
            baseList.Add(item);

            if (ListChanged != null) ListChanged(this);
        }

        public void Clear()
        {
            // Clearing an empty list returns early and raises no events.
            if (baseList.Count == 0) return;

            baseList.Clear();

            if (ListChanged != null) ListChanged(this);

            if (_selectedIndex != -1)
            {
                _selectedIndex = -1;

                if (SelectedIndexChanged != null) SelectedIndexChanged(this, _selectedIndex);
            }
            // Raised even when nothing was selected before, and reports default(T).
            if (SelectedItemChanged != null) SelectedItemChanged(this, SelectedItem);
        }

        public bool Contains(T item)
        {
            return baseList.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            baseList.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return baseList.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes only the first matching item, through RemoveAt, so the selection is adjusted the
        /// same way.
        /// </summary>
        public bool Remove(T item)
        {
            var index = baseList.IndexOf(item);
            if (index != -1) RemoveAt(index);
            return index != -1;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return baseList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return baseList.GetEnumerator();
        }

        #endregion
    }
}
