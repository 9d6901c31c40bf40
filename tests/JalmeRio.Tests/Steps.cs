using System.Linq;

namespace JalmeRio.Tests
{
    /// <summary>What a user types on the phone to get somewhere, used by several tests.</summary>
    public static class Steps
    {
        public static string[] Login(string username = "inspecteur", string password = "geheim") => new[]
        {
            "type Username " + username, "type Password " + password, "tap Login", "wait SyncPage"
        };

        public static string[] FullSync = { "pick syncPicker 1", "tap syncPickerButton", "wait Synchronisatie voltooid", "tap nextButton", "wait ProjectPage" };

        /// <summary>Ziekenhuis Noord with J. Jansen, without downloading the photos.</summary>
        public static string[] ChooseProject = { "pick projectPicker 1", "pick responsiblePicker 1", "tap nextButton", "answer Nee", "wait Dashboard" };

        public static string[] ToDashboard(string username = "inspecteur", string password = "geheim") =>
            Login(username, password).Concat(FullSync).Concat(ChooseProject).ToArray();

        public static string[] Then(this string[] first, params string[] next) => first.Concat(next).ToArray();
    }
}
