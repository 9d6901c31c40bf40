using Plugin.Media.Abstractions;
using System;
using SQLite;
using JalmeRio.Repositories;
using System.Linq;

namespace JalmeRio.Models
{
    /// <summary>
    /// This Global class saves all data from a sparing or a controlepoint.
    /// </summary>
    public class Global
    {
        /// <summary>
        /// These four alert texts are shown to the user after a send attempt; they point to the
        /// settings lists where complete and incomplete reports can be retried.
        /// </summary>
        public const string SuccessAlert = "De melding is opgestuurd, bedankt voor het melden.";
        public const string NoSuccessAlert = "De melding is incompleet en dus niet opgestuurd. Probeer het nog eens, door deze melding te selecteren onder 'Instellingen' -> 'Incomplete meldingen'.";
        public const string NoNetworkAndSuccessAlert = "Er is geen verbinding met een netwerk. Maak eerst een verbinding met een netwerk en verstuur dan deze melding onder 'Instellingen' -> 'Complete meldingen'.";
        public const string NoNetworkAndNoSuccessAlert = "Er is geen verbinding met een netwerk. Maak eerst een verbinding met een netwerk en selecteer dan deze melding onder 'Instellingen' -> 'Incomplete meldingen'.";


        //base
        [AutoIncrement, PrimaryKey]
        /// <summary>
        /// This is the local Id of a sparing/controlepoint. This id can be used to find this model again.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// This id corresponds to the Id of this entity in the central database. 
        /// </summary>
        public int Api_Id { get; set; }
        /// <summary>
        /// This is the section this controlepoint belongs to. It can be Add, New or Reparation.
        /// </summary>
        public Section Section { get; set; }
        /// <summary>
        /// This is the type this controlepoint is. It can be No Barcode And New Point, No Barcode And Existing Point and With Barcode.
        /// </summary>
        public InspectionType InspectionType { get; set; }
        /// <summary>
        /// This is the status of the controlepoint. It can be Ready or ReparationNeededAndNotStarted.
        /// </summary>
        public InspectionStatus InspectionStatus { get; set; }
        /// <summary>
        /// Whether this controlepoint has already been sent. Doesn't matter if it was obtained in a synchronization.
        /// </summary>
        public bool IsSent { get; set; }
        /// <summary>
        /// Whether this controlepoint is ready to be sent. This basically just checks if all photos have been filled in, because they're mandatory.
        /// </summary>
        public bool IsReadyToSend { get; set; }
        /// <summary>
        /// Whether this controlepoint has been edited at least once. This is basically the flag to toggle updating the original photo, since you may want to update the edited version but not 
        /// the original.
        /// </summary>
        public bool IsEdited { get; set; }
        /// <summary>
        /// The username of the user who made this controlepoint. Only the correct users should be able to view and send their controlepoints.
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// The modification date is used as the UI identifier in the entries and such. This could also have been used as the general DB identifier, except it's easier to use 
        /// a Plugin.Media.Abstractions.MediaFile for the photo's instead of a string path, which would require a "last modifed" column anyway.
        /// </summary>
        public DateTime Modified { get; set; }

        //ADD
        //sparing
        /// <summary>
        /// The local Id of the Image belonging to this controlepoint. This id can be used to find this photo again.
        /// </summary>
        public int ImageModel_Id { get; set; }

        //add, reparation
        /// <summary>
        /// The entire barcode is saved, even though it contains the project name. This is because sometimes the projects get changed.
        /// </summary>
        public string BarCode { get; set; }
        /// <summary>
        /// Required together with BarCode and LogbookName before an Add or WithBarcode report can
        /// count as ready.
        /// </summary>
        public string Type { get; set; }
        public string LogbookName { get; set; }
        /// <summary>
        /// The path of the original photo.
        /// </summary>
        public string VoorPath { get; set; }

        /// <summary>
        /// The path of the fixed/edited photo.
        /// </summary>
        public string NaPath { get; set; }

        //add
        /// <summary>
        /// The path of the edited image of the chosen floormap. This property is only for Addnew/Reparation, because Add doesn't have a map where you can click on.
        /// </summary>
        public string EditedImagePath { get; set; }
        /// <summary>
        /// The path of the original image of the chosen floormap. This property is only for Addnew/Reparation, because Add doesn't have a map where you can click on.
        /// </summary>
        public string OriginalImagePath { get; set; }

        //reparation add
        public string Opmerking { get; set; }
        /// <summary>
        /// ExtraInfoModelChecker sets this to an empty string rather than null when no part is
        /// given.
        /// </summary>
        public string Onderdeel { get; set; }

        //new, reparation
        /// <summary>
        /// The Id of the chosen map that was edited. This property is only for Addnew/Reparation, because Add doesn't have a map where you can click on.
        /// </summary>
        public int TekeningId { get; set; }

        /// <summary>
        /// The X coordinate you placed the point on (given in pixels).This property is only for Addnew/Reparation, because Add doesn't have a map where you can click on. 
        /// </summary>
        public int TekeningX { get; set; }

        /// <summary>
        /// The Y coordinate you placed the point on (given in pixels).This property is only for Addnew/Reparation, because Add doesn't have a map where you can click on. 
        /// </summary>
        public int TekeningY { get; set; }
        /// <summary>
        /// VerantwoordelijkeId and ProjectId hold server ids of the chosen responsible and project.
        /// </summary>
        public int VerantwoordelijkeId { get; set; }
        public int ProjectId { get; set; }

        /// <summary>
        /// Ticket is stored as text; ProjectModel.TicketReq decides whether a project needs one.
        /// </summary>
        public string Ticket { get; set; }
        /// <summary>
        /// CheckAfwijkingAndMaatregel keeps Afwijking and Maatregel exclusive: one is 1 and the
        /// other 0 for any handled status.
        /// </summary>
        public int Afwijking { get; set; }
        public int Maatregel { get; set; }
        public string Invoerdoor { get; set; }

        //reparation
        public int VoorId { get; set; }
        /// <summary>
        /// AfterId is looked up through ImageService.GetPhotoById when the after photo of a
        /// reparation is sent.
        /// </summary>
        public int AfterId { get; set; }

        //new
        /// <summary>
        /// The Id of the edited image. This property is only for Addnew, because it's the only section where you automatically create a point instead of adding an existing one.
        /// </summary>
        public int EditedTekeningId { get; set; }
        /// <summary>
        /// The volgnummer is the unique identier for this point on this map. This property is only for Addnew, because it's the only section where you automatically create 
        /// a point instead of adding an existing one.
        /// </summary>
        public int VolgNummer { get; set; }
        /// <summary>
        /// Afgemeld is stored as an int rather than a bool.
        /// </summary>
        public int Afgemeld { get; set; }

        //sending list
        /// <summary>
        /// This is the name of the project this controlepoint belongs to. It's the same value as ApiClient.ChosenProject.
        /// </summary>
        public string ProjectNaam { get; set; }
        /// <summary>
        /// The date this controlepoint was created, formatted as dd/MM/yyyy.
        /// </summary>
        public string Datum { get; set; }
        /// <summary>
        /// The time this controlepoint was creating, formatted as HH:mm.
        /// </summary>
        public string Tijd { get; set; }
        /// <summary>
        /// The name of the chosen responsible for this controlepoint. It's the same value as ApiClient.ChosenResponsible.
        /// </summary>
        public string Verantwoordelijke { get; set; }

        //addnew
        /// <summary>
        /// True of false, depending on whether the point was chosen once in the current session. This is used to see if a new point needs to be created or an existing.
        /// </summary>
        public bool CreatePointChosen { get; set; }

        /// <summary>
        /// After a failed send this is set to an empty string when null, so the stored row never
        /// keeps a null here from that path.
        /// </summary>
        public string SyncState { get; set; }
    }
}
