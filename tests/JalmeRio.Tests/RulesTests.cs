/*
 * Calls the static GlobalHelper rules directly on Global objects built by two factories, with no
 * app or server involved. ValidateGlobal decides whether a report may be sent, and
 * CheckAfwijkingAndMaatregel sets Afwijking and Maatregel from the InspectionStatus. The map rule
 * also reads the static ApiClient.ChosenProjectNumber and ChosenResponsibleNumber, so the test
 * that checks it sets these first.
 */
using JalmeRio.Api;
using JalmeRio.Helpers;
using JalmeRio.Models;
using Xunit;

namespace JalmeRio.Tests
{
    /// <summary>The rules a report must meet before it can be sent, and the status it is sent with.</summary>
    public class RulesTests
    {
        /// <summary>
        /// Fills in everything a barcode report needs except the after photo, which stays null
        /// unless it is passed in.
        /// </summary>
        static Global BarcodeReport(InspectionStatus status, string after = null) => new Global
        {
            Section = Section.ReportWithBarCode, VoorPath = "Cache/voor.jpg", NaPath = after,
            BarCode = "BR0001", LogbookName = "Brandwerende doorvoeringen", Type = "BR", InspectionStatus = status
        };

        /// <summary>
        /// The point is placed at (400, 300) on map 101. Setting either coordinate to 0 makes the
        /// point count as not placed.
        /// </summary>
        static Global MapReport(InspectionType type, InspectionStatus status, string after = null) => new Global
        {
            Section = Section.Inspection, InspectionType = type, VoorPath = "Cache/voor.jpg", NaPath = after,
            TekeningId = 101, TekeningX = 400, TekeningY = 300, InspectionStatus = status
        };

        [Fact]
        public void A_barcode_report_needs_its_before_photo_code_and_logbook_and_an_after_photo_unless_not_started()
        {
            // With ReparationNeededAndNotStarted no after photo is needed, but Ready is rejected
            // until NaPath is given.
            Assert.True(GlobalHelper.ValidateGlobal(BarcodeReport(InspectionStatus.ReparationNeededAndNotStarted)));
            Assert.False(GlobalHelper.ValidateGlobal(BarcodeReport(InspectionStatus.Ready)));
            Assert.True(GlobalHelper.ValidateGlobal(BarcodeReport(InspectionStatus.Ready, "Cache/na.jpg")));

            var noBefore = BarcodeReport(InspectionStatus.ReparationNeededAndNotStarted);
            noBefore.VoorPath = null;
            Assert.False(GlobalHelper.ValidateGlobal(noBefore));

            var noLogbook = BarcodeReport(InspectionStatus.ReparationNeededAndNotStarted);
            // A logbook name made only of whitespace fails just as a missing one does.
            noLogbook.LogbookName = " ";
            Assert.False(GlobalHelper.ValidateGlobal(noLogbook));
        }

        [Fact]
        public void A_map_report_needs_a_placed_point_and_the_chosen_project_and_responsible()
        {
            // Static values shared with any other code that reads ApiClient, so they must be set
            // before the first map report is checked.
            ApiClient.ChosenProjectNumber = 1;
            ApiClient.ChosenResponsibleNumber = 11;
            Assert.True(GlobalHelper.ValidateGlobal(MapReport(InspectionType.WithoutBarcodeAndNewPoint, InspectionStatus.ReparationNeededAndNotStarted)));
            // An existing point with status Ready needs an after photo, just like a barcode
            // report.
            Assert.False(GlobalHelper.ValidateGlobal(MapReport(InspectionType.WithoutBarcodeAndExistingPoint, InspectionStatus.Ready)));
            Assert.True(GlobalHelper.ValidateGlobal(MapReport(InspectionType.WithoutBarcodeAndExistingPoint, InspectionStatus.Ready, "Cache/na.jpg")));

            // With a barcode the code and logbook are needed as well.
            var withBarcode = MapReport(InspectionType.WithBarcode, InspectionStatus.Ready, "Cache/na.jpg");
            // The map factory sets no barcode, logbook or type, so WithBarcode fails until all
            // three are set.
            Assert.False(GlobalHelper.ValidateGlobal(withBarcode));
            withBarcode.BarCode = "BR0001"; withBarcode.LogbookName = "Brandwerende doorvoeringen"; withBarcode.Type = "BR";
            Assert.True(GlobalHelper.ValidateGlobal(withBarcode));

            var notPlaced = MapReport(InspectionType.WithoutBarcodeAndNewPoint, InspectionStatus.ReparationNeededAndNotStarted);
            notPlaced.TekeningY = 0;
            Assert.False(GlobalHelper.ValidateGlobal(notPlaced));

            // InspectionType.Undefined fails even when both photos and a placed point are present.
            Assert.False(GlobalHelper.ValidateGlobal(MapReport(InspectionType.Undefined, InspectionStatus.ReparationNeededAndNotStarted, "Cache/na.jpg")));

            // Responsible number 0 counts as none chosen, and it stays 0 after this test.
            ApiClient.ChosenResponsibleNumber = 0;
            Assert.False(GlobalHelper.ValidateGlobal(MapReport(InspectionType.WithoutBarcodeAndNewPoint, InspectionStatus.ReparationNeededAndNotStarted)));
        }

        [Theory]
        [InlineData(InspectionStatus.ReparationNeededAndNotStarted, 1, 0)]
        [InlineData(InspectionStatus.ReparationNeededAndFinished, 1, 0)]
        [InlineData(InspectionStatus.Ready, 0, 1)]
        [InlineData(InspectionStatus.Checked, 7, 7)]
        public void The_status_sets_deviation_and_measure_or_leaves_them(InspectionStatus status, int afwijking, int maatregel)
        {
            // Both fields start at 7, so a 7 in the results means the status left that field
            // alone. Worked example: Ready gives Afwijking 0 and Maatregel 1, while Checked keeps
            // 7 and 7.
            var global = GlobalHelper.CheckAfwijkingAndMaatregel(new Global { InspectionStatus = status, Afwijking = 7, Maatregel = 7 });
            Assert.Equal(afwijking, global.Afwijking);
            Assert.Equal(maatregel, global.Maatregel);
        }
    }
}
