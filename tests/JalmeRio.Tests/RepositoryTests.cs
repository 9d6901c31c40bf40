/*
 * The repository classes and the app's Forms platform run in this process against a SQLite file in
 * a fresh app data folder. xUnit builds DatabaseFixture once for RepositoryTests, and every test
 * shares the resulting database and the static ApiClient.Username. Because of this, each test
 * first clears the tables it uses with DeleteAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalmeRio.Api;
using JalmeRio.ApiModels;
using JalmeRio.Models;
using JalmeRio.Repositories;
using Xunit;

namespace JalmeRio.Tests
{
    /// <summary>The app's Forms platform and database, in this process, over a SQLite file in a
    /// temporary app data folder.</summary>
    public class DatabaseFixture
    {
        /// <summary>
        /// Runs once, before the first test of RepositoryTests. The environment variable is set
        /// before Forms.Init and before any repository call, and the FileHelper is registered for
        /// DependencyService lookups.
        /// </summary>
        public DatabaseFixture()
        {
            Environment.SetEnvironmentVariable("APP_DATA", Harness.NewAppData());
            Xamarin.Forms.Forms.Init(null, null);
            Xamarin.Forms.DependencyService.Register<JalmeRio.Droid.FileHelper>();
            // The send lists return only reports that belong to this user, so the default matters
            // to the list test.
            ApiClient.Username = "inspecteur";
        }
    }

    public class RepositoryTests : IClassFixture<DatabaseFixture>
    {
        [Fact]
        public void A_barcode_is_stored_per_placed_map_with_its_logbooks()
        {
            BarcodeRepository.DeleteAll();
            // Of the three maps, one has a null Id and one has Id 0, and only one row is expected
            // to be stored. That row also records the null Y as 0.
            BarcodeRepository.Add("BR0002", new ApiBarcodeResult
            {
                Logboeken = new List<ApiLogbooksResult> { new ApiLogbooksResult { Code = "BR", Naam = "Brandwerende doorvoeringen" } },
                Tekeningen = new List<ApiMapResult> { new ApiMapResult { Id = 101, X = 40, Y = null }, new ApiMapResult { Id = null }, new ApiMapResult { Id = 0 } }
            });

            var stored = BarcodeRepository.GetBarcode("BR0002");
            Assert.Single(stored);
            Assert.Equal((101, 40, 0), (stored[0].MapId, stored[0].MapX, stored[0].MapY));
            Assert.Equal("BR", BarcodeRepository.GetLogBooksForBarcode("BR0002").Single().Code);
            // A barcode/map pair that was never stored returns null, not an exception.
            Assert.Null(BarcodeRepository.GetBarcodeWithMapAndCode("BR0002", 102));
        }

        [Fact]
        public void Only_the_users_edited_unsent_reports_are_in_the_send_lists_and_a_sent_one_is_gone()
        {
            GlobalRepository.DeleteAll();
            // 5001 is the point's Api_Id, which the follow number lookup returns below.
            GlobalRepository.InsertControlePoint(new ApiControleResult { project = "Ziekenhuis Noord", nr = 1, tekid = 101 }, 5001);
            var ready = GlobalRepository.InsertOrUpdateGlobal(new Global { IsEdited = true, IsReadyToSend = true });
            var incomplete = GlobalRepository.InsertOrUpdateGlobal(new Global { IsEdited = true });
            // While the user is "monteur", the third report is stored under that user, so it must
            // appear in neither list. The name is then set back for the tests that follow.
            ApiClient.Username = "monteur";
            GlobalRepository.InsertOrUpdateGlobal(new Global { IsEdited = true, IsReadyToSend = true });
            ApiClient.Username = "inspecteur";

            // The order of the rows is not part of the rule, so the ids are sorted before they are
            // compared.
            Assert.Equal(new[] { ready.Id, incomplete.Id }, GlobalRepository.GetAllNotSent().Select(g => g.Id).OrderBy(i => i));
            Assert.Equal(ready.Id, GlobalRepository.GetAllReadyToSend().Single().Id);
            Assert.Equal(5001, GlobalRepository.GetControlePointWithFollowNumber(1, "Ziekenhuis Noord").Api_Id);

            // After SetSent, the report no longer counts as ready to send.
            GlobalRepository.SetSent(ready);
            Assert.Empty(GlobalRepository.GetAllReadyToSend());
        }

        [Fact]
        public void A_map_keeps_its_scale_unless_negative_and_a_project_image_is_kept_once()
        {
            ImageRepository.DeleteAll();
            ImageRepository.AddImage(new ApiImageResult { Id = 101, Naam = "BG" }, 1, "Cache/101.jpg", 0.5f);
            // A negative scale is stored as 1, while a positive one, such as 0.5 for map 101, is
            // kept.
            ImageRepository.AddImage(new ApiImageResult { Id = 102, Naam = "1e" }, 1, "Cache/102.jpg", -1f);
            Assert.Equal(0.5f, ImageRepository.GetWithApiId(101).Scale);
            Assert.Equal(1f, ImageRepository.GetWithApiId(102).Scale);
            Assert.True(ImageRepository.Exists(new ApiImageResult { Id = 102 }));

            ProjectImageRepository.DeleteAll();
            ProjectImageRepository.Add(new ProjectImage { Api_Id = 9001, Path = "9001_before.jpg" });
            var stored = ProjectImageRepository.GetWithApiId(9001);
            stored.Path = "9001_edited.jpg";
            // Adding the same Api_Id again replaces the stored path; it does not leave the old one
            // readable.
            ProjectImageRepository.Add(stored);
            Assert.Equal("9001_edited.jpg", ProjectImageRepository.GetWithApiId(9001).Path);
        }
    }
}
