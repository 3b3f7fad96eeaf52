/*
 * Shows the rooms of one floor as a sortable collection view and handles adding, editing, renaming
 * and deleting them. Data arrives through an UpdateVMMessage sent with the HOUSE_ROOM token. The
 * handler stores the floor, looks up its building in the current property, resolves the building
 * type name, refreshes key tags and booking data, and then builds the view. Building the view also
 * gives each room a RoomInterfaceId made from the property and building visual indexes and the
 * last four characters of the room's first four. Rename re-sends the HOUSE_ROOM message to reload
 * everything, while delete reloads the floors and rebuilds the view directly.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.MessengerClass;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Service;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using SydeLix.MultiFamily.Windows;

namespace SydeLix.MultiFamily.ViewModels
{
    public class PropertyRoomViewModel : BaseViewModel
    {
        #region 속성

        public bool IsOnline => NetworkStatusManager.Instance.IsOnline;

        private BuildingModel _currentBuilding;
        public BuildingModel CurrentBuilding
        {
            get => _currentBuilding;
            set => Set(ref _currentBuilding, value);
        }
        private FloorModel _currentFloor;
        public FloorModel CurrentFloor 
        { 
            get => _currentFloor;
            set => Set(ref _currentFloor, value, false);
        }

        private ICollectionView _Cv;
        public ICollectionView CV 
        {
            get => _Cv;
            set => Set(ref _Cv, value);
        }
        /// <summary>
        /// Mode 1 puts the newest first, then sorts by NameDecimal and Name. Every other value
        /// sorts by NameDecimal and then Name.
        /// </summary>
        private int _feature;
        public int Feature
        {
            get => _feature;
            set
            {
                if (_feature != value)
                {
                    _feature = value;
                    UpdateSorting();
                }
            }
        }

        private string _BuildingType;
        public string BuildingType
        {
            get => _BuildingType;
            set => Set(ref _BuildingType, value);
        }
        #endregion

        #region 초기화

        public PropertyRoomViewModel()
        {
            // _feature already starts at 0, so this assignment changes nothing and UpdateSorting
            // is not called while CV is still null.
            Feature = 0;
            // Only messages sent with the HOUSE_ROOM token reach this handler.
            Messenger.Default.Register<UpdateVMMessage>(this, Enums.NavigationPageType.HOUSE_ROOM, OnReceiveUpdateVMMessage);
        }
        private async void OnReceiveUpdateVMMessage(UpdateVMMessage message) // 화면 이동 메시지 처리
        {
            try
            {
                // Any exception is logged without a popup, and the finally clears IsBusy on every
                // path.
                IsBusy = true;
                CurrentFloor = message.Data as FloorModel;
                // If Data is not a FloorModel, or no building has the floor's BuildingId, an
                // exception is thrown. It is caught below, and the previous view stays in place.
                CurrentBuilding = BindingSvc.CurrentProperty.Buildings.First(b => b.Id == CurrentFloor.BuildingId);
                HouseTypeModel data = BindingSvc.HouseTypes.FirstOrDefault(o => o.Id == CurrentBuilding.BuildTypeId);
                // BuildingType becomes null when no house type matches the building's type id.
                BuildingType = data?.Name;
                await BindingSvc.RefreshKeyTags(CurrentFloor);
                await BindingSvc.RefreshBookingLegacy(CurrentBuilding.Id);
                CreateCVS();
            }
            catch (Exception ex)
            { 
                L.Error(L.T.APP, ex.ToString());
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void CreateCVS()
        {
            // 예전 UI와 동일하게 출력하기 위해
            try
            {
                foreach (var r in CurrentFloor.Rooms)
                {
                    // Names longer than four characters keep their first four, so "12345" becomes
                    // "1234".
                    var roomName = r.Name;
                    if (roomName.Length > 4)
                    {
                        roomName = roomName.Substring(0, 4);
                    }
                    // The name is right-aligned into four zero-padded slots. For "101", the loop
                    // fills slots 3, 2 and 1 with '1', '0' and '1', and slot 0 stays '0', giving
                    // "0101".
                    var rn = roomName.ToCharArray();
                    var bn = new char[] { '0', '0', '0', '0' };
                    var rnIndex = rn.Length - 1;
                    for (int i = 3; i >= 0; i--)
                    {
                        if (rnIndex >= 0)
                            bn[i] = rn[rnIndex];
                        rnIndex--;
                    }
                    // With property VisualIndex 1 and building VisualIndex 2, room "101" gets
                    // "120101".
                    r.RoomInterfaceId = $"{BindingSvc.CurrentProperty.VisualIndex}{CurrentBuilding.VisualIndex}{new string(bn)}";
                }
            }
            catch(Exception)
            {
                // do nothing
            }

            // This is the shared default view of the floor's Rooms collection, so any previous
            // sort on it is replaced next.
            CV = CollectionViewSource.GetDefaultView(CurrentFloor.Rooms);
            UpdateSorting();
        }

        private void UpdateSorting()
        {
            // Clearing first stops descriptions from stacking. Name breaks ties between equal
            // NameDecimal values.
            CV.SortDescriptions.Clear();
            if (Feature == 0)
            {
                // 이름낮은순(객실번호 좌석클수록)
                CV.SortDescriptions.Add(new SortDescription("NameDecimal", ListSortDirection.Ascending));
                CV.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            }
            else if (Feature == 1)
            {
                // 생성순
                CV.SortDescriptions.Add(new SortDescription("CreateTime", ListSortDirection.Descending));
                CV.SortDescriptions.Add(new SortDescription("NameDecimal", ListSortDirection.Ascending));
                CV.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            }
            else
            {
                // 이름낮은순(객실번호 좌석클수록)
                CV.SortDescriptions.Add(new SortDescription("NameDecimal", ListSortDirection.Ascending));
                CV.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            }
        }

        private ICommand _addHouse;
        public ICommand AddHouse => _addHouse ?? (_addHouse = new RelayCommand<object>(AddHouseExecute));
        private void AddHouseExecute(object args)
        {
            L.Debug(L.T.LS, string.Format("AddHouseExecute : {0}, {1}", args, CurrentBuilding.Id));

            // 다른 페이지에서 데이터 가져올 수 있도록
            Messenger.Default.Send(Enums.NavigationPageType.EDIT_HOUSE_ROOM);
            // The edit page receives the current floor, so the new room is created on it.
            Messenger.Default.Send(new UpdateVMMessage(CurrentFloor), Enums.NavigationPageType.EDIT_HOUSE_ROOM);
        }

        #endregion

        #region 수정 및 삭제
        private ICommand _modify;
        public ICommand Modify => _modify ?? (_modify = new RelayCommand<object>(ModifyExecute));
        private void ModifyExecute(object args)
        {
            var room = args as RoomModel;
            if (room != null)
            {
                L.Debug(L.T.LS, "ModifyExecute : " + room.Id);
                // 다른 페이지에서 데이터 가져올 수 있도록
                Messenger.Default.Send(Enums.NavigationPageType.EDIT_HOUSE_DETAIL);
                Messenger.Default.Send(new UpdateVMMessage(room), Enums.NavigationPageType.EDIT_HOUSE_DETAIL);
            }
        }

        private ICommand _rename;
        public ICommand Rename => _rename ?? (_rename = new RelayCommand<object>(RenameExecute));
        private async void RenameExecute(object args)
        {
            if (args is RoomModel room)
            {
                L.Debug(L.T.LS, "RenameExecute : " + room.Id);
                try
                {
                    // The dialog's view model comes from the container and is filled through
                    // UpdateData before each show.
                    var vm = SimpleIoc.Default.GetInstance<EditRoomDialogViewModel>();
                    vm.UpdateData(Properties.Resources.HouseModify, BindingSvc.CurrentProperty.HotelId, CurrentBuilding, room);
                    var view = new DialogWindow(vm, withDim: false, withClose: false) { WindowStartupLocation = WindowStartupLocation.CenterScreen };
                    // ShowDialog blocks until the dialog closes. Only a DialogResult of true
                    // triggers the reload.
                    view.ShowDialog();

                    if (view.DialogResult == true)
                    {
                        IsBusy = true;
                        await BindingSvc.RefreshRooms(CurrentBuilding.Id, CurrentFloor.Id);
                        // This message is addressed to this view model's own HOUSE_ROOM
                        // registration, so it re-runs the full reload in OnReceiveUpdateVMMessage.
                        Messenger.Default.Send(new UpdateVMMessage(CurrentFloor), Enums.NavigationPageType.HOUSE_ROOM);
                    }
                }
                catch (Exception ex)
                {
                    L.Error(L.T.LS, ex.ToString());
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        private ICommand _delete;
        public ICommand Delete => _delete ?? (_delete = new RelayCommand<object>(DeleteExecute));
        private async void DeleteExecute(object args)
        {
            var room = args as RoomModel;
            if (room != null)
            {
                L.Debug(L.T.LS, "DeleteExecute : " + room.Id);
                // The confirmation comes first, and a room that is both enabled and issued is
                // rejected after it, before any server call.
                var msgResult = PopupManager.Instance.ShowMessage(Properties.Resources.DeleteRoomMessage, Properties.Resources.DeleteRoomTitle, Enums.PopupType.WARN, Enums.PopupBoxButton.CANCEL_DELETE);
                // true : Delete
                if (msgResult.Value == true)
                {
                    if (room.IsEnable && room.IsIssued)
                    {
                        PopupManagerInstance.ShowMessage(Properties.Resources.DeleteRoomDisable, Properties.Resources.Check);
                        return;
                    }
                    try
                    {
                        IsBusy = true;
                        // The floor id is kept so the floor can be found again by id among the
                        // refreshed Floors of CurrentBuilding.
                        var floorId = room.FloorId;
                        var result = await ServerManager.GetInstance().RequestRoomDelete(BindingSvc.CurrentProperty.HotelId, CurrentBuilding.Id, room.FloorId, room.Id);
                        if (result.Item1 == true)
                        {
                            // 객실 목록 갱신
                            await BindingSvc.RefreshFloors(BindingSvc.CurrentProperty, CurrentBuilding);
                            // Booking data is reloaded along with the floors, matching what the
                            // message handler refreshes.
                            await BindingSvc.RefreshBookingLegacy(CurrentBuilding.Id);
                            CurrentFloor = CurrentBuilding.Floors.FirstOrDefault(f => f.Id == floorId);
                            CreateCVS();
                        }
                        else
                        {
                            // A "422" from the server shows the same message as the local
                            // enabled-and-issued check. Any other failure shows a generic error.
                            if (result.Item2 == "422")
                            {
                                PopupManagerInstance.ShowMessage(Properties.Resources.DeleteRoomDisable, Properties.Resources.Check);
                            }
                            else
                            {
                                PopupManagerInstance.ShowError();
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        // Exceptions here are only logged, and the finally clears IsBusy.
                        L.Error(L.T.APP, err.ToString());
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                }
            }
        }

        #endregion
    }
}
