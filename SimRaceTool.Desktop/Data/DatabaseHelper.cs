using SimRaceTool.Desktop.Models;
using SqlSugar;

namespace SimRaceTool.Desktop.Data
{
    /// <summary>
    /// The saved configs live in SimRaceTool.db in the app's data folder, %APPDATA%\SimRaceTool
    /// (beside UpdateTemp). The repositories share the one client in Db.
    /// </summary>
    internal static class DatabaseHelper
    {
        public static SqlSugarClient Db { get; private set; } = null!;

        /// <summary>
        /// Called once at start, before any repository is used: creates the folder, the file and
        /// the two config tables where they are missing.
        /// </summary>
        public static void InitializeDatabase()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SimRaceTool");
            Directory.CreateDirectory(folder);
            Db = new SqlSugarClient(new ConnectionConfig
            {
                ConnectionString = $"Data Source={Path.Combine(folder, "SimRaceTool.db")}",
                DbType = DbType.Sqlite
            });
            Db.CodeFirst.InitTables(typeof(ConfigModel), typeof(ComboConfigModel));
        }
    }
}
