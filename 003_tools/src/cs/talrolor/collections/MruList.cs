/*
 * Keeps a most-recently-used list: adding an item moves it to the front, drops any earlier copy,
 * and trims the oldest entries once the count passes the limit.
 */
using System;
using System.Collections;

namespace talrolor
{
    public class MruList : CollectionBase
    {
        int _maxItems;

        public MruList (int maxItems)
        {
            _maxItems = maxItems;
        }

        public object Add (object obj)
        {
            Remove (obj);
            List.Insert (0, obj);
            // With a limit of 3 and [a,b,c], adding d gives [d,a,b], and a limit of zero or less
            // leaves the list empty.
            while (Count > _maxItems)
            {
                List.RemoveAt (Count - 1);
            }
            return obj;
        }
        public object Remove (object obj)
        {
            if (List.Contains (obj))
            {
                List.Remove (obj);
            }
            return obj;
        }

        public object this[int index]
        {
            get
            {
                return List[index];
            }
        }

        public int MaxItems
        {
            get
            {
                return _maxItems;
            }
            // Lowering the limit takes effect only at the next Add.
            set
            {
                _maxItems=value;
            }
        }
    }
}
