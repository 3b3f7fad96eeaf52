/*
 * Backs a screen that lists one floor's rooms and lets the user stage new room names, delete
 * rooms, and post the staged names to the server. It is loaded by a FloorModel message on the
 * EDIT_HOUSE_ROOM token. Each HouseList row is a tuple of name, room id and a staged flag. Rooms
 * from the floor come in unstaged with their Id; names added here get a null id and are staged.
 * Deleting a staged row only drops it from the list, while deleting an existing room calls the
 * server at once. Create posts the staged rows one at a time, then refreshes the floor's rooms and
 * notifies the HOUSE_ROOM page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using SydeLix.MultiFamily.Commons;
using static Enums;
using SydeLix.MultiFamily.MessengerClass;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;

namespace SydeLix.MultiFamily.ViewModels {
    public class EditRoomViewModel : BaseViewModel {
        private BuildingModel _currentBuilding;

        public BuildingModel CurrentBuilding {
            get => _currentBuilding;
            set => Set(ref _currentBuilding, value);
        }

        private FloorModel _currentFloor;

        public FloorModel CurrentFloor {
            get => _currentFloor;
            set => Set(ref _currentFloor, value);
        }

        private RoomModel _currentHouse;

        public RoomModel CurrentHouse {
            get => _currentHouse;
            set => Set(ref _currentHouse, value);
        }

        private string _BuildingType;

        public string BuildingType {
            get => _BuildingType;
            set => Set(ref _BuildingType, value);
        }

        private string _HouseName;

        public string HouseName {
            get => _HouseName;
            set => Set(ref _HouseName, value);
        }

        private bool _IsErrorName;

        public bool IsErrorName {
            get => _IsErrorName;
            set => Set(ref _IsErrorName, value);
        }

        private string _NameErrorText;

        public string NameErrorText {
            get => _NameErrorText;
            set => Set(ref _NameErrorText, value);
        }

        private ObservableCollection<Tuple<string, string, bool>> _HouseList;

        public ObservableCollection<Tuple<string, string, bool>> HouseList {
            get => _HouseList;
            set => Set(ref _HouseList, value); /* parm 3 == isAdd */
        }

        private List<string> _addlist = new List<string>();

        public EditRoomViewModel() {
            Messenger.Default.Register<UpdateVMMessage>(this, NavigationPageType.EDIT_HOUSE_ROOM,
                OnReceiveUpdateVMMessage);
        }

        /// <summary>
        /// Expects a FloorModel payload whose BuildingId exists among the current property's
        /// buildings. First has no fallback, and CurrentFloor is dereferenced right away.
        /// </summary>
        private void OnReceiveUpdateVMMessage(UpdateVMMessage message) {
            CurrentFloor = message.Data as FloorModel;
            CurrentBuilding = BindingSvc.CurrentProperty.Buildings.First(b => b.Id == CurrentFloor.BuildingId);
            var buildtype = BindingSvc.HouseTypes.FirstOrDefault(o => o.Id == CurrentBuilding.BuildTypeId);
            // The null-conditional leaves BuildingType null when the building's type id matches no
            // entry in HouseTypes.
            BuildingType = buildtype?.Name;
            HouseName = string.Empty;
            IsErrorName = false;

            // A new collection is made on every load, so staged names from an earlier floor are
            // dropped.
            HouseList = new ObservableCollection<Tuple<string, string, bool>>();
            foreach (var house in CurrentFloor.Rooms) {
                HouseList.Add(new Tuple<string, string, bool>(house.Name, house.Id, false));
            }
        }

        private RelayCommand _AddListCommand;

        public ICommand AddListCommand =>
            _AddListCommand ?? (_AddListCommand = new RelayCommand(ExecuteAddListCommand));

        /// <summary>
        /// A blank name sets EmptyRoomName. A name exactly equal to any row, existing or staged,
        /// sets ErrorSameName: with room "101" listed, typing "101" is rejected.
        /// </summary>
        private void ExecuteAddListCommand() {
            IsErrorName = false;
            if (string.IsNullOrWhiteSpace(HouseName)) {
                IsErrorName = true;
                NameErrorText = Resources.EmptyRoomName;
                return;
            }

            if (HouseList.Any(o => o.Item1.Equals(HouseName))) {
                NameErrorText = Resources.ErrorSameName;
                IsErrorName = true;
                return;
            }

            // The id is null because the room has no server id yet, and true marks the row as
            // staged for create.
            HouseList.Add(new Tuple<string, string, bool>(HouseName, null, true));
            HouseName = string.Empty;
        }

        private RelayCommand<object> _back;
        public ICommand ClickBack => _back ?? (_back = new RelayCommand<object>(ExecuteBack));

        private void ExecuteBack(object args) {
            Messenger.Default.Send(NavigationPageType.HOUSE_ROOM);
        }

        private RelayCommand<object> _deleteCommand;

        public ICommand DeleteCommand =>
            _deleteCommand ?? (_deleteCommand = new RelayCommand<object>(ExecuteDelete));

        /// <summary>
        /// Staged rows are removed without a prompt. An existing row asks for confirmation, then
        /// finds its room in CurrentFloor.Rooms by Id. A room that is both enabled and issued is
        /// refused before any request is made.
        /// </summary>
        private async void ExecuteDelete(object args) {
            if (args is Tuple<string, string, bool> parse) {
                if (!parse.Item3) {
                    var result = PopupManager.Instance.ShowMessage(Resources.DeleteRoomMessage,
                        Resources.DeleteRoomTitle, PopupType.WARN, PopupBoxButton.CANCEL_DELETE);
                    if (result.Value) {
                        var house = CurrentFloor.Rooms.FirstOrDefault(o => o.Id == parse.Item2);
                        if (house != null) {
                            if (house.IsEnable && house.IsIssued) {
                                PopupManagerInstance.ShowMessage(Resources.DeleteRoomDisable, Resources.Check);
                                return;
                            }

                            try {
                                IsBusy = true;
                                var result2 = await ServerManager.GetInstance().RequestRoomDelete(
                                    BindingSvc.CurrentProperty.HotelId,
                                    CurrentFloor.BuildingId,
                                    house.FloorId,
                                    house.Id);
                                // On success the floor's rooms are refreshed before the row is
                                // removed, and the HOUSE_ROOM page is sent CurrentFloor so it can
                                // reload.
                                if (result2.Item1) {
                                    await BindingSvc.RefreshRooms(CurrentFloor.BuildingId, house.FloorId);
                                    HouseList.Remove(parse);
                                    Messenger.Default.Send(new UpdateVMMessage(CurrentFloor),
                                        NavigationPageType.HOUSE_ROOM);
                                } else {
                                    // A "422" result shows the same cannot-delete message as the
                                    // local enabled-and-issued check.
                                    if (result2.Item2 == "422")
                                        PopupManagerInstance.ShowMessage(Resources.DeleteRoomDisable, Resources.Check);
                                    else
                                        PopupManagerInstance.ShowError();
                                }
                            } catch (Exception e) {
                                throw e;
                            } finally {
                                IsBusy = false;
                            }
                        } else {
                            PopupManagerInstance.ShowError();
                        }
                    }
                } else {
                    HouseList.Remove(parse);
                }
            }
        }

        private RelayCommand<object> _create;
        public ICommand ClickCreate => _create ?? (_create = new RelayCommand<object>(ExecuteCreate));

        private async void ExecuteCreate(object args) {
            try {
                IsBusy = true;
                var isError = false;
                var added = false;
                // Iterating a ToList snapshot lets the loop replace rows in HouseList, which would
                // break enumeration of the live collection. The loop stops at the first failed
                // post.
                foreach (var item in HouseList.Where(o => o.Item3).ToList()) {
                    // A posted row is no longer marked as staged, so creating again after a
                    // failure sends only the rest.
                    var request = await ServerManager.GetInstance().RequestRoomAdd(CurrentFloor.PropertyId,
                        CurrentFloor.BuildingId, CurrentFloor.Id, item.Item1);
                    if (!request) {
                        PopupManager.Instance.ShowError();
                        isError = true;
                        break;
                    }
                    // Tuples are immutable, so the row is swapped for an unstaged copy. IndexOf
                    // finds this row because the add check keeps names unique, which makes the
                    // tuples unequal.
                    HouseList[HouseList.IndexOf(item)] = new Tuple<string, string, bool>(item.Item1, item.Item2, false);
                    added = true;
                }

                if (!isError) {
                    // When nothing was staged, added stays false, so pressing create refreshes
                    // nothing, shows no message and does not navigate.
                    if (added) {
                        await BindingSvc.RefreshRooms(CurrentFloor.BuildingId, CurrentFloor.Id);
                        PopupManagerInstance.ShowMessage(
                            string.Format(Resources.RoomAddComplete, CurrentFloor.Name),
                            Resources.RoomAddCompleteTitle);
                        // The first send navigates to HOUSE_ROOM, and the second passes
                        // CurrentFloor on that token so the page shows this floor.
                        Messenger.Default.Send(NavigationPageType.HOUSE_ROOM);
                        Messenger.Default.Send(new UpdateVMMessage(CurrentFloor),
                            NavigationPageType.HOUSE_ROOM);
                    }
                }
            } catch (Exception e) {
                throw e;
            } finally {
                IsBusy = false;
            }
        }
    }
}
