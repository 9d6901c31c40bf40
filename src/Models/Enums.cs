namespace JalmeRio.Models
{
    /// <summary>
    /// The part of the app a report belongs to; 0 is unset. The barcode report is one section
    /// that the pages know under several names.
    /// </summary>
    public enum Section
    {
        Undefined = 0,
        Add = 1,
        ReportWithBarCode = Add,
        WorkOrder = Add,
        Home = Add,
        Inspection = 2
    }

    /// <summary>
    /// How an inspection finds its point; 0 is unset.
    /// </summary>
    public enum InspectionType
    {
        Undefined = 0,
        WithBarcode = 1,
        WithoutBarcodeAndNewPoint = 2,
        WithoutBarcodeAndExistingPoint = 3,
        WithBarcodeAndNewPoint = 4,
        WithBarcodeNewPoint = WithBarcodeAndNewPoint
    }

    /// <summary>
    /// The status chosen on ChooseStatusPage; 0 is nothing chosen yet.
    /// </summary>
    public enum InspectionStatus
    {
        NotSelected = 0,
        ReparationNeededAndNotStarted = 1,
        ReparationNeededAndStarted = 2,
        ReparationNeededAndFinished = 3,
        Ready = 4,
        Checked = 5,
        WaitingForReport = 6
    }
}
