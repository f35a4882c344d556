using System;

namespace Sollemex.Utils
{
    /// <summary>
    /// Wraps an object with a sort key for ArrayList.Sort. The direction and key type are static,
    /// so set them before each sort.
    /// </summary>
    public class ArraySorter : IComparable
    {
        public enum SortTypes { ST_INTEGER };

        private static bool isAscendingSort = true;
        private static int sortType = (int)SortTypes.ST_INTEGER;

        private object objectPointer;
        private int index;
        private long key;

        public ArraySorter(object objectPointer, int index, long key)
        {
            this.objectPointer = objectPointer;
            this.index = index;
            this.key = key;
        }

        public static bool IsAscendingSort
        {
            get { return isAscendingSort; }
            set { isAscendingSort = value; }
        }

        public static int SortType
        {
            get { return sortType; }
            set { sortType = value; }
        }

        public object ObjectPointer
        {
            get { return objectPointer; }
        }

        /// <summary>
        /// Compares by key; equal keys keep their original order by index.
        /// </summary>
        public int CompareTo(object obj)
        {
            ArraySorter other = (ArraySorter)obj;
            int result = key.CompareTo(other.key);
            if (result == 0)
                result = index.CompareTo(other.index);
            return isAscendingSort ? result : -result;
        }
    }
}
