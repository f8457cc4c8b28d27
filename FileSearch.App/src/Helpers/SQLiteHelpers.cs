using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;

namespace FileSearch.App.Helpers
{
    /// <summary>
    /// Table-wide operations on the offline database; each answers whether it worked instead of
    /// throwing.
    /// </summary>
    public static class SQLiteHelpers
    {
        /// <summary>
        /// Replaces every row of the table with the given rows, in one transaction.
        /// </summary>
        public static async Task<bool> DeleteAndFillTable<T>(SQLiteAsyncConnection SQLClient, IList<T> Registros) where T : new()
        {
            try
            {
                await SQLClient.RunInTransactionAsync(con =>
                {
                    con.DeleteAll<T>();
                    con.InsertAll(Registros);
                });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Merges the rows into the table: a row that matches a stored one takes its place, the
        /// others are added. Stored rows with no match stay.
        /// </summary>
        public static async Task<bool> UpdateTable<T>(SQLiteAsyncConnection SQLClient, IList<T> Registros, Func<T, T, bool> Coincide) where T : new()
        {
            try
            {
                await SQLClient.RunInTransactionAsync(con =>
                {
                    var existentes = con.Table<T>().ToList();
                    foreach (var registro in Registros)
                    {
                        var existente = existentes.FirstOrDefault(ex => Coincide(ex, registro));
                        if (existente != null)
                        {
                            con.Delete(existente);
                        }
                        con.Insert(registro);
                    }
                });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static async Task<bool> DeleteTable<T>(this SQLiteAsyncConnection SQLClient) where T : new()
        {
            try
            {
                await SQLClient.DeleteAllAsync<T>();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
