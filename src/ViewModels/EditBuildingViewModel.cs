/*
 * Backs a screen that either adds a new building or edits an existing one, along with the
 * building's list of common doors. The screen is filled when a message arrives on the
 * EDIT_BUILDING token. A BuildingModel payload switches to edit mode and copies in its name, doors
 * and house type. Any other payload resets the screen to add mode. The door commands change only
 * the local CommonDoors collection; nothing goes to the server until the create command sends the
 * name, the whole door list and the house type in a single add or edit request. It then refreshes
 * the shared building list and returns to the building main page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using SydeLix.MultiFamily.Commons;
using static Enums;
using SydeLix.MultiFamily.MessengerClass;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;

namespace SydeLix.MultiFamily.ViewModels {
    public class EditBuildingViewModel : BaseViewModel {
        private string _BuildingName;

        public string BuildingName {
            get => _BuildingName;
            set => Set(ref _BuildingName, value);
        }

        /// <summary>
        /// Holds display text rather than a number: the Resources.CommonDoorCount template filled
        /// in with CommonDoors.Count.
        /// </summary>
        private string _CommonDoorCount;

        public string CommonDoorCount {
            get => _CommonDoorCount;
            set => Set(ref _CommonDoorCount, value);
        }

        /// <summary>
        /// Shows the latest door-related problem. It is cleared at the start of each load, each
        /// door add and each create.
        /// </summary>
        private string _CommondoorErrorText;

        public string CommondoorErrorText {
            get => _CommondoorErrorText;
            set => Set(ref _CommondoorErrorText, value);
        }

        private HouseTypeModel _selectedHouseType;

        public HouseTypeModel SelectedHouseType {
            get => _selectedHouseType;
            set => Set(ref _selectedHouseType, value);
        }

        private bool _IsErrorName;

        public bool IsErrorName {
            get => _IsErrorName;
            set => Set(ref _IsErrorName, value);
        }

        private bool _IsErrorType;

        public bool IsErrorType {
            get => _IsErrorType;
            set => Set(ref _IsErrorType, value);
        }

        private string _CommonDoorName;

        public string CommonDoorName {
            get => _CommonDoorName;
            set => Set(ref _CommonDoorName, value);
        }

        private string _OkButtonText;

        public string OkButtonText {
            get => _OkButtonText;
            set => Set(ref _OkButtonText, value);
        }

        private ObservableCollection<CommonDoorModel> _commonDoors;

        public ObservableCollection<CommonDoorModel> CommonDoors {
            // Builds the collection lazily, so after CommonDoors is set to null (as add mode does)
            // the next read returns a new empty collection instead of null.
            get => _commonDoors ?? (_commonDoors = new ObservableCollection<CommonDoorModel>());
            set => Set(ref _commonDoors, value);
        }

        public EditBuildingViewModel() {
            // Registering with the EDIT_BUILDING token means only UpdateVMMessage sends that use
            // this token reach OnReceiveData.
            Messenger.Default.Register<UpdateVMMessage>(this, NavigationPageType.EDIT_BUILDING,
                OnReceiveData);
        }

        internal bool IsNew { get; private set; }

        internal BuildingModel CurrentBuilding { get; private set; }

        /// <summary>
        /// Every field the screen shows is reset on each message, so a reused instance never
        /// carries a previous building's name, error flags or doors into the next load.
        /// </summary>
        private void OnReceiveData(UpdateVMMessage message) {
            CommondoorErrorText = string.Empty;
            if (message.Data != null && message.Data is BuildingModel building) {
                IsNew = false;
                IsErrorName = false;
                IsErrorType = false;
                BuildingName = building.Name;
                CommonDoorName = string.Empty;
                CommonDoors = building.CommonRooms.ToObservableCollection();
                CurrentBuilding = building;
                ViewTitle = Resources.BuildingEditTitle;
                OkButtonText = Resources.BuildingEditCompletedButton;

                // If the building's BuildTypeId matches no entry in BindingSvc.HouseTypes, this
                // stays null, and create sets IsErrorType until a type is picked.
                SelectedHouseType = BindingSvc.HouseTypes.FirstOrDefault(o => o.Id == building.BuildTypeId);
                // Set here and in add mode, and refreshed whenever a door is added or removed.
                CommonDoorCount = string.Format(Resources.CommonDoorCount, CommonDoors.Count);
                return;
            }

            IsNew = true;
            IsErrorName = false;
            IsErrorType = false;
            BuildingName = string.Empty;
            CommonDoorName = string.Empty;
            // Relies on the lazy getter: the CommonDoors.Count read below sees a fresh empty
            // collection, so the count text is built with 0.
            CommonDoors = null;
            CurrentBuilding = null;
            SelectedHouseType = null;
            ViewTitle = Resources.BuildingAddTitle;
            OkButtonText = Resources.BuildingAddCompletedButton;
            CommonDoorCount = string.Format(Resources.CommonDoorCount, CommonDoors.Count);
        }

        private RelayCommand<object> _CreateCommonDoorCommand;

        public ICommand CreateCommonDoorCommand =>
            _CreateCommonDoorCommand ?? (_CreateCommonDoorCommand =
                new RelayCommand<object>(ExecuteCreateCommonDoorCommand));

        /// <summary>
        /// A door name must be non-blank and must match neither a room in the current property's
        /// CommonRooms nor a door already in this list. Both comparisons are exact, so with "Lobby"
        /// present, "Lobby" is rejected with ErrorSameName while "lobby" is accepted.
        /// </summary>
        private void ExecuteCreateCommonDoorCommand(object args) {
            CommondoorErrorText = string.Empty;
            if (!string.IsNullOrWhiteSpace(CommonDoorName)) {
                if (!BindingSvc.CurrentProperty.CommonRooms.Any(o => o.Name == CommonDoorName) &&
                    !CommonDoors.Any(o => o.Name.Equals(CommonDoorName))) {
                    // Only Name is set on the new door; it exists only in this list until create
                    // sends CommonDoors to the server.
                    CommonDoors.Add(new CommonDoorModel {Name = CommonDoorName});
                    CommonDoorCount = string.Format(Resources.CommonDoorCount, CommonDoors.Count);
                    CommonDoorName = string.Empty;
                } else
                    CommondoorErrorText = Resources.ErrorSameName;
            } else
                CommondoorErrorText = Resources.EmptyCommonDoor;
        }

        private RelayCommand<object> _CommonDoorEditCommand;

        public ICommand CommonDoorEditCommand =>
            _CommonDoorEditCommand ?? (_CommonDoorEditCommand =
                new RelayCommand<object>(Execute_CommonDoorEditCommand));

        /// <summary>
        /// The door and a list built from the current doors are sent on the EDIT_COMMONROOM token
        /// before the dialog opens, so its view model already holds them when shown. result.Value
        /// is read right after ShowDialog, and vm.ChangeName then holds the name entered.
        /// </summary>
        private void Execute_CommonDoorEditCommand(object args) {
            if (args is CommonDoorModel parse) {
                var vm = ServiceLocator.Current.GetInstance<EditCommonDoorDialogViewModel>();
                Messenger.Default.Send(new UpdateVMMessage(new List<object> {parse, CommonDoors.ToList()}),
                    NavigationPageType.EDIT_COMMONROOM);
                var result = PopupManager.Instance.ShowDialog(vm, Resources.CommonDoorEditTitle);
                if (result.Value) {
                    // The proposed name is checked against the property's rooms and this list's
                    // trimmed names; on a match the message is shown and the door keeps its old
                    // name.
                    if (BindingSvc.CurrentProperty.CommonRooms.Any(o => o.Name == vm.ChangeName) ||
                        CommonDoors.Any(o => o.Name.Trim().Equals(vm.ChangeName))) {
                        PopupManagerInstance.ShowMessage(Resources.ErrorSameName);
                        return;
                    }

                    // The CommonDoorModel itself is changed rather than replaced in CommonDoors,
                    // and the trimmed name reaches the server only through create.
                    parse.Name = vm.ChangeName.Trim();
                }
            }
        }

        private RelayCommand<object> _CommonDoorDeleteCommand;

        public ICommand CommonDoorDeleteCommand =>
            _CommonDoorDeleteCommand ?? (_CommonDoorDeleteCommand =
                new RelayCommand<object>(Execute_CommonDoorDeleteCommand));

        /// <summary>
        /// Deletion asks for confirmation with the door name on the first line, then fetches the
        /// property's door locks by HotelId. A lock of type "commonroom" whose RefId equals the
        /// door's Id and whose status is "installed" blocks removal.
        /// </summary>
        private async void Execute_CommonDoorDeleteCommand(object args) {
            if (args is CommonDoorModel model) {
                StringBuilder sb = new StringBuilder();
                sb.Append(model.Name);
                sb.AppendLine();
                sb.Append(Resources.CommonDoorDeleteMessage);
                var result = PopupManager.Instance.ShowMessage(sb.ToString(),
                    Resources.CommonDoorDeleteTitle, PopupType.WARN, PopupBoxButton.CANCEL_DELETE);

                if (result.Value) {
                    try {
                        var value = await ServerManager.GetInstance()
                            .RequestDoorlock(BindingSvc.CurrentProperty.HotelId);
                        // When Item1 is false, the door stays in the list and no message is shown.
                        if (value.Item1) {
                            if (value.Item2.Any(o =>
                                o.Type == "commonroom" && o.RefId == model.Id && o.Status == "installed")) {
                                PopupManager.Instance.ShowMessage(Resources.CommonDoorDeleteRejection);
                                return;
                            }

                            // Removal is local only; the server learns of it when create sends the
                            // remaining door list.
                            CommonDoors.Remove((CommonDoorModel) args);
                            CommonDoorCount = string.Format(Resources.CommonDoorCount, CommonDoors.Count);
                        }
                    } catch (Exception) {
                        PopupManager.Instance.ShowError();
                    }
                }
            }
        }

        private RelayCommand<object> _back;
        public ICommand ClickBack => _back ?? (_back = new RelayCommand<object>(ExecuteBack));

        /// <summary>
        /// Leaving does not clear any edits; they stay in this instance until the next
        /// EDIT_BUILDING message resets it.
        /// </summary>
        private void ExecuteBack(object args) {
            Messenger.Default.Send(NavigationPageType.BUILDING_MAIN);
        }

        private RelayCommand<object> _create;
        public ICommand ClickCreate => _create ?? (_create = new RelayCommand<object>(ExecuteCreate));

        /// <summary>
        /// Validation checks the name first, then the house type, returning at the first failure. A
        /// blank name with no type therefore flags only IsErrorName. IsBusy is set only after
        /// validation passes, and finally clears it on every path.
        /// </summary>
        private async void ExecuteCreate(object args) {
            try {
                IsErrorName = false;
                IsErrorType = false;
                CommondoorErrorText = string.Empty;
                if (string.IsNullOrWhiteSpace(BuildingName)) {
                    IsErrorName = true;
                    return;
                }

                if (SelectedHouseType == null) {
                    IsErrorType = true;
                    return;
                }


                IsBusy = true;
                var api = ServerManager.GetInstance();
                // IsNew selects the request. Both send the trimmed name, the full door list and
                // the type Id. Edit also sends CurrentBuilding.Id, which is set only when the
                // screen was loaded with a BuildingModel.
                if (IsNew) {
                    var request = await api.RequestBuildingAdd(BindingSvc.CurrentProperty.HotelId, BuildingName.Trim(),
                        CommonDoors.ToList(), SelectedHouseType.Id);

                    if (request.Item1) {
                        // The refresh is awaited before navigating, so the building main page
                        // reads the updated list.
                        await BindingSvc.RefreshBuildings(BindingSvc.CurrentProperty.HotelId);
                        Messenger.Default.Send(NavigationPageType.BUILDING_MAIN);
                        PopupManager.Instance.ShowMessage(Resources.BuildingAddCompleted,
                            Resources.BuildingAddCompletedTitle);
                        Messenger.Default.Send(NavigationPageType.BUILDING_MAIN);
                    } else {
                        // A "409" result is reported as a duplicate name; any other failure gets
                        // the generic error.
                        if (request.Item2 == "409")
                            PopupManagerInstance.ShowMessage(Resources.ErrorSameName);
                        else
                            PopupManager.Instance.ShowError();
                    }
                } else {
                    var request = await api.RequestBuildingEdit(BindingSvc.CurrentProperty.HotelId,
                        CurrentBuilding.Id, BuildingName.Trim(), CommonDoors.ToList(), SelectedHouseType.Id);

                    if (request.Item1) {
                        await BindingSvc.RefreshBuildings(BindingSvc.CurrentProperty.HotelId);
                        Messenger.Default.Send(NavigationPageType.BUILDING_MAIN);
                        PopupManager.Instance.ShowMessage(Resources.BuildingEditCompleted,
                            Resources.BuildingEditCompletedTitle);

                    } else {
                        if (request.Item2 == "409")
                            PopupManagerInstance.ShowMessage(Resources.ErrorSameName);
                        else
                            PopupManager.Instance.ShowError();
                    }
                }
            } catch (Exception ex) {
                // The full exception text is logged before the generic error popup.
                L.Error(L.T.APP, ex.ToString());
                PopupManager.Instance.ShowError();
            } finally {
                IsBusy = false;
            }
        }
    }
}
