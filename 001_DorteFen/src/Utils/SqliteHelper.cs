/*
 * A lazily created singleton that inserts, deletes and reads PlaceItem rows on an async SQLite
 * connection obtained from the platform ISQLite service. Every operation first awaits the shared
 * static AsyncLock, so database calls from different callers run one at a time. Two locks do
 * separate jobs here. The monitor object guards instance creation. The AsyncLock serializes
 * awaited database work, which a monitor lock cannot span across an await.
 */
using DorteFen.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DorteFen.Utils
{
    public class SqliteHelper
    {
        /// <summary>
        ///进程同步相关
        /// </summary>
        private static readonly AsyncLock Locker = new AsyncLock();
        private static readonly object locker = new object();

        /// <summary>
        /// This is resolved through DependencyService when the instance is built, so all calls on
        /// the singleton share this one connection.
        /// </summary>
        private SQLite.Net.Async.SQLiteAsyncConnection Database { get; } = DependencyService.Get<ISQLite>().GetAsyncConnection();

        private static SqliteHelper uniqueInstance;

        private SqliteHelper() { }

        /// <summary>
        ///获得的单例版SqliteHelper
        /// </summary>
        /// <returns></returns>
        public static SqliteHelper GetInstance()
        {
            // Locking around the null check keeps concurrent first calls from creating two
            // instances.
            lock (locker)
            {
                if (uniqueInstance == null)
                {
                    uniqueInstance = new SqliteHelper();
                }
            }
            return uniqueInstance;
        }
         

        /// <summary>
        /// 增加一组POI点数据
        /// </summary>
        /// <param name="pois">poi点数据</param>
        /// <returns></returns>
        public async Task AddPois(IList<PlaceItem> pois)
        {
            // The Releaser is disposed at the end of the using block, so the lock is freed even if
            // the insert throws.
            using (await Locker.LockAsync())
            {
                await Database.InsertAllAsync(pois);
            }
        }

        //新增一条
        public async Task AddPoi(PlaceItem poi)
        {
            using (await Locker.LockAsync())
            {
                await Database.InsertAsync(poi);
            }
        }

        //删除全部
        public async Task DeleteAllPois()
        {
            using (await Locker.LockAsync())
            {
                await Database.DeleteAllAsync<PlaceItem>();
            }
        }

        public async Task DeletePoi(PlaceItem item)
        {
            using (await Locker.LockAsync())
            {
                await Database.DeleteAsync<PlaceItem>(item);
            }
        }

        /// <summary>
        /// 获得IList类型的数据
        /// </summary>
        /// <returns>
        ///IList类型的数据
        /// </returns>
        public async Task<IList<PlaceItem>> GetPois()
        {
            using (await Locker.LockAsync())
            {
                // Only rows with id greater than 0 are returned; a table without such rows yields
                // an empty list.
                return await Database.Table<PlaceItem>().Where(x => x.id>0).ToListAsync();
            }

        }
    }
}
