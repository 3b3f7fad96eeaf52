/*
 * Shows one room for editing and changes its name and key tag on the server. OnReceiveData
 * receives the room through the messenger and fills the bound name, key tag, building, building
 * type and floor properties. The key tag commands and the rename command all read the private
 * _CurrentRoom, so a message must arrive before any command runs. After each key tag call, the
 * commands write the tag the server returns back onto that room and refresh HasKeyTag from it. The
 * back command and a successful rename both leave the page by sending the HOUSE_ROOM page type.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using SydeLix.MultiFamily.MessengerClass;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Service;
using System;
using System.Linq;

namespace SydeLix.MultiFamily.ViewModels
{
    public class EditRoomDetailViewModel : BaseViewModel
    {
        /// <summary>
        /// Found by id in OnReceiveData; ExecuteModify scans its Floors for rooms that already have
        /// the new name.
        /// </summary>
        private BuildingModel _currentBuilding = null;
        public BuildingModel CurrentBuilding
        {
            get { return _currentBuilding; }
            set { this.Set(ref this._currentBuilding, value); }
        }
        private FloorModel _currentFloor = null;
        public FloorModel CurrentFloor
        {
            get { return _currentFloor; }
            set { this.Set(ref this._currentFloor, value); }
        }
        private RoomModel _currentHouse = null;
        public RoomModel CurrentHouse
        {
            get { return _currentHouse; }
            set { this.Set(ref this._currentHouse, value); }
        }
        /// <summary>
        /// Name of the matching house type, or null when no type has the building's BuildTypeId.
        /// </summary>
        private string _BuildingType = null;
        public string BuildingType
        {
            get { return _BuildingType; }
            set { this.Set(ref this._BuildingType, value); }
        }
        /// <summary>
        /// Editable room name; ExecuteModify compares it with _CurrentRoom.Name to decide whether
        /// anything must be sent.
        /// </summary>
        private string _HouseName;
        public string HouseName
        {
            get { return _HouseName; }
            set { this.Set(ref this._HouseName, value); }
        }
        private bool _IsErrorName;
        public bool IsErrorName
        {
            get { return _IsErrorName; }
            set { this.Set(ref this._IsErrorName, value); }
        }
        private string _NameErrorText;
        public string NameErrorText
        {
            get { return _NameErrorText; }
            set { this.Set(ref this._NameErrorText, value); }
        }
        /// <summary>
        /// Name sent to the server by both the add and the modify key tag commands.
        /// </summary>
        private string _KeyTagName;
        public string KeyTagName
        {
            get { return _KeyTagName; }
            set { this.Set(ref this._KeyTagName, value); }
        }
        private bool _HasKeyTag;
        public bool HasKeyTag
        {
            get { return _HasKeyTag; }
            // The setter ignores the assigned value and always recomputes the flag from
            // _CurrentRoom.KeyTag, so any assignment just refreshes it; with no room loaded it
            // becomes false.
            private set { this.Set(ref this._HasKeyTag, _CurrentRoom?.KeyTag != null); }

        }

        /// <summary>
        /// Room received from the messenger, shared by every command; its KeyTag and Name are
        /// updated in place after successful server calls.
        /// </summary>
        private RoomModel _CurrentRoom;

        public EditRoomDetailViewModel() : base()
        {
            this.ViewTitle = Properties.Resources.RoomEditMenu;
            // Registered with the EDIT_HOUSE_DETAIL token, so only UpdateVMMessage instances sent
            // with that token reach OnReceiveData.
            Messenger.Default.Register<UpdateVMMessage>(this, Enums.NavigationPageType.EDIT_HOUSE_DETAIL, OnReceiveData);
        }

        private void OnReceiveData(UpdateVMMessage message)
        {
            // Data must be a RoomModel; any other object makes the cast yield null and the next
            // line throws.
            this._CurrentRoom = message.Data as RoomModel;
            this.HouseName = _CurrentRoom.Name;
            // Without a key tag a default name is proposed, e.g. room "101" gives "101" followed
            // by the KeyTagNameSuffix resource.
            this.KeyTagName = _CurrentRoom.KeyTag?.Name ?? this.HouseName + Properties.Resources.KeyTagNameSuffix;
            this.HasKeyTag = true;

            // First throws when no building of the current property has the room's BuildingId, so
            // the room must belong to a loaded building.
            this.CurrentBuilding = BindingSvc.CurrentProperty.Buildings.First(b => b.Id == _CurrentRoom.BuildingId);
            var htyp = BindingSvc.HouseTypes.FirstOrDefault(o => o.Id == CurrentBuilding.BuildTypeId);
            this.BuildingType = htyp?.Name;
            // May be null when the building has no floor with the room's FloorId.
            this.CurrentFloor = CurrentBuilding.Floors.FirstOrDefault(f => f.Id == _CurrentRoom.FloorId);
        }

        private RelayCommand<object> _create;
        public System.Windows.Input.ICommand AddKeyTagCommand
        {
            get
            {
                // Built on first access and cached, so bindings always get the same command
                // instance.
                return _create ?? (_create = new RelayCommand<object>(ExecuteAddKeyTag));
            }
        }

        /// <summary>
        /// The room edit must succeed before the tag is added. After a successful add the tag list
        /// is read again, so the local tag carries the server's Id that modify and delete need.
        /// </summary>
        private async void ExecuteAddKeyTag(object args)
        {
            try
            {
                this.IsBusy = true;
                var server = ServerManager.GetInstance();
                if (await server.RequestRoomEdit(_CurrentRoom.HotelId, _CurrentRoom.BuildingId, this._CurrentRoom.FloorId, _CurrentRoom.Id, new RequestRoom(true)))
                {
                    if (await server.RequestKeyTagAdd(_CurrentRoom.HotelId, _CurrentRoom.BuildingId, _CurrentRoom.FloorId, _CurrentRoom.Id, new RequestKeyTag(_KeyTagName)))
                    {
                        var keytags = await server.RequestGetKeyTags(_CurrentRoom.HotelId, _CurrentRoom.BuildingId, _CurrentRoom.FloorId, _CurrentRoom.Id);
                        // When the list request fails, the add has still happened but KeyTag is
                        // left unchanged and no error is shown.
                        if (keytags.Item1)
                        {
                            // Only the first tag is kept; an empty list leaves KeyTag null.
                            this._CurrentRoom.KeyTag = keytags.Item2.FirstOrDefault();
                        }
                    }
                    else
                    {
                        Commons.PopupManager.Instance.ShowError();

                    }
                }
                else
                {
                    Commons.PopupManager.Instance.ShowError();
                }
            }
            finally
            {
                // Runs even if a request throws, so the flag and the busy state match the room
                // afterwards.
                this.HasKeyTag = true;
                this.IsBusy = false;
            }
        }

        private RelayCommand<object> _modifyKeyTag;
        public System.Windows.Input.ICommand ModifyKeyTagCommand
        {
            get
            {
                return _modifyKeyTag ?? (_modifyKeyTag = new RelayCommand<object>(ExecuteModifyKeyTag));
            }
        }

        /// <summary>
        /// With no key tag loaded nothing is sent and only IsBusy toggles.
        /// </summary>
        private async void ExecuteModifyKeyTag(object args)
        {
            try
            {
                this.IsBusy = true;
                if (this._CurrentRoom.KeyTag != null)
                {
                    var server = ServerManager.GetInstance();
                    // Edits the existing tag by its Id, then reloads the list so the local tag
                    // matches the server.
                    if (await server.RequestKeyTagEdit(_CurrentRoom.HotelId, _CurrentRoom.BuildingId, _CurrentRoom.FloorId, _CurrentRoom.Id, _CurrentRoom.KeyTag.Id, new RequestKeyTag(_KeyTagName)))
                    {
                        var keytags = await server.RequestGetKeyTags(_CurrentRoom.HotelId, _CurrentRoom.BuildingId, _CurrentRoom.FloorId, _CurrentRoom.Id);
                        if (keytags.Item1)
                        {
                            this._CurrentRoom.KeyTag = keytags.Item2.FirstOrDefault();
                        }
                    }
                    else
                    {
                        Commons.PopupManager.Instance.ShowError();
                    }
                }
            }
            finally
            {
                this.HasKeyTag = true;
                this.IsBusy = false;
            }
        }

        private RelayCommand<object> _delete;
        public System.Windows.Input.ICommand DeleteKeyTagCommand
        {
            get
            {
                return _delete ?? (_delete = new RelayCommand<object>(ExecuteDeleteKeyTag));
            }
        }

        /// <summary>
        /// Asks for confirmation first; cancelling sends nothing. A failure of either the room edit
        /// or the tag delete falls through to the single error popup.
        /// </summary>
        private async void ExecuteDeleteKeyTag(object args)
        {
            try
            {
                this.IsBusy = true;
                if (this._CurrentRoom.KeyTag != null)
                {
                    if (Commons.PopupManager.Instance.ShowMessage(Properties.Resources.DeleteRoomMessage, Properties.Resources.DeleteKeyTagTitle,
                        Enums.PopupType.WARN, Enums.PopupBoxButton.CANCEL_DELETE) == true)
                    {
                        var server = ServerManager.GetInstance();
                        if (await server.RequestRoomEdit(_CurrentRoom.HotelId, _CurrentRoom.BuildingId, _CurrentRoom.FloorId, _CurrentRoom.Id, new RequestRoom(false)))
                        {
                            var del = await server.RequestKeyTagDelete(_CurrentRoom.HotelId, _CurrentRoom.BuildingId, _CurrentRoom.FloorId, _CurrentRoom.Id, _CurrentRoom.KeyTag.Id);
                            if (del.Item1)
                            {
                                this._CurrentRoom.KeyTag = null;
                                // Returning inside try still runs finally, so HasKeyTag drops to
                                // false once KeyTag is null.
                                return;
                            }
                        }
                        Commons.PopupManager.Instance.ShowError();
                    }
                }
            }
            finally
            {
                this.HasKeyTag = true;
                this.IsBusy = false;
            }
        }

        private RelayCommand<object> _back;
        public System.Windows.Input.ICommand ClickBack
        {
            get
            {
                return _back ?? (_back = new RelayCommand<object>(ExecuteBack));
            }
        }

        private void ExecuteBack(object args)
        {
            // Navigation is done by sending the target page type through the default messenger.
            Messenger.Default.Send(Enums.NavigationPageType.HOUSE_ROOM);
        }

        private RelayCommand<object> _modify;
        public System.Windows.Input.ICommand ClickModify
        {
            get
            {
                return _modify ?? (_modify = new RelayCommand<object>(ExecuteModify));
            }
        }

        /// <summary>
        /// Renames the room only when the name changed and is not blank. On success it updates the
        /// local room and navigates back; on failure it stays on the page.
        /// </summary>
        private async void ExecuteModify(object args)
        {
            try
            {
                this.IsBusy = true;
                L.Debug(L.T.LS, $"ButtonModify : {args}");
                // Cleared before every check so an earlier duplicate error does not stay visible.
                this.IsErrorName = false;
                // An unchanged or blank name sends nothing and shows no error.
                if (_CurrentRoom.Name != this.HouseName && !string.IsNullOrWhiteSpace(this.HouseName))
                {
                    foreach (var floor in CurrentBuilding.Floors)
                    {
                        // Checks every floor of the building with a case-sensitive match, e.g.
                        // renaming a first-floor room to "201" fails if a second-floor room is
                        // already named "201".
                        if (floor.Rooms.Any(o => o.Name.Equals(this.HouseName)))
                        {
                            NameErrorText = Properties.Resources.ErrorSameName;
                            IsErrorName = true;
                            return;
                        }
                    }
                    bool islast = await ServerManager.GetInstance().RequestRoomEdit(_CurrentRoom.HotelId, _CurrentRoom.BuildingId,
                        _CurrentRoom.FloorId, _CurrentRoom.Id, new RequestRoom(this.HouseName));
                    if (islast == false)
                    {
                        Commons.PopupManager.Instance.ShowError();
                    }
                    else
                    {
                        // The local name is set only after the server accepted it, so a failed
                        // request keeps the old name.
                        _CurrentRoom.Name = this.HouseName;
                        ExecuteBack(args);
                    }
                }
            }
            finally
            {
                this.IsBusy = false;
            }
        }
    }
}
