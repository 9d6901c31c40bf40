/*
 * Runs the app end to end against a local Server and inserts server.Stop and server.Start Actions
 * into the step script to take the phone offline and back online. Reports that fail to send, or
 * that are left part-way, end up in the "Gereed" and "Niet Gereed" send lists. These tests then
 * reopen, delete and send them, and check the screens, the app's database and what the server
 * received. Two shared step arrays make the reports. MapReportToSend ends just before "tap
 * Verstuur", so each test decides what happens at sending time.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace JalmeRio.Tests
{
    /// <summary>Offline reports, the send lists, settings, logging out and the home button (jobs 11 to 14).</summary>
    public class SendListTests
    {
        static readonly string Photo = Harness.Data("photo.jpg");

        /// <summary>A new report on map 101, up to its send.</summary>
        static readonly string[] MapReportToSend =
        {
            "tap Melden via tekening", "tap Nieuwe melding", "tap mapButton", "tap saveButton",
            "photo " + Photo, "tap photoButton", "answer Maak een nieuwe foto", "tap sendButton",
            "pick statusPicker 0", "tap nextButton", "type onderdeel Offline gemeld"
        };

        /// <summary>A barcode report left on its photo page with the home button.</summary>
        static readonly string[] BarcodeReportLeft =
        {
            "tap Melden met QR/Barcode", "tap Melden zonder tekening", "type barcodeLabel BR0001", "enter barcodeLabel",
            "answer Brandwerende doorvoeringen", "tap sendButton", "tap logodiip", "answer Ja"
        };

        [Fact]
        public void Offline_reports_are_kept_as_complete_or_incomplete_and_the_lists_send_reopen_and_delete_them()
        {
            using var server = new Server();
            // Order of the script: reach the Dashboard online, make the report, stop the server,
            // send (the send fails), keep the report and return with "answer Nee", then leave the
            // barcode report. Next, tapping the ready row while offline is refused. Finally the
            // server starts, and the incomplete report is reopened, left with "back" and deleted,
            // before the complete one is sent.
            var steps = Steps.ToDashboard().Cast<object>().Concat(MapReportToSend).Append((Action)server.Stop).Concat(new[]
            {
                "tap Verstuur", "wait Niet verstuurd", "answer Ok", "answer Nee"
            }).Concat(BarcodeReportLeft).Concat(new[]
            {
                "tap Instellingen", "tap Verzendlijst: Gereed", "row ItemList 0", "answer Ok", "tap Terug"
            }).Append((Action)server.Start).Concat(new[]
            {
                "tap Verzendlijst: Niet Gereed", "row ItemList 0", "back",
                "row ItemList 0 Verwijder", "answer Ja", "tap Terug",
                "tap Verzendlijst: Gereed", "row ItemList 0", "wait Verstuurd", "answer Ok"
            }).ToArray();
            var appData = Harness.NewAppData();
            var screens = Harness.RunPhone(appData, server.Address, steps);

            Assert.Contains("-- alert \"Niet verstuurd\": Er is geen netwerkverbinding", screens.After("tap Verstuur"));
            Assert.StartsWith("== Dashboard", screens.After("answer Nee"));
            Assert.Contains("-- alert \"Weet u het zeker?\"", screens.After("tap logodiip"));
            Assert.StartsWith("== Dashboard", screens.After("answer Ja"));

            // Offline the complete report stays in its list.
            Assert.Contains("row 0: Label: ", screens.After("tap Verzendlijst: Gereed"));
            Assert.Contains("Melden & afm. via tekening", screens.After("tap Verzendlijst: Gereed"));
            Assert.Contains("-- alert \"Geen netwerk\"", screens.After("row ItemList 0"));

            // The incomplete barcode report reopens where it stopped, and deleting it puts back the server's point.
            Assert.Contains("Melden met QR/Barcode", screens.After("tap Verzendlijst: Niet Gereed"));
            // The count 2 skips the first "row ItemList 0", which was the offline tap in the ready
            // list, and reaches the tap in the Niet Gereed list.
            var reopened = screens.After("row ItemList 0", 2);
            Assert.StartsWith("== ScanPage", reopened);
            Assert.Contains("Entry barcodeLabel: \"BR0001\"", reopened);
            Assert.Contains("-- alert \"Weet u het zeker?\"", screens.After("row ItemList 0 Verwijder"));
            // The second "answer Ja" is the confirmation of the delete. The first one left the
            // barcode report.
            Assert.Contains("ListView ItemList: (empty)", screens.After("answer Ja", 2));
            using (var db = Database.Open(appData))
            {
                // Deleting the incomplete report sets point 5001 back to its server state: no
                // longer edited, and with the server's remark.
                var restored = db.Query<Models.Global>("SELECT * FROM Global WHERE Api_Id = 5001").Single();
                Assert.False(restored.IsEdited);
                Assert.Equal("Doorvoering open", restored.Opmerking);
            }

            // Online again, a tap sends the complete report: it leaves the list and the server has it.
            Assert.Contains("ListView ItemList: (empty)", screens.Last());
            Assert.Contains(server.Get("controlenew?tekid=101").AsObject(), c => c.Value["onderdeel"].ToString() == "Offline gemeld");
        }

        [Fact]
        public void Send_all_sends_every_complete_report_and_says_so()
        {
            using var server = new Server();
            // Two complete reports are made offline, so the ready list must show a row 1 and offer
            // sendAllButton. One tap then sends both once the server is back, and the server ends
            // with two matching entries.
            var steps = Steps.ToDashboard().Cast<object>().Concat(MapReportToSend).Append((Action)server.Stop).Concat(new[]
            {
                "tap Verstuur", "wait Niet verstuurd", "answer Ok", "answer Nee"
            }).Concat(MapReportToSend).Concat(new[]
            {
                "tap Verstuur", "wait Niet verstuurd", "answer Ok", "answer Nee", "tap Instellingen", "tap Verzendlijst: Gereed"
            }).Append((Action)server.Start).Concat(new[]
            {
                "tap Alles versturen", "wait Gelukt!", "answer Ok"
            }).ToArray();
            var screens = Harness.RunPhone(Harness.NewAppData(), server.Address, steps);
            var list = screens.After("tap Verzendlijst: Gereed");
            Assert.Contains("row 1:", list);
            Assert.Contains("Button sendAllButton: [Alles versturen]", list);
            Assert.Contains("-- alert \"Gelukt!\": Alle meldingen zijn verzonden.", screens.After("tap Alles versturen"));
            Assert.Contains("ListView ItemList: (empty)", screens.Last());
            Assert.Equal(2, server.Get("controlenew?tekid=101").AsObject().Count(c => c.Value["onderdeel"].ToString() == "Offline gemeld"));
        }

        [Fact]
        public void A_send_the_server_refuses_stays_in_the_list_with_its_state()
        {
            using var server = new Server();
            // The server forgets its sessions while the phone is offline.
            Action restartWithoutSessions = () =>
            {
                File.Delete(Path.Combine(Path.GetTempPath(), "jalmerio-server-" + server.Port, "tokens.json"));
                server.Start();
            };
            var steps = Steps.ToDashboard().Cast<object>().Concat(MapReportToSend).Append((Action)server.Stop).Concat(new[]
            {
                "tap Verstuur", "wait Niet verstuurd", "answer Ok", "answer Nee", "tap Instellingen", "tap Verzendlijst: Gereed"
            }).Append(restartWithoutSessions).Concat(new[] { "row ItemList 0", "wait Niet verstuurd", "answer Ok" }).ToArray();
            var screens = Harness.RunPhone(Harness.NewAppData(), server.Address, steps);
            // The server's refusal shows the general error alert, not the alert for a missing
            // network.
            Assert.Contains("-- alert \"Niet verstuurd\": Er is een onverwachte fout opgetreden.", screens.After("row ItemList 0"));
            Assert.Contains("row 0: Label: ", screens.Last());
            // The row stays in the ready list and shows "Unauthorized" as its state.
            Assert.Contains("Label: Unauthorized", screens.Last());
        }

        [Fact]
        public void Settings_change_the_project_synchronise_again_and_logging_out_asks_for_the_login_again()
        {
            using var server = new Server();
            // One run covers the whole flow: change project, responsible and ticket, synchronise a
            // second time, then log out through Instellingen.
            var screens = Harness.RunPhone(Harness.NewAppData(), server.Address, Steps.ToDashboard().Then(
                "tap Instellingen", "tap Project en Verantwoordelijke", "pick projectPicker 2", "pick responsiblePicker 1",
                "type ticketentry 4711", "tap nextButton", "answer Nee", "wait Dashboard",
                "tap Instellingen", "tap Synchroniseren", "pick syncPicker 1", "tap syncPickerButton", "wait Synchronisatie voltooid!",
                "tap nextButton", "tap Instellingen", "tap Terug", "tap Uitloggen"));
            Assert.StartsWith("== ProjectPage", screens.After("tap Project en Verantwoordelijke"));
            // The occurrence counts in these lookups also include matching steps from
            // Steps.ToDashboard earlier in the run.
            Assert.StartsWith("== Dashboard", screens.After("wait Dashboard", 2));
            Assert.StartsWith("== SyncPage", screens.After("tap Synchroniseren"));
            Assert.StartsWith("== Dashboard", screens.After("tap nextButton", 4));
            Assert.StartsWith("== Dashboard", screens.After("tap Terug"));
            var login = screens.Last();
            Assert.StartsWith("== LoginPage", login);
            // After logging out, the login page no longer fills in the password.
            Assert.Contains("Entry Password: \"\"", login);
        }
    }
}
