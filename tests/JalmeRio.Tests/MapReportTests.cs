/*
 * Each test drives the app through Harness.RunPhone against a local Server, using a script of step
 * strings that starts from Steps.ToDashboard. The run returns the recorded screens, and the tests
 * look them up by the step that came before them, with a count when that step repeats. Each test
 * then checks the alert, page or marker text on those screens, what the server returns for a
 * query, and rows read directly from the app's SQLite file in the app data folder. The fourth test
 * places a C# Action among the steps, which reads the database partway through the run.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace JalmeRio.Tests
{
    /// <summary>Reports and inspections on a floor map, and by follow number (jobs 7, 8 and 9).</summary>
    public class MapReportTests
    {
        /// <summary>
        /// One picture file feeds every "photo" step. It is given just before "tap photoButton",
        /// and "answer Maak een nieuwe foto" then uses it.
        /// </summary>
        static readonly string Photo = Harness.Data("photo.jpg");

        [Fact]
        public void A_new_report_is_placed_under_the_crosshair_and_gets_the_next_follow_number()
        {
            // The Server is disposed when the test ends, so the next test starts its own.
            using var server = new Server();
            var appData = Harness.NewAppData();
            // The first "tap saveButton" stores the point where the crosshair first stands. After
            // "answer Ja", the second report zooms to 2 around (180, 196) and pans 30 points
            // before saving, and that second report is the one read from the database below.
            var screens = Harness.RunPhone(appData, server.Address, Steps.ToDashboard().Then(
                "tap Melden via tekening", "tap Nieuwe melding", "tap mapButton", "tap saveButton",
                "photo " + Photo, "tap photoButton", "answer Maak een nieuwe foto", "tap sendButton",
                "pick statusPicker 0", "tap nextButton", "type onderdeel Wand", "tap Verstuur", "wait Verstuurd", "answer Ok",
                "answer Ja", "pinch crosshairContainer 2 180 196", "pan crosshairContainer 30 0", "tap saveButton"));
            Assert.Contains("Image crosshair: crosshair", screens.After("tap mapButton"));

            // Single fails if no entry or more than one entry on map 101 has the onderdeel "Wand",
            // so only the report sent here is matched.
            var sent = server.Get("controlenew?tekid=101").AsObject().Single(c => c.Value["onderdeel"].ToString() == "Wand").Value;
            // The crosshair stands in the middle of the map view: the middle of the 1200 pixels wide map.
            Assert.InRange((int)sent["tekx"], 599, 601);
            // teky is only required to fall inside the map, not to hit one exact row.
            Assert.InRange((int)sent["teky"], 1, 799);
            // 4 is the follow number the server should give after the points it already holds.
            Assert.Equal(4, (int)sent["nr"]);

            // After a report on a map the Dashboard offers a new one on the same map.
            Assert.Contains("-- alert \"Nieuwe melding, zelfde tekening?\"", screens.After("answer Ok"));
            // The screen shown after the answer loads map 101's image, so the new report starts on
            // the same map.
            Assert.Contains("101.jpg", screens.After("answer Ja"));

            // Zoomed in twice as far, a pan of 30 points moves the crosshair 50 map pixels.
            using var db = Database.Open(appData);
            // Exactly one row may be marked edited: the second report, which was begun but not
            // sent.
            var next = db.Query<Models.Global>("SELECT * FROM Global WHERE IsEdited = 1").Single();
            Assert.Equal(101, next.TekeningId);
            // Worked example: the crosshair starts at the centre, x 600. A 30-point pan at zoom 2
            // moves it 50 map pixels, giving 600 − 50 = 550, checked with a margin of 5 on either
            // side.
            Assert.InRange(next.TekeningX, 545, 555);
        }

        [Fact]
        public void A_location_without_floors_leaves_no_map_to_open()
        {
            // The added location has an empty Verdiepingen array, so it has no floor and no map.
            var dataFile = Database.ServerDataWith(data => data["locations"].AsArray().Add(new JsonObject { ["Id"] = 3, ["Naam"] = "Leeg gebouw", ["Verdiepingen"] = new JsonArray() }));
            using var server = new Server(dataFile);
            var screens = Harness.RunPhone(Harness.NewAppData(), server.Address, Steps.ToDashboard().Then(
                "tap Melden via tekening", "tap Nieuwe melding", "pick locationPicker 2", "answer Ok"));
            Assert.Contains("mapButton", screens.After("tap Nieuwe melding"));
            Assert.Contains("-- alert \"Geen Verdiepingen\"", screens.After("pick locationPicker 2"));
            // Once the alert is dismissed, the map button no longer appears.
            Assert.DoesNotContain("mapButton", screens.Last());
        }

        [Fact]
        public void The_status_markers_show_and_hide_and_a_tap_opens_one_point_or_asks_among_several()
        {
            using var server = new Server();
            // saveButton and editMapButton are each tapped before any position is chosen, so each
            // raises the "Tekeninglocatie" alert. showStatusButton is tapped three times: markers
            // shown, hidden, and shown again so the taps that follow can hit them.
            var screens = Harness.RunPhone(Harness.NewAppData(), server.Address, Steps.ToDashboard().Then(
                "tap Melden via tekening", "tap Inspecteren bestaande melding", "tap mapButton",
                "tap saveButton", "answer Ok", "tap editMapButton", "answer Ok",
                "tap showStatusButton", "tap showStatusButton", "tap showStatusButton",
                "tap framesAbsoluteContainer 240 150", "answer 3", "tap Terug",
                "tap framesAbsoluteContainer 121 91"));
            Assert.Contains("-- alert \"Tekeninglocatie\"", screens.After("tap saveButton"));
            Assert.Contains("-- alert \"Tekeninglocatie\"", screens.After("tap editMapButton"));

            var shown = screens.After("tap showStatusButton");
            Assert.Contains("Marker 1 (Red) at 120,90", shown);
            Assert.Contains("Marker 2 (Green) at 240,150", shown);
            Assert.Contains("Marker 3 (Red)", shown);
            Assert.Contains("[Verberg status]", shown);
            // The count 2 picks the screen after the second tap, where the markers are hidden.
            Assert.DoesNotContain("Marker", screens.After("tap showStatusButton", 2));

            // The tap at (240, 150) is near enough to both marker 2 and marker 3, so the user must
            // choose one from an action sheet.
            Assert.Contains("-- action sheet \"Kies sparing\": [2] [3] [Annuleren]", screens.After("tap framesAbsoluteContainer 240 150"));
            var three = screens.After("answer 3");
            Assert.StartsWith("== ReparationStatusPage", three);
            Assert.Contains("Reparatie 3. Status:", three);
            // The before photo of point 3 is served from the project images path under its image
            // id.
            Assert.Contains("/projectimages/9003_before_", three);

            // The last tap, at (121, 91), lies beside marker 1 at (120, 90) and near no other
            // marker, so point 1 opens without a choice.
            var one = screens.Last();
            Assert.Contains("Reparatie 1. Status:", one);
            Assert.Contains("Opmerking: Doorvoering open", one);
        }

        [Fact]
        public void A_follow_number_opens_its_point_and_the_inspection_updates_the_servers_copy()
        {
            // Point 3 lies on the first floor's map.
            using var server = new Server(Database.ServerDataWith(data => data["controls"]["5003"]["tekid"] = 102));
            var appData = Harness.NewAppData();
            (int Stored, int Map) mapOfPoint3 = default;
            // This Action runs among the steps right after point 3 opens and before its inspection
            // is saved. It copies both ids into the captured tuple.
            Action readMapOfPoint3 = () =>
            {
                using var db = Database.Open(appData);
                mapOfPoint3 = (db.ExecuteScalar<int>("SELECT ImageModel_Id FROM Global WHERE Api_Id = 5003"), db.ExecuteScalar<int>("SELECT Id FROM ImageModel WHERE Api_Id = 102"));
            };
            // The follow number entries are tried in order: an empty field, 77 (not on the
            // server), 12345678901 (above Int32.MaxValue), 1 (opens map 101), then 3 after "tap
            // Terug". Each failed entry must raise an alert and not stop the run.
            var screens = Harness.RunPhone(appData, server.Address, Steps.ToDashboard().Then(
                "tap followNumberButton", "tap Bekijken", "answer Ok", "type followNumber 77", "tap Bekijken", "answer Ok",
                "type followNumber 12345678901", "tap Bekijken", "answer Ok", "type followNumber 1", "tap Bekijken", "tap Terug",
                "type followNumber 3", "tap Bekijken").Cast<object>().Append(readMapOfPoint3).Concat(new[] { "tap saveButton", "tap saveButton",
                "photo " + Photo, "tap photoButton", "answer Maak een nieuwe foto", "tap sendButton",
                "pick statusPicker 2", "tap nextButton", "photo " + Photo, "tap photoButton", "answer Maak een nieuwe foto", "tap sendButton",
                "type opmerking Opnieuw gecontroleerd", "tap Verstuur", "wait Verstuurd", "answer Ok" }).ToArray());
            Assert.Contains("-- alert \"Geen volgnummer\"", screens.After("tap Bekijken"));
            Assert.Contains("-- alert \"Volgnummer niet gevonden\"", screens.After("tap Bekijken", 2));
            Assert.Contains("-- alert \"Volgnummer niet gevonden\"", screens.After("tap Bekijken", 3));
            Assert.Contains("/101.jpg", screens.After("tap Bekijken", 4));
            var map = screens.After("tap Bekijken", 5);
            Assert.Contains("/102.jpg", map);
            // The point's stored ImageModel_Id must be the local Id of the map row whose Api_Id is
            // 102. That row is the map the server now assigns to point 3.
            Assert.Equal(mapOfPoint3.Map, mapOfPoint3.Stored);
            Assert.Contains("Marker 3 (Blue)", map);
            // A point opened by follow number is drawn blue, and there is no status toggle for it.
            Assert.DoesNotContain("showStatusButton", map);

            var updated = server.Get("controles/5003")["5003"];
            // All four fields are compared as one tuple, so a failure shows every value at once.
            // Statuspicker index 2 is expected to give maat 1 and afw 0.
            Assert.Equal(("Opnieuw gecontroleerd", 1, 0, 3), (updated["opmerking"].ToString(), (int)updated["maat"], (int)updated["afw"], (int)updated["nr"]));
            // Both photo ids above 9004 show that the before and after photos were stored as new
            // images on the server.
            Assert.True((int)updated["naid"] > 9004 && (int)updated["voorid"] > 9004);
            // The server still holds three controls, so the inspection updated 5003 and did not
            // add a new point.
            Assert.Equal(3, server.Get("controles").AsObject().Count);
        }
    }
}
