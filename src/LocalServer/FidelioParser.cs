/*
 * Parses one framed PMS link message and answers typed queries about it. Create wraps an outgoing
 * payload in STX and ETX. The constructor cuts out the text between the first STX and the last
 * ETX, splits it on '|', and keeps those fields for every later call. The first field is the
 * command; each other field is a two-character tag followed by its value, and the getters look
 * values up by tag through GetResultString. GetFidelioCommand and GetResponseCommand classify the
 * message from the command field and, for KR, from the CT and A5 to A7 fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;


namespace SydeLix.MultiFamily.LocalServer
{
    /// <summary>
    /// The PMS link's commands: KZ card read, KD card delete, KR card issue, KM mobile key,
    /// KP PIN code, RE reservation search, LA link alive, ER an unknown command.
    /// </summary>
    enum FidelioCommand { KZ, KD, KR, KM, KP, RE, LA, ER }

    class FidelioParser
    {
        private const string STX = "\x02";
        private const string ETX = "\x03";

        /// <summary>
        /// Only '|' separates fields, so a value that contains '|' is split across two fields.
        /// </summary>
        private readonly char[] DelimiterChars = { '|' };
        private string[] _splitCommand;

        internal static string Create(string message)
        {
            return STX + message + ETX;
        }

        public FidelioParser(string cmd)
        {
            // If STX is absent, IndexOf gives -1, so begin becomes 0 and the payload starts at the
            // first character.
            int begin = cmd.IndexOf(STX) + 1;
            int end = cmd.LastIndexOf(ETX);

            // With no ETX after the start, _splitCommand stays null and the parser is invalid. The
            // tag getters loop over _splitCommand, so they expect IsValid to be true.
            if (begin >= 0 && end > begin)
                _splitCommand = cmd.Substring(begin, end - begin).Split(DelimiterChars);

            if (_splitCommand == null)
                L.Error(L.T.LS, $"PMS Message : Invalid Message");
            else
                L.Info(L.T.LS, $"PMS Message : {string.Join(", ", _splitCommand)}");
        }

        private string GetCommand()
        {
            // This is null for an invalid message; otherwise it is the first field, since Split
            // always returns at least one element.
            return _splitCommand?.First();
        }
        public FidelioCommand GetFidelioCommand()
        {
            string cmd = GetCommand();
            switch (cmd)
            {
                case "KZ": return FidelioCommand.KZ;
                case "KD": return FidelioCommand.KD;
                // A KR with a CT field starting with '#' is a mobile key; otherwise control falls
                // through to the PIN code check after the switch.
                case "KR":
                    if (GetMobileKeyExchange() != null)
                        return FidelioCommand.KM;
                    break;
                case "RE": return FidelioCommand.RE;
                case "LA": return FidelioCommand.LA;
                default:
                    return FidelioCommand.ER;
            }
            // Only KR reaches this line. Example: KR|RN101|A51|A6x|A7y has A5 present and A6 and
            // A7 non-blank, so it yields KP; KR|RN101 yields KR.
            return IsPinCodeCommand() ? FidelioCommand.KP : FidelioCommand.KR;
        }
        public string GetResponseCommand()
        {
            string cmd = GetCommand();
            switch (cmd)
            {
                case "KR":
                case "KZ":
                case "KD":
                    return "KA";
                case "RE":
                    return "RA";
                case "LA":
                    return "LA";
                default:
                    // Any other command is echoed unchanged, and an invalid message gives null.
                    return cmd;
            }
        }

        private string GetResultString(string cmdStr)
        {
            string result = null;

            foreach (string s in _splitCommand)
            {
                // The prefix match is ordinal and case-sensitive, the first matching field wins,
                // and the command field is scanned too. Example: tag RN in KR|RN101|DT10 matches
                // the second field and returns 101.
                if (s.Length >= cmdStr.Length && s.Substring(0, cmdStr.Length).Equals(cmdStr))
                {
                    // A field that equals the tag alone yields an empty string, while a missing
                    // tag yields null.
                    result = s.Substring(cmdStr.Length, s.Length - cmdStr.Length);
                    break;
                }
            }

            return result;
        }
        public string GetDate()
        {
            return GetResultString("DA");
        }
        public string GetTime()
        {
            return GetResultString("TI");
        }
        public string GetKeyCount()
        {
            return GetResultString("K#");
        }
        public string GetKeyType()
        {
            return GetResultString("KT");
        }
        public string GetKeyCode()
        {
            var r = GetResultString("KC");
            // This strips ETX characters still inside the value, since only the last ETX bounds
            // the payload.
            r = r?.Replace(ETX, "");
            return r;
        }
        public string GetBookingId()
        {
            return GetResultString("G#");
        }
        public string GetRequestType()
        {
            // The value is upper-cased with the current culture, and null stays null.
            return GetResultString("RT")?.ToUpper();
        }
        public string GetRoomName()
        {
            return GetResultString("RN");
        }
        public string GetWorkStationID()
        {
            return GetResultString("WS");
        }
        public string GetGuestArrivalDate()
        {
            return GetResultString("GA");
        }
        public string GetGuestDepartureDate()
        {
            return GetResultString("GD");
        }
        public string GetGuestDepartureTime()
        {
            return GetResultString("DT");
        }
        public string GetGuestName()
        {
            return GetResultString("GN");
        }
        public string GetKeyOption()
        {
            return GetResultString("KO");
        }
        private string GetMobileKeyExchange()
        {
            string s = GetResultString("CT");
            // Returns the text after '#', or null when CT is missing or lacks the '#' prefix.
            // GetFidelioCommand uses this to pick KM.
            return s?.StartsWith("#") == true ? s.Substring(1) : null;
        }
        public string GetStaffCardType()
        {
            return GetResultString("A0");
        }
        public bool GetRequestQr()
        {
            // True only when A4 is present and equals N in any case; a missing A4 gives false.
            return GetResultString("A4")?.Equals("N", StringComparison.OrdinalIgnoreCase) ?? false;
        }
        public string GetCardKeyCount()
        {
            return GetResultString("A8");
        }
        public string GetPinCodeType()
        {
            return GetResultString("A5");
        }
        public string GetPinCodeDepartureDate()
        {
            return GetResultString("A7");
        }
        public string GetPinCodeArrivalDate()
        {
            return GetResultString("A6");
        }

        private bool IsPinCodeCommand()
        {
            // A5 only needs to exist, but A6 and A7 must be non-blank, so whitespace-only dates
            // count as absent.
            return GetPinCodeType() != null && !string.IsNullOrWhiteSpace(GetResultString("A7")) &&
                   !string.IsNullOrWhiteSpace(GetResultString("A6"));
        }
        public string GetPhoneNumber()
        {
            return GetResultString("ID");
        }
        public IEnumerable<int> GetCommonDoorIndexList()
        {
            // Example: a CD value of '1, 3,x' gives 1, 3 and -1, because each item is trimmed and
            // an unparsable one becomes -1. No CD field gives an empty sequence, and ToList parses
            // everything once at call time.
            var text = GetResultString("CD");
            return text == null
                ? Enumerable.Empty<int>()
                : text.Split(',').Select(s =>
                {
                    try { return int.Parse(s.Trim()); }
                    catch (FormatException) { return -1; }
                }).ToList();
        }

        internal static DateTime? GetTime(string input)
        {
            try
            {
                // TryParseExact reports a bad format by returning false, which leads to null; the
                // catch only logs exceptions that the call itself raises.
                if (DateTime.TryParseExact(input, "yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture, DateTimeStyles.None, out var dateTime))
                    return dateTime;
            }
            catch (Exception e)
            {
                L.Error(L.T.LS, $"LocalServer : {input}, {e}");
            }
            return null;
        }

        public bool IsValid()
        {
            // False when the constructor found no payload between STX and ETX.
            return _splitCommand != null;
        }

    }
}
