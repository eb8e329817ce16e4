/*
 * Gives each stored type T one shared manager that forwards reads and writes to a LiteDBService<T>
 * built fresh for the named collection on every call, so it holds no state besides its own
 * instance.
 */
using System.Linq;
using System.Collections.Generic;
using LiteDB;
using ZenreVo.Helper;

namespace ZenreVo.Manager
{
    public class LocalManager<T>
    {
        /// <summary>
        /// Static fields are separate for each type argument, so every LocalManager&lt;T&gt; closed
        /// type gets its own instance, created on first Instance access.
        /// </summary>
        private static LocalManager<T> _manager;
        public static LocalManager<T> Instance
        {
            get
            {
                if (_manager == null)
                {
                    _manager = new LocalManager<T>();
                }
                return _manager;
            }
        }
        public void UpdateData(T data, string collectionfor)
        {

            new LiteDBService<T>(collectionfor).UpdateItem(data);
        }

        public void SaveData(T data, string collectionfor)
        {

            new LiteDBService<T>(collectionfor).UpsertItem(data);
        }

        /// <summary>
        /// DeleteData accepts a long id, while ids passed to ReadData must fit in an int.
        /// </summary>
        public void DeleteData(long id, string collectionfor)
        {
            new LiteDBService<T>(collectionfor).DeleteItem(id);
        }

        public void DeleteCollection(string collectionfor)
        {
            new LiteDBService<T>(collectionfor).DeleteCollection(collectionfor);
        }

        public List<T> ReadListOfData(string collectionfor)
        {
            return new LiteDBService<T>(collectionfor).ReadAllItems().ToList();
        }

        public T ReadData(int id, string collectionfor)
        {
            return new LiteDBService<T>(collectionfor).ReadItem(id);
        }
    }
}
