/*
 * Dashboard page that sends the user on to the app's task pages. Each time it appears, it first
 * sends the user to project selection when no project or responsible person has been chosen. After
 * a stored inspection report, it offers to start a new report on the same drawing. It also shows
 * the follow-number button for users without the star flag. Button handlers push their page only
 * when none is already open, and the guard field clears when that page's Disappearing event fires.
 * Logout clears ApiClient state and returns to the root page.
 */
using JalmeRio.Api;
using JalmeRio.Helpers;
using JalmeRio.Models;
using JalmeRio.Repositories;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeRio.Pages
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class Dashboard
  {
    /// <summary>
    /// Set on the first logout tap so later taps neither reset state again nor pop a second time.
    /// </summary>
    private bool popped;
    /// <summary>
    /// These page fields double as open-page guards: null means no instance is currently pushed
    /// from here.
    /// </summary>
    private SubDashboardForBarcode subDashboardForBarcode;
    private ScanPage scanPage;
    private SubDashboardForInspection subDashboardForInspection;
    private SettingsPage settingsPage;
    private bool followNumberClicked;
    public Dashboard()
    {
      InitializeComponent();
    }

    protected override void OnAppearing()
    {
      // Pushing ProjectPage does not stop this method, so the report and button checks below still
      // run.
      if (ApiClient.ChosenProjectNumber == 0 ||
        ApiClient.ChosenResponsibleNumber == 0 ||
        string.IsNullOrWhiteSpace(ApiClient.ChosenProject) ||
        string.IsNullOrWhiteSpace(ApiClient.ChosenResponsible))
      {
        Navigation.PushAsync(new ProjectPage());
      }
      if (ApiClient.LastAddedGlobal != null)
      {
        // The prompt appears only for an inspection report that has a defined type and a drawing
        // id above zero.
        if (ApiClient.LastAddedGlobal.Section == Models.Section.Inspection)
        {
          if (ApiClient.LastAddedGlobal.InspectionType != Models.InspectionType.Undefined)
          {
            if (ApiClient.LastAddedGlobal.TekeningId > 0)
            {
              ChooseNextStep();
            }
          }
        }
      }
      // The follow-number controls are only made visible here and are never hidden again.
      if (!ApiClient.UsernameWithStar)
      {
        followNumberButton.IsVisible = true;
        followNumberSeparator.IsVisible = true;
      }
    }

    private void Logout_Clicked(object sender, EventArgs e)
    {
      if (popped)
      {
        return;
      }
      popped = true;
      ApiClient.ResetProps();
      CleanUpHelper.CleanUp();
      Navigation.PopToRootAsync();
    }

    private void barcodeBefore_Clicked(object sender, EventArgs e)
    {
      if (subDashboardForBarcode != null || scanPage != null)
      {
        return;
      }
      subDashboardForBarcode = new SubDashboardForBarcode();
      // Disappearing fires when this page is removed or covered by another page, and either event
      // re-enables the button.
      subDashboardForBarcode.Disappearing += (object sender2, EventArgs e2) =>
      {
        subDashboardForBarcode = null;
      };

      Navigation.PushAsync(subDashboardForBarcode);
    }

    private void Reparation_Clicked(object sender, EventArgs e)
    {
      if (subDashboardForInspection != null) { return; }
      subDashboardForInspection = new SubDashboardForInspection();
      subDashboardForInspection.Disappearing += (object sender2, EventArgs e2) =>
      {
        subDashboardForInspection = null;
      };
      Navigation.PushAsync(subDashboardForInspection);
    }

    private async void Settings_Clicked(object sender, EventArgs e)
    {
      if (settingsPage != null) { return; }

      settingsPage = new SettingsPage();
      settingsPage.Disappearing += (object sender2, EventArgs e2) =>
      {
        settingsPage = null;
      };
      await Navigation.PushAsync(settingsPage);
    }

    private async void ChooseNextStep()
    {
      // The values are copied first because LastAddedGlobal is cleared before the awaited dialog
      // and the lambda use them.
      Global global = new Models.Global()
      {
        Section = ApiClient.LastAddedGlobal.Section,
        InspectionType = ApiClient.LastAddedGlobal.InspectionType,
        LogbookName = ApiClient.LastAddedGlobal.LogbookName,
        BarCode = ApiClient.LastAddedGlobal.BarCode,
        TekeningId = ApiClient.LastAddedGlobal.TekeningId
      };
      // The question is asked once for a report, not again on every later appearance.
      ApiClient.LastAddedGlobal = null;

      if (await DisplayAlert("Nieuwe melding, zelfde tekening?", "", "Ja", "Nee"))
      {
        Device.BeginInvokeOnMainThread(() =>
        {
          // The drawing image is looked up by the API id kept from the report, so MapPage opens on
          // the same drawing.
          var imageModel = ImageRepository.GetWithApiId(global.TekeningId);
          MapPage mapPage = new MapPage()
          {
            Global = global,
            ImageModel = imageModel
          };
          Navigation.PushAsync(mapPage);
        });
      }
    }

    private void FollowNumber_Clicked(object sender, EventArgs e)
    {
      if (followNumberClicked)
      {
        return;
      }
      followNumberClicked = true;
      FollowNumberPage followNumberPage = new FollowNumberPage()
      {
        Global = new Models.Global()
      };
      Navigation.PushAsync(followNumberPage);
      // The handler is attached after the push call and clears the flag so the button can push a
      // new page.
      followNumberPage.Disappearing += (object sender2, EventArgs e2) =>
      {
        followNumberClicked = false;
      };
    }
  }
}
