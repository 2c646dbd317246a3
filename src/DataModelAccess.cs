/*
 * Wraps one SQLite connection, opened in the constructor and closed by Dispose, for four local
 * tables. CheckDBSchema creates the tables. The Update methods upsert synced rows by key.
 * GetTableLastUpdated reads the newest timestamp, and GetItem searches item names. Every command
 * runs on that single connection.
 */
using Microsoft.Data.Sqlite;
using PioLibraryCore;
using System.Collections.ObjectModel;
using System.Globalization;
using vPOSCoreDataAccess.ObjectLayer.Schema;

namespace vPOSCoreDataAccess
{
    public class DataModelAccess : IDisposable
    {
        readonly SqliteConnection cn;
        public DataModelAccess(IDataBase DBBase)
        {
            cn = DBBase.OpenConnection();
        }
        public void CheckDBSchema()
        {
            // Update uses the row class's property names as column names, so these columns must
            // match the Schema classes exactly. IF NOT EXISTS makes repeat calls harmless.
            using var cmd = Command(@"CREATE TABLE IF NOT EXISTS cItem (Item_Id TEXT PRIMARY KEY, Cmpy_Id TEXT, iName TEXT, iPrice NUMERIC, updated TEXT);
CREATE TABLE IF NOT EXISTS cUnit (Unit_Id TEXT PRIMARY KEY, Cmpy_Id TEXT, uName TEXT, updated TEXT);
CREATE TABLE IF NOT EXISTS cUnitMember (Member_Id TEXT PRIMARY KEY, Unit_Id TEXT, Cmpy_Id TEXT, mName TEXT, updated TEXT);
CREATE TABLE IF NOT EXISTS cOffers (Offer_Id TEXT PRIMARY KEY, Cmpy_Id TEXT, oName TEXT, oPrice NUMERIC, updated TEXT);");
            cmd.ExecuteNonQuery();
        }
        public DateTime GetTableLastUpdated(string table, string column, DateTime DefaultTime)
        {
            // Table and column names cannot be bound as parameters, so they go into the SQL text.
            // On an empty table MAX yields NULL, which is not a string, so DefaultTime is
            // returned.
            using var cmd = Command($"SELECT MAX({column}) FROM {table}");
            // Dates are stored as fixed-format text, so MAX over strings picks the latest; for
            // example, 2026-03-01 10:00:00.250 beats 2026-02-01.
            return cmd.ExecuteScalar() is string LastUpdated ? DateTime.Parse(LastUpdated, CultureInfo.InvariantCulture) : DefaultTime;
        }
        public void UpdatecItem(Collection<TcItem>? cItems) => Update("cItem", cItems);
        public void UpdatecUnit(Collection<TcUnit>? cUnits) => Update("cUnit", cUnits);
        public void UpdatecUnitMember(Collection<TcUnitMember>? cUnitMembers) => Update("cUnitMember", cUnitMembers);
        public void UpdatecOffers(Collection<TcOffers>? cOffers) => Update("cOffers", cOffers);
        /// <summary>
        /// Inserts each row, or replaces the row with the same key; the columns are the row class's
        /// properties.
        /// </summary>
        void Update<T>(string table, Collection<T>? rows)
        {
            // A null collection writes nothing and opens no transaction.
            if (rows == null)
            {
                return;
            }
            var columns = typeof(T).GetProperties();
            // All rows commit together; if any insert throws, disposing the uncommitted
            // transaction rolls every row back.
            using var tr = cn.BeginTransaction();
            using var cmd = Command($"INSERT OR REPLACE INTO {table} ({string.Join(", ", columns.Select(c => c.Name))}) VALUES ({string.Join(", ", columns.Select(c => "@" + c.Name))})");
            foreach (var row in rows)
            {
                // The command is reused for every row, so the previous row's parameters are
                // cleared before binding the next row.
                cmd.Parameters.Clear();
                foreach (var column in columns)
                {
                    // A null property has to be sent as DBNull.Value for SQLite to store NULL.
                    cmd.Parameters.AddWithValue("@" + column.Name, column.GetValue(row) ?? DBNull.Value);
                }
                cmd.ExecuteNonQuery();
            }
            tr.Commit();
        }
        public List<TcItem> GetItem(string Querytext)
        {
            // instr gives a case-sensitive substring match without LIKE wildcards, so "tea"
            // matches "Green tea" but not "Tea".
            using var cmd = Command("SELECT Item_Id, Cmpy_Id, iName, iPrice, updated FROM cItem WHERE instr(iName, @Querytext) > 0");
            cmd.Parameters.AddWithValue("@Querytext", Querytext);
            using var reader = cmd.ExecuteReader();
            var cItems = new List<TcItem>();
            while (reader.Read())
            {
                // Columns are read by their position in the SELECT; a NULL in any column would
                // make these typed getters throw.
                cItems.Add(new TcItem { Item_Id = reader.GetString(0), Cmpy_Id = reader.GetString(1), iName = reader.GetString(2), iPrice = reader.GetDecimal(3), updated = reader.GetDateTime(4) });
            }
            return cItems;
        }
        SqliteCommand Command(string sql)
        {
            var cmd = cn.CreateCommand();
            cmd.CommandText = sql;
            return cmd;
        }
        public void Dispose()
        {
            cn.Dispose();
        }
    }
}
