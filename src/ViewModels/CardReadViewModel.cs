using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;

using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.Card;
using SydeLix.MultiFamily.Database;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Service;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Log;

namespace SydeLix.MultiFamily.ViewModels
{
    public partial class CardReadViewModel : BaseDialogViewModel
    {
        #region Properties

        private ObservableCollection<string> cardInfo;
        public ObservableCollection<string> CardInfo
        {
            get { return this.cardInfo; }
            set { Set(ref cardInfo, value); }
        }

        private ICommand _DeleteCommand;
        public ICommand DeleteCommand
        {
            get { return _DeleteCommand ?? (_DeleteCommand = new RelayCommand(() => Excute_Delete())); }
        }

        private void Excute_Delete()
        {
            // The uid from the erase is not used here. On failure the read-failure message is
            // reused.
            if(CardModuleManager.Instance.Erase(out _))
            {
                this.CardInfo = null;
                PopupManager.Instance.ShowMessage(Resources.CardEraseMessage, Resources.CardEraseTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
            }
            else
            {
                PopupManager.Instance.ShowMessage(Resources.CardReadFailMessage, Resources.CardReadFailTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
            }
        }

        private ICommand _CopyCommand;
        public ICommand CopyCommand
        {
            get { return _CopyCommand ?? (_CopyCommand = new RelayCommand(() => Excute_CopyCommand())); }
        }

        private void Excute_CopyCommand()
        {
            try
            {
                // Copy works only after a successful read has filled CardInfo and _card. Erasing
                // sets CardInfo to null, which blocks a copy of the erased card.
                if(this.CardInfo != null && this._card != null)
                {
                    var card = this._card as BaseCard;
                    // Each read type is switched to its matching write type so that Write produces
                    // the same card. IG_ERASE and any type not listed are written unchanged.
                    switch(card.GetCardType())
                    {
                        case CardType.IG_READ_MASTER_INIT_CARD:
                            card.SetCardType(CardType.IG_WRITE_MASTER_INIT_CARD);
                            break;
                        case CardType.IG_READ_INITIALIZE_CARD:
                            card.SetCardType(CardType.IG_WRITE_INITIALIZE_CARD);
                            break;
                        case CardType.IG_READ_GUEST:
                            card.SetCardType(CardType.IG_WRITE_GUEST);
                            break;
                        case CardType.IG_READ_STAFF_MAINTENANCE:
                            card.SetCardType(CardType.IG_WRITE_STAFF_MAINTENANCE);
                            break;
                        case CardType.IG_READ_MASTER_EMERGENCY:
                            card.SetCardType(CardType.IG_WRITE_MASTER_EMERGENCY);
                            break;
                        case CardType.IG_READ_MASTER_SUPERVISOR:
                            card.SetCardType(CardType.IG_WRITE_MASTER_SUPERVISOR);
                            break;
                        case CardType.IG_READ_MASTER_OPEN:
                            card.SetCardType(CardType.IG_WRITE_MASTER_OPEN);
                            break;
                        case CardType.IG_READ_SETUP_BLE:
                            card.SetCardType(CardType.IG_WRITE_SETUP_BLE);
                            break;
                        case CardType.IG_READ_SETUP_TURNPIECE:
                            card.SetCardType(CardType.IG_WRITE_SETUP_TURNPIECE);
                            break;
                        case CardType.IG_READ_STAFF_BUILDING:
                            card.SetCardType(CardType.IG_WRITE_STAFF_BUILDING);
                            break;
                        case CardType.IG_READ_STAFF_FLOOR:
                            card.SetCardType(CardType.IG_WRITE_STAFF_FLOOR);
                            break;
                        case CardType.IG_READ_STAFF_CLEANDONE:
                            card.SetCardType(CardType.IG_WRITE_CLEAN_DONE);
                            break;
                        case CardType.IG_ERASE:
                            break;
                    }

                    // Write returns null to signal failure. In that case the read-failure message
                    // is shown.
                    var result = CardModuleManager.Instance.Write(card);
                    if (result == null)
                    {
                        PopupManager.Instance.ShowMessage(Resources.CardReadFailMessage, Resources.CardReadFailTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                    }
                    else
                    {
                        PopupManager.Instance.ShowMessage(Resources.CardCopyMessage, Resources.CardCopyTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                    }
                }
                else
                {
                    PopupManager.Instance.ShowMessage(Resources.CardReadFailMessage, Resources.CardReadFailTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                }
            }
            catch (Exception)
            {
                PopupManager.Instance.ShowMessage(Resources.CardReadFailMessage, Resources.CardReadFailTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
            }
        }

        private ICommand _ReadCommand;
        public ICommand ReadCommand
        {
            get { return _ReadCommand ?? (_ReadCommand = new RelayCommand(() => Excute_ReadCommand())); }
        }

        private object _card;

        private async void Excute_ReadCommand()
        {
            var model = this._card as BaseCard;
            // This assumes a card has already been read. When _card is null, model is null and
            // this line throws inside an async void method.
            switch (model.GetCardType())
            {
                case CardType.IG_READ_MASTER_INIT_CARD:
                    {
                        var card = _card as MasterInitializeCard;
                        // The property is matched by comparing HotelIdString with the card's hotel
                        // id as text. The building is then matched by card index against the
                        // card's building id.
                        var propety = this.BindingData.Properties.Where(o => o.HotelIdString.Equals(card.HotelId.ToString())).FirstOrDefault();
                        var building = propety.Buildings.Where(o => o.CardIndex == card.BuildingId).FirstOrDefault();

                        // The gate event line is added only when sampling is on and a polling time
                        // exists. Otherwise the list gets a null entry at this position.
                        var samplings = Background.Instance.HasSampling && this.BindingData.LastPollingTime != null
                                      ? $"<P>  - <B>{(_TA(_T("L-CARDREAD-GATEEVENT"), Resources.CardReadGateEvnet))}</B> {(this.BindingData.LastPollingTime?.ToString("yyyy-MM-dd HH:mm:ss"))}" : null;
                        string appProtocol = string.Empty;
                        if (card.AppProtocol == DefaultVariable.AppProtocol.QR_CHECKOUT)
                        {
                            // For the QR checkout protocol, building id 1 is shown as a reserved
                            // checkout. Any other building id is shown as a walk-in checkout.
                            appProtocol = $"<P>  - <B>{(_TA(_T("L-CARDREAD-APPPROTOCOL"), Resources.CardReadAppProtocol))}</B> {(card.BuildingId == 1 ? (_TA(_T("L-CARDREAD-CHECKOUT-RESERVE"), Resources.CardReadCheckOutReserved)) : (_TA(_T("L-CARDREAD-CHECKOUT-WALKIN"), Resources.CardReadCheckOutWalkin)))}";
                        }
                        else
                        {
                            appProtocol = $"<P>  - <B>{(_TA(_T("L-CARDREAD-APPPROTOCOL"), Resources.CardReadAppProtocol))}</B> {(_TA(_T("L-CARDREAD-APPPROTOCOL0"), Resources.CardReadAppProtocolOldMode))}";
                        }
                        var cardInfo = new List<string>
                        {
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-TAG"), Resources.CardReadTag))}</B>",
                            $"<P>  - <B>{(_TA(_T("L-COMMON-PROPERTYNAME"), Resources.CommonPropertyName))}</B> {(this.BindingData.PropertyName)}",
                            $"<P>  - <B>{(_TA(_T("L-COMMON-BUILDINGNAME"), Resources.CommonBuildingName))}</B> {(building.Name)}",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-WORKSTATIONID"), Resources.CardReadWorkstationId))}</B> {(card.WorkstationId)}",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-HOTELID"), Resources.CardReadHotelId))}</B> {(card.HotelId)}",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-BUILDINGINDEX"), Resources.CardReadBuildingIndex))}</B> {(card.BuildingId)}",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-CARDINDEX"), Resources.CardReadCardIndex))}</B> {(card.CardIndex)}",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-TIME"), Resources.CardReadTime))}</B> {(card.StartTime.ToString("yyyy-MM-dd HH:mm:ss"))}",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-USERID"), Resources.CardReadUserId))}</B> {(card.UserId)}",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-KEYCODE"), Resources.CardReadKeyCode))}</B> {(card.KeyCode)}",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-ISWALKIN"), Resources.CardReadIsWalkin))}</B>         {(card.IsWalkIn ? 1 : 0)}",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-PHONENUMBER"), Resources.CardReadPhoneNumber))}</B>     {(card.PhoneNumber)}",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-ROOMNUMBER"), Resources.CardReadRoomNumber))}</B>       {(card.RoomNumber)}",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-RESERVATIONNUMBER"), Resources.CardReadReservationNumber))}</B>   {(card.ReservationNumber)}",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-BLE-USER"), Resources.CardReadBlueToothUser))}</B> {card.HasValidBlueToothData()}",
                            appProtocol,
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-TIMEZONE"), Resources.CardReadTIMEZONE))}</B> {card.TimeZone}",
                            samplings
                        };
                        CardInfo = new ObservableCollection<string>(cardInfo);
                        break;
                    }
                case CardType.IG_READ_INITIALIZE_CARD:
                    {
                        var card = _card as InitializeCard;
                        var propety = this.BindingData.Properties.Where(o => o.HotelIdString.Equals(card.HotelId.ToString())).FirstOrDefault();
                        var building = propety.Buildings.Where(o => o.CardIndex == card.BuildingId).FirstOrDefault();

                        string platform = null;
                        // The operation mode line is shown only for these SearchPun values, and it
                        // is appended after the time zone line.
                        if (card != null && (card.SearchPun == 0x20 || card.SearchPun == 0x30 || card.SearchPun == 0x40 || card.SearchPun == 0x50 || card.SearchPun == 0x70))
                        {
                            platform = $"<P>  - <B>{(_TA(_T("L-CARDREAD-OPERATIONMODE"), Resources.CardReadOperationMode))}</B> {(this.BindingData.UseRemoteServerForBooking ? Resources.CardReadOperationModeCurrentService : "PMS")}";
                        }

                        var cardInfo = new List<string>
                        {
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-TAG"), Resources.CardReadTag))}</B>",
                            $"<P>  - <B>{(_TA(_T("L-COMMON-PROPERTYNAME"), Resources.CommonPropertyName))}</B> {(this.BindingData.PropertyName)}",
                            $"<P>  - <B>{(_TA(_T("L-COMMON-BUILDINGNAME"), Resources.CommonBuildingName))}</B> {(building.Name)}",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-WORKSTATIONID"), Resources.CardReadWorkstationId))}</B> {(card.WorkstationId)}",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-HOTELID"), Resources.CardReadHotelId))}</B> {(card.HotelId)}",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-BUILDINGINDEX"), Resources.CardReadBuildingIndex))}</B> {(card.BuildingId)}",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-CARDINDEX"), Resources.CardReadCardIndex))}</B> {(card.CardIndex)}",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-TIME"), Resources.CardReadTime))}</B> {(card.StartTime.ToString("yyyy-MM-dd HH:mm:ss"))}",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-USERID"), Resources.CardReadUserId))}</B> {(card.UserId)}",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-KEYCODE"), Resources.CardReadKeyCode))}</B> {(card.KeyCode)}",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-ISWALKIN"), Resources.CardReadIsWalkin))}</B>         {(card.IsWalkIn ? 1 : 0)}",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-PHONENUMBER"), Resources.CardReadPhoneNumber))}</B>     {(card.PhoneNumber)}",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-ROOMNUMBER"), Resources.CardReadRoomNumber))}</B>       {(card.RoomNumber)}",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-RESERVATIONNUMBER"), Resources.CardReadReservationNumber))}</B>   {(card.ReservationNumber)}",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-BLE-USER"), Resources.CardReadBlueToothUser))}</B> {card.HasValidBlueToothData()}",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-TIMEZONE"), Resources.CardReadTIMEZONE))}</B> {card.TimeZone}"
                        };

                        if (!string.IsNullOrEmpty(platform))
                        {
                            cardInfo.Add(platform);
                        }

                        CardInfo = new ObservableCollection<string>(cardInfo);
                        break;
                    }
                case CardType.IG_READ_GUEST:
                    {
                        var card = _card as GuestRoom;
                        var floor = card.FloorId;
                        var room = card.RoomId;
                        var propety = this.BindingData.Properties.Where(o => o.HotelIdString.Equals(card.HotelId.ToString())).FirstOrDefault();
                        var building = propety.Buildings.Where(o => o.CardIndex == card.BuildingId).FirstOrDefault();
                        var floorName = building.Floors.Where(o => o.Index == floor).FirstOrDefault()?.Name;
                        var roomName = building.Floors.Where(o => o.Index == floor).FirstOrDefault()?.Rooms.Where(o => o.FloorIndex == card.FloorId && o.CardIndex == card.RoomId).FirstOrDefault()?.Name.Trim();

                        // The booking is looked up by the card's hotel id and book id. A missing
                        // booking leaves the key id and check-in date as empty strings rather than
                        // failing.
                        var booking = await DbManager.Instance.GetBooking(card.HotelId.ToString(), card.BookId);
                        // The key id shown here is the number of cards already on the booking plus
                        // one. It is empty when no booking is found.
                        var keyId = (booking?.Cards.Count + 1)?.ToString() ?? "";
                        var checkInDate = "";

                        if (booking != null)
                        {
                            // The weekday is always formatted in en-US and uppercased, for example
                            // "2024-03-05 TUE", no matter what culture the workstation uses.
                            checkInDate = $"{(booking.DateTimeCheckIn.LocalDateTime.ToString("yyyy-MM-dd "))}{(booking.DateTimeCheckIn.LocalDateTime.ToString("ddd", System.Globalization.CultureInfo.CreateSpecificCulture("en-us")).ToUpper())}";
                        }
                        var commonString = await GetCommonString(card.HotelId.ToString(), building.CardIndex.ToString(), card.CommonDoorPermissionBits);

                        var cardInfo = _TA(_T("L-CARDREAD-CARDUPDATETIME"), Resources.CardReadCardUpdateTime);
                        // The update time shown prefers the booking's card update time, then its
                        // event log time, then nothing. The "<br/>" marks the end of the header
                        // line.
                        if (booking?.CardsUpdatedTime != null)
                        {
                            cardInfo += booking?.CardsUpdatedTime + "<br/>";
                        }
                        else if (booking?.EventLogUpdateTime != null)
                        {
                            cardInfo += booking?.EventLogUpdateTime + "<br/>";
                        }
                        else
                        {
                            cardInfo += "<br/>";
                        }
                        cardInfo += $"<P>  - <B>{(_TA(_T("L-CARDREAD-FLOOR"), Resources.CardReadFloor) + floorName)}</B></P>";
                        cardInfo += $"<P>  - <B>{(_TA(_T("L-CARDREAD-ROOM"), Resources.CardReadRoom)  + roomName)}</B></P>";
                        cardInfo += $"<P>  - <B>{(_TA(_T("L-CARDREAD-KEYID"), Resources.CardReadKeyId) + keyId)}</B></P>";
                        cardInfo += $"<P>  - <B>{(_TA(_T("L-CARDREAD-CHECKIN"), Resources.CardReadCheckIn) + checkInDate)}</B></P>";
                        cardInfo += $"<P>  - <B>{(_TA(_T("L-CARDREAD-TIMEZONE"), Resources.CardReadTIMEZONE) + card.TimeZone)}</B></P>";
                        cardInfo += $"<P>  - <B>{(_TA(_T("L-CARDREAD-PINPASSWORD"), Resources.CardReadPinPassword) + card.PinString)}</B></P>";
                        cardInfo += $"<P>  - <B>{(_TA(_T("L-CARDREAD-AVAILABLE"), Resources.CardReadAvailable) + commonString)}</B></P>";
                        cardInfo += $"<P>  - <B>{(_TA(_T("L-CARDREAD-USEBLUE"), Resources.CardReadUseBlueTooth) + (card.UseBlueTooth == 1 ? "Y" : "N"))}</B></P>";
                        cardInfo += $"<P>  - <B>{(_TA(_T("L-CARDREAD-VIP"), Resources.CardReadVip)    + (card.VipFlag           == 1 ? "Y" : "N"))}</B></P>";
                        cardInfo += $"<P>  - <B>{(_TA(_T("L-CARDREAD-BADGE"), Resources.CardReadBadge)  + (card.BadgeFlag         == 1 ? "Y" : "N"))}</B></P>";
                        cardInfo += $"<P>  - <B>{(_TA(_T("L-CARDREAD-UNION"), Resources.CardReadUnion)  + (card.UnionPay         == 1 ? "Y" : "N"))}</B></P>";

                        // The text is split on "<br/>" into one display entry per segment. The
                        // header becomes the first entry and all the "<P>" lines stay joined
                        // together as the second entry. Empty segments are dropped.
                        CardInfo = new ObservableCollection<string>(cardInfo.Split(new string[] { "<br/>" },  StringSplitOptions.RemoveEmptyEntries));
                        break;
                    }
                case CardType.IG_READ_STAFF_MAINTENANCE:
                    {
                        var card = _card as StaffMaintenance;
                        var propety = this.BindingData.Properties.Where(o => o.HotelIdString.Equals(card.HotelId.ToString())).FirstOrDefault();
                        var building = propety.Buildings.Where(o => o.CardIndex == card.BuildingId).FirstOrDefault();
                        var maintenance = building?.Floors.Where(o => o.Rooms != null).SelectMany(o => o.Rooms).Where(o => o.FloorIndex == card.FloorId && o.CardIndex == card.RoomId).FirstOrDefault()?.Name.Trim();
                        var commonString = await GetCommonString(card.HotelId.ToString(), building.CardIndex.ToString(), card.CommonDoorPermissionBits);

                        var cardInfo = new List<string>
                        {
                            _TA(_T("L-CARDREAD-CARDUPDATETIME"), Resources.CardReadCardUpdateTime) + "<br/>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-MAINTENANCE"), Resources.CardReadMaintenance) + maintenance)}</B></P>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-AVAILABLE"), Resources.CardReadAvailable) + commonString)}</B></P>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-TIMEZONE"), Resources.CardReadTIMEZONE) + card.TimeZone)}</B></P>"
                        };

                        // The parts are joined and then split on "<br/>", giving a header entry
                        // followed by a single combined detail entry.
                        CardInfo = new ObservableCollection<string>(string.Join("", cardInfo).Split(new string[] { "<br/>" }, StringSplitOptions.RemoveEmptyEntries));
                        break;
                    }
                case CardType.IG_READ_MASTER_EMERGENCY:
                    {
                        var card = _card as MasterEmergencyCard;
                        var propety = this.BindingData.Properties.Where(o => o.HotelIdString.Equals(card.HotelId.ToString())).FirstOrDefault();
                        var building = propety.Buildings.Where(o => o.CardIndex == card.BuildingId).FirstOrDefault();
                        var commonString = await GetCommonString(card.HotelId.ToString(), building.CardIndex.ToString(), card.CommonDoorPermissionBits);

                        var cardInfo = new List<string>
                        {
                            _TA(_T("L-CARDREAD-CARDUPDATETIME"), Resources.CardReadCardUpdateTime) + "<br/>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-BUILDING"), Resources.CardReadBuilding) + building.Name)}</B></P>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-AVAILABLE"), Resources.CardReadAvailable) + commonString)}</B></P>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-TIMEZONE"), Resources.CardReadTIMEZONE) + card.TimeZone)}</B></P>"
                        };

                        CardInfo = new ObservableCollection<string>(string.Join("", cardInfo).Split(new string[] { "<br/>" }, StringSplitOptions.RemoveEmptyEntries));
                        break;
                    }
                case CardType.IG_READ_MASTER_SUPERVISOR:
                    {
                        var card = _card as MasterSupervisorCard;
                        var propety = this.BindingData.Properties.Where(o => o.HotelIdString.Equals(card.HotelId.ToString())).FirstOrDefault();
                        var building = propety.Buildings.Where(o => o.CardIndex == card.BuildingId).FirstOrDefault();
                        var commonString = await GetCommonString(card.HotelId.ToString(), building.CardIndex.ToString(), card.CommonDoorPermissionBits);

                        var cardInfo = new List<string>
                        {
                            _TA(_T("L-CARDREAD-CARDUPDATETIME"), Resources.CardReadCardUpdateTime) + "<br/>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-BUILDING"), Resources.CardReadBuilding) + building.Name)}</B></P>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-AVAILABLE"), Resources.CardReadAvailable) + commonString)}</B></P>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-TIMEZONE"), Resources.CardReadTIMEZONE) + card.TimeZone)}</B></P>"
                        };

                        CardInfo = new ObservableCollection<string>(string.Join("", cardInfo).Split(new string[] { "<br/>" }, StringSplitOptions.RemoveEmptyEntries));
                        break;
                    }
                case CardType.IG_READ_MASTER_OPEN:
                    {
                        var card = _card as MasterOpenCard;
                        var propety = this.BindingData.Properties.Where(o => o.HotelIdString.Equals(card.HotelId.ToString())).FirstOrDefault();
                        var building = propety.Buildings.Where(o => o.CardIndex == card.BuildingId).FirstOrDefault();
                        var commonString = await GetCommonString(card.HotelId.ToString(), building.CardIndex.ToString(), card.CommonDoorPermissionBits);

                        var cardInfo = new List<string>
                        {
                            _TA(_T("L-CARDREAD-CARDUPDATETIME"), Resources.CardReadCardUpdateTime) + "<br/>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-BUILDING"), Resources.CardReadBuilding) + building.Name)}</B></P>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-AVAILABLE"), Resources.CardReadAvailable) + commonString)}</B></P>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-TIMEZONE"), Resources.CardReadTIMEZONE) + card.TimeZone)}</B></P>"
                        };

                        CardInfo = new ObservableCollection<string>(string.Join("", cardInfo).Split(new string[] { "<br/>" }, StringSplitOptions.RemoveEmptyEntries));
                        break;
                    }
                case CardType.IG_READ_SETUP_BLE:
                    {
                        var card = _card as SetupForBle;
                        var cardInfo = new List<string>
                        {
                            _TA(_T("L-CARDREAD-CARDUPDATETIME"), Resources.CardReadCardUpdateTime) + "<br/>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-BLE"), Resources.CardReadBlueTooth))}</B></P>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-TIMEZONE"), Resources.CardReadTIMEZONE) + card.TimeZone)}</B></P>"
                        };

                        CardInfo = new ObservableCollection<string>(string.Join("", cardInfo).Split(new string[] { "<br/>" }, StringSplitOptions.RemoveEmptyEntries));
                        break;
                    }
                case CardType.IG_READ_SETUP_TURNPIECE:
                    {
                        var card = _card as SetupForTurnPiece;
                        var cardInfo = new List<string>
                        {
                            _TA(_T("L-CARDREAD-CARDUPDATETIME"), Resources.CardReadCardUpdateTime) + "<br/>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-TURNPIECE"), Resources.CardReadTurnPiece) + card.TurnPiece)}</B></P>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-TIMEZONE"), Resources.CardReadTIMEZONE)   + card.TimeZone)}</B></P>"
                        };

                        CardInfo = new ObservableCollection<string>(string.Join("", cardInfo).Split(new string[] { "<br/>" }, StringSplitOptions.RemoveEmptyEntries));
                        break;
                    }
                case CardType.IG_READ_STAFF_BUILDING:
                    {
                        var card = _card as StaffBuilding;
                        var propety = this.BindingData.Properties.Where(o => o.HotelIdString.Equals(card.HotelId.ToString())).FirstOrDefault();
                        var building = propety.Buildings.Where(o => o.CardIndex == card.BuildingId).FirstOrDefault();

                        var cardInfo = new List<string>
                        {
                            _TA(_T("L-CARDREAD-CARDUPDATETIME"), Resources.CardReadCardUpdateTime) + "<br/>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-BUILDING"), Resources.CardReadBuilding) + building.Name)}</B></P>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-TIMEZONE"), Resources.CardReadTIMEZONE) + card.TimeZone)}</B></P>"
                        };

                        CardInfo = new ObservableCollection<string>(string.Join("", cardInfo).Split(new string[] { "<br/>" }, StringSplitOptions.RemoveEmptyEntries));
                        break;
                    }
                case CardType.IG_READ_STAFF_FLOOR:
                    {
                        var card = _card as StaffFloor;
                        var propety = this.BindingData.Properties.Where(o => o.HotelIdString.Equals(card.HotelId.ToString())).FirstOrDefault();
                        var building = propety.Buildings.Where(o => o.CardIndex == card.BuildingId).FirstOrDefault();
                        var floor = building.Floors.Where(o => o.Index == card.FloorId).FirstOrDefault()?.Name;

                        var cardInfo = new List<string>
                        {
                            _TA(_T("L-CARDREAD-CARDUPDATETIME"), Resources.CardReadCardUpdateTime) + "<br/>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-BUILDING"), Resources.CardReadBuilding) + building.Name)}</B></P>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-FLOOR"), Resources.CardReadFloor) + floor)}</B></P>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-TIMEZONE"), Resources.CardReadTIMEZONE) + card.TimeZone)}</B></P>"
                        };

                        CardInfo = new ObservableCollection<string>(string.Join("", cardInfo).Split(new string[] { "<br/>" }, StringSplitOptions.RemoveEmptyEntries));
                        break;
                    }
                case CardType.IG_READ_STAFF_CLEANDONE:
                    {
                        var card = _card as StaffCleanDone;
                        var cardInfo = new List<string>
                        {
                            _TA(_T("L-CARDREAD-CARDUPDATETIME"), Resources.CardReadCardUpdateTime) + "<br/>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-CLEANCOMPLETE"), Resources.CardReadCleanComplete))}</B></P>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-TIMEZONE"), Resources.CardReadTIMEZONE) + card.TimeZone)}</B></P>"
                        };

                        CardInfo = new ObservableCollection<string>(string.Join("", cardInfo).Split(new string[] { "<br/>" }, StringSplitOptions.RemoveEmptyEntries));
                        break;
                    }
                // Any card type not handled above clears the displayed details.
                default:
                    {
                        this.CardInfo = null;
                        break;
                    }
            }
        }

        private ICommand _CheckoutCommand;
        public ICommand CheckoutCommand
        {
            get
            {
                return _CheckoutCommand ?? (_CheckoutCommand = new RelayCommand(() => Excute_CheckoutCommand()));
            }
        }

        private void Excute_CheckoutCommand()
        {
        }

        /// <summary>
        /// 외부에서 강제로 카드 읽기
        /// </summary>
        internal void Read()
        {
            Excute_ReadCommand();
        }

        private async Task<string> GetCommonString(string hotelId, string buildingId, byte[] CommonDoorPermissionBits)
        {
            var result = "";
            // Each set bit marks a common door. The bit index, which runs from the lowest bit of
            // the first byte upward, is used as the room id for the lookup. For example, the byte
            // 0x05 selects doors 0 and 2.
            var commonDoorPermission = new BitArray(CommonDoorPermissionBits);
            int i = 0;
            while(i < commonDoorPermission.Length)
            {
                if(commonDoorPermission[i])
                {
                    var commonDoor = await DbManager.Instance.GetCommonRoom(hotelId, i);
                    var name = commonDoor.FirstOrDefault()?.Name;
                    if (name != null)
                    {
                        // Names are appended back to back with no separator. Only trailing
                        // whitespace is trimmed at the end.
                        result += name;
                    }
                }
                i++;
            }

            return result.TrimEnd();
        }

        public static string GetTextWithNewLines(string value = "", int charactersToWrapAt = 35, int maxLength = 250)
        {
            if (string.IsNullOrWhiteSpace(value))
                return "";

            // Double spaces are collapsed in one pass only, so a run of three or more spaces still
            // leaves empty words behind.
            value = value.Replace("  ", " ");
            var sourceWords = value.Split(' ');
            var newText = new System.Text.StringBuilder();
            var newLine = new System.Text.StringBuilder();

            foreach (string word in sourceWords)
            {
                // A word stays on the current line only while the line length plus the word plus
                // one space is less than the limit. With the default of 35, a line that is already
                // 30 long cannot take a 4-letter word (30 + 4 + 1 = 35), so the word starts a new
                // line.
                if (newLine.Length + word.Length + 1 < charactersToWrapAt)
                {
                    newText.AppendFormat(" {0}", word);
                    newLine.AppendFormat(" {0}", word);
                }
                else
                {
                    newLine.Clear();
                    newText.AppendFormat("{0}{1}", Environment.NewLine, word);
                    newLine.AppendFormat(" {0}", word);
                }
            }

            // Text over maxLength is cut and " ..." is appended. In that case the leading space is
            // not trimmed.
            if (newText.Length > maxLength)
                return newText.ToString().Substring(0, maxLength) + " ...";

            return newText.ToString().Trim();
        }

        internal async void LocalCardRead(string workstationId, string keyCode)
        {
            // The last building must be initialized before the Option2 and IsValid filtering
            // below.
            await this.BindingData.InitializeLastBuilding();
            // Only properties whose Option2 is true are kept. Of those, only the building lists
            // where at least one building accepts the current card are kept. The branches below
            // use just the first such list.
            var selectedModels = this.BindingData.Properties
                .Where(o => o.Hotel?.Option2?.Value == true)
                .Select(o => o.Buildings)
                .Where(o => o.Any(b => b.IsValid(_card)));

            // When no card has been read, CTNOTFOUND is sent so the terminal always gets an
            // answer.
            if (_card != null && _card is BaseCard card)
            {
                // Cases are chosen by the runtime type name of the card object. A subclass of one
                // of these types would have a different name and fall through to default, which
                // sends no reply at all.
                switch (_card.GetType().Name)
                {
                    case nameof(GuestRoom):
                        {
                            var guestCard = card as GuestRoom;
                            // A guest card whose floor id is 0 gets the same mismatch reply as a
                            // card with no matching building. The floor and room names may still
                            // come back empty if no floor or room matches.
                            if (guestCard?.FloorId != 0 &&  selectedModels?.Any() == true)
                            {
                                var floorModels = selectedModels?.FirstOrDefault()?.SelectMany(o => o.Floors);
                                var floormodel = floorModels?.Where(o => o.Index == guestCard.FloorId).FirstOrDefault();
                                var roomName = floormodel?.Rooms?.FirstOrDefault(o => o.FloorIndex == guestCard.FloorId && o.CardIndex == guestCard.RoomId)?.Name;

                                var model = await DbManager.Instance.GetBooking(guestCard.HotelId.ToString(), guestCard.BookId);

                                var maxCount = model?.Cards.Count ?? 0;
                                // The key id shown is the number of cards already recorded on the
                                // booking plus one. With no booking it is 1. For example, a
                                // booking that already holds 2 cards gives Ki3.
                                var keyId = maxCount + 1;

                                var checkInDate = "";
                                if (model != null)
                                {
                                    checkInDate = $"{model.DateTimeCheckIn.LocalDateTime:yyyy-MM-dd} {model.DateTimeCheckIn.LocalDateTime.ToString("ddd", System.Globalization.CultureInfo.CreateSpecificCulture("en-us")).ToUpper()}";
                                }

                                // Replies are pipe-separated fields, each with a short tag prefix.
                                // The terminal reads these tags, so renaming one or reordering
                                // fields changes the protocol.
                                var jsonstr = $"KA|WS{workstationId}|KC{keyCode}|ASOK|CTOK|FL{floormodel?.Name}|RN{roomName}|BI{guestCard.HotelId}|BD{guestCard.BookId}|Ki{keyId}|Cn{checkInDate}|TZ{guestCard.TimeZone}|PC{guestCard.PinString}";
                                LocalServer.LocalServerManager.Instance.SendData(jsonstr);
                            }
                            else
                            {
                                var jsonstr = $"KA|WS{workstationId}|KC{keyCode}|ASFAIL|CTMISMATCH|TZ{guestCard.TimeZone}|";
                                LocalServer.LocalServerManager.Instance.SendData(jsonstr);
                            }
                            break;
                        }
                    case nameof(InitializeCard):
                        {
                            var initializeCard = card as InitializeCard;
                            var jsonstr = $"KA|WS{workstationId}|KC{keyCode}|ASOK|CTINIT|TZ{initializeCard.TimeZone}|";
                            LocalServer.LocalServerManager.Instance.SendData(jsonstr);
                            break;
                        }
                    case nameof(MasterInitializeCard):
                        {
                            var initializeCard = card as MasterInitializeCard;
                            var jsonstr = $"KA|WS{workstationId}|KC{keyCode}|ASOK|CTINIT|TZ{initializeCard.TimeZone}|";
                            LocalServer.LocalServerManager.Instance.SendData(jsonstr);
                            break;
                        }
                    case nameof(MasterEmergencyCard):
                        {
                            if (selectedModels?.Any() == true)
                            {
                                var masterEmergency = card as MasterEmergencyCard;
                                var building = selectedModels?.FirstOrDefault()?.Where(o => o.CardIndex == masterEmergency.BuildingId).FirstOrDefault();
                                var commonString = await GetCommonString(masterEmergency.HotelId.ToString(), building.CardIndex.ToString(), masterEmergency.CommonDoorPermissionBits);
                                var jsonstr = $"KA|WS{workstationId}|KC{keyCode}|ASOK|CTEMER|TZ{masterEmergency.TimeZone}|BN{building.Name}|DP{commonString}|";
                                LocalServer.LocalServerManager.Instance.SendData(jsonstr);
                            }
                            else
                            {
                                var masterEmergency = card as MasterEmergencyCard;
                                var jsonstr = $"KA|WS{workstationId}|KC{keyCode}|ASFAIL|CTMISMATCH|TZ{masterEmergency.TimeZone}|";
                                LocalServer.LocalServerManager.Instance.SendData(jsonstr);
                            }
                            break;
                        }
                    case nameof(MasterOpenCard):
                        {
                            if (selectedModels?.Any() == true)
                            {
                                var masterOpen = card as MasterOpenCard;
                                var building = selectedModels?.FirstOrDefault()?.Where(o => o.CardIndex == masterOpen.BuildingId).FirstOrDefault();
                                var commonString = await GetCommonString(masterOpen.HotelId.ToString(), building.CardIndex.ToString(), masterOpen.CommonDoorPermissionBits);
                                var jsonstr = $"KA|WS{workstationId}|KC{keyCode}|ASOK|CTMOPEN|TZ{masterOpen.TimeZone}|BN{building.Name}|DP{commonString}|";
                                LocalServer.LocalServerManager.Instance.SendData(jsonstr);
                            }
                            else
                            {
                                var masterOpen = card as MasterOpenCard;
                                var jsonstr = $"KA|WS{workstationId}|KC{keyCode}|ASFAIL|CTMISMATCH|TZ{masterOpen.TimeZone}|";
                                LocalServer.LocalServerManager.Instance.SendData(jsonstr);
                            }
                            break;
                        }
                    case nameof(MasterSupervisorCard):
                        {
                            if (selectedModels?.Any() == true)
                            {
                                var masterSupervisor = card as MasterSupervisorCard;
                                var building = selectedModels?.FirstOrDefault()?.Where(o => o.CardIndex == masterSupervisor.BuildingId).FirstOrDefault();
                                var commonString = await GetCommonString(masterSupervisor.HotelId.ToString(), building.CardIndex.ToString(), masterSupervisor.CommonDoorPermissionBits);
                                var jsonstr = $"KA|WS{workstationId}|KC{keyCode}|ASOK|CTMSUPERV|TZ{masterSupervisor.TimeZone}|BN{building.Name}|DP{commonString}|";
                                LocalServer.LocalServerManager.Instance.SendData(jsonstr);
                            }
                            else
                            {
                                var masterSupervisor = card as MasterSupervisorCard;
                                var jsonstr = $"KA|WS{workstationId}|KC{keyCode}|ASFAIL|CTMISMATCH|TZ{masterSupervisor.TimeZone}|";
                                LocalServer.LocalServerManager.Instance.SendData(jsonstr);
                            }
                            break;
                        }
                    case nameof(StaffMaintenance):
                        {
                            if (selectedModels?.Any() == true)
                            {
                                var staffMaintenance = card as StaffMaintenance;
                                var building = selectedModels?.FirstOrDefault()?.Where(o => o.CardIndex == staffMaintenance.BuildingId).FirstOrDefault();
                                var floor = building?.Floors.Where(o => o.Rooms != null && o.Index == staffMaintenance.FloorId).FirstOrDefault();
                                var maintenance = floor?.Rooms.Where(o => o.FloorIndex == staffMaintenance.FloorId && o.CardIndex == staffMaintenance.RoomId).FirstOrDefault()?.Name.Trim();
                                var commonString = await GetCommonString(staffMaintenance.HotelId.ToString(), building.CardIndex.ToString(), staffMaintenance.CommonDoorPermissionBits);
                                var jsonstr = $"KA|WS{workstationId}|KC{keyCode}|ASOK|CTSMAINT|TZ{staffMaintenance.TimeZone}|MN{maintenance}|DP{commonString}|";
                                LocalServer.LocalServerManager.Instance.SendData(jsonstr);
                            }
                            else
                            {
                                var staffMaintenance = card as StaffMaintenance;
                                var jsonstr = $"KA|WS{workstationId}|KC{keyCode}|ASFAIL|CTMISMATCH|TZ{staffMaintenance.TimeZone}|";
                                LocalServer.LocalServerManager.Instance.SendData(jsonstr);
                            }
                            break;
                        }
                    case nameof(SetupForBle):
                        {
                            var setupBle = card as SetupForBle;

                            var jsonstr = $"KA|WS{workstationId}|KC{keyCode}|ASOK|TZ{setupBle.TimeZone}|CTSETUP|MFBLE_SETUP|";
                            LocalServer.LocalServerManager.Instance.SendData(jsonstr);
                            break;
                        }
                    case nameof(SetupForTurnPiece):
                        {
                            var setupTurnPiece = card as SetupForTurnPiece;

                            var jsonstr = $"KA|WS{workstationId}|KC{keyCode}|ASOK|TZ{setupTurnPiece.TimeZone}|CTSETUP|MFTURNPIECE_SETUP|";
                            LocalServer.LocalServerManager.Instance.SendData(jsonstr);
                            break;
                        }
                    case nameof(StaffCleanDone):
                        {
                            var staffCleanDone = card as StaffCleanDone;
                            var jsonstr = $"KA|WS{workstationId}|KC{keyCode}|ASOK|CTCLEAN|TZ{staffCleanDone.TimeZone}|";
                            LocalServer.LocalServerManager.Instance.SendData(jsonstr);
                            break;
                        }
                    default:
                        break;
                }
            }
            else
            {
                var jsonstr = $"KA|WS{workstationId}|KC{keyCode}|ASFAIL|CTNOTFOUND|";
                LocalServer.LocalServerManager.Instance.SendData(jsonstr);
            }
        }

        internal async void LocalCardDelete(string workstationId, string keycode, string bookId, string requestType)
        {
            var server = ServerManager.GetInstance();

            // Request types: "B" both erases the card and deletes the booking on the server, "D"
            // or an empty or blank type only erases the card, "R" only deletes the booking, and
            // "M" only deletes the mobile keys. Any other value does nothing and sends no reply.
            var eraseOnly = requestType == "B" || requestType == "D" || string.IsNullOrWhiteSpace(requestType);
            var mobilekey = requestType == "M";
            var serverOnly = requestType == "B" || requestType == "R";

            // When the erase step runs, its reply is sent before any server work starts. So a "B"
            // request produces two replies to the terminal: one for the erase and one for the
            // booking delete.
            if(eraseOnly)
            {
                var result = CardModuleManager.Instance.Erase(out var uid);
                if (result)
                {
                    this.CardInfo = null;
                    // The erased card's uid is written as eight uppercase hex digits, zero padded.
                    // For example, 0x1A2B would be sent as IN00001A2B.
                    LocalServer.LocalServerManager.Instance.SendData($"KA|WS{workstationId}|KC{keycode}|IN{uid:X8}|ASOK|CTOK|");
                }
                else
                {
                    LocalServer.LocalServerManager.Instance.SendData($"KA|WS{workstationId}|KC{keycode}|ASFAIL|CTFAILDELETE|");
                }
            }

            var bindingSvc = SimpleIoc.Default.GetInstance<BindingDataService>();
            if (serverOnly)
            {
                if (string.IsNullOrWhiteSpace(bookId))
                {
                    LocalServer.LocalServerManager.Instance.SendData($"KA|WS{workstationId}|KC{keycode}|ASFAIL|CTNOBOOK|");
                }
                else
                {
                    // The same book id is tried against every property's hotel id in turn. The
                    // loop stops at the first hotel whose delete call returns true. If none
                    // succeeds, the reply is CTNOBOOK, the same as when no book id was given.
                    bool isComplted = false;
                    foreach (var property in bindingSvc.Properties)
                    {
                        var hotelId = property.HotelId;
                        if (await server.RequestDeleteBooking(hotelId, bookId))
                        {
                            isComplted = true;
                            break;
                        }
                    }
                    if (isComplted)
                    {
                        LocalServer.LocalServerManager.Instance.SendData($"KA|WS{workstationId}|KC{keycode}|ASOK|CTOK|");
                    }
                    else
                    {
                        LocalServer.LocalServerManager.Instance.SendData($"KA|WS{workstationId}|KC{keycode}|ASFAIL|CTNOBOOK|");
                    }
                }
            }

            if(mobilekey)
            {
                if(string.IsNullOrWhiteSpace(bookId))
                {
                    LocalServer.LocalServerManager.Instance.SendData($"KA|WS{workstationId}|KC{keycode}|ASFAIL|CTNOBOOK|");
                }
                else
                {
                    foreach (var property in bindingSvc.Properties)
                    {
                        var hotelId = property.HotelId;
                        // Only the first property whose booking lookup succeeds is handled. Every
                        // outcome from that property sends its own reply and returns at once, so
                        // no later property is tried.
                        var model = await server.RequestBookingDetail(hotelId, bookId);
                        if (model.Item1)
                        {
                            var t = model.Item2 as BookingModel;
                            if (t.MobileKeys.Count > 0)
                            {
                                int count = 0;
                                foreach (var mobilekeyinfo in t?.MobileKeys)
                                {
                                    if (await server.RequestMobileKeyDelete(hotelId, bookId, mobilekeyinfo.UserId))
                                    {
                                        count++;
                                    }
                                }
                                // Success needs every mobile key delete to succeed. If any single
                                // delete fails, CTFAIL is sent even though the other keys may
                                // already have been removed on the server.
                                if (count == t.MobileKeys.Count)
                                {
                                    LocalServer.LocalServerManager.Instance.SendData($"KA|WS{workstationId}|KC{keycode}|ASOK|CTOK|");
                                    return;
                                }
                                else
                                {
                                    LocalServer.LocalServerManager.Instance.SendData($"KA|WS{workstationId}|KC{keycode}|ASFAIL|CTFAIL|");
                                    return;
                                }
                            }
                            else
                            {
                                LocalServer.LocalServerManager.Instance.SendData($"KA|WS{workstationId}|KC{keycode}|ASFAIL|CTNOKEY|");
                                return;
                            }
                        }
                    }
                    // This line is reached only when no property returned a booking for this book
                    // id.
                    LocalServer.LocalServerManager.Instance.SendData($"KA|WS{workstationId}|KC{keycode}|ASFAIL|CTNOBOOK|");
                }
            }
        }
        #endregion
    }
}
