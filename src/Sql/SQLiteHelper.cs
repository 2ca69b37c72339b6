/*
 * Wraps one SQLiteAsyncConnection for Item rows: the constructor opens the file and creates the
 * table, and each other method passes one sqlite-net call through, its task giving the affected
 * row count.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MiviFen.Models.Entities;
using SQLite;

namespace MiviFen.Sql
{
    /// <summary>
    /// The local cart: one Item row per item in the cart, keyed by ItemId.
    /// </summary>
    public class SQLiteHelper
    {
        readonly SQLiteAsyncConnection db;

        public SQLiteHelper(string dbPath)
        {
            db = new SQLiteAsyncConnection(dbPath);
            // Blocks so the table exists before any query runs; an existing table keeps its rows.
            db.CreateTableAsync<Item>().Wait();
        }

        public Task<List<Item>> GetItemsListAsync()
        {
            return db.Table<Item>().ToListAsync();
        }

        public Task<int> AddItemAsync(Item item)
        {
            return db.InsertAsync(item);
        }

        public Task<int> UpdateItemAsync(Item item)
        {
            return db.UpdateAsync(item);
        }

        public Task<int> DeleteItemAsync(Item item)
        {
            return db.DeleteAsync(item);
        }

        public Task<int> ClearAllAsync()
        {
            return db.DeleteAllAsync<Item>();
        }
    }
}
