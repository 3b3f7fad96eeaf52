/*
 * Turns one card issue record into display strings for a log list. The constructor fixes every
 * value at creation, converting the timestamps to local time and formatting them. Type and
 * CardInfo then pick localized resource text according to the stored card type.
 */
using SydeLix.MultiFamily.Properties;
using System;

namespace SydeLix.MultiFamily.Models
{
    public class LogModel
    {
        public const string GUEST = "guest";
        public const string BLE_SETUP = "ble";

        public const string STAFF_GROUP_B = "groupb";
        public const string STAFF_FLOOR = "floor";
        public const string STAFF_INT = "init";

        private readonly string _type;
        private readonly int _cardIndex;

        private readonly string FromDate, ToDate;
        private readonly string Guest, Room;
        public string Id { get; private set; }
        public string CardId { get; private set; }
        public string CreateDate { get; private set; }

        public LogModel(string id, string cardId, string type, int cardIndex, DateTime createDate, DateTime? fromDate, DateTime? toDate, string guest = "", string room = "")
        {
            Id = id;
            CardId = cardId;
            // A null or blank type is stored as guest, so Type and CardInfo treat it as a guest
            // card.
            _type = string.IsNullOrWhiteSpace(type) ? GUEST : type;
            _cardIndex = cardIndex;
            var createDateLocal = createDate.ToLocalTime();
            CreateDate = string.Format(Properties.Resources.CardIssueDate, createDateLocal.ToShortDateStringInvariant(), createDateLocal.ToShortTimeStringInvariant());
            // A missing date stays null, and the info text is then formatted with that null.
            FromDate = fromDate?.ToLocalTime().ToShortDateStringInvariant();
            ToDate = toDate?.ToLocalTime().ToShortDateStringInvariant();
            Guest = guest;
            Room = room;
        }

        public string Type
        {
            get
            {
                switch (_type)
                {
                    case STAFF_FLOOR:
                    case STAFF_GROUP_B:
                        return Properties.Resources.CardTypeStaff;
                    case BLE_SETUP:
                        return Properties.Resources.CardTypeBleSetup;
                    case STAFF_INT:
                        return Properties.Resources.CardTypeInitialize;
                    // Guest and any unrecognized type share the guest label.
                    case GUEST:
                    default:
                        return Properties.Resources.CardTypeGuest;
                }
            }
        }

        public string CardInfo
        {
            get
            {
                switch (_type)
                {
                    // Guest text takes the name, room and the two local dates, while staff text
                    // takes the card index and the dates.
                    case GUEST:
                        return string.Format(Properties.Resources.CardTypeGuestInfo, Guest, Room, FromDate, ToDate);
                    case STAFF_FLOOR:
                    case STAFF_GROUP_B:
                        return string.Format(Properties.Resources.CardTypeStaffInfo, _cardIndex, FromDate, ToDate);
                    // init and any other unmatched type also land here, so they get the BLE setup
                    // text with only the card index.
                    case BLE_SETUP:
                    default:
                        return string.Format(Properties.Resources.CardTypeBleSetupInfo, _cardIndex);
                }
            }
        }
    }
}
