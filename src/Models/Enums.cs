namespace JalmeRio.Models
{
    /// <summary>
    /// The part of the app a report belongs to; 0 is unset.
    /// </summary>
    public enum Section
    {
        Undefined = 0,
        ReportWithBarCode = 1,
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
        WithBarcodeAndNewPoint = 4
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
