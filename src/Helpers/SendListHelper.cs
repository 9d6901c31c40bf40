using JalmeRio.Models;

namespace JalmeRio.Helpers
{
    /// <summary>
    /// This class is used for showing the solution on the buttons in the sendlistpage, detailpage.
    /// </summary>
    public class SendListHelper
    {
        /// <summary>
        /// Section ReportWithBarCode always returns the barcode label whatever the InspectionType.
        /// </summary>
        public static string GetSectionName(Global global)
        {
            switch (global.Section)
            {
                case Section.ReportWithBarCode: return "Melden met QR/Barcode";
                default:
                    switch (global.InspectionType)
                    {
                        case InspectionType.WithBarcode: return "Melden & afm. met code";
                        case InspectionType.WithoutBarcodeAndNewPoint: return "Melden & afm. via tekening";
                        case InspectionType.WithoutBarcodeAndExistingPoint: return "Inspectie";
                        default: return "Sectie onbekend";
                    }
            }
        }
    }
}
