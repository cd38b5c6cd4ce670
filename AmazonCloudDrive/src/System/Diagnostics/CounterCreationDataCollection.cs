/*
 * A strongly typed list of CounterCreationData built on CollectionBase: each public member checks
 * its argument for null and then works directly on the inherited ArrayList, InnerList. The
 * constructors copy the source items in order through AddRange, which adds them one by one through
 * Add. Calls made through the non-generic IList interface go through OnValidate instead, which
 * rejects any other type.
 */
using System.Collections;

namespace System.Diagnostics
{
    [Serializable]
    public class CounterCreationDataCollection : CollectionBase
    {
        public CounterCreationDataCollection()
        {
        }

        public CounterCreationDataCollection(CounterCreationData[] value)
        {
            if (value == null)
                throw new ArgumentNullException("value", "[NullGuard] value is null.");

            // Items are added in array order; a null element stops the copy with
            // ArgumentNullException after the earlier items have already been added.
            AddRange(value);
        }

        public CounterCreationDataCollection(CounterCreationDataCollection value)
        {
            if (value == null)
                throw new ArgumentNullException("value", "[NullGuard] value is null.");

            AddRange(value);
        }

        public CounterCreationData this[int index]
        {
            // Both accessors go straight to InnerList, so an index outside 0 to Count-1 throws
            // ArgumentOutOfRangeException.
            get => (CounterCreationData)InnerList[index];
            set => InnerList[index] = value;
        }

        public int Add(CounterCreationData value)
        {
            if (value == null)
                throw new ArgumentNullException("value", "[NullGuard] value is null.");

            // Returns the new item's position, which equals the old Count: with two items held,
            // Add returns 2.
            return InnerList.Add(value);
        }

        public void AddRange(CounterCreationData[] value)
        {
            if (value == null)
                throw new ArgumentNullException("value", "[NullGuard] value is null.");

            foreach (CounterCreationData counter in value) Add(counter);
        }

        public void AddRange(CounterCreationDataCollection value)
        {
            if (value == null)
                throw new ArgumentNullException("value", "[NullGuard] value is null.");

            foreach (CounterCreationData counter in value) Add(counter);
        }

        public bool Contains(CounterCreationData value)
        {
            if (value == null)
                throw new ArgumentNullException("value", "[NullGuard] value is null.");

            // Matching uses the items' Equals through ArrayList, as do IndexOf, which gives -1
            // when the item is absent, and Remove, which then does nothing.
            return InnerList.Contains(value);
        }

        public void CopyTo(CounterCreationData[] array, int index)
        {
            if (array == null)
                throw new ArgumentNullException("array", "[NullGuard] array is null.");

            InnerList.CopyTo(array, index);
        }

        public int IndexOf(CounterCreationData value)
        {
            if (value == null)
                throw new ArgumentNullException("value", "[NullGuard] value is null.");

            return InnerList.IndexOf(value);
        }

        public void Insert(int index, CounterCreationData value)
        {
            if (value == null)
                throw new ArgumentNullException("value", "[NullGuard] value is null.");

            InnerList.Insert(index, value);
        }

        protected override void OnValidate(object value)
        {
            // A null value also fails this type test and gets NotSupportedException.
            if (!(value is CounterCreationData)) throw new NotSupportedException();
        }

        public virtual void Remove(CounterCreationData value)
        {
            if (value == null)
                throw new ArgumentNullException("value", "[NullGuard] value is null.");

            InnerList.Remove(value);
        }
    }
}
