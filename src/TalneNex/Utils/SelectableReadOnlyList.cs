/*
 * Wraps a sequence of values in Element objects that each point back to their list, so one
 * SelectedItem can be tracked and every element can report whether it is the selected one. Setting
 * SelectedItem raises a Selected change on the previous element and on the new one, then the
 * list's own change, so bound views can update item highlighting. The contents are fixed at
 * construction and cannot be added or removed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Linq;

namespace TalneNex.Utils;

public class SelectableReadOnlyList<T> : IReadOnlyList<SelectableReadOnlyList<T>.Element>, INotifyPropertyChanged
{
    #region Nested

    public class Element : INotifyPropertyChanged
    {
        private readonly SelectableReadOnlyList<T> _list;

        public event PropertyChangedEventHandler? PropertyChanged;

        internal Element(T value, SelectableReadOnlyList<T> list)
        {
            Value = value;
            _list = list;
        }

        public T Value { get; }

        /// <summary>
        /// This is reference comparison, so an element belonging to another list is never Selected
        /// here.
        /// </summary>
        public bool Selected => _list.SelectedItem == this;

        public static implicit operator T(Element i) => i.Value;

        internal void OnSelectedChanged() => OnPropertyChanged(nameof(Selected));

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    #endregion

    private readonly List<Element> _list;
    private Element? _selectedItem;

    public event PropertyChangedEventHandler? PropertyChanged;

    public SelectableReadOnlyList() => _list = [];

    public SelectableReadOnlyList(IEnumerable<T> collection)
    {
        // The List constructor enumerates the projection at once, so each Element is created
        // exactly once with this list as its owner.
        _list = new List<Element>(collection.Select(v => new Element(v, this)));
    }

    public Element? SelectedItem
    {
        get => _selectedItem;
        set
        {
            // Assigning the element that is already selected raises nothing, and assigning null
            // clears the selection.
            if (ReferenceEquals(value, _selectedItem))
                return;
            var oldValue = _selectedItem;
            _selectedItem = value;
            // The field is already updated, so the old element's Selected reads false and the new
            // one's reads true when their events fire.
            oldValue?.OnSelectedChanged();
            _selectedItem?.OnSelectedChanged();
            OnPropertyChanged();
        }
    }

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public IEnumerator<Element> GetEnumerator() => _list.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public int Count => _list.Count;
    public Element this[int index] => _list[index];
}
