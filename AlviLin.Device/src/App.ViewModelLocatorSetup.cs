/*
 * Part of the Prism application class, covering startup: it loads the application's XAML and then
 * sends the user to the login screen. ConfigureViewModelLocator ties each view type to the view
 * model Prism should create for it when that view is shown. Prism calls ConfigureViewModelLocator
 * while the application starts up, before OnInitialized, so every mapping is in place before the
 * first navigation. Views missing from this list still fall back to Prism's naming-convention
 * lookup.
 */
using AlviLin.Device.Foundation.Controls;
using AlviLin.Device.Foundation.Data.ViewModels.Common;
using AlviLin.Device.Views;
using AlviLin.Device.Views.Base;
using AlviLin.Device.Views.Base.Collections;
using AlviLin.Device.Views.Colleagues;
using AlviLin.Device.Views.Headquarters;
using AlviLin.Device.Views.Items;
using AlviLin.Device.Views.SheetsManager.Template;
using AlviLin.Device.Views.Validation;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlviLin.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Prism.Unity.PrismApplication
    {
        protected override async void OnInitialized()
        {
            // Loads the resources declared in the App XAML before any page is built, so pages
            // created by the navigation below can use them.
            InitializeComponent();

            // The navigation key is the class name as a string, so it resolves only if LoginView
            // is registered for navigation under that same name.
            await NavigationService.NavigateAsync(nameof(LoginView));
        }

        protected override void ConfigureViewModelLocator()
        {
            // Keeps Prism's default convention-based resolver; the explicit registrations that
            // follow take precedence over it for the views they name.
            base.ConfigureViewModelLocator();

            #region Setup

            // Each Register call pairs a view type with the view-model type the locator
            // instantiates and assigns as that view's binding context.
            Prism.Mvvm.ViewModelLocationProvider.Register<AppSetupListView, AppSetupListViewModel>();
            Prism.Mvvm.ViewModelLocationProvider.Register<AppSettingsEditView, AppSettingsEditViewModel>();

            #endregion

            #region Common

            // A view registered twice here would keep only its last pairing, so each view type
            // appears once.
            Prism.Mvvm.ViewModelLocationProvider.Register<TestView, TestViewModel>();

            #endregion

            Prism.Mvvm.ViewModelLocationProvider.Register<ErrorView, ErrorViewModel>();

            Prism.Mvvm.ViewModelLocationProvider.Register<LoginView, LoginViewModel>();

            Prism.Mvvm.ViewModelLocationProvider.Register<HomeView, HomeViewModel>();

            #region Foundation

            // The shared base list and card views get their own view models here, so screens that
            // reuse them are bound the same way.
            Prism.Mvvm.ViewModelLocationProvider.Register<BaseListView, BaseListViewModel>();
            Prism.Mvvm.ViewModelLocationProvider.Register<DeviceLinqQueryView, DeviceLinqQueryViewModel>();
            Prism.Mvvm.ViewModelLocationProvider.Register<BaseCardListView, BaseCardListViewModel>();

            #endregion

            #region Items

            Prism.Mvvm.ViewModelLocationProvider.Register<ItemListView, ItemListViewModel>();

            #endregion

            #region LocationType
            
            Prism.Mvvm.ViewModelLocationProvider.Register<LocationCardListView, LocationCardListViewModel>();
            
            Prism.Mvvm.ViewModelLocationProvider.Register<LocationListView, LocationListViewModel>();

            #endregion
            
            #region SheetListView

            // The view and view-model names differ, which convention lookup would not match, so
            // this pairing works only because it is registered explicitly.
            Prism.Mvvm.ViewModelLocationProvider.Register<ValidationView2, ValidationViewModel>();

            Prism.Mvvm.ViewModelLocationProvider.Register<SheetGroupListView, SheetGroupListViewModel>();

            #endregion

            #region MapView

            Prism.Mvvm.ViewModelLocationProvider.Register<LocationMapView, LocationMapViewModel>();
            // Popup views are resolved through the same locator, so the map popups get view models
            // just as full pages do.
            Prism.Mvvm.ViewModelLocationProvider.Register<CreateFromMapPopupView, CreateFromMapPopupViewModel>();
            Prism.Mvvm.ViewModelLocationProvider.Register<EditFromMapPopupView, EditFromMapPopupViewModel>();

            #endregion

            #region CameraView

            Prism.Mvvm.ViewModelLocationProvider.Register<CameraView, CameraViewModel>();

            #endregion

            #region ChecklistValidationView

            Prism.Mvvm.ViewModelLocationProvider.Register<SyncStatusView, SyncStatusViewModel>();

            #endregion

            #region ChecklistEntryView

            Prism.Mvvm.ViewModelLocationProvider.Register<UnfinishedSheetListView, UnfinishedSheetListViewModel>();
            Prism.Mvvm.ViewModelLocationProvider.Register<TestSheetListView, TestSheetListViewModel>();

            #endregion

            #region ValidationView

            // Several card and detail views used during validation are grouped here and mapped one
            // to one.
            Prism.Mvvm.ViewModelLocationProvider.Register<ItemCardListView, ItemCardListViewModel>();
            Prism.Mvvm.ViewModelLocationProvider.Register<ItemRefCardListView, ItemRefCardListViewModel>();
            Prism.Mvvm.ViewModelLocationProvider.Register<RandomSummaryView, RandomSummaryViewModel>();
            Prism.Mvvm.ViewModelLocationProvider.Register<SignoffView, SignoffViewModel>();
            Prism.Mvvm.ViewModelLocationProvider.Register<WorkflowView, WorkflowViewModel>();
            Prism.Mvvm.ViewModelLocationProvider.Register<RectifyView, RectifyViewModel>();

            #endregion

            #region SetupHiddenPagesViewModel

            Prism.Mvvm.ViewModelLocationProvider.Register<SetupHiddenPagesViewModel, SetupHiddenPagesViewModel>();

            #endregion

            #region ColleagueListView

            Prism.Mvvm.ViewModelLocationProvider.Register<ColleagueListView, ColleagueListViewModel>();

            #endregion

            #region /Output

            // The output views, PDF and general output, each receive their own view model.
            Prism.Mvvm.ViewModelLocationProvider.Register<PdfView, PdfViewModel>();
            Prism.Mvvm.ViewModelLocationProvider.Register<OutPutView, OutPutViewModel>();

            #endregion

            #region /Headquarters
            // The remaining configuration, sandbox, training and design screens are mapped last;
            // order among the calls does not matter since each targets a distinct view.
            Prism.Mvvm.ViewModelLocationProvider.Register<DatabaseConfigView, DatabaseConfigViewModel>();
            Prism.Mvvm.ViewModelLocationProvider.Register<NavigationConfigView, NavigationConfigViewModel>();
            Prism.Mvvm.ViewModelLocationProvider.Register<SandboxView, SandboxViewModel>();
            Prism.Mvvm.ViewModelLocationProvider.Register<OnSiteTrainingView, OnSiteTrainingViewModel>();
            Prism.Mvvm.ViewModelLocationProvider.Register<OutputDesignView, OutputDesignViewModel>();
            #endregion
        }
    }
}
