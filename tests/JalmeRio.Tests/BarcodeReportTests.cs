using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace JalmeRio.Tests
{
    /// <summary>Reporting with a scanned or typed barcode, without and with a map (jobs 5 and 6).</summary>
    public class BarcodeReportTests
    {
        /// <summary>
        /// The one image file every "photo" step in this class hands to the phone.
        /// </summary>
        static readonly string Photo = Harness.Data("photo.jpg");

        [Fact]
        public void A_scanned_barcode_report_reaches_the_server_with_its_photos_and_leaves_no_local_edit()
        {
            using var server = new Server();
            var appData = Harness.NewAppData();
            // The steps go to the phone's standard input in this order; each "answer" step follows
            // the command that raises the dialog it answers.
            var screens = Harness.RunPhone(appData, server.Address, Steps.ToDashboard().Then(
                "tap Melden met QR/Barcode", "tap Melden zonder tekening", "tap scanBarcodeButton",
                "scan " + Harness.Data("qr-BR0001.png"), "answer Brandwerende doorvoeringen", "tap sendButton",
                "photo " + Photo, "tap photoButton", "answer Maak een nieuwe foto", "tap sendButton",
                "pick statusPicker 2", "tap nextButton",
                "photo " + Photo, "tap photoButton", "answer Kies een bestaande foto", "tap sendButton",
                "type opmerking Doorvoering gedicht", "tap Verstuur", "wait Verstuurd", "answer Ok"));
            // The decoded code must be in the entry by the time the logbook is chosen.
            Assert.Contains("Entry barcodeLabel: \"BR0001\"", screens.After("answer Brandwerende doorvoeringen"));
            Assert.StartsWith("== Dashboard", screens.Last());

            // The controls answer is a dictionary keyed by id; Single fails on none or several
            // matches, so this also proves the report was stored exactly once.
            var sent = server.Get("controles").AsObject().Single(c => c.Value["opmerking"].ToString() == "Doorvoering gedicht").Value;
            Assert.Equal("BR0001", sent["code"].ToString());
            // The server stores absent numeric fields as 0 through Int, so afw 0 can also mean it
            // was never sent.
            Assert.Equal(("BR", 1, 0), (sent["type"].ToString(), (int)sent["maat"], (int)sent["afw"]));
            // KeepPhoto gives an uploaded file the next id after the highest image id held, while
            // a report without a file part keeps the id it names; the test takes ids above 9004 as
            // ones given to newly uploaded photos.
            Assert.True((int)sent["voorid"] > 9004 && (int)sent["naid"] > 9004);
            using var db = Database.Open(appData);
            // No row left marked as edited means nothing stayed pending on the phone after the
            // send.
            Assert.Empty(db.Query<Models.Global>("SELECT * FROM Global WHERE IsEdited = 1"));
        }

        [Fact]
        public void The_chosen_logbook_is_taken_even_when_an_earlier_one_holds_its_name()
        {
            // The inserted logbook is put first and its name starts with the name of the one
            // picked, so a match by prefix or by first containing entry would pick the wrong one.
            var dataFile = Database.ServerDataWith(data => data["barcodes"]["BR0001"]["Logboeken"].AsArray()
                .Insert(0, new JsonObject { ["Code"] = "BX", ["Naam"] = "Brandwerende doorvoeringen kabels" }));
            using var server = new Server(dataFile);
            var screens = Harness.RunPhone(Harness.NewAppData(), server.Address, Steps.ToDashboard().Then(
                "tap Melden met QR/Barcode", "tap Melden zonder tekening", "type barcodeLabel BR0001", "enter barcodeLabel",
                "answer Brandwerende doorvoeringen"));
            // Both names are offered, the inserted one first.
            Assert.Contains("[Brandwerende doorvoeringen kabels] [Brandwerende doorvoeringen]", screens.After("enter barcodeLabel"));
            Assert.DoesNotContain("kabels", screens.Last());
            Assert.Contains("Brandwerende doorvoeringen", screens.Last());
        }

        [Fact]
        public void The_scan_page_wants_a_readable_code_and_a_logbook_and_its_scanner_can_be_cancelled()
        {
            using var server = new Server();
            // In order: send with no code, cancel the scanner, scan a strip with no readable code,
            // then scan a real code, refuse the logbook and send anyway.
            var screens = Harness.RunPhone(Harness.NewAppData(), server.Address, Steps.ToDashboard().Then(
                "tap Melden met QR/Barcode", "tap Melden zonder tekening", "tap sendButton", "answer Ok",
                "tap scanBarcodeButton", "tap cancelButton",
                "tap scanBarcodeButton", "scan " + Harness.Data("code128-strip-empty.png"), "answer Ok",
                "tap scanBarcodeButton", "scan " + Harness.Data("code128-BR0003.png"), "answer annuleren", "answer Ok", "tap sendButton"));
            // The first send has no code yet.
            Assert.Contains("-- alert \"Barcode\": Scan eerst een barcode", screens.After("tap sendButton"));
            // Cancelling the scanner returns to the scan page.
            Assert.StartsWith("== ScanPage", screens.After("tap cancelButton"));
            Assert.Contains("-- alert \"Fout bij scannen\"", screens.After("scan " + Harness.Data("code128-strip-empty.png")));
            // "(BR)-0003" is read as BR0003.
            Assert.Contains("Entry barcodeLabel: \"BR0003\"", screens.After("answer annuleren"));
            // The second send has a code but no logbook.
            Assert.Contains("-- alert \"Geen logboek gekozen\"", screens.After("tap sendButton", 2));
        }

        [Fact]
        public void A_barcode_without_a_place_is_placed_on_the_chosen_map_and_its_place_moves()
        {
            using var server = new Server();
            var appData = Harness.NewAppData();
            var screens = Harness.RunPhone(appData, server.Address, Steps.ToDashboard().Then(
                "tap Melden met QR/Barcode", "tap Melden op tekening", "tap scanBarcodeButton", "scan " + Harness.Data("qr-BR0002.png"),
                "answer Deuren", "tap sendButton", "pick imagePicker 1", "tap Volgende", "tap saveButton",
                "photo " + Photo, "tap photoButton", "answer Maak een nieuwe foto", "tap sendButton",
                "pick statusPicker 0", "tap nextButton", "tap Verstuur", "wait Verstuurd", "answer Ok"));
            // Map index 1 is the second entry of this picker.
            Assert.Contains("Picker imagePicker: 0=BG vleugel A | 1=1e vleugel A", screens.After("tap sendButton"));
            Assert.Contains("Image crosshair", screens.After("tap Volgende"));

            var sent = server.Get("controles").AsObject().Single(c => c.Value["code"].ToString() == "BR0002").Value;
            // SaveControl numbers a new control one above the highest nr on the same tekid, or 1
            // when there is none; nr 1 therefore shows map 102 had no control before.
            Assert.Equal((102, 1, "DE"), ((int)sent["tekid"], (int)sent["nr"], sent["type"].ToString()));
            // SaveControl moves the barcode's place on that map to the posted tekx and teky, but
            // only when both are above 0.
            var place = server.Get("barcode")["BR0002"]["Tekeningen"].AsArray().Single(t => (int)t["Id"] == 102);
            Assert.Equal(((int)sent["tekx"], (int)sent["teky"]), ((int)place["X"], (int)place["Y"]));
            using var db = Database.Open(appData);
            var stored = db.Query<Models.Barcode>("SELECT * FROM Barcode WHERE Code = 'BR0002' AND MapId = 102").Single();
            // The phone's own copy of the place must match what it sent.
            Assert.Equal(((int)sent["tekx"], (int)sent["teky"]), (stored.MapX, stored.MapY));
            // Positive values also rule out the case where the server left the place unmoved.
            Assert.True(stored.MapX > 0 && stored.MapY > 0);
        }

        [Fact]
        public void A_placed_barcode_opens_its_map_at_its_place_and_an_unknown_one_asks_for_a_map()
        {
            using var server = new Server();
            // BR0001 already has a place; UNKNOWN7 has none, and "tap Terug" returns to the scan
            // page to try BR0001 again.
            var screens = Harness.RunPhone(Harness.NewAppData(), server.Address, Steps.ToDashboard().Then(
                "tap Melden met QR/Barcode", "tap Melden op tekening", "type barcodeLabel BR0001", "enter barcodeLabel",
                "answer Brandwerende doorvoeringen", "type barcodeLabel UNKNOWN7", "enter barcodeLabel", "tap sendButton", "tap Terug",
                "type barcodeLabel BR0001", "enter barcodeLabel", "tap sendButton"));
            // The first send is for the unknown code.
            Assert.StartsWith("== ChooseMapPage", screens.After("tap sendButton"));
            // The second send is for the placed code.
            var map = screens.After("tap sendButton", 2);
            Assert.StartsWith("== MapPage", map);
            Assert.Contains("Klik op 'Volgende' om door te gaan", map);
            Assert.Contains("Image framesMapImage: ", map);
            Assert.Contains("Marker 1 (Blue)", map);
        }
    }
}
