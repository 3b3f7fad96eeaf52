/*
 * Registers the application's view models and one data service in MvvmLight's SimpleIoc default
 * container and exposes most of the view models as properties for bindings. The constructor first
 * points CommonServiceLocator at SimpleIoc.Default, so each getter, which resolves through
 * ServiceLocator.Current, reaches the container the constructor filled. SimpleIoc builds a type on
 * its first request and returns that same instance afterwards, so all readers of a property share
 * one view model. The static Cleanup unregisters a list of these types from the same shared
 * container.
 */
using System.Runtime.CompilerServices;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using SydeLix.MultiFamily.Service;

namespace SydeLix.MultiFamily.ViewModels
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
        {
            // Must run before any getter: each ServiceLocator.Current read calls this provider,
            // which returns the process-wide SimpleIoc.Default rather than a container owned by
            // this locator.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // Registered with the view models so SimpleIoc can supply it when it builds a view
            // model whose constructor takes it.
            SimpleIoc.Default.Register<BindingDataService>();

            // Register only records the type; SimpleIoc builds the instance on its first
            // GetInstance call, not here.
            SimpleIoc.Default.Register<LoginViewModel>();
            SimpleIoc.Default.Register<FindPasswordViewModel>();
            SimpleIoc.Default.Register<EditPropertyViewModel>();
            SimpleIoc.Default.Register<EditBuildingViewModel>();
            SimpleIoc.Default.Register<EditFloorViewModel>();
            SimpleIoc.Default.Register<EditRoomViewModel>();
            SimpleIoc.Default.Register<EditRoomDetailViewModel>();
            SimpleIoc.Default.Register<IssueKeyViewModel>();
            SimpleIoc.Default.Register<IssueCalendarViewModel>();
            SimpleIoc.Default.Register<ReportViewModel>();
            // No registration here depends on an earlier one, because SimpleIoc resolves
            // constructor dependencies only when an instance is built, so the order of these lines
            // can change freely.
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<EditFloorDialogViewModel>();
            SimpleIoc.Default.Register<EditRoomDialogViewModel>();
            SimpleIoc.Default.Register<PropertyBuildingViewModel>();
            SimpleIoc.Default.Register<PropertyFloorViewModel>();
            SimpleIoc.Default.Register<PropertyRoomViewModel>();
            SimpleIoc.Default.Register<CreateAccountViewModel>();
            SimpleIoc.Default.Register<AgreeViewModel>();
            SimpleIoc.Default.Register<ViewCategoryViewModel>();
            SimpleIoc.Default.Register<SelectPropertyViewModel>();
            SimpleIoc.Default.Register<EditCommonDoorDialogViewModel>();
            SimpleIoc.Default.Register<EditReservationViewModel>();
            SimpleIoc.Default.Register<StaffViewModel>();

            // StaffCardViewModel, CardReadViewModel, the four Global view models,
            // GuestInfoViewModel, the ReportKey, ReportProperty, ReportStaff and ReportMobileKey
            // view models and ViewPageNavigationVIewModel have no getter in this class, so
            // bindings through the locator cannot reach them.
            SimpleIoc.Default.Register<StaffCardViewModel>();
            SimpleIoc.Default.Register<CardReadViewModel>();
            SimpleIoc.Default.Register<GlobalAccountViewModel>();
            SimpleIoc.Default.Register<GlobalHelpViewModel>();
            SimpleIoc.Default.Register<GlobalSettingViewModel>();
            SimpleIoc.Default.Register<GlobalServiceViewModel>();
            SimpleIoc.Default.Register<GuestInfoViewModel>();
            SimpleIoc.Default.Register<IssueKeyPincodeViewModel>();
            SimpleIoc.Default.Register<IssueKeyCardViewModel>();
            SimpleIoc.Default.Register<IssueKeyMobileViewModel>();
            SimpleIoc.Default.Register<ReportKeyViewModel>();
            SimpleIoc.Default.Register<ReportPropertyViewModel>();
            SimpleIoc.Default.Register<ReportStaffViewModel>();
            SimpleIoc.Default.Register<ReportMobileKeyViewModel>();
            SimpleIoc.Default.Register<ViewPageNavigationVIewModel>();
            SimpleIoc.Default.Register<TenantProhibitViewModel>();
            SimpleIoc.Default.Register<KioskModeDialogViewModel>();
        }

        /// <summary>
        /// Gets the Login property.
        /// </summary>
        public LoginViewModel LoginVM
        {
            // Each read goes back to the container, which returns the instance created on the
            // first read, so every binding to LoginVM shares one view model.
            get
            {
                // ServiceLocator.Current depends on the provider set in the constructor, so this
                // lookup fails if no ViewModelLocator has been built yet.
                return ServiceLocator.Current.GetInstance<LoginViewModel>();
            }
        }

        /// <summary>
        /// Gets the FindPassword property.
        /// </summary>
        public FindPasswordViewModel FindPasswordVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<FindPasswordViewModel>();
            }
        }

        /// <summary>
        /// Gets the EditProperty property.
        /// </summary>
        public EditPropertyViewModel EditPropertyVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<EditPropertyViewModel>();
            }
        }

        /// <summary>
        /// Gets the EditBuilding property.
        /// </summary>
        public EditBuildingViewModel EditBuildingVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<EditBuildingViewModel>();
            }
        }

        /// <summary>
        /// Gets the EditFloor property.
        /// </summary>
        public EditFloorViewModel EditFloorVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<EditFloorViewModel>();
            }
        }

        /// <summary>
        /// Gets the EditHouse property.
        /// </summary>
        public EditRoomViewModel EditHouseVM
        {
            get
            {
                // The property is named for houses but resolves EditRoomViewModel; bindings use
                // the property name, while the container keys on the type.
                return ServiceLocator.Current.GetInstance<EditRoomViewModel>();
            }
        }

        /// <summary>
        /// Gets the EditHouseDetail property.
        /// </summary>
        public EditRoomDetailViewModel EditHouseDetailVM
        {
            get
            {
                // Likewise resolves EditRoomDetailViewModel under the EditHouseDetailVM name.
                return ServiceLocator.Current.GetInstance<EditRoomDetailViewModel>();
            }
        }

        /// <summary>
        /// Gets the IssueKey property.
        /// </summary>
        public IssueKeyViewModel IssueKeyVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IssueKeyViewModel>();
            }
        }

        /// <summary>
        /// Gets the IssueHouse property.
        /// </summary>
        public IssueCalendarViewModel IssueHouseVM
        {
            get
            {
                // Resolves IssueCalendarViewModel despite the IssueHouseVM name.
                return ServiceLocator.Current.GetInstance<IssueCalendarViewModel>();
            }
        }

        /// <summary>
        /// Gets the IssueLog property.
        /// </summary>
        public ReportViewModel IssueLogVM
        {
            get
            {
                // Resolves ReportViewModel; bindings must use IssueLogVM, not a report-based name.
                return ServiceLocator.Current.GetInstance<ReportViewModel>();
            }
        }

        /// <summary>
        /// Gets the Main property.
        /// </summary>
        public MainViewModel MainVM
        {
            get
            {
                // Cleanup removes MainViewModel, so a read after Cleanup does not return the
                // instance handed out before it.
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }


        /// <summary>
        /// Gets the ModifyFloorDialog property.
        /// </summary>
        public EditFloorDialogViewModel ModifyFloorDialogVM
        {
            get
            {
                // Resolves EditFloorDialogViewModel under the ModifyFloorDialogVM name.
                return ServiceLocator.Current.GetInstance<EditFloorDialogViewModel>();
            }
        }

        /// <summary>
        /// Gets the ModifyHouseDialog property.
        /// </summary>
        public EditRoomDialogViewModel ModifyHouseDialogVM
        {
            get
            {
                // Resolves EditRoomDialogViewModel under the ModifyHouseDialogVM name.
                return ServiceLocator.Current.GetInstance<EditRoomDialogViewModel>();
            }
        }

        /// <summary>
        /// Gets the PropertyBuilding property.
        /// </summary>
        public PropertyBuildingViewModel PropertyBuildingVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<PropertyBuildingViewModel>();
            }
        }

        /// <summary>
        /// Gets the PropertyFloor property.
        /// </summary>
        public PropertyFloorViewModel PropertyFloorVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<PropertyFloorViewModel>();
            }
        }

        /// <summary>
        /// Gets the PropertyHouse property.
        /// </summary>
        public PropertyRoomViewModel PropertyHouseVM
        {
            get
            {
                // Resolves PropertyRoomViewModel under the PropertyHouseVM name.
                return ServiceLocator.Current.GetInstance<PropertyRoomViewModel>();
            }
        }

        /// <summary>
        /// Gets the CreateAccount property.
        /// </summary>
        public CreateAccountViewModel CreateAccountVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<CreateAccountViewModel>();
            }
        }

        /// <summary>
        /// Gets the Agree property.
        /// </summary>
        public AgreeViewModel AgreeVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AgreeViewModel>();
            }
        }

        /// <summary>
        /// Gets the ViewCategory property.
        /// </summary>
        public ViewCategoryViewModel ViewCategoryVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ViewCategoryViewModel>();
            }
        }

        /// <summary>
        /// Gets the SelectProperty property.
        /// </summary>
        public SelectPropertyViewModel SelectPropertyVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SelectPropertyViewModel>();
            }
        }

        /// <summary>
        /// Gets the EditCommonDoorDialog property.
        /// </summary>
        public EditCommonDoorDialogViewModel EditCommonDoorDialogVM
        {
            get
            {
                // The same instance comes back on every read, so any state this dialog view model
                // holds carries over between uses of the dialog until Cleanup removes it.
                return ServiceLocator.Current.GetInstance<EditCommonDoorDialogViewModel>();
            }
        }


        /// <summary>
        /// From here on the getters carry no summary but work the same way, each returning the
        /// shared instance registered in the constructor.
        /// </summary>
        public EditReservationViewModel EditReservationVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<EditReservationViewModel>();
            }
        }

        public StaffViewModel StaffVM
        {
            get
            {
                // StaffViewModel is built on the first read, so its constructor runs when a
                // binding first touches StaffVM.
                return ServiceLocator.Current.GetInstance<StaffViewModel>();
            }
        }

        /// <summary>
        /// The three IssueKey getters expose the pincode, card and mobile view models registered in
        /// the second block of the constructor.
        /// </summary>
        public IssueKeyPincodeViewModel IssueKeyPincodeVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IssueKeyPincodeViewModel>();
            }
        }
        public IssueKeyCardViewModel IssueKeyCardVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IssueKeyCardViewModel>();
            }
        }
        public IssueKeyMobileViewModel IssueKeyMobileVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IssueKeyMobileViewModel>();
            }
        }
        /// <summary>
        /// The property name repeats ViewModel before the VM suffix; bindings must use it exactly
        /// as written.
        /// </summary>
        public TenantProhibitViewModel TenantProhibitViewModelVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<TenantProhibitViewModel>();
            }
        }
        
        /// <summary>
        /// Like TenantProhibitViewModel, this type is registered in the second block and also
        /// removed by Cleanup.
        /// </summary>
        public KioskModeDialogViewModel KioskModeDialogVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<KioskModeDialogViewModel>();
            }
        }

        /// <summary>
        /// Cleans up all the resources.
        /// </summary>
        public static void Cleanup()
        {
            // Static, so it acts on the shared SimpleIoc.Default whatever locator instances exist;
            // each Unregister drops one type's registration and any cached instance, independently
            // of the others, so the order of these calls does not matter.
            SimpleIoc.Default.Unregister<EditPropertyViewModel>();
            SimpleIoc.Default.Unregister<EditBuildingViewModel>();
            SimpleIoc.Default.Unregister<EditFloorViewModel>();
            SimpleIoc.Default.Unregister<EditRoomViewModel>();
            SimpleIoc.Default.Unregister<EditRoomDetailViewModel>();
            SimpleIoc.Default.Unregister<IssueKeyViewModel>();
            SimpleIoc.Default.Unregister<IssueCalendarViewModel>();
            SimpleIoc.Default.Unregister<ReportViewModel>();
            SimpleIoc.Default.Unregister<MainViewModel>();
            SimpleIoc.Default.Unregister<EditFloorDialogViewModel>();
            SimpleIoc.Default.Unregister<EditRoomDialogViewModel>();
            SimpleIoc.Default.Unregister<PropertyBuildingViewModel>();
            SimpleIoc.Default.Unregister<PropertyFloorViewModel>();
            SimpleIoc.Default.Unregister<PropertyRoomViewModel>();
            SimpleIoc.Default.Unregister<StaffCardViewModel>();
            SimpleIoc.Default.Unregister<LoginViewModel>();
            SimpleIoc.Default.Unregister<FindPasswordViewModel>();
            SimpleIoc.Default.Unregister<CreateAccountViewModel>();
            SimpleIoc.Default.Unregister<AgreeViewModel>();
            SimpleIoc.Default.Unregister<ViewCategoryViewModel>();
            SimpleIoc.Default.Unregister<SelectPropertyViewModel>();
            SimpleIoc.Default.Unregister<EditCommonDoorDialogViewModel>();
            SimpleIoc.Default.Unregister<EditReservationViewModel>();
            SimpleIoc.Default.Unregister<StaffViewModel>();
            SimpleIoc.Default.Unregister<TenantProhibitViewModel>();
            // BindingDataService and second-block types such as the Global, GuestInfo, IssueKey
            // pincode, card and mobile, and Report view models are not listed, so they stay
            // registered and keep their instances after Cleanup.
            SimpleIoc.Default.Unregister<KioskModeDialogViewModel>();
        }
    }
}
