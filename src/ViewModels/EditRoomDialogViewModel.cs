/*
 * Renames one room of a building through a dialog. UpdateData must run first: it stores the hotel
 * id, building and room, and seeds the edit text with the room's current name. The Modify command
 * closes with false on an unchanged or blank name, keeps the dialog open with an error flag on a
 * name already used anywhere in the building, and otherwise sends the rename to the server. A
 * server success closes the dialog with true. A server failure shows an error popup and keeps the
 * dialog open. Cancel clears the error and the text, then closes with false.
 */
using GalaSoft.MvvmLight.Command;
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;
using System.Linq;
using System.Windows.Input;

namespace SydeLix.MultiFamily.ViewModels
{
    public class EditRoomDialogViewModel : BaseDialogViewModel
    {
        public string HotelId { get; private set; }

        public bool IsOnline { get => NetworkStatusManager.Instance.IsOnline; }

        private string _EditHouse;
        public string EditHouse { get => _EditHouse; set => Set(ref _EditHouse, value); }

        private BuildingModel _currentBuilding = default;
        public BuildingModel CurrentBuilding { get => _currentBuilding; set => Set(ref _currentBuilding, value); }

        private RoomModel _CurrentRoom;
        public RoomModel CurrentRoom { get => _CurrentRoom; set => Set(ref _CurrentRoom, value); }

        /// <summary>
        /// 오류체크 (방이름이 중복될경우)
        /// </summary>
        private bool _IsErrorName;
        public bool IsErrorName { get => _IsErrorName; set => Set(ref _IsErrorName, value); }

        private string _NameErrorText;
        public string NameErrorText { get => _NameErrorText; set => Set(ref _NameErrorText, value); }

        public EditRoomDialogViewModel()
        {
        }

        #region " Command "

        #region " Cancel "

        private ICommand _cancel;
        public ICommand Cancel => _cancel ?? (_cancel = new RelayCommand<object>(ButtonCancel));
        private void ButtonCancel(object args)
        {
            L.Debug(L.T.LS, $"ButtonCancel : {args}");

            // The error flag is cleared before closing so a reopened dialog does not start with a
            // stale duplicate-name message.
            IsErrorName = false;
            EditHouse = string.Empty;
            Close(false);
        }

        #endregion End of " Cancel "

        #region " Modify "

        private ICommand _modify;
        public ICommand Modify => _modify ?? (_modify = new RelayCommand<object>(ButtonModify));
        private async void ButtonModify(object args)
        {
            L.Debug(L.T.LS, $"ButtonModify : {args}, {EditHouse}");

            IsErrorName = false;

            // The comparison is exact and case-sensitive. It runs before the duplicate scan, so
            // the room's own unchanged name never counts as a duplicate of itself.
            if (CurrentRoom.Name == EditHouse)
            {
                Close(false);
                return;
            }

            if (string.IsNullOrWhiteSpace(EditHouse))
            {
                Close(false);
                return;
            }

            // The scan covers every floor of the building, not only the room's floor. Equals is
            // ordinal and case-sensitive, so "101A" and "101a" are treated as different names.
            foreach (var floor in CurrentBuilding.Floors)
            {
                if (floor.Rooms.Any(o => o.Name.Equals(EditHouse)))
                {
                    NameErrorText = Resources.ErrorSameName;
                    IsErrorName = true;
                    return;
                }
            }

            var result = await ServerManager.GetInstance().RequestRoomEdit(HotelId, CurrentBuilding.Id, CurrentRoom.FloorId, CurrentRoom.Id, new RequestRoom(EditHouse));
            if (result)
            {
                Close(true);
                return;
            }

            // On failure the dialog stays open with the edited text, so the user can retry or
            // cancel.
            PopupManager.Instance.ShowError();
        }

        #endregion End of " Modify "
        #endregion End of " Command "

        /// <summary>
        /// Must be called before the dialog is shown, with a non-null room, because EditHouse is
        /// read from CurrentRoom.Name here.
        /// </summary>
        internal void UpdateData(string title, string hotelId, BuildingModel building,RoomModel room)
        {
            HotelId = hotelId;
            DialogTitle = title;
            CurrentBuilding = building;
            CurrentRoom = room;
            EditHouse = CurrentRoom.Name;
            IsErrorName = false;
        }
    }
}
