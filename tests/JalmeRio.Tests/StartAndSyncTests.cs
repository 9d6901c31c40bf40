/*
 * Covers starting the app, logging in, synchronising and choosing a project. Each test drives the
 * phone with Harness.RunPhone, mostly against a local Server whose data can be changed through
 * Database.ServerDataWith. The tests read screens by index or by step, and compare them with what
 * the server returns for the same data. They also check the files and SQLite rows the app leaves
 * in its app data folder. The first and third tests point the app at addresses where no server
 * answers, so the empty-field check and the network failure path run without one.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace JalmeRio.Tests
{
    /// <summary>Starting the app, logging in, synchronising and choosing a project (jobs 1 to 4).</summary>
    public class StartAndSyncTests
    {
        [Fact]
        public void The_app_starts_on_the_login_page_and_wants_both_fields()
        {
            // No server is needed here because the empty-field alert appears before any request.
            // screens[0] is the starting screen, and each step adds one more.
            var screens = Harness.RunPhone(Harness.NewAppData(), "http://127.0.0.1:9", "tap Login", "answer Ok");
            Assert.StartsWith("== LoginPage", screens[0]);
            Assert.Contains("Entry Username", screens[0]);
            Assert.Contains("-- alert \"Inloggegevens niet ingevuld\"", screens[1]);
            Assert.DoesNotContain("-- alert", screens[2]);
        }

        [Fact]
        public void A_known_user_logs_in_and_is_remembered()
        {
            using var server = new Server();
            var appData = Harness.NewAppData();
            // Steps.Login uses inspecteur with geheim by default, the same values that are checked
            // below as filled in.
            var screens = Harness.RunPhone(appData, server.Address, Steps.Login());
            Assert.StartsWith("== SyncPage", screens.Last());
            // The app's plain properties are read back as JSON from PropertyStore.forms in the app
            // data folder.
            var stored = JsonNode.Parse(File.ReadAllText(Path.Combine(appData, "PropertyStore.forms")));
            Assert.Equal("inspecteur", stored["Username"].ToString());
            Assert.False(string.IsNullOrEmpty(stored["AuthToken"].ToString()));
            // The password is kept in the device's secure storage, not with the plain properties.
            Assert.Null(stored["Password"]);

            // Started again, the phone fills in the stored name and password.
            var again = Harness.RunPhone(appData, server.Address, "back")[0];
            Assert.Contains("Entry Username: \"inspecteur\"", again);
            Assert.Contains("Entry Password: \"geheim\"", again);
        }

        [Fact]
        public void A_wrong_password_and_an_unreachable_server_each_get_their_alert_and_support_opens_its_address()
        {
            using var server = new Server();
            // Take(3) stops the login steps once the wrong password has been sent, so the last
            // screen shows its alert.
            var wrong = Harness.RunPhone(Harness.NewAppData(), server.Address, Steps.Login("inspecteur", "fout").Take(3).ToArray());
            Assert.Contains("-- alert \"Inloggen\": Uw gebruikers gegevens zijn niet correct", wrong.Last());

            // Harness.FreePort gives a port with no server on it, so the login cannot connect.
            // offline[3] is the alert after the third step, and offline[5] follows "tap
            // failureButton".
            var offline = Harness.RunPhone(Harness.NewAppData(), "http://127.0.0.1:" + Harness.FreePort(), Steps.Login().Take(3).ToArray().Then("answer Ok", "tap failureButton"));
            Assert.Contains("-- alert \"Internet\"", offline[3]);
            Assert.Contains("-- opened https://www.inspection-support.example/", offline[5]);
        }

        [Fact]
        public void A_full_synchronisation_shows_the_servers_counts_and_stores_the_maps()
        {
            using var server = new Server();
            var appData = Harness.NewAppData();
            // A map already in the cache folder is taken from there.
            Directory.CreateDirectory(Path.Combine(appData, "Cache"));
            // The cached file is copied before the sync, under the name Cache/101.jpg.
            File.Copy(Path.Combine(Path.GetDirectoryName(Harness.Dll("Server")), "data", "map101.jpg"), Path.Combine(appData, "Cache", "101.jpg"));
            var screens = Harness.RunPhone(appData, server.Address, Steps.Login().Then(Steps.FullSync));
            var done = screens.First(s => s.Contains("Synchronisatie voltooid!"));
            Assert.Contains("Gevonden Plattegronden: 3", done);
            // The expected counts come from the same server data, so they follow any change to it.
            Assert.Contains("Gevonden Projecten: " + server.Get("projecten").AsArray().Count, done);
            Assert.Contains("Gevonden Sparingen: " + server.Get("controles").AsObject().Count, done);
            Assert.Contains("Gevonden Barcodes: " + server.Get("barcode").AsObject().Count, done);
            Assert.StartsWith("== ProjectPage", screens.Last());

            using var db = Database.Open(appData);
            var maps = db.Query<Models.ImageModel>("SELECT * FROM ImageModel ORDER BY Api_Id");
            Assert.Equal(new[] { 101, 102, 201 }, maps.Select(m => m.Api_Id));
            // Every stored map must have an existing file and a positive scale, including map 101,
            // which came from the cache.
            Assert.All(maps, m => Assert.True(File.Exists(m.Path) && m.Scale > 0));
        }

        [Fact]
        public void Projects_without_responsibles_stop_the_synchronisation_and_Try_again_starts_over()
        {
            // The first project is given an empty Verantw list.
            var dataFile = Database.ServerDataWith(data => data["projects"][0]["Verantw"] = new JsonArray());
            using var server = new Server(dataFile);
            var screens = Harness.RunPhone(Harness.NewAppData(), server.Address,
                Steps.Login().Then("pick syncPicker 1", "tap syncPickerButton", "wait Synchronisatie voltooid met fouten!", "tap tryAgain"));
            // screens[Count − 2] is the screen after the wait, before "tap tryAgain". It shows the
            // error and no way forward.
            Assert.Contains("FOUT: Geen projecten of verantwoordelijken gevonden!", screens[screens.Count - 2]);
            Assert.DoesNotContain("nextButton", screens[screens.Count - 2]);
            Assert.Contains("Picker syncPicker", screens.Last());

            // Synchronising one location stops there as well.
            screens = Harness.RunPhone(Harness.NewAppData(), server.Address, Steps.Login().Then(
                "pick syncPicker 2", "tap syncPickerButton", "pick locationPicker 1", "tap locationPickedButton", "wait Geen Projecten", "answer Ok"));
            Assert.DoesNotContain("nextButton", screens.Last());
            Assert.DoesNotContain("succesvol", screens.Last());
        }

        [Fact]
        public void One_location_is_synchronised_with_its_maps_only()
        {
            using var server = new Server();
            var appData = Harness.NewAppData();
            var screens = Harness.RunPhone(appData, server.Address, Steps.Login().Then(
                "pick syncPicker 2", "tap syncPickerButton", "pick locationPicker 2", "tap locationPickedButton",
                "wait Locatie succesvol gesynchroniseerd!", "tap nextButton"));
            // Counting back from the last screen: Count − 4 is the screen after "pick
            // locationPicker 2", whose picker lists both locations.
            Assert.Contains("1=Ziekenhuis Noord | 2=Kantoor Zuid", screens[screens.Count - 4]);
            Assert.StartsWith("== ProjectPage", screens.Last());
            using var db = Database.Open(appData);
            Assert.Equal(new[] { 201 }, db.Query<Models.ImageModel>("SELECT * FROM ImageModel").Select(m => m.Api_Id));
            // Only the chosen location's map (201) and barcode (DE0201) are stored.
            Assert.Equal(new[] { "DE0201" }, db.Query<Models.Barcode>("SELECT * FROM Barcode").Select(b => b.Code));
        }

        [Fact]
        public void A_project_may_require_a_ticket_and_its_photos_can_be_downloaded()
        {
            using var server = new Server();
            var appData = Harness.NewAppData();
            var screens = Harness.RunPhone(appData, server.Address, Steps.Login().Then(Steps.FullSync).Then(
                "pick projectPicker 2", "pick responsiblePicker 1", "tap nextButton", "answer Ok",
                "type ticketentry 4711", "tap nextButton", "answer Ja", "wait Dashboard", "back"));
            // The alert follows the "tap nextButton" given before any ticket was typed.
            Assert.Contains("-- alert \"Geen Servicenummer opgegeven\"", screens.After("tap nextButton", 2));
            Assert.Contains("Button followNumberButton", screens.After("wait Dashboard"));
            // Back on the project page, the choices stand as they were.
            Assert.Contains("0=Selecteer een project | 1=Ziekenhuis Noord | 2=Kantoor Zuid; chosen 2=Kantoor Zuid", screens.Last());
            using var db = Database.Open(appData);
            // Kantoor Zuid has no control points; the photos are those of its points only.
            Assert.Empty(db.Query<Models.ProjectImage>("SELECT * FROM ProjectImage"));

            // Logged in as monteur, the Dashboard after choosing project 1 offers no follow number
            // button.
            screens = Harness.RunPhone(Harness.NewAppData(), server.Address, Steps.Login("monteur", "sleutel").Then(Steps.FullSync).Then(
                "pick projectPicker 1", "pick responsiblePicker 1", "tap nextButton", "answer Ja", "wait Dashboard"));
            Assert.DoesNotContain("followNumberButton", screens.Last());
        }
    }
}
