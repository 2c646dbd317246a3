// Stand-in for PioLibraryCore, the maker's general database library, which can't be had here:
// only what the project calls, handed on to Microsoft.Data.Sqlite.
using Microsoft.Data.Sqlite;

namespace PioLibraryCore
{
    public interface IDataBase
    {
        SqliteConnection OpenConnection();
    }
    public class TSQLite32 : IDataBase
    {
        readonly string ConnectionString;
        /// <summary>
        /// A relative path is fixed against the working directory now, and its folder is created.
        /// </summary>
        public TSQLite32(string path)
        {
            var FullPath = Path.GetFullPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(FullPath)!);
            ConnectionString = new SqliteConnectionStringBuilder { DataSource = FullPath }.ToString();
        }
        public SqliteConnection OpenConnection()
        {
            var cn = new SqliteConnection(ConnectionString);
            cn.Open();
            return cn;
        }
    }
}
