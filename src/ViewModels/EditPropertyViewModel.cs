/*
 * Backs a form for creating or editing a property: name, country, time zone, address detail and a
 * list of common doors. An UpdateVMMessage sent under the EDIT_PROPERTY token resets the form and
 * picks create or edit mode, depending on whether the message carries data. Assigning Country
 * rebuilds the time zone list and selection, so every path that sets a country also changes
 * SelectedTimeZone. The OK command checks the fields, sends a create or update request through
 * ServerManager, refreshes BindingSvc data and navigates back to property selection. The door
 * commands change the in-memory CommonDoors collection, which goes into that request.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.Helper;
using SydeLix.MultiFamily.MessengerClass;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;
using Microsoft.Win32;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Input;

namespace SydeLix.MultiFamily.ViewModels
{
    public class EditPropertyViewModel : BaseViewModel
    {

        /// <summary>
        /// Set by OnReceiveUpdateVMMessage, true when the message had no data. ExecuteCreate uses
        /// it to choose between a create and an update request, and door deletion uses it to decide
        /// whether installed locks are checked on the server.
        /// </summary>
        internal bool IsNew { get; private set; }
        /// <summary>
        /// Assigned only in edit mode. Its HotelId feeds the update request and the door-lock
        /// lookup, and in create mode it keeps whatever an earlier edit left.
        /// </summary>
        internal PropertyModel CurrentProperty { get; private set; }
        

        private Country _country;
        public Country Country
        {
            get { return _country; }
            // SelectTimezone runs after Set even when the value is unchanged, so any assignment of
            // Country replaces TimeZones and resets SelectedTimeZone to the first zone of that
            // country.
            set { 
                this.Set(ref this._country, value, "Country");
                SelectTimezone();
            }
        }

        private string _Name;
        public string Name
        {
            get { return _Name; }
            set { this.Set(ref this._Name, value, "Name"); }
        }
        /// <summary>
        /// Message shown for door-name problems; it is cleared at the start of both the add-door
        /// and the save commands.
        /// </summary>
        private string _CommondoorErrorText;
        public string CommondoorErrorText
        {
            get { return _CommondoorErrorText; }
            set { this.Set(ref this._CommondoorErrorText, value, "CommondoorErrorText"); }
        }
        /// <summary>
        /// Its ZoneId is sent with the request; when it is null, IsErrorCity is raised and saving
        /// stops.
        /// </summary>
        private TimeZoneModel _SelectedTimeZonee;
        public TimeZoneModel SelectedTimeZone
        {
            get { return _SelectedTimeZonee; }
            set { this.Set(ref this._SelectedTimeZonee, value, "SelectedTimeZone"); }
        }

        private ObservableCollection<TimeZoneModel> _timeZones;
        public ObservableCollection<TimeZoneModel> TimeZones
        {
            get { return _timeZones; }
            set { Set(ref _timeZones, value, "TimeZones"); }
        }
        private string _State;
        public string State
        {
            get { return _State; }
            set { this.Set(ref this._State, value, "State"); }
        }
        private string _Detail;
        public string Detail
        {
            get { return _Detail; }
            set { this.Set(ref this._Detail, value, "Detail"); }
        }

        private string _CommonDoor;
        public string CommonDoorName
        {
            get { return _CommonDoor; }
            set { this.Set(ref this._CommonDoor, value, "CommonDoorName"); }
        }

        

        /// <summary>
        /// Formatted from Resources.CommonDoorCount with the door count, and only assigned in edit
        /// mode.
        /// </summary>
        private string _CommonDoorCount;
        public string CommonDoorCount 
        {
            get { return _CommonDoorCount; }
            set { this.Set(ref this._CommonDoorCount, value, "CommonDoorCount"); }
        }

        private string _OkButtonText;
        public string OkButtonText
        {
            get { return _OkButtonText; }
            set { this.Set(ref this._OkButtonText, value, "OkButtonText"); }
        }

        private string _CancelButtonText;
        public string CancelButtonText
        {
            get { return _CancelButtonText; }
            set { this.Set(ref this._CancelButtonText, value, "CancelButtonText"); }
        }

        private bool _IsErrorName;
        public bool IsErrorName
        {
            get { return _IsErrorName; }
            set { this.Set(ref this._IsErrorName, value, "IsErrorName"); }
        }
        private bool _IsErrorStatee;
        public bool IsErrorState
        {
            get { return _IsErrorStatee; }
            set { this.Set(ref this._IsErrorStatee, value, "IsErrorState"); }
        }
        private bool _IsErrorCity;
        public bool IsErrorCity
        {
            get { return _IsErrorCity; }
            set { this.Set(ref this._IsErrorCity, value, "IsErrorCity"); }
        }
        private bool _IsErrorDetail;
        public bool IsErrorDetail
        {
            get { return _IsErrorDetail; }
            set { this.Set(ref this._IsErrorDetail, value, "IsErrorDetail"); }
        }
        private bool _isErrorCountry;
        public bool IsErrorCountry
        {
            get { return _isErrorCountry; }
            set { this.Set(ref this._isErrorCountry, value, "IsErrorCountry"); }
        }

        /// <summary>
        /// Holds the path chosen in the upload dialog; each incoming message resets it to null.
        /// </summary>
        private string _ImageSource;
        public string ImageSource
        {
            get { return _ImageSource; }
            set { Set(ref _ImageSource, value, "ImageSource"); }
        }

        private ObservableCollection<CommonDoorModel> _commonDoors;
        public ObservableCollection<CommonDoorModel> CommonDoors
        {
            // Creates an empty collection when the field is null, so after the reset assigns null
            // the next read still yields an empty list rather than null.
            get { return _commonDoors = _commonDoors??new ObservableCollection<CommonDoorModel>(); }
            set { Set(ref _commonDoors, value, "CommonDoors"); }
        }

        /// <summary>
        /// Starts from the country matching the current culture's region, then subscribes only to
        /// messages sent with the EDIT_PROPERTY token.
        /// </summary>
        public EditPropertyViewModel()
        {
            // For culture "ja-JP" the region code is "JP", which is compared against each
            // country's _code. First throws if no country matches.
            Country = BindingSvc.Countries.First(it => it._code.Equals(new System.Globalization.RegionInfo(System.Globalization.CultureInfo.CurrentCulture.Name).TwoLetterISORegionName));
            Messenger.Default.Register<UpdateVMMessage>(this, Enums.NavigationPageType.EDIT_PROPERTY, OnReceiveUpdateVMMessage);
        }

        /// <summary>
        /// Clears every error flag and field before applying the message, so nothing from a
        /// previous visit leaks into the next form.
        /// </summary>
        private void OnReceiveUpdateVMMessage(object message)
        {
            IsErrorCity = false;
            IsErrorCountry = false;
            IsErrorDetail = false;
            IsErrorName = false;
            IsErrorState = false;
            Name = string.Empty;
            Detail = string.Empty;
            CommonDoorName = string.Empty;
            CommonDoors = null;
            ImageSource = null;
            CommondoorErrorText = string.Empty;

            // A null Data means create mode; otherwise Data is taken as the PropertyModel being
            // edited.
            var umsg = message as UpdateVMMessage;
            if (umsg.Data == null)
            {
                
                IsNew = true;
                ViewTitle = Resources.PropertyTitle;
                OkButtonText = Resources.CreatePropertyButton;
                CancelButtonText = Resources.CancelAdd;
                // Assigning Country through SetDefaultCountry also rebuilds TimeZones and selects
                // its first entry.
                SetDefaultCountry();
            }
            else
            {
                IsNew = false;
                ViewTitle = Resources.PropertyEdit;
                OkButtonText = Resources.SuccessEditPropertyButton;
                CancelButtonText = Resources.Exit;
                CurrentProperty = umsg.Data as PropertyModel;
                // Keeps only rooms whose BuildingId is null or empty. For BuildingIds null, "" and
                // "B1", the first two rooms are listed and the third is left out.
                CommonDoors = CurrentProperty.CommonRooms.FindAll(c => string.IsNullOrEmpty(c.BuildingId)).ToObservableCollection();
                Name = CurrentProperty.Name;
                // If the stored code matches no country, Country becomes null. SelectedTimeZone is
                // then cleared and saving is blocked until a country is picked. The time zone
                // shown is the first one for the country, because the property's own zone is not
                // read here.
                Country = BindingSvc.Countries.FirstOrDefault(it => it._code.Equals(CurrentProperty.Country));
                Detail = CurrentProperty.Address;
                CommonDoorCount = string.Format(Resources.CommonDoorCount, CommonDoors.Count);
            }

            
            
        }

        
        /// <summary>
        /// Filters BindingSvc.TimeZones to the country's code and keeps the first entry for each
        /// DisplayName. For zones with display names A, A and B, the list becomes A and B, and A is
        /// selected. If nothing matches, SelectedTimeZone is null and the logging line throws, so
        /// the catch runs: TimeZones becomes the full list and SelectedTimeZone stays null.
        /// </summary>
        private void SelectTimezone()
        {
            try
            {
                if (Country != null)
                {
                    TimeZones = BindingSvc.TimeZones
                                    .Where(o => o.Code == Country._code)
                                    .GroupBy(o => o.DisplayName)
                                    .Select(x => x.First())
                                    .ToList()
                                    .ToObservableCollection();


                    SelectedTimeZone = TimeZones.FirstOrDefault();
                    L.Info(L.T.APP, $"TimeZone : {Country._name}, {TimeZones.Count}, {SelectedTimeZone.DisplayName}");
                    // Raises the notification even when Set saw an equal value and stayed silent,
                    // so the binding is refreshed whenever the list is rebuilt.
                    this.RaisePropertyChanged("SelectedTimeZone");
                }
                else
                {
                    SelectedTimeZone = null;
                }
            }
            catch (Exception e)
            {
                TimeZones = BindingSvc.TimeZones.ToObservableCollection();
                L.Error(L.T.APP, e.ToString());
            }
        }

        private RelayCommand _CountrySelectionChangedCommand;
        /// <summary>
        /// Bound to the country selector's change event; it rebuilds the list the same way the
        /// Country setter does.
        /// </summary>
        public ICommand CountrySelectionChangedCommand => _CountrySelectionChangedCommand ?? (_CountrySelectionChangedCommand = new RelayCommand(Execute_CountrySelectionChangedCommand));
        private void Execute_CountrySelectionChangedCommand()
        {
            SelectTimezone();
        }


        private RelayCommand<Object> _back;
        public ICommand ClickBack => _back ?? (_back = new RelayCommand<Object>(ExecuteBack));
        private void ExecuteBack(Object args)
        {
            // Navigation works by sending the SELECT_PROPERTY page type through the default
            // messenger, the same message the save paths send on success.
            Messenger.Default.Send(Enums.NavigationPageType.SELECT_PROPERTY);
        }


        private RelayCommand<Object> _create;
        public ICommand ClickCreate => _create ?? (_create = new RelayCommand<Object>(ExecuteCreate));
        /// <summary>
        /// Validates the form, then creates or updates the property. IsBusy covers only the server
        /// round trip and the refresh that follows.
        /// </summary>
        private async void ExecuteCreate(Object args)
        {
            try
            {
                CommondoorErrorText = string.Empty;
                // IsErrorState is not reset here and none of the checks below set it.
                IsErrorDetail = IsErrorCountry = IsErrorCity = IsErrorName = false;
                if (string.IsNullOrWhiteSpace(Name))
                {
                    IsErrorName = true;
                }
                if (Country == null)
                {
                    IsErrorCountry = true;
                }
                if (SelectedTimeZone == null)
                {
                    IsErrorCity = true;
                }
                if (string.IsNullOrWhiteSpace(Detail))
                {
                    IsErrorDetail = true;
                }

                if (Country == null)
                {
                    IsErrorCountry = true;
                }

                // All checks run before any return, so every invalid field is flagged in one pass.
                // With an empty Name and Detail, both flags are set and the method returns at the
                // first test.
                if (IsErrorName)
                {
                    return;
                }
                if (IsErrorCity)
                {
                    return;
                }
                if (IsErrorDetail)
                {
                    return;
                }
                if (IsErrorCountry)
                {
                    return;
                }

                IsBusy = true;
                if (IsNew)
                {
                    // Name and Detail are trimmed, and the doors are passed as a new list built by
                    // ToList.
                    var request = new RequestCreateHotel(Name.Trim(), Country._code,SelectedTimeZone.ZoneId, Detail.Trim(), CommonDoors.ToList());

                    var response = await ServerManager.GetInstance().RequestCreateHotel(request);

                    // A null response compares as not true and falls into the failure branch.
                    if (response?.IsSuccessful == true)
                    {
                        var message = new StringBuilder();
                        message.Append(Name.Trim());
                        message.AppendLine();
                        message.Append(Resources.SuccessAddProperty);
                        // Shared data is refreshed and awaited before the popup is shown and
                        // navigation is sent.
                        await BindingSvc.RefreshData(true);
                        PopupManager.Instance.ShowMessage(message.ToString(), Resources.SuccessAddPropertyTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                        Messenger.Default.Send(Enums.NavigationPageType.SELECT_PROPERTY);

                        // Resets the form for the next visit. SetDefaultCountry selects that
                        // country's first zone, and the next line then overwrites it with the zone
                        // whose ZoneId equals the machine's local Windows zone converted to IANA.
                        // That search covers all zones, so the result can be null.
                        Name = string.Empty;
                        State = string.Empty;
                        Detail = string.Empty;
                        CommonDoorName = string.Empty;
                        SetDefaultCountry();
                        SelectedTimeZone = BindingSvc.TimeZones.FirstOrDefault(t => t.ZoneId.Equals(TimeZoneConverter.TZConvert.WindowsToIana(TimeZoneInfo.Local.Id)));
                    }
                    else
                    {
                        // Code "409" (HTTP Conflict) shows the same-name message; any other
                        // failure shows the generic error popup.
                        if (ServerManager.GetInstance().GetErrorCode(response) == "409")
                        {
                            PopupManager.Instance.ShowMessage(Resources.ErrorSameNameHotelMessage);
                        }
                        else
                        {
                            PopupManager.Instance.ShowError();
                        }
                    }
                }
                else
                {
                    // The update reuses the create request body and identifies the property by
                    // CurrentProperty.HotelId.
                    var request = new RequestCreateHotel(Name.Trim(), Country._code, SelectedTimeZone.ZoneId, Detail.Trim(), CommonDoors.ToList());

                    var response = await ServerManager.GetInstance().RequestUpdateHotel(request, CurrentProperty.HotelId);

                    if (response?.IsSuccessful == true)
                    {
                        var message = new StringBuilder();
                        // Unlike the create path, the untrimmed Name goes into the success
                        // message.
                        message.Append(Name);
                        message.AppendLine();
                        message.Append(Resources.SuccessEditProperty);
                        await BindingSvc.RefreshData(true);
                        PopupManager.Instance.ShowMessage(message.ToString(), Resources.SuccessEditPropertyTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                        Messenger.Default.Send(Enums.NavigationPageType.SELECT_PROPERTY);

                        Name = string.Empty;
                        State = string.Empty;
                        Detail = string.Empty;
                        CommonDoorName = string.Empty;
                        SetDefaultCountry();
                        SelectedTimeZone = BindingSvc.TimeZones.FirstOrDefault(t => t.ZoneId.Equals(TimeZoneConverter.TZConvert.WindowsToIana(TimeZoneInfo.Local.Id)));
                       
                    }
                    else
                    {
                        if (ServerManager.GetInstance().GetErrorCode(response) == "409")
                        {
                            PopupManager.Instance.ShowMessage(Resources.ErrorSameNameHotelMessage);
                        }
                        else
                        {
                            PopupManager.Instance.ShowError();
                        }
                    }
                }
                
            }
            catch (Exception e)
            {
                // Exceptions leave the async void handler after the finally block clears IsBusy.
                throw e;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private RelayCommand<Object> _UploadImageCommand;
        public ICommand UploadImageCommand => _UploadImageCommand ?? (_UploadImageCommand = new RelayCommand<Object>(ExecuteUploadImageCommand));
        private void ExecuteUploadImageCommand(Object args)
        {
            var ofd = new OpenFileDialog();
            ofd.Multiselect = false;
            // Allows one file, with the extensions *.png and *.jpeg listed; only the path is kept
            // in ImageSource.
            ofd.Filter = "Image files (*.png;*.jpeg)|*.png;*.jpeg";
            var result = ofd.ShowDialog();
            if (result.Value)
            {
                ImageSource = ofd.FileName;
            }
        }

        private RelayCommand<Object> _CreateCommonDoorCommand;
        public ICommand CreateCommonDoorCommand => _CreateCommonDoorCommand ?? (_CreateCommonDoorCommand = new RelayCommand<Object>(ExecuteCreateCommonDoorCommand));
        /// <summary>
        /// Adds a door only when its name is not blank and not already listed. The comparison is
        /// exact and case-sensitive: with "Lobby" present, "lobby" is added and "Lobby" gets the
        /// ErrorSameName text.
        /// </summary>
        private void ExecuteCreateCommonDoorCommand(Object args)
        {
            IsErrorName = false;
            IsErrorDetail = false;
            CommondoorErrorText = string.Empty;
            if (!string.IsNullOrWhiteSpace(CommonDoorName))
            {
                if (!CommonDoors.Any(o => o.Name.Equals(CommonDoorName)))
                {
                    // The name is stored as typed, without trimming, and the input box is cleared
                    // only after a successful add.
                    CommonDoors.Add(new CommonDoorModel()
                    {
                        Name = CommonDoorName,
                    });
                    CommonDoorName = string.Empty;
                }
                else
                {
                    CommondoorErrorText = Resources.ErrorSameName;
                }
            }
            else
            {
                CommondoorErrorText = Resources.EmptyCommonDoor;
            }
        }

        private RelayCommand<Object> _CommonDoorEditCommand;
        public ICommand CommonDoorEditCommand => _CommonDoorEditCommand ?? (_CommonDoorEditCommand = new RelayCommand<Object>(Execute_CommonDoorEditCommand));
        private void Execute_CommonDoorEditCommand(Object args)
        {
            // Arguments that are not a CommonDoorModel are ignored.
            var model = args as CommonDoorModel;
            if (model != null)
            {

                var vm = CommonServiceLocator.ServiceLocator.Current.GetInstance<EditCommonDoorDialogViewModel>();

                // The message carries the door and a list of all doors. It is sent under
                // EDIT_COMMONROOM before ShowDialog, so a handler registered for that token
                // receives it before the dialog opens.
                Messenger.Default.Send(new UpdateVMMessage(new List<object> { model, CommonDoors.ToList() }), Enums.NavigationPageType.EDIT_COMMONROOM);
                var result = PopupManager.Instance.ShowDialog(vm, Resources.CommonDoorEditTitle);
                if (result.Value)
                {
                    // Only a true dialog result copies ChangeName onto the door itself.
                    model.Name = vm.ChangeName;
                }
            }
        }
        private RelayCommand<Object> _CommonDoorDeleteCommand;
        public ICommand CommonDoorDeleteCommand => _CommonDoorDeleteCommand ?? (_CommonDoorDeleteCommand = new RelayCommand<Object>(Execute_CommonDoorDeleteCommand));
        /// <summary>
        /// Asks for confirmation first. In create mode the door is removed directly. In edit mode
        /// the hotel's door locks are fetched, and removal is refused when any lock has Type
        /// "commonroom", RefId equal to the door's Id and Status "installed".
        /// </summary>
        private async void Execute_CommonDoorDeleteCommand(Object args)
        {
            var result = PopupManager.Instance.ShowMessage(Resources.CommonDoorDeleteMessage, Resources.CommonDoorDeleteTitle, Enums.PopupType.WARN, Enums.PopupBoxButton.CANCEL_DELETE);
            if (result.Value)
            {
                try
                {
                    var model = args as CommonDoorModel;

                    if (!IsNew)
                    {
                        var response = await ServerManager.GetInstance().RequestDoorlock(this.CurrentProperty.HotelId);
                        // When the response's status is false, nothing is removed and no message
                        // is shown.
                        if (response.status)
                        {
                            // For a door with Id 7, a lock with RefId 7 and Status "installed"
                            // triggers the rejection. The same lock with any other status lets the
                            // door be removed.
                            if (response.data.Any(o => o.Type == "commonroom" && o.RefId == model.Id && o.Status == "installed"))
                            {
                                PopupManager.Instance.ShowMessage(Resources.CommonDoorDeleteRejection);
                            }
                            else
                            {
                                CommonDoors.Remove((CommonDoorModel)args);
                            }
                        }

                    }
                    else
                        CommonDoors.Remove((CommonDoorModel)args);

                    
                }
                catch (Exception e)
                {
                    // Failures in the lookup are logged and reported with the generic error popup
                    // instead of propagating.
                    L.Error(L.T.APP, e.ToString());
                    PopupManager.Instance.ShowError();
                }
               
                
            }
        }
        
        /// <summary>
        /// Prefers the region reported by LocaliztionHelper.GetMachineCurrentLocation. When no
        /// country has that code, it falls back to the current culture's region, the same rule the
        /// constructor uses, which throws if that also matches nothing.
        /// </summary>
        private void SetDefaultCountry()
        {
            string regionCode = LocaliztionHelper.GetMachineCurrentLocation();
            var countryModel = BindingSvc.Countries.FirstOrDefault(c => c._code.Equals(regionCode));
            if (countryModel != null)
            {
                Country = countryModel;
            }
            else
            {
                Country = BindingSvc.Countries.First(it => it._code.Equals(new System.Globalization.RegionInfo(System.Globalization.CultureInfo.CurrentCulture.Name).TwoLetterISORegionName));
            }
        }
    }
}
