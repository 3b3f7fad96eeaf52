// Left out of the build (see the README): the first commit's own card-read dialog text and
// PMS card-read reply. They use an API that nothing in this project has (BindingData, _TA/_T,
// Background, card classes under other names, resource names no designer declares). Kept
// unchanged; CardReadViewModel.ReadCommand.cs reads the card and CardProces
// (CardReadViewModel.PmsCardRead.cs) answers the PMS.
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
        /// <summary>
        /// Builds CardInfo, the lines describing the card in _card, with one branch per card type.
        /// Because the method is async void, its caller cannot await it, and CardInfo is replaced
        /// only after the awaited database and common-door lookups finish.
        /// </summary>
        private async void Excute_ReadCommand()
        {
            var model = this._card as BaseCard;
            // GetCardType selects the branch. Each case then casts _card to the class that belongs
            // to that type code.
            switch (model.GetCardType())
            {
                case CardType.IG_READ_MASTER_INIT_CARD:
                    {
                        var card = _card as MasterInitializeCard;
                        // The property is found by comparing its HotelIdString with the card's
                        // HotelId as text. The building is then found by matching its CardIndex to
                        // the card's BuildingId.
                        var propety = this.BindingData.Properties.Where(o => o.HotelIdString.Equals(card.HotelId.ToString())).FirstOrDefault();
                        var building = propety.Buildings.Where(o => o.CardIndex == card.BuildingId).FirstOrDefault();

                        // The gate-event line is built only when sampling is on and a last polling
                        // time exists. Otherwise samplings is null, and that null becomes the last
                        // item of the list.
                        var samplings = Background.Instance.HasSampling && this.BindingData.LastPollingTime != null
                                      ? $"<P>  - <B>{(_TA(_T("L-CARDREAD-GATEEVENT"), Resources.CardReadGateEvnet))}</B> {(this.BindingData.LastPollingTime?.ToString("yyyy-MM-dd HH:mm:ss"))}" : null;
                        string appProtocol = string.Empty;
                        // With the QR checkout protocol, BuildingId 1 selects the
                        // reserved-checkout text and any other value selects the walk-in text. Any
                        // other protocol shows the old-mode text.
                        if (card.AppProtocol == DefaultVariable.AppProtocol.QR_CHECKOUT)
                        {
                            appProtocol = $"<P>  - <B>{(_TA(_T("L-CARDREAD-APPPROTOCOL"), Resources.CardReadAppProtocol))}</B> {(card.BuildingId == 1 ? (_TA(_T("L-CARDREAD-CHECKOUT-RESERVE"), Resources.CardReadCheckOutReserved)) : (_TA(_T("L-CARDREAD-CHECKOUT-WALKIN"), Resources.CardReadCheckOutWalkin)))}";
                        }
                        else
                        {
                            appProtocol = $"<P>  - <B>{(_TA(_T("L-CARDREAD-APPPROTOCOL"), Resources.CardReadAppProtocol))}</B> {(_TA(_T("L-CARDREAD-APPPROTOCOL0"), Resources.CardReadAppProtocolOldMode))}";
                        }
                        // Each entry is one display line of HTML-like markup. The order of this
                        // list is the order shown.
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
                        // The whole collection is replaced rather than edited, so the items come
                        // out exactly in the order built above.
                        CardInfo = new ObservableCollection<string>(cardInfo);
                        break;
                    }
                case CardType.IG_READ_INITIALIZE_CARD:
                    {
                        var card = _card as InitializeCard;
                        var propety = this.BindingData.Properties.Where(o => o.HotelIdString.Equals(card.HotelId.ToString())).FirstOrDefault();
                        var building = propety.Buildings.Where(o => o.CardIndex == card.BuildingId).FirstOrDefault();

                        string platform = null;
                        // The operation-mode line is added only for SearchPun 0x20, 0x30, 0x40,
                        // 0x50 or 0x70. It names the current service when
                        // UseRemoteServerForBooking is true, and "PMS" otherwise.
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

                        // Added after the time-zone line, so when present it is the last line.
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
                        // FloorId and RoomId are card indexes, not the floor and room ids.
                        var floor = card.FloorId;
                        var room = card.RoomId;
                        var propety = this.BindingData.Properties.Where(o => o.HotelIdString.Equals(card.HotelId.ToString())).FirstOrDefault();
                        var building = propety.Buildings.Where(o => o.CardIndex == card.BuildingId).FirstOrDefault();
                        // The floor is found by its Index equal to FloorId, and the room within it
                        // by both FloorIndex and CardIndex. If either is not found, the ?. chain
                        // leaves the name null, which appears as empty text.
                        var floorName = building.Floors.Where(o => o.Index == floor).FirstOrDefault()?.Name;
                        var roomName = building.Floors.Where(o => o.Index == floor).FirstOrDefault()?.Rooms.Where(o => o.FloorIndex == card.FloorId && o.CardIndex == card.RoomId).FirstOrDefault()?.Name.Trim();

                        // Looks up the local booking by the card's hotel id as text and its
                        // BookId; the result may be null.
                        var booking = await DbManager.Instance.GetBooking(card.HotelId.ToString(), card.BookId);
                        // The key id is the booking's card count plus one, so 2 cards give "3".
                        // With no booking, the lifted null falls through to an empty string.
                        var keyId = (booking?.Cards.Count + 1)?.ToString() ?? "";
                        var checkInDate = "";

                        if (booking != null)
                        {
                            // Formats the local check-in date as yyyy-MM-dd plus a space, then the
                            // en-US day abbreviation in upper case, such as "MON". The fixed
                            // culture keeps the day in English whatever the machine's locale.
                            checkInDate = $"{(booking.DateTimeCheckIn.LocalDateTime.ToString("yyyy-MM-dd "))}{(booking.DateTimeCheckIn.LocalDateTime.ToString("ddd", System.Globalization.CultureInfo.CreateSpecificCulture("en-us")).ToUpper())}";
                        }
                        // GetCommonString builds the common-door text from the card's
                        // CommonDoorPermissionBits, with the hotel and the building index passed
                        // as text.
                        var commonString = await GetCommonString(card.HotelId.ToString(), building.CardIndex.ToString(), card.CommonDoorPermissionBits);

                        // Here cardInfo is a single string. The header takes the cards' update
                        // time, else the event-log update time, else nothing, and then ends with
                        // "<br/>", which is the split point below.
                        var cardInfo = _TA(_T("L-CARDREAD-CARDUPDATETIME"), Resources.CardReadCardUpdateTime);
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

                        // Splitting on "<br/>" gives two items: the header with its time, and all
                        // the <P> lines joined together, because those contain no "<br/>".
                        // RemoveEmptyEntries drops the empty piece after a trailing break.
                        CardInfo = new ObservableCollection<string>(cardInfo.Split(new string[] { "<br/>" },  StringSplitOptions.RemoveEmptyEntries));
                        break;
                    }
                case CardType.IG_READ_STAFF_MAINTENANCE:
                    {
                        var card = _card as StaffMaintenance;
                        var propety = this.BindingData.Properties.Where(o => o.HotelIdString.Equals(card.HotelId.ToString())).FirstOrDefault();
                        var building = propety.Buildings.Where(o => o.CardIndex == card.BuildingId).FirstOrDefault();
                        // Searches every floor of the building, skipping floors whose Rooms is
                        // null, for the room that matches both FloorId and RoomId. Its trimmed
                        // name is the maintenance target.
                        var maintenance = building?.Floors.Where(o => o.Rooms != null).SelectMany(o => o.Rooms).Where(o => o.FloorIndex == card.FloorId && o.CardIndex == card.RoomId).FirstOrDefault()?.Name.Trim();
                        var commonString = await GetCommonString(card.HotelId.ToString(), building.CardIndex.ToString(), card.CommonDoorPermissionBits);

                        var cardInfo = new List<string>
                        {
                            _TA(_T("L-CARDREAD-CARDUPDATETIME"), Resources.CardReadCardUpdateTime) + "<br/>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-MAINTENANCE"), Resources.CardReadMaintenance) + maintenance)}</B></P>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-AVAILABLE"), Resources.CardReadAvailable) + commonString)}</B></P>",
                            $"<P>  - <B>{(_TA(_T("L-CARDREAD-TIMEZONE"), Resources.CardReadTIMEZONE) + card.TimeZone)}</B></P>"
                        };

                        // Joining and then splitting on "<br/>" gives the same two-item shape as
                        // the guest branch: the header, then the remaining lines as one item.
                        CardInfo = new ObservableCollection<string>(string.Join("", cardInfo).Split(new string[] { "<br/>" }, StringSplitOptions.RemoveEmptyEntries));
                        break;
                    }
                // The emergency, supervisor and open master cards build the same lines (building
                // name, common-door text, time zone). They differ only in the class _card is cast
                // to.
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
                // A BLE setup card needs no property lookup: fixed text plus the card's time zone.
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
                // A turnpiece setup card shows the card's TurnPiece value and time zone, with no
                // property lookup.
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
                // A staff building card shows only the building found by the card's BuildingId.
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
                        // The floor name is found by Index; a floor that is not found leaves the
                        // name null, shown as empty.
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
                // A clean-done card shows fixed text and the time zone.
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
                // Unknown card types set CardInfo to null, not to an empty collection.
                default:
                    {
                        this.CardInfo = null;
                        break;
                    }
            }
        }

        /// <summary>
        /// Answers a card-read request with a single pipe-delimited line sent through
        /// LocalServerManager.SendData. The line starts with "KA", echoes workstationId (WS) and
        /// keyCode (KC), then has ASOK or ASFAIL, a CT type code and fields for that card type.
        /// Nothing is returned to the caller.
        /// </summary>
        internal async void LocalCardRead(string workstationId, string keyCode)
        {
            // Awaited first, so the Properties query below runs only after InitializeLastBuilding
            // completes.
            await this.BindingData.InitializeLastBuilding();
            // Keeps only properties whose Hotel.Option2.Value is true. Each one yields its
            // building collection, which is kept if IsValid accepts the card for any building in
            // it. The query is deferred, so every Any or FirstOrDefault below runs it again.
            var selectedModels = this.BindingData.Properties
                .Where(o => o.Hotel?.Option2?.Value == true)
                .Select(o => o.Buildings)
                .Where(o => o.Any(b => b.IsValid(_card)));

            // A null _card, or one that is not a BaseCard, gets the ASFAIL|CTNOTFOUND reply.
            if (_card != null && _card is BaseCard card)
            {
                // Dispatches on the runtime class name. A subclass of a listed card class
                // therefore falls to default and sends no reply.
                switch (_card.GetType().Name)
                {
                    case nameof(GuestRoom):
                        {
                            var guestCard = card as GuestRoom;
                            // A guest card with FloorId 0, or one with no matching building
                            // collection, gets ASFAIL|CTMISMATCH with only its time zone.
                            if (guestCard?.FloorId != 0 &&  selectedModels?.Any() == true)
                            {
                                // Uses only the first matching property's buildings. Their floors
                                // are flattened, and the first floor whose Index equals FloorId is
                                // taken.
                                var floorModels = selectedModels?.FirstOrDefault()?.SelectMany(o => o.Floors);
                                var floormodel = floorModels?.Where(o => o.Index == guestCard.FloorId).FirstOrDefault();
                                var roomName = floormodel?.Rooms?.FirstOrDefault(o => o.FloorIndex == guestCard.FloorId && o.CardIndex == guestCard.RoomId)?.Name;

                                var model = await DbManager.Instance.GetBooking(guestCard.HotelId.ToString(), guestCard.BookId);

                                // The key id is the card count plus one; with no booking, maxCount
                                // is 0, so the key id is 1.
                                var maxCount = model?.Cards.Count ?? 0;
                                var keyId = maxCount + 1;

                                var checkInDate = "";
                                if (model != null)
                                {
                                    // The date and the upper-cased en-US day are joined by a
                                    // single space, giving the form "yyyy-MM-dd MON".
                                    checkInDate = $"{model.DateTimeCheckIn.LocalDateTime:yyyy-MM-dd} {model.DateTimeCheckIn.LocalDateTime.ToString("ddd", System.Globalization.CultureInfo.CreateSpecificCulture("en-us")).ToUpper()}";
                                }

                                // Field order after the header: FL floor name, RN room name, BI
                                // hotel id, BD book id, Ki key id, Cn check-in, TZ time zone, PC
                                // pin string. Null names give empty fields, and this reply has no
                                // trailing "|".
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
                    // Both initialize card classes send the same CTINIT reply, which carries only
                    // the time zone.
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
                                // Picks the building from the first matching property's buildings
                                // by CardIndex equal to the card's BuildingId. BN carries its name
                                // and DP the common-door text.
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
                    // Same shape as the emergency reply, with the CTMOPEN type code.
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
                    // Same shape as the emergency reply, with the CTMSUPERV type code.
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
                                // The floor is picked by Index among floors that have Rooms. The
                                // room inside it is matched by FloorIndex and CardIndex and
                                // trimmed, and MN carries its name.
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

                            // The setup replies put TZ before CT and add one more field naming the
                            // setup kind.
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
                    // The clean-done card sends CTCLEAN with its time zone and no property lookup.
                    case nameof(StaffCleanDone):
                        {
                            var staffCleanDone = card as StaffCleanDone;
                            var jsonstr = $"KA|WS{workstationId}|KC{keyCode}|ASOK|CTCLEAN|TZ{staffCleanDone.TimeZone}|";
                            LocalServer.LocalServerManager.Instance.SendData(jsonstr);
                            break;
                        }
                    // Any other card class sends nothing, so the request gets no reply.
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
    }
}
