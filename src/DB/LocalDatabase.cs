/*
 * Wraps one synchronous sqlite-net connection to a file that the platform's IFileHelper locates in
 * local app storage. Building an instance opens the file and ensures every model table exists.
 * ReOpen swaps in a fresh connection to the same file. ResetTables empties tables through the
 * static repositories, and Rebuild deletes the database file itself.
 */
using System.Collections.Generic;

using SQLite;

using JalmeRio.Interfaces;
using JalmeRio.Models;
using Xamarin.Forms;
using JalmeRio.Repositories;

namespace JalmeRio.DB
{
    public class LocalDatabase
    {
        public LocalDatabase()
        {
            openConnection();
            CreateTables();
        }

        private void openConnection()
        {
            var documentsPath = DependencyService.Get<IFileHelper>().GetLocalFilePath("BRIRERO.sqlite");

            // With storeDateTimeAsTicks false, sqlite-net stores DateTime values as text rather
            // than as tick counts.
            Connection = new SQLiteConnection(documentsPath, storeDateTimeAsTicks: false);
        }


        /// <summary>
        /// CreateTable creates a missing table and adds new model columns to an existing one, so
        /// calling it on every start keeps existing rows.
        /// </summary>
        public void CreateTables()
        {
            Connection.CreateTable<ProjectModel>();
            Connection.CreateTable<ResponsibleModel>();
            Connection.CreateTable<LocationModel>();
            Connection.CreateTable<FloorModel>();
            Connection.CreateTable<ImageModel>();
            Connection.CreateTable<Global>();
            Connection.CreateTable<ProjectImage>();
            Connection.CreateTable<LogBook>();
            Connection.CreateTable<Barcode>();
        }

        /// <summary>
        /// Works through the repositories rather than this connection, so it needs no instance.
        /// </summary>
        public static void ResetTables()
        {
            ProjectRepository.DeleteAll();
            ResponsibleRepository.DeleteAll();
            LocationRepository.DeleteAll();
            FloorRepository.DeleteAll();
            ImageRepository.DeleteAll();
            GlobalRepository.DeleteAll();
            ProjectImageRepository.DeleteAll();
            BarcodeRepository.DeleteAll();
        }

        public SQLiteConnection Connection { get; private set; }

        /// <summary>
        /// After this call, the Connection property refers to a new connection object.
        /// </summary>
        public void ReOpen()
        {
            Connection.Close();
            Connection = null;

            openConnection();
        }

        /// <summary>
        /// Removes only the file and does not touch any open connection.
        /// </summary>
        public static void Rebuild()
        {
            var documentsPath = DependencyService.Get<IFileHelper>().GetLocalFilePath("BRIRERO.sqlite");
            DependencyService.Get<IFileHelper>().Remove(documentsPath);
        }
    }
}
