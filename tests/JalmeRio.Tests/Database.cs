using System;
using System.IO;
using System.Text.Json.Nodes;
using SQLite;

namespace JalmeRio.Tests
{
    public static class Database
    {
        /// <summary>The phone's database, read after the phone has stopped.</summary>
        public static SQLiteConnection Open(string appData) => new SQLiteConnection(Path.Combine(appData, "BRIRERO.sqlite"), storeDateTimeAsTicks: false);

        /// <summary>A copy of the server's data folder, with the data changed as given.</summary>
        public static string ServerDataWith(Action<JsonNode> change)
        {
            var source = Path.GetDirectoryName(Harness.Dll("Server"));
            var folder = Harness.NewAppData();
            foreach (var file in Directory.GetFiles(Path.Combine(source, "data"))) File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            var data = JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "data.json")));
            change(data);
            File.WriteAllText(Path.Combine(folder, "data.json"), data.ToJsonString());
            return Path.Combine(folder, "data.json");
        }
    }
}
