/*
 * Reads one card through the card module and turns it into the display lines held in CardInfo, for
 * the card-read dialog. The card's hotel id is matched against the hotel list from
 * BindingDataService, and the card type then picks which lines are built. Guest cards also look up
 * building, room and floor names from that hotel's model, await a booking query on the server for
 * the card's time window, and await a text for the card's common-door bits. A failed read or an
 * unknown hotel shows the read-fail popup, and any exception is only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Models;
using static Enums;
using SydeLix.MultiFamily.Card;
using GalaSoft.MvvmLight.Ioc;
using SydeLix.MultiFamily.Service;
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.Commons.Converter;

namespace SydeLix.MultiFamily.ViewModels
{
    public partial class CardReadViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// The method is async void, so the caller does not wait for it. The two awaits in the
        /// guest branch let the UI go on while CardInfo is still filling. Errors after an await are
        /// still caught by the try below, because they happen inside it.
        /// </summary>
        public async void Excute_ReadCommand()
        {

            // Every failure in the read, the lookups, the server call or the casts ends in the
            // catch. It only writes a log entry, shows no popup, and leaves CardInfo holding the
            // lines added so far.
            try
            {
                // 카드를 스캔하여 정보를 읽는다
                if (CardModuleManager.Instance.Read(out _card))
                {
                    // Only this branch builds new display data. Everything below depends on _card
                    // holding the card just read.
                    if (_card != null)
                    {
                        // 카드 정보
                        CardInfo = new ObservableCollection<string>();
                        // _booking is cleared on every read. It is set again only when a guest
                        // card's room resolves and the server returns bookings, so a booking from
                        // an earlier card never carries over.
                        _booking = null;

                        // 호텔 정보
                        PropertyModel hotel = SimpleIoc.Default.GetInstance<BindingDataService>().Properties.FirstOrDefault(o => o.HotelId.StartsWith(_card.HotelIdString));
                        if (hotel == null)
                        {
                            // CardInfo is set to null, not left empty, when the hotel is unknown.
                            // The dialog then shows nothing from this card, only the fail popup.
                            CardInfo = null;
                            PopupManager.Instance.ShowMessage(Resources.CardReadFailMessage, Resources.CardReadFailTitle, PopupType.INFO, PopupBoxButton.CLOSE);
                            return;
                        }

                        string name = hotel != null ? hotel.Name : "";
                        // Each case appends lines in the order they are displayed. Cases differ in
                        // which fields they show: only guest, staff floor and staff building cards
                        // resolve names below the hotel level.
                        switch (_card.GetCardType())
                        {
                            // 게스트 카드
                            case CardType.IG_READ_GUEST:
                                CardInfo.Add($"{Resources.CardType} : {Resources.CardTypeGuest}");
                                if (hotel == null)
                                    name = $"{Resources.HotelID} : {_card.HotelId}";
                                else
                                    name = $"{Resources.HotelName} : {hotel.Name}";

                                // Guest card lines follow this order: type, hotel, building, room,
                                // card count, ids, common doors, start and end time.
                                CardInfo.Add(name);
                                // 건물 정보
                                BuildingModel building = hotel.Buildings.FirstOrDefault(o => o.CardIndex == _card.BuildingId);
                                // If no building has that CardIndex, the raw index is shown
                                // instead. For example, BuildingId 3 with no match gives the text
                                // "3".
                                CardInfo.Add($"{Resources.Building} : {building?.Name ?? $"{_card.BuildingId}"}");

                                // 층 정보
                                RoomModel room = null;
                                // Room slots with FloorId 0 are skipped. The building != null term
                                // is the same for every slot, so with no building the loop visits
                                // nothing and room stays null.
                                foreach (GuestRoom gr in ((CardGuest)_card).getRoom().Where(o => o.FloorId != 0 && building != null))
                                {
                                    // Slots are visited only when the building index is
                                    // configured, so building is non-null here.
                                    foreach (FloorModel floor in building.Floors)
                                    {
                                        // A room matches when its FloorIndex equals the slot's
                                        // floor and its CardIndex equals the slot's room. Every
                                        // floor of the building is searched, not just the floor
                                        // with that index.
                                        room = floor.Rooms.FirstOrDefault(o => o.FloorIndex == gr.FloorId && o.CardIndex == gr.RoomId);
                                        if (room != null)
                                        {
                                            CardInfo.Add($"{Resources.Room} : {room?.Name ?? ""}  ( {Resources.Sequence}: {gr.SequenceNumber} )");
                                            // This break leaves the floor loop. The check after
                                            // the loop leaves the slot loop, so only the first
                                            // room that matches is ever shown, even if the card
                                            // holds more room slots.
                                            break;
                                        }
                                    }
                                    if (room != null) break;
                                }

                                // The booking query needs both building.Id and room.Id. It runs
                                // only when a room was resolved; a building without a matching
                                // room skips it.
                                if (room != null)
                                {
                                    // The query window is the card's own start and end time as
                                    // DateTime values. Item2 is cast with as, so any result that
                                    // is not a List<BookingModel> becomes null.
                                    var request = await ServerManager.GetInstance().RequestGetBooking(hotel.HotelId, _card.getStartTime().DateTime, _card.getEndTime().DateTime, building.Id, room.Id);
                                    var list = request.Item2 as List<BookingModel>;
                                    // The first booking in the list, or null when the list is null
                                    // or empty, becomes _booking for the rest of the view model.
                                    _booking = list?.FirstOrDefault();

                                    if (list != null && list.Count > 0)
                                    {
                                        // Cards are summed over all returned bookings. For
                                        // example, two bookings with 1 and 2 cards give 3, and the
                                        // line is added. A single card in total adds no line.
                                        int count = list.Sum(a => a.Cards.Count);
                                        if (count > 1)
                                        {
                                            // string.Format puts the count into the IssueCardCount
                                            // resource text, prefixed with
                                            // SpaceVisibilityConverter.SPACE.
                                            CardInfo.Add(string.Format($"{SpaceVisibilityConverter.SPACE}{Resources.IssueCardCount}", count));
                                        }
                                    }
                                }

                                // X8 prints the id as eight upper-case hex digits next to its
                                // decimal value. For example, 255 becomes "000000FF (255)".
                                CardInfo.Add($"{Resources.CardId} : {_card.CardId:X8} ({_card.CardId})");
                                CardInfo.Add($"{Resources.CardNumber} : {_card.CardNumber:X8} ({_card.CardNumber})");

                                // This line is added only inside the block below. With no
                                // building, the guest card shows no common-door line at all.
                                string defaultString = Resources.CommonProperty;
                                // This resolves the card's shared-door bits to a text for this
                                // property and building and waits for it. It runs whether or not a
                                // room was found, and only when the building index is configured.
                                if (building != null)
                                {
                                    var t1 = await GetCommonString(hotel.HotelId, building.Id, ((CardGuest)_card).getCommonDoorBits());
                                    // The awaited text is appended after the CommonProperty label
                                    // and a colon.
                                    defaultString = $"{defaultString} : {t1}" ; 
                                    CardInfo.Add(defaultString);
                                }

                                // Start and end time are printed with the default ToString of
                                // whatever getStartTime and getEndTime return.
                                CardInfo.Add($"{Resources.StartTime} : {_card.getStartTime()}");
                                CardInfo.Add($"{Resources.EndTime} : {_card.getEndTime()}");
                                break;

                            //직원 마스터 청소 카드
                            case CardType.IG_READ_MASTER_SUPERVISOR:
                                CardInfo.Add($"{Resources.CardType} : {Resources.CardTypeStaff}");
                                if (hotel == null)
                                    name = $"{Resources.HotelID} : {_card.HotelId}";
                                else
                                    name = $"{Resources.HotelName} : {hotel.Name}";
                                CardInfo.Add(name);
                                CardInfo.Add($"{Resources.CardId} : {_card.CardId:X8} ({_card.CardId})");
                                CardInfo.Add($"{Resources.CardNumber} : {_card.CardNumber:X8} ({_card.CardNumber})");
                                CardInfo.Add($"{Resources.CardSeq} : {_card.SequenceNumber}");
                                CardInfo.Add($"{Resources.StartTime} : {_card.getStartTime()}");
                                CardInfo.Add($"{Resources.EndTime} : {_card.getEndTime()}");

                                break;

                            //마스터 오픈 카드
                            case CardType.IG_READ_MASTER_OPEN:
                                CardInfo.Add($"{Resources.CardType} : {Resources.CardTypeOpen}");

                                if (hotel == null)
                                    name = $"{Resources.HotelID} : {_card.HotelId}";
                                else
                                    name = $"{Resources.HotelName} : {hotel.Name}";
                                CardInfo.Add(name);
                                CardInfo.Add($"{Resources.CardId} : {_card.CardId:X8} ({_card.CardId})");
                                CardInfo.Add($"{Resources.CardNumber} : {_card.CardNumber:X8} ({_card.CardNumber})");
                                CardInfo.Add($"{Resources.CardSeq} : {_card.SequenceNumber}");
                                CardInfo.Add($"{Resources.StartTime} : {_card.getStartTime()}");
                                CardInfo.Add($"{Resources.EndTime} : {_card.getEndTime()}");
                                break;

                            //직원 빌딩 카드
                            case CardType.IG_READ_STAFF_BUILDING:
                                CardInfo.Add($"{Resources.CardType} : {Resources.CardTypeBuilding}");
                                if (hotel == null)
                                    name = $"{Resources.HotelID} : {_card.HotelId}";
                                else
                                    name = $"{Resources.HotelName} : {hotel.Name}";

                                CardInfo.Add(name);
                                // The card's building indices are joined to the hotel's buildings
                                // on CardIndex. Names come out in the card's index order, and
                                // indices with no building are dropped. For example, indices [1,
                                // 3] with buildings CardIndex 1 "A" and 2 "B" give "A". If
                                // GetBuildingIndex does not return a List<int>, the as cast gives
                                // null, Join throws, and the catch logs it.
                                var enumerable = ((_card.GetBuildingIndex() as List<int>).Join(hotel.Buildings, b => b, h => h.CardIndex, (b, h) => h.Name)) ?? Enumerable.Empty<string>();
                                CardInfo.Add($"{Resources.Building} : " + string.Join(", ", enumerable));
                                CardInfo.Add($"{Resources.CardId} : {_card.CardId:X8} ({_card.CardId})");
                                CardInfo.Add($"{Resources.CardNumber} : {_card.CardNumber:X8} ({_card.CardNumber})");
                                CardInfo.Add($"{Resources.CardSeq} : {_card.SequenceNumber}");
                                CardInfo.Add($"{Resources.StartTime} : {_card.getStartTime()}");
                                CardInfo.Add($"{Resources.EndTime} : {_card.getEndTime()}");
                                break;

                            //직원 플로어 카드
                            case CardType.IG_READ_STAFF_FLOOR:
                                CardInfo.Add($"{Resources.CardType} : {Resources.CardTypeFloor}");
                                if (hotel == null)
                                    name = $"{Resources.HotelID} : {_card.HotelId}";
                                else
                                    name = $"{Resources.HotelName} : {hotel.Name}";

                                CardInfo.Add(name);
                                // This reuses the building variable declared in the guest case. A
                                // switch shares one scope across its cases, so it is assigned here
                                // before use.
                                building = hotel.Buildings.FirstOrDefault(o => o.CardIndex == _card.BuildingId);
                                CardInfo.Add($"{Resources.Building} : {building?.Name ?? $"{_card.BuildingId}"}");

                                // Floor slots with FloorId 0 are unused and skipped. Floors are
                                // matched on the floor Index. A null building joins against no
                                // floors, so the floor line is left empty.
                                var floors = from f in (_card.getFloors() as StaffFloor[]).Where(c => c.FloorId != 0)
                                             join b in building?.Floors ?? Enumerable.Empty<FloorModel>() on f.FloorId equals b.Index
                                             select b.Name;
                                // Floor names appear in the card's slot order. Two spaces follow
                                // the colon, unlike the other lines.
                                CardInfo.Add($"{Resources.Floor} :  " + string.Join(", ", floors));
                                CardInfo.Add($"{Resources.CardId} : {_card.CardId:X8} ({_card.CardId})");
                                CardInfo.Add($"{Resources.CardNumber} : {_card.CardNumber:X8} ({_card.CardNumber})");
                                CardInfo.Add($"{Resources.CardSeq} : {_card.SequenceNumber}");
                                CardInfo.Add($"{Resources.StartTime} : {_card.getStartTime()}");
                                CardInfo.Add($"{Resources.EndTime} : {_card.getEndTime()}");
                                break;

                            //BLE 등록 카드
                            case CardType.IG_READ_SETUP_BLE:
                                CardInfo.Add($"{Resources.CardType} : {Resources.CardTypeBleSetup}");
                                if (hotel == null)
                                    name = $"{Resources.HotelID} : {_card.HotelId}";
                                else
                                    name = $"{Resources.HotelName} : {hotel.Name}";

                                CardInfo.Add(name);
                                CardInfo.Add($"{Resources.CardId} : {_card.CardId:X8} ({_card.CardId})");
                                CardInfo.Add($"{Resources.CardNumber} : {_card.CardNumber:X8} ({_card.CardNumber})");
                                CardInfo.Add($"{Resources.CardSeq} : {_card.SequenceNumber}");
                                // BLE setup, clean-done, initialize and turn-piece cards show only
                                // type, hotel and the three id fields, with no time window.
                                break;

                            // 청소-완료
                            case CardType.IG_READ_STAFF_CLEANDONE:
                                CardInfo.Add($"{Resources.CardType} : {Resources.CardTypeCleanDone}");
                                if (hotel == null)
                                    name = $"{Resources.HotelID} : {_card.HotelId}";
                                else
                                    name = $"{Resources.HotelName} : {hotel.Name}";

                                CardInfo.Add(name);
                                CardInfo.Add($"{Resources.CardId} : {_card.CardId:X8} ({_card.CardId})");
                                CardInfo.Add($"{Resources.CardNumber} : {_card.CardNumber:X8} ({_card.CardNumber})");
                                CardInfo.Add($"{Resources.CardSeq} : {_card.SequenceNumber}");
                                break;

                            // 초기화 카드
                            case CardType.IG_READ_INITIALIZE_CARD:
                                CardInfo.Add($"{Resources.CardType} : {Resources.CardTypeInitialize}");
                                if (hotel == null)
                                    name = $"{Resources.HotelID} : {_card.HotelId}";
                                else
                                    name = $"{Resources.HotelName} : {hotel.Name}";

                                CardInfo.Add(name);
                                CardInfo.Add($"{Resources.CardId} : {_card.CardId:X8} ({_card.CardId})");
                                CardInfo.Add($"{Resources.CardNumber} : {_card.CardNumber:X8} ({_card.CardNumber})");
                                CardInfo.Add($"{Resources.CardSeq} : {_card.SequenceNumber}");
                                break;

                            // 턴키 등록
                            case CardType.IG_READ_SETUP_TURNPIECE:
                                CardInfo.Add($"{Resources.CardType} : {Resources.CardTypeTurnPiece}");
                                if (hotel == null)
                                    name = $"{Resources.HotelID} : {_card.HotelId}";
                                else
                                    name = $"{Resources.HotelName} : {hotel.Name}";

                                CardInfo.Add(name);
                                CardInfo.Add($"{Resources.CardId} : {_card.CardId:X8} ({_card.CardId})");
                                // These two lines put no space before the colon, unlike the same
                                // lines in the other cases.
                                CardInfo.Add($"{Resources.CardNumber}: {_card.CardNumber:X8} ({_card.CardNumber})");
                                CardInfo.Add($"{Resources.CardSeq}: {_card.SequenceNumber}");
                                break;

                            // 도어락별 카드
                            case CardType.IG_READ_SETUP_PARTICULAR:
                                // The same card type is shown as a pin-code lock clear or a
                                // pin-code delete, picked by IsPinCodeLockField on the setup card.
                                CardInfo.Add(((CardSetupParticular)_card).IsPinCodeLockField()
                                        ? $"{Resources.CardType} : {Resources.CardTypePinCodeLockClear}"
                                        : $"{Resources.CardType} : {Resources.CardTypeDeletePinCode}");

                                if (hotel == null)
                                    name = $"{Resources.HotelID} : {_card.HotelId}";
                                else
                                    name = $"{Resources.HotelName} : {hotel.Name}";

                                CardInfo.Add(name);
                                CardInfo.Add($"{Resources.CardId} : {_card.CardId:X8} ({_card.CardId})");
                                CardInfo.Add($"{Resources.CardNumber}: {_card.CardNumber:X8} ({_card.CardNumber})");
                                CardInfo.Add($"{Resources.StartTime} : {_card.getStartTime()}");
                                CardInfo.Add($"{Resources.EndTime} : {_card.getEndTime()}");

                                break;
                            // 출입 제한 카드
                            case CardType.IG_READ_TENANT_PROHIBIT:
                                // The as cast gives null if _card is not a CardTenantProhibit, and
                                // the first member access then throws into the catch.
                                CardTenantProhibit card = _card as CardTenantProhibit;
                                CardInfo.Add($"{Resources.CardType} : TENANT_PROHIBIT");
                                // Unlike the other cases, the hotel name is read straight from
                                // hotel with no fallback to the raw id. The type and ACTION labels
                                // are literal text, not resources.
                                CardInfo.Add($"{Resources.HotelName} : {hotel.Name}");
                                CardInfo.Add($"{Resources.CardId} : {card.CardId:X8} ({card.CardId})");
                                CardInfo.Add($"{Resources.CardNumber} : {card.CardNumber:X8} ({card.CardNumber})");
                                CardInfo.Add($"{Resources.StartTime} : {card.getStartTime()}");
                                CardInfo.Add($"{Resources.EndTime} : {card.getEndTime()}");
                                CardInfo.Add($"ACTION : {card.GetAction()}");
                                // Zero entries in the prohibited list are removed before joining.
                                // For example, [12, 0, 7] becomes "12, 7".
                                string temp = string.Join(", ", card.GetProhibitCards().Where(no => no != 0));
                                // The joined text is passed to GetTextWithNewLines with 35 and 250
                                // before display.
                                CardInfo.Add($"PROHIBIT CARD:  {GetTextWithNewLines(temp, 35, 250)}");
                                break;
                            // An unknown card type adds nothing and shows no popup, so the dialog
                            // shows an empty CardInfo.
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // Read succeeded but gave no card object. The popup is shown and CardInfo
                        // is cleared, so the earlier card's lines disappear.
                        PopupManager.Instance.ShowMessage(Resources.CardReadFailMessage, Resources.CardReadFailTitle, PopupType.INFO, PopupBoxButton.CLOSE);
                        CardInfo = null;
                    }
                }
                else
                {
                    // Read failed outright. Only the popup is shown; CardInfo and _booking keep
                    // what the previous read left.
                    PopupManager.Instance.ShowMessage(Resources.CardReadFailMessage, Resources.CardReadFailTitle, PopupType.INFO, PopupBoxButton.CLOSE);
                }
            }
            catch (Exception ex)
            {
                // The full exception text goes to the log under L.T.APP. The user sees no message
                // for this path.
                L.Error(L.T.APP, ex.ToString());
            }
        }
    }
}
