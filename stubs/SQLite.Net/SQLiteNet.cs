// Stand-in for SQLite.Net-PCL (not served by NuGet here): its connection, async connection and attributes, handing the work on to sqlite-net-pcl.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

namespace SQLite.Net.Attributes
{
    // sqlite-net finds [Indexed]/[Unique] through inheritance, so deriving is enough for those. It finds
    // [PrimaryKey] and [AutoIncrement] by their exact types only; Mapping.Apply below teaches it these.
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : global::SQLite.PrimaryKeyAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : global::SQLite.AutoIncrementAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class UniqueAttribute : global::SQLite.UniqueAttribute
    {
    }
}

namespace SQLite.Net
{
    /// <summary>
    /// Marks the columns carrying SQLite.Net's [PrimaryKey] / [AutoIncrement] as sqlite-net's own
    /// attributes would, in sqlite-net's (process-wide) table mapping, before the mapping is used.
    /// </summary>
    internal static class Mapping
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static void Set(object target, string property, object value) =>
            target.GetType().GetProperty(property, Any).SetValue(target, value);

        internal static void Apply(global::SQLite.TableMapping map)
        {
            if (map.PK != null)
                return;
            foreach (var column in map.Columns)
            {
                var prop = column.PropertyInfo;
                if (prop == null || !prop.IsDefined(typeof(Attributes.PrimaryKeyAttribute), true))
                    continue;
                bool autoInc = prop.IsDefined(typeof(Attributes.AutoIncrementAttribute), true);
                Set(column, nameof(column.IsPK), true);
                Set(column, nameof(column.IsNullable), false);
                Set(column, nameof(column.IsAutoInc), autoInc);
                if (autoInc)
                {
                    typeof(global::SQLite.TableMapping).GetField("_autoPk", Any).SetValue(map, column);
                    Set(map, nameof(map.HasAutoIncPK), true);
                }
                typeof(global::SQLite.TableMapping).GetField("_insertColumns", Any)
                    .SetValue(map, map.Columns.Where(c => !c.IsAutoInc).ToArray());
                Set(map, nameof(map.GetByPrimaryKeySql), $"select * from \"{map.TableName}\" where \"{column.Name}\" = ?");
                Set(map, nameof(map.PK), column);
                return;
            }
        }
    }

    public class SQLiteConnection
    {
        readonly global::SQLite.SQLiteConnection db;

        /// <summary>
        /// Unlike SQLite.Net-PCL, whose connection also takes an ISQLitePlatform ahead of the path,
        /// this stub opens the file from the path alone through sqlite-net.
        /// </summary>
        public SQLiteConnection(string databasePath)
        {
            db = new global::SQLite.SQLiteConnection(databasePath);
        }

        /// <summary>Creates the table, or adds missing columns to an existing one (its rows stay).</summary>
        public void CreateTable<T>() where T : new()
        {
            Mapping.Apply(db.GetMapping(typeof(T)));
            db.CreateTable<T>();
        }

        public int DropTable<T>() where T : new()
        {
            Mapping.Apply(db.GetMapping(typeof(T)));
            return db.DropTable<T>();
        }
    }
}

namespace SQLite.Net.Async
{
    public class SQLiteAsyncConnection
    {
        readonly global::SQLite.SQLiteAsyncConnection db;

        /// <summary>
        /// SQLite.Net-PCL builds its async connection from a factory of locked connections; this
        /// stub takes only the path and opens its own sqlite-net async connection.
        /// </summary>
        public SQLiteAsyncConnection(string databasePath)
        {
            db = new global::SQLite.SQLiteAsyncConnection(databasePath);
        }

        async Task Map(Type type) => Mapping.Apply(await db.GetMappingAsync(type).ConfigureAwait(false));

        public async Task CreateTableAsync<T>() where T : new()
        {
            await Map(typeof(T)).ConfigureAwait(false);
            await db.CreateTableAsync<T>().ConfigureAwait(false);
        }

        public async Task<int> InsertAsync(object item)
        {
            if (item != null)
                await Map(item.GetType()).ConfigureAwait(false);
            return await db.InsertAsync(item).ConfigureAwait(false);
        }

        public async Task<int> InsertAllAsync(IEnumerable items)
        {
            foreach (var item in items)
                if (item != null)
                    await Map(item.GetType()).ConfigureAwait(false);
            return await db.InsertAllAsync(items).ConfigureAwait(false);
        }

        /// <summary>Deletes this item (found by its primary key).</summary>
        public async Task<int> DeleteAsync<T>(T item)
        {
            await Map(item.GetType()).ConfigureAwait(false);
            return await db.DeleteAsync(item).ConfigureAwait(false);
        }

        public async Task<int> DeleteAllAsync<T>()
        {
            await Map(typeof(T)).ConfigureAwait(false);
            return await db.DeleteAllAsync<T>().ConfigureAwait(false);
        }

        public AsyncTableQuery<T> Table<T>() where T : new() => new AsyncTableQuery<T>(db.Table<T>());
    }

    public class AsyncTableQuery<T> where T : new()
    {
        readonly global::SQLite.AsyncTableQuery<T> query;

        internal AsyncTableQuery(global::SQLite.AsyncTableQuery<T> query)
        {
            this.query = query;
        }

        public AsyncTableQuery<T> Where(Expression<Func<T, bool>> predicate) =>
            new AsyncTableQuery<T>(query.Where(predicate));

        public Task<List<T>> ToListAsync() => query.ToListAsync();
    }
}
