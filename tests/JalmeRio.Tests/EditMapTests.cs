/*
 * These tests follow a report whose map is edited on the phone. They check the editor's screens
 * and that the saved edit reaches the server byte for byte. They also cover how a control point
 * whose edited map is held on the server shows that map first, online and offline.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace JalmeRio.Tests
{
    /// <summary>Editing the map of a report (job 10).</summary>
    public class EditMapTests
    {
        [Fact]
        public void The_captured_map_is_edited_saved_and_sent_with_the_report()
        {
            using var server = new Server();
            var appData = Harness.NewAppData();
            var screens = Harness.RunPhone(appData, server.Address, Steps.ToDashboard().Then(
                "tap Melden via tekening", "tap Nieuwe melding", "tap mapButton", "tap editMapButton", "tap Reset", "tap Opslaan",
                "photo " + Harness.Data("photo.jpg"), "tap photoButton", "answer Maak een nieuwe foto", "tap sendButton",
                "pick statusPicker 0", "tap nextButton", "tap Verstuur", "wait Verstuurd", "answer Ok"));
            // The editor first shows the edited copy; after Reset it shows the original.
            Assert.Contains("_edited.jpg [Opslaan] [Reset]", screens.After("tap editMapButton"));
            Assert.Contains("_original.jpg [Opslaan] [Reset]", screens.After("tap Reset"));
            Assert.StartsWith("== PhotoBeforePage", screens.After("tap Opslaan"));

            // The controlenew path returns only the controls on map 101; nr 4 is the number this
            // new report gets there.
            var sent = server.Get("controlenew?tekid=101").AsObject().Single(c => (int)c.Value["nr"] == 4).Value;
            // Single also checks that the phone kept exactly one edited map.
            var saved = Directory.GetFiles(Path.Combine(appData, "Cache"), "0_edited_*.jpg").Single();
            using var client = new HttpClient();
            // Every call but the root and the login is answered 401 without a token from a login.
            client.DefaultRequestHeaders.Add("token", server.Token());
            // etekid is the id KeepPhoto gave the uploaded "etek" part.
            var onServer = client.GetByteArrayAsync(server.Address + "/service_app.php/AppInno/controlenewimage/" + (int)sent["etekid"]).Result;
            Assert.Equal(File.ReadAllBytes(saved), onServer);
        }

        [Fact]
        public void A_point_with_an_edited_map_on_the_server_shows_it_before_the_status()
        {
            using var server = new Server();
            var screens = Harness.RunPhone(Harness.NewAppData(), server.Address, Steps.ToDashboard().Then(
                "tap followNumberButton", "type followNumber 2", "tap Bekijken", "tap saveButton", "tap saveButton",
                "photo " + Harness.Data("photo.jpg"), "tap photoButton", "answer Maak een nieuwe foto", "tap sendButton",
                "tap Aanpassen"));
            var shown = screens.After("tap sendButton");
            Assert.StartsWith("== ShowEditedMapPage", shown);
            Assert.Contains("Image editedImage: ", shown);
            Assert.Contains("/projectimages/9004_edited_", shown);
            Assert.Contains("/projectimages/9004_edited_", screens.After("tap Aanpassen"));
            Assert.StartsWith("== EditImagePage", screens.After("tap Aanpassen"));
        }

        [Fact]
        public void Offline_without_the_edited_map_the_status_is_chosen_and_back_stays_on_the_page()
        {
            using var server = new Server();
            // The steps are cast to object so that server.Stop can be placed among them; RunPhone
            // runs it only after the phone has echoed a "screen" command, so every earlier command
            // is done before the server goes down.
            var steps = Steps.ToDashboard().Then(
                "tap followNumberButton", "type followNumber 2", "tap Bekijken", "tap saveButton", "tap saveButton",
                "photo " + Harness.Data("photo.jpg"), "tap photoButton", "answer Maak een nieuwe foto").Cast<object>()
                .Append((System.Action)server.Stop).Concat(new[] { "tap sendButton", "answer Ok", "tap Terug" }).ToArray();
            var screens = Harness.RunPhone(Harness.NewAppData(), server.Address, steps);
            // With the server stopped, the send finds no network.
            Assert.Contains("-- alert \"Geen netwerk\"", screens.After("tap sendButton"));
            Assert.StartsWith("== ChooseStatusPage", screens.After("answer Ok"));
            Assert.StartsWith("== ShowEditedMapPage", screens.Last());
            // Going back from the status page must reach the edited map page without raising a new
            // alert.
            Assert.DoesNotContain("-- alert", screens.Last());
        }
    }
}
