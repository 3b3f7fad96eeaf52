/*
 * Reads a card at the encoder and answers the requesting workstation through LocalServerManager
 * with one pipe-delimited message. The read stores the card in the shared _card field. For a guest
 * card, its hotel, building and room indexes are matched against the properties from
 * BindingDataService, and ServerManager is then asked for a booking covering the card's validity
 * window. Each outcome that finishes normally, including each lookup failure, sends a message that
 * echoes the workstation id and key code and ends with a status code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using SydeLix.MultiFamily.Card;
using GalaSoft.MvvmLight.Ioc;
using static SydeLix.MultiFamily.LocalServer.LocalServerManager;
using SydeLix.MultiFamily.Service;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.LocalServer;
using PhoneNumbers;
using SydeLix.MultiFamily.Properties;
using Serilog;
using GalaSoft.MvvmLight.Command;

namespace SydeLix.MultiFamily.ViewModels
{
    public partial class CardReadViewModel : BaseDialogViewModel
    {
        internal async void CardProces(string workstationId, string keyCode)
        {
            // The message prefix depends only on the OraclePms setting and is reused in every
            // reply below.
            string type = Properties.Settings.Default.OraclePms ? "KZ" : "KA";

            if (CardModuleManager.Instance.Read(out _card, true))
            {
                // Null or non-guest cards get the same CTNOCARD reply as a failed read.
                if (_card != null && _card.GetCardType() == CardType.IG_READ_GUEST)
                {
                    // The match is a prefix match: the first property whose HotelId starts with
                    // the card's hotel string wins.
                    PropertyModel hotel = SimpleIoc.Default.GetInstance<BindingDataService>().Properties.FirstOrDefault(o => o.HotelId.StartsWith(_card.HotelIdString));

                    if (hotel != null)
                    {
                        int sequence = 0;
                        BuildingModel building = hotel.Buildings.FirstOrDefault(o => o.CardIndex == _card.BuildingId);

                        if (building != null)
                        {
                            RoomModel room = null;
                            // Card rooms with FloorId 0 are skipped. The break leaves only the
                            // floor loop, so later card rooms keep overwriting room and sequence.
                            // With two matching card rooms, the second one's room and sequence
                            // number are sent.
                            foreach (GuestRoom r in ((CardGuest)_card).getRoom().Where(o => o.FloorId != 0))
                            {
                                foreach (FloorModel f in building.Floors)
                                {
                                    RoomModel roomModel = f.Rooms.FirstOrDefault(o => o.FloorIndex == r.FloorId && o.CardIndex == r.RoomId);
                                    if (roomModel != null)
                                    {
                                        room = roomModel;
                                        sequence = r.SequenceNumber;
                                        break;
                                    }
                                }
                            }

                            var start = _card.getStartTime();
                            var end = _card.getEndTime();

                            if (room != null)
                            {
                                // The booking query is bounded by the card's start and end times,
                                // not by any booking's own dates.
                                var result = await ServerManager.GetInstance().RequestGetBooking(hotel.HotelId, start.DateTime, end.DateTime, building.Id, room.Id);

                                if (result.Item1)
                                {
                                    // If the payload is not a List<BookingModel>, it is handled
                                    // the same as an empty result and falls through to CTNOBOOK.
                                    List<BookingModel> bookingList = result.Item2 as List<BookingModel>;

                                    if (bookingList != null && bookingList.Count > 0)
                                    {
                                        var booking = bookingList.FirstOrDefault();
                                        // Only the first booking is reported. IN is the card id as
                                        // eight uppercase hex digits, so 255 becomes 000000FF.
                                        LocalServerManager.Instance.SendData(string.Format("{0}|WS{1}|KC{2}|G#{3}|IN{4:X8}|RN{5}|A8{6}|GN{7}", type, workstationId, keyCode, booking.Id,
                                            (object)_card.CardId, room.RoomInterfaceId, sequence, booking.user.Name) +
                                            string.Format("|ID{0}|GA{1:yyyy-MM-dd HH:mm:ss}|GD{2:yyyy-MM-dd HH:mm:ss}|ASOK|CTOK|", booking.user.Phone, booking.CheckIn, booking.CheckOut));
                                        return;
                                    }
                                }

                                // Reached when the request failed or returned no bookings. The
                                // reply still carries ASOK, but the guest fields are blank and the
                                // card's own start and end times replace the booking dates.
                                LocalServerManager.Instance.SendData(string.Format("{0}|WS{1}|KC{2}|G#{3}|IN{4:X8}|RN{5}|A8{6}|GN{7}", type, workstationId, keyCode, "",
                                    (object)_card.CardId, room.RoomInterfaceId, sequence, "") +
                                    string.Format("|ID{0}|GA{1:yyyy-MM-dd HH:mm:ss}|GD{2:yyyy-MM-dd HH:mm:ss}|ASOK|CTNOBOOK|", "", (object)start.DateTime, (object)end.DateTime));
                            }
                            else
                            {
                                // No guest room on the card matched a room in this building, so
                                // the reply carries only the card id.
                                LocalServerManager.Instance.SendData(string.Format("{0}|WS{1}|KC{2}|IN{3:X8}|ASDN|CTNOROOM|", type, workstationId, keyCode, (object)_card.CardId));
                            }
                        }
                        else
                        {
                            LocalServerManager.Instance.SendData(string.Format("{0}|WS{1}|KC{2}|IN{3:X8}|ASDN|CTNOBUILDING|", type, workstationId, keyCode, (object)_card.CardId));
                        }
                    }
                    else
                    {
                        LocalServerManager.Instance.SendData(string.Format("{0}|WS{1}|KC{2}|IN{3:X8}|ASDN|CTNOHOTEL|", type, workstationId, keyCode, (object)_card.CardId));
                    }
                }
                else
                {
                    LocalServerManager.Instance.SendData(type + "|WS" + workstationId + "|KC" + keyCode + "|ASFAIL|CTNOCARD|");
                }
            }
            else
            {
                // The read itself failed, so no card id is available to include.
                LocalServerManager.Instance.SendData(type + "|WS" + workstationId + "|KC" + keyCode + "|ASFAIL|CTNOCARD|");
            }
        }
    }
}
