using JalmeRio.Api;
using JalmeRio.Models;

namespace JalmeRio.Helpers
{
    public class GlobalHelper
    {
        /// <summary>
        /// Depending on whether the description and part are filled in, either really fill it in with the data, or fill it with an empty string to make sure the model accepts this.
        /// </summary>
        /// <param name="global"></param>
        /// <param name="opmerking"></param>
        /// <param name="onderdeel"></param>
        /// <returns></returns>
        public static Global ExtraInfoModelChecker(Global global, string opmerking, string onderdeel)
        {
            // Whitespace-only input counts as empty and is stored as an empty string, never as
            // null.
            if (!string.IsNullOrWhiteSpace(opmerking))
            {
                global.Opmerking = opmerking;
            }
            else
            {
                global.Opmerking = "";
            }
            if (!string.IsNullOrWhiteSpace(onderdeel))
            {
                global.Onderdeel = onderdeel;
            }
            else
            {
                global.Onderdeel = "";
            }
            return global;
        }

        /// <summary>
        /// This method checks if certain fields are null or empty, and if certain conditions are met, and then returns a boolean, to indicate whether the model is ready to be submitted or not.
        /// </summary>
        /// <param name="global"></param>
        /// <returns></returns>
        public static bool ValidateGlobal(Global global)
        {
            // Without a before photo nothing is ever ready, whatever the section.
            var ready = false;
            if (!string.IsNullOrWhiteSpace(global.VoorPath))
            {
                switch (global.Section)
                {
                    case Section.ReportWithBarCode:
                        //in this case, the after image and responsible don't need to be valid
                        //but the rest always has to be true
                        if (!string.IsNullOrWhiteSpace(global.BarCode) && !string.IsNullOrWhiteSpace(global.LogbookName) && !string.IsNullOrWhiteSpace(global.Type))
                        {
                            // A reparation that is needed but not started may be sent without an
                            // after photo; any other status needs NaPath.
                            if (global.InspectionStatus == InspectionStatus.ReparationNeededAndNotStarted)
                            {
                                ready = true;
                            }
                            else if (!string.IsNullOrWhiteSpace(global.NaPath))
                            {
                                ready = true;
                            }
                        }
                        break;
                    default:
                        //for new/existing/reparation the reparation image isn't required
                        //for new/existing/reparation/add the responsible also always needs to be valid
                        if ((global.TekeningId > 0 && global.TekeningX > 0 && global.TekeningY > 0) && ApiClient.ChosenResponsibleNumber > 0 && ApiClient.ChosenProjectNumber > 0)
                        {
                            switch (global.InspectionType)
                            {
                                case InspectionType.WithoutBarcodeAndNewPoint:
                                case InspectionType.WithoutBarcodeAndExistingPoint:
                                    //if there's no barcode, the image doesn't have to be valid, other than the voorPath
                                    if (!string.IsNullOrWhiteSpace(global.NaPath))
                                    {
                                        ready = true;
                                    }
                                    // This second check cannot undo the first; it only adds the
                                    // case of no after photo with a reparation that is needed but
                                    // not started.
                                    if (string.IsNullOrWhiteSpace(global.NaPath) && global.InspectionStatus == InspectionStatus.ReparationNeededAndNotStarted)
                                    {
                                        ready = true;
                                    }
                                    break;
                                // Any InspectionType not listed keeps ready false.
                                case InspectionType.WithBarcode:
                                    //in this case, everything else needs to be true as well
                                    if (!string.IsNullOrWhiteSpace(global.BarCode) && !string.IsNullOrWhiteSpace(global.LogbookName) && !string.IsNullOrWhiteSpace(global.Type))
                                    {
                                        if (global.InspectionStatus == InspectionStatus.ReparationNeededAndNotStarted)
                                        {
                                            ready = true;
                                        }
                                        else if (!string.IsNullOrWhiteSpace(global.NaPath))
                                        {
                                            ready = true;
                                        }
                                    }
                                    break;
                            }
                        }
                        break;
                }
            }
            return ready;
        }

        /// <summary>
        /// Used for the proper way of expressing the InspectionStatus in the DB. ReparationNeededAndNotStarted both counts as opmerkingen(1), while ready only counts as reparations(1)
        /// </summary>
        /// <param name="global"></param>
        /// <returns></returns>
        public static Global CheckAfwijkingAndMaatregel(Global global)
        {
            // Statuses not listed leave Afwijking and Maatregel unchanged. Example: Ready gives
            // Afwijking 0 and Maatregel 1.
            switch (global.InspectionStatus)
            {
                case InspectionStatus.ReparationNeededAndNotStarted:
                case InspectionStatus.ReparationNeededAndFinished:
                    global.Afwijking = 1;
                    global.Maatregel = 0;
                    break;
                case InspectionStatus.Ready:
                    global.Afwijking = 0;
                    global.Maatregel = 1;
                    break;
            }
            return global;
        }
    }
}
