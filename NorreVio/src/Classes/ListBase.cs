/*
 * A typed list built on CollectionBase: the indexer and methods cast to and from T, and OnValidate
 * rejects any value that is not a T. Add calls the overridable OnAdd hook before storing the
 * value, while the other hooks do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NorreVio.Classes
{
    public class ListBase<T> : CollectionBase
    {

        public T this[int index]
        {
            get { return (T)List[index]; }
            set { List[index] = value; }
        }

        public int Add(T value)
        {
            // OnAdd runs before CollectionBase validates, so it can see a value that is then
            // rejected; Insert does not call it.
            OnAdd(value);
            return List.Add(value);
        }

        public virtual void OnAdd(T value)
        {
        }

        public int IndexOf(T value)
        {
            return List.IndexOf(value);
        }

        public void Insert(int index, T value)
        {
            List.Insert(index, value);
        }

        public void Remove(T value)
        {
            List.Remove(value);
        }

        public bool Contains(T value)
        {
            return List.Contains(value);
        }

        protected override void OnInsert(int index, object value)
        {
        }

        protected override void OnRemove(int index, object value)
        {
        }

        protected override void OnSet(int index, object oldValue, object newValue)
        {
        }

        protected override void OnValidate(object value)
        {
            // CollectionBase validates on insert, set and remove, and "is T" is false for null, so
            // null is rejected even when T is a reference type.
            if (!(value is T)) { throw new ArgumentException("value must be of type T", "value"); }
        }
    }
}
