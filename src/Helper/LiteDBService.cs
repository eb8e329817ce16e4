using System.Collections.Generic;
using System.Linq;
using LiteDB;
using Xamarin.Forms;
using ZenreVo.Interface;

namespace ZenreVo.Helper
{
    /// <summary>
    /// Reads and writes one collection of the app's LiteDB file. The file is opened for each call
    /// and closed after it.
    /// </summary>
    public class LiteDBService<T>
    {
        static readonly object fileLock = new object();

        /// <summary>
        /// Leaves out the members that Xamarin.Forms' BindableObject and Element declare, which
        /// view models stored here inherit and which LiteDB cannot map.
        /// </summary>
        static readonly BsonMapper mapper = new BsonMapper
        {
            ResolveMember = (type, member, memberMapper) =>
            {
                if (member.DeclaringType.IsAssignableFrom(typeof(Element)))
                {
                    memberMapper.FieldName = null;
                }
            }
        };

        readonly string collectionName;

        public LiteDBService(string collection)
        {
            collectionName = collection;
        }

        TResult Use<TResult>(System.Func<ILiteCollection<T>, LiteDatabase, TResult> action)
        {
            lock (fileLock)
            {
                using (var db = new LiteDatabase(DependencyService.Get<IDataBaseAccess>().DatabasePath(), mapper))
                {
                    return action(db.GetCollection<T>(collectionName), db);
                }
            }
        }

        public bool UpdateItem(T item)
        {
            return Use((col, db) => col.Update(item));
        }

        public bool UpsertItem(T item)
        {
            return Use((col, db) => col.Upsert(item));
        }

        public bool DeleteItem(long id)
        {
            return Use((col, db) => col.Delete(id));
        }

        public bool DeleteCollection(string collection)
        {
            return Use((col, db) => db.DropCollection(collection));
        }

        public IEnumerable<T> ReadAllItems()
        {
            return Use((col, db) => col.FindAll().ToList());
        }

        public T ReadItem(int id)
        {
            return Use((col, db) => col.FindById(id));
        }
    }
}
