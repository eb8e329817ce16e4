using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZenreVo.Helper
{
    /// <summary>
    /// A list of items under one key, for grouped list views.
    /// </summary>
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public K Key { get; private set; }

        public Grouping(K key, IEnumerable<T> items)
        {
            Key = key;
            if (items != null)
            {
                foreach (var item in items)
                {
                    Items.Add(item);
                }
            }
        }
    }
}
