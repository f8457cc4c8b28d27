// Stand-in for the SQLiteNetExtensions.Async package, which is not served here: only the
// extension method FileSearch calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensionsAsync.Extensions
{
    public static class ReadOperations
    {
        /// <summary>
        /// Loads the rows of T that match the filter, then fills each [OneToMany] list with the
        /// child rows whose [ForeignKey(typeof(T))] column holds the row's primary key. A row
        /// with no children gets an empty list.
        /// </summary>
        public static async Task<List<T>> GetAllWithChildrenAsync<T>(this SQLiteAsyncConnection conn, Expression<Func<T, bool>> filter = null)
            where T : new()
        {
            AsyncTableQuery<T> query = conn.Table<T>();
            if (filter != null)
            {
                query = query.Where(filter);
            }
            List<T> rows = await query.ToListAsync();

            PropertyInfo primaryKey = typeof(T).GetRuntimeProperties()
                .First(p => p.GetCustomAttribute<PrimaryKeyAttribute>() != null);

            foreach (PropertyInfo listProperty in typeof(T).GetRuntimeProperties())
            {
                if (listProperty.GetCustomAttribute<OneToManyAttribute>() == null)
                {
                    continue;
                }

                Type childType = listProperty.PropertyType.GetGenericArguments()[0];
                PropertyInfo foreignKey = childType.GetRuntimeProperties()
                    .First(p => p.GetCustomAttribute<ForeignKeyAttribute>()?.ForeignType == typeof(T));

                TableMapping childMapping = await conn.GetMappingAsync(childType);
                List<object> children = await conn.QueryAsync(childMapping, "select * from \"" + childMapping.TableName + "\"");

                foreach (T row in rows)
                {
                    object key = primaryKey.GetValue(row);
                    IList list = (IList)Activator.CreateInstance(listProperty.PropertyType);
                    foreach (object child in children)
                    {
                        if (Equals(foreignKey.GetValue(child), key))
                        {
                            list.Add(child);
                        }
                    }
                    listProperty.SetValue(row, list);
                }
            }

            return rows;
        }
    }
}
