/*
 * Converts between the local Global record and the API payload classes. One method builds a Global
 * from a downloaded control result. The others build upload payloads for a plain addition, a new
 * finding and a reparation. Each upload conversion first passes the record through
 * GlobalHelper.CheckAfwijkingAndMaatregel and maps the instance it returns. The new-finding and
 * reparation payloads read project, responsible and ticket numbers from static ApiClient state, so
 * those values must be set before either is called.
 */
using System;
using JalmeRio.ApiModels;
using JalmeRio.Helpers;
using JalmeRio.Models;

namespace JalmeRio.Factories
{
    public class GlobalFactory
    {
        /// <summary>
        /// Copies fields one to one and stores apiId as Api_Id. Type, Ticket and the image paths
        /// have no source here, so they keep whatever defaults Global gives them.
        /// </summary>
        public static Global ConvertApiControleResultToGlobal(ApiControleResult controle, int apiId)
        {
            return new Global()
            {
                Afgemeld = controle.afgemeld,
                Afwijking = controle.afw,
                BarCode = controle.code,
                Datum = controle.datum,
                Tijd = controle.tijd,
                EditedTekeningId = controle.etekid,
                Invoerdoor = controle.invoerdoor,
                Maatregel = controle.maat,
                VolgNummer = controle.nr,
                Onderdeel = controle.onderdeel,
                Opmerking = controle.opmerking,
                ProjectNaam = controle.project,
                Verantwoordelijke = controle.verantw,
                VoorId = controle.voorid,
                TekeningId = controle.tekid,
                TekeningX = controle.tekx,
                TekeningY = controle.teky,
                AfterId = controle.naid,
                Api_Id = apiId
            };
        }

        /// <summary>
        /// The smallest payload carries no drawing position, project or responsible. Its ticket
        /// comes from the record itself, not from ApiClient.
        /// </summary>
        public static ApiAdd ConvertGlobalToApiAdd(Global global)
        {
            // The helper's return value replaces the parameter, so every field below is read from
            // that result.
            global = GlobalHelper.CheckAfwijkingAndMaatregel(global);

            return new ApiAdd()
            {
                afw = global.Afwijking,
                code = global.BarCode,
                maat = global.Maatregel,
                naPath = global.NaPath,
                opm = global.Opmerking,
                type = global.Type,
                ticket = global.Ticket,
                voorPath = global.VoorPath,
                LogbookName = global.LogbookName
            };
        }

        /// <summary>
        /// This payload adds the drawing id and X/Y position, the part and both image paths. Its
        /// ticket is ApiClient.TicketNumber, so the record's own Ticket is not used.
        /// </summary>
        public static ApiAddNew ConvertGlobalToApiAddNew(Global global)
        {
            global = GlobalHelper.CheckAfwijkingAndMaatregel(global);

            return new ApiAddNew()
            {
                afw = global.Afwijking,
                code = global.BarCode,
                type = global.Type,
                tekid = global.TekeningId,
                tekx = global.TekeningX,
                teky = global.TekeningY,
                maat = global.Maatregel,
                voorPath = global.VoorPath,
                naPath = global.NaPath,
                EditedImagePath = global.EditedImagePath,
                OriginalImagePath = global.OriginalImagePath,
                onderdeel = global.Onderdeel,
                verantwid = Api.ApiClient.ChosenResponsibleNumber,
                opm = global.Opmerking,
                projid = Api.ApiClient.ChosenProjectNumber,
                ticket = Api.ApiClient.TicketNumber
            };
        }

        /// <summary>
        /// This payload adds the sequence number and the before and after ids. The record's
        /// EditedTekeningId is sent twice, as both EtekId and EditedTekeningId.
        /// </summary>
        public static ApiAddReparation ConvertGlobalToApiAddReparation(Global global)
        {
            global = GlobalHelper.CheckAfwijkingAndMaatregel(global);

            return new ApiAddReparation()
            {
                afw = global.Afwijking,
                code = global.BarCode,
                EditedImagePath = global.EditedImagePath,
                OriginalImagePath = global.OriginalImagePath,
                EtekId = global.EditedTekeningId,
                maat = global.Maatregel,
                naPath = global.NaPath,
                onderdeel = global.Onderdeel,
                opm = global.Opmerking,
                projid = Api.ApiClient.ChosenProjectNumber,
                tekid = global.TekeningId,
                tekx = global.TekeningX,
                teky = global.TekeningY,
                type = global.Type,
                ticket = Api.ApiClient.TicketNumber,
                verantwid = Api.ApiClient.ChosenResponsibleNumber,
                voorPath = global.VoorPath,
                nr = global.VolgNummer,
                VoorId = global.VoorId,
                AfterId = global.AfterId,
                EditedTekeningId = global.EditedTekeningId
            };
        }
    }
}
