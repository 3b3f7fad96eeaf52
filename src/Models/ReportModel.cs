/*
 * Maps report log entries from JSON, including their nested destination, context and diff objects,
 * and turns them into display text. Deserialization fills the raw properties. The [JsonIgnore]
 * getters then read those values on demand, look up localized strings in Properties.Resources and
 * build sentences by matching the Operation and KeyType codes. Several getters build on others:
 * StaffOperation embeds RoomNames, CreateTimeDisplay formats CreateTime, and role text comes from
 * GetRoleDisplay. Nothing is cached, so each read recomputes from the current raw values.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GalaSoft.MvvmLight;

namespace SydeLix.MultiFamily.Models
{
    /// <summary>
    /// Rooms that an entry points at, given as single names or as lists. RoomNames merges all four
    /// fields into one string and tolerates any of them being null or empty.
    /// </summary>
    public class JsonDestination
    {
        [JsonProperty(PropertyName = "room")]
        public string room
        {
            get; set;
        }

        [JsonProperty(PropertyName = "commonroom")]

        public string commonroom
        {
            get; set;
        }

        [JsonProperty(PropertyName = "commonrooms")]
        public List<string> commonrooms
        {
            get; set;
        }

        [JsonProperty(PropertyName = "rooms")]
        public List<string> rooms
        {
            get; set;
        }
    }

    /// <summary>
    /// Extra context for an entry. start_at and end_at stay strings and are parsed with
    /// DateTime.Parse only when a display getter needs them. The building and floor lists feed the
    /// building and floor card descriptions.
    /// </summary>
    public class JsonContext
    {
        [JsonProperty(PropertyName = "start_at")]
        public string start_at
        {
            get; set;
        }

        [JsonProperty(PropertyName = "end_at")]
        public string end_at
        {
            get; set;
        }

        [JsonProperty(PropertyName = "seq_num")]
        public string seq_num
        {
            get; set;
        }

        [JsonProperty(PropertyName = "buildings")]
        public List<SimpleInfoModel> Buildings
        {
            get; set;
        }

        [JsonProperty(PropertyName = "building")]
        public SimpleInfoModel Building
        {
            get; set;
        }

        [JsonProperty(PropertyName = "floors")]
        public List<SimpleInfoModel> Floors
        {
            get; set;
        }

    }

    /// <summary>
    /// One changed field of an update. The display getters read only the first Diff in JsonDiff and
    /// show its key, old value and new value.
    /// </summary>
    public class Diff
    {
        [JsonProperty(PropertyName = "key")]
        public string key
        {
            get; set;
        }

        [JsonProperty(PropertyName = "oldValue")]
        public string oldValue
        {
            get; set;
        }

        [JsonProperty(PropertyName = "newValue")]
        public string newValue
        {
            get; set;
        }
    }

    /// <summary>
    /// Every raw field is a string, including Created, so parsing and formatting happen in the
    /// getters rather than during deserialization. The JSON id is bound to HotelId.
    /// </summary>
    public class ReportModel : ObservableObject
    {
        [JsonProperty(PropertyName = "id")]
        public string HotelId
        {
            get; set;
        }

        /// <summary>
        /// Holds milliseconds since the Unix epoch as text, which CreateTime parses.
        /// </summary>
        [JsonProperty(PropertyName = "created_at")]
        public string Created
        {
            get; set;
        }

        [JsonProperty(PropertyName = "report_type")]
        public string ReportType
        {
            get; set;
        }

        [JsonProperty(PropertyName = "report_subtype")]
        public string ReportSubType
        {
            get; set;
        }

        /// <summary>
        /// Key type
        /// </summary>
        [JsonProperty(PropertyName = "key_type")]
        public string KeyType
        {
            get; set;
        }

        /// <summary>
        /// Key number
        /// </summary>
        [JsonProperty(PropertyName = "index_num")]
        public string Index
        {
            get; set;
        }

        /// <summary>
        /// Issuer name
        /// </summary>
        [JsonProperty(PropertyName = "actor_name")]
        public string ActorName
        {
            get; set;
        }

        /// <summary>
        /// Issuer phone number
        /// </summary>
        [JsonProperty(PropertyName = "actor_phone_number")]
        public string ActorPhoneNumber
        {
            get; set;
        }

        /// <summary>
        /// Issuer role
        /// </summary>
        [JsonProperty(PropertyName = "actor_role")]
        public string ActorRole
        {
            // Shown through StaffRole after role translation.
            get; set;
        }

        /// <summary>
        /// Grantee name
        /// </summary>
        [JsonProperty(PropertyName = "grantee_name")]
        public string GranteeName
        {
            // Appears in the grant, revoke, role-change and staff key texts built by
            // StaffOperation.
            get; set;
        }

        /// <summary>
        /// Grantee phone number
        /// </summary>
        [JsonProperty(PropertyName = "grantee_phone_number")]
        public string GranteePhoneNumber
        {
            get; set;
        }

        /// <summary>
        /// Grantee role
        /// </summary>
        [JsonProperty(PropertyName = "grantee_role")]
        public string GranteeRole
        {
            // Optional; the grant text adds it only when it is not blank.
            get; set;
        }

        /// <summary>
        /// Building name
        /// </summary>
        [JsonProperty(PropertyName = "building_name")]
        public string BuildingName
        {
            // Used as the building part of the mobile key, cleaning and open texts.
            get; set;
        }

        /// <summary>
        /// Stays null when the JSON has no json_destination; RoomNames then fails inside its try
        /// block and returns null.
        /// </summary>
        [JsonProperty(PropertyName = "json_destination")]
        public JsonDestination JsonDest
        {
            get; set;
        }

        /// <summary>
        /// Read by UserKeySeq, UserKeyPeriod and the timed staff key branches of StaffOperation.
        /// </summary>
        [JsonProperty(PropertyName = "json_context")]
        public JsonContext JsonContext
        {
            get; set;
        }

        /// <summary>
        /// Only element 0 is shown by PropertyOperation and StaffOperation; later diffs are not
        /// displayed.
        /// </summary>
        [JsonProperty(PropertyName = "json_diffs")]
        public List<Diff> JsonDiff
        {
            get; set;
        }

        [JsonProperty(PropertyName = "facility_name")]
        public string FacilityName
        {
            get; set;
        }

        /// <summary>
        /// Matched after lowercasing, so "Update Hotel" and "update hotel" select the same branch.
        /// </summary>
        [JsonProperty(PropertyName = "operation")]
        public string Operation
        {
            get; set;
        }

        /// <summary>
        /// Matched case-sensitively by substring in Application.
        /// </summary>
        [JsonProperty(PropertyName = "consumer")]
        public string Consumer
        {
            get; set;
        }

        #region Common display
        /// <summary>
        /// Room Name
        /// </summary>
        [JsonIgnore]
        public string RoomNames
        {
            get
            {
                // Any exception, such as JsonDest being null, makes the property return null
                // instead of propagating to the view.
                try
                {
                    StringBuilder sb = new StringBuilder();
                    // The single room is written first, followed by the rooms list.
                    if (!string.IsNullOrWhiteSpace(JsonDest.room))
                    {
                        sb.Append(JsonDest.room);
                    }
                    if (JsonDest.rooms != null)
                    {
                        foreach (var item in JsonDest.rooms)
                        {
                            // A comma goes before a list item only when something non-blank is
                            // already written. Room "101" with rooms ["102","103"] gives
                            // "101,102,103", and no room with rooms ["A","B"] gives "A,B" without
                            // a leading comma.
                            if (!string.IsNullOrWhiteSpace(sb.ToString()))
                            {
                                sb.Append(",");
                            }
                            else
                            {
                                sb.Append("");
                            }
                            sb.Append(item);
                        }
                    }
                    // Common room names follow the private room names in the same builder.
                    if (!string.IsNullOrWhiteSpace(JsonDest.commonroom))
                    {
                        sb.Append(JsonDest.commonroom);
                    }
                    if (JsonDest.commonrooms != null)
                    {
                        foreach (var item in JsonDest.commonrooms)
                        {
                            // Uses the same separator rule, checked against everything written so
                            // far, so common rooms continue a list that rooms already started.
                            if (!string.IsNullOrWhiteSpace(sb.ToString()))
                            {
                                sb.Append(",");
                            }
                            else
                            {
                                sb.Append("");
                            }
                            sb.Append(item);
                        }
                    }
                    return sb.ToString();
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Key sequence number
        /// </summary>
        [JsonIgnore]
        public string UserKeySeq
        {
            get
            {
                // Reads seq_num straight from JsonContext with no try block, so JsonContext must
                // be set before this is read.
                return JsonContext.seq_num;
            }
        }

        /// <summary>
        /// Issue time
        /// </summary>
        [JsonIgnore]
        public DateTime? CreateTime
        {
            get
            {
                // Null when Created is missing, not numeric or out of range; see
                // ConvertFromUnixTimestamp.
                return ConvertFromUnixTimestamp(Created);
            }
        }

        public string CreateTimeDisplay
        {
            get
            {
                // The "g" pattern gives the current culture's short date and short time. A null
                // CreateTime yields null rather than text.
                return CreateTime?.ToString("g");
            }
        }
        #endregion

        #region Key
        /// <summary>
        /// Key type to display
        /// </summary>
        [JsonIgnore]
        public string UserKeyType
        {
            get
            {
                // Comparisons are exact and case-sensitive, so only these three lowercase codes
                // map to a resource. "CardKey" or "cardkey_ble" both return null.
                if (KeyType == "cardkey")
                {
                    return Properties.Resources.CardKey;
                }
                else if (KeyType == "mobilekey")
                {
                    return Properties.Resources.MobileKey;
                }
                else if (KeyType == "pincode")
                {
                    return Properties.Resources.Pincode;
                }
                return null;
            }
        }

        /// <summary>
        /// Operations User
        /// </summary>
        [JsonIgnore]
        public string UserKeyOperation
        {
            get
            {
                // Substring tests on the lowercased text run in this order, so a value containing
                // both "issue" and "cancel" shows as Issued.
                if (Operation != null && Operation.ToLower().Contains("issue"))
                {
                    return Properties.Resources.Issued;
                }
                else if (Operation != null && Operation.ToLower().Contains("cancel"))
                {
                    return Properties.Resources.ButtonCancel;
                }
                return null;
            }
        }
        #endregion

        #region Hotel Admin
        /// <summary>
        /// Operation
        /// </summary>
        [JsonIgnore]
        public string PropertyOperation
        {
            get
            {
                // A null Operation, or one matching none of the branches below, yields null.
                if (Operation != null)
                {
                    // Hotel settings
                    if (Operation.ToLower().Equals("create hotel"))
                    {
                        return Properties.Resources.ReportCreateHotel;
                    }
                    else if (Operation.ToLower().Equals("update hotel"))
                    {
                        StringBuilder sb = new StringBuilder(Properties.Resources.ReportUpdateHotel);
                        // The detail is appended only when at least one diff exists; otherwise
                        // only the resource text is returned.
                        if (JsonDiff != null && JsonDiff.Count > 0)
                        {
                            // Known keys are replaced by their localized label, and any other key
                            // is shown raw.
                            var key = JsonDiff[0].key;
                            if (key == "name")
                            {
                                key = Properties.Resources.ReportName;
                            }
                            else if (key == "address")
                            {
                                key = Properties.Resources.ReportAddress;
                            }
                            else if (key == "timezone")
                            {
                                key = Properties.Resources.ReportTimezone;
                            }
                            else if (key == "country_code")
                            {
                                key = Properties.Resources.ReportCountry;
                            }
                            // The detail has the form " (key, old → new) " with a trailing space.
                            // For example, a timezone diff from A to B appends " (<timezone
                            // label>, A → B) ".
                            sb.Append(" (" + key + ",");
                            sb.Append(" " + JsonDiff[0].oldValue);
                            sb.Append(" →");
                            sb.Append(" " + JsonDiff[0].newValue + ") ");

                        }
                        return sb.ToString();
                    }
                    else if (Operation.ToLower().Equals("delete hotel"))
                    {
                        return Properties.Resources.ReportDeleteHotel;
                    }
                    // Building management
                    else if (Operation.ToLower().Equals("create building"))
                    {
                        return Properties.Resources.ReportCreateBuiliding;
                    }
                    else if (Operation.ToLower().Equals("update building"))
                    {
                        StringBuilder sb = new StringBuilder(Properties.Resources.ReportUpdateBuilding);
                        if (JsonDiff != null && JsonDiff.Count > 0)
                        {
                            // Buildings, rooms and common rooms translate only name and address,
                            // so keys such as timezone appear raw in these texts.
                            var key = JsonDiff[0].key;
                            if (key == "name")
                            {
                                key = Properties.Resources.ReportName;
                            }
                            else if (key == "address")
                            {
                                key = Properties.Resources.ReportAddress;
                            }
                            sb.Append(" (" + key + ",");
                            sb.Append(" " + JsonDiff[0].oldValue);
                            sb.Append(" →");
                            sb.Append(" " + JsonDiff[0].newValue + ") ");
                        }
                        return sb.ToString();
                    }
                    else if (Operation.ToLower().Contains("delete building"))
                    {
                        return Properties.Resources.ReportDeleteBuilding;
                    }
                    // Room management
                    else if (Operation.ToLower().Equals("create room"))
                    {
                        return Properties.Resources.ReportCreateRoom;
                    }
                    else if (Operation.ToLower().Equals("update room"))
                    {
                        StringBuilder sb = new StringBuilder(Properties.Resources.ReportUpdateRoom);
                        if (JsonDiff != null && JsonDiff.Count > 0)
                        {
                            var key = JsonDiff[0].key;
                            if (key == "name")
                            {
                                key = Properties.Resources.ReportName;
                            }
                            else if (key == "address")
                            {
                                key = Properties.Resources.ReportAddress;
                            }
                            sb.Append(" (" + key + ",");
                            sb.Append(" " + JsonDiff[0].oldValue);
                            sb.Append(" →");
                            sb.Append(" " + JsonDiff[0].newValue + ") ");
                        }
                        return sb.ToString();
                    }
                    else if (Operation.ToLower().Equals("delete room"))
                    {
                        return Properties.Resources.ReportDeleteRoom;
                    }
                    // Public Room management
                    else if (Operation.ToLower().Equals("create commonroom"))
                    {
                        return Properties.Resources.ReportCreateCommon;
                    }
                    else if (Operation.ToLower().Equals("update commonroom"))
                    {
                        StringBuilder sb = new StringBuilder(Properties.Resources.ReportUpdateCommon);
                        if (JsonDiff != null && JsonDiff.Count > 0)
                        {
                            var key = JsonDiff[0].key;
                            if (key == "name")
                            {
                                key = Properties.Resources.ReportName;
                            }
                            else if (key == "address")
                            {
                                key = Properties.Resources.ReportAddress;
                            }
                            sb.Append(" (" + key + ",");
                            sb.Append(" " + JsonDiff[0].oldValue);
                            sb.Append(" →");
                            sb.Append(" " + JsonDiff[0].newValue + ") ");
                        }
                        return sb.ToString();
                    }
                    else if (Operation.ToLower().Equals("delete commonroom"))
                    {
                        return Properties.Resources.ReportDeleteCommon;
                    }
                    // Management equipment
                    else if (Operation.ToLower().Equals("install doorlock"))
                    {
                        return Properties.Resources.ReportInstallDooklock;
                    }
                    else if (Operation.ToLower().Equals("uninstall doorlock"))
                    {
                        return Properties.Resources.ReportUninstallDoorlock;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Operation
        /// </summary>
        [JsonIgnore]
        public string StaffOperation
        {
            get
            {
                if (Operation != null)
                {
                    // Grant produces "<resource> ( X,<role> )" for grantee X with a role, or
                    // "<resource> ( X )" when the role is blank.
                    if (Operation.ToLower().Equals("grant staff"))
                    {
                        StringBuilder sb = new StringBuilder(Properties.Resources.ReportGrantStaff);
                        sb.Append(" (");
                        sb.Append(" " + GranteeName);
                        if (!string.IsNullOrWhiteSpace(GranteeRole))
                        {
                            // The role code is turned into display text by GetRoleDisplay.
                            string role = GetRoleDisplay(GranteeRole);
                            sb.Append("," + role);
                        }
                        sb.Append(" )");
                        return sb.ToString();
                    }
                    else if (Operation.ToLower().Equals("revoke staff"))
                    {
                        StringBuilder sb = new StringBuilder(Properties.Resources.ReportRevokeStaff);
                        // Revoke shows only the grantee name in brackets.
                        sb.Append(" (" + GranteeName + ")");
                        return sb.ToString();
                    }
                    else if (Operation.ToLower().Equals("update staff"))
                    {
                        StringBuilder sb = new StringBuilder(Properties.Resources.ReportUpdateStaff);
                        if (JsonDiff != null && JsonDiff.Count > 0)
                        {
                            // A role change replaces the whole prefix with ReportRoleStaff and
                            // shows the grantee name where other keys show a field label.
                            if (JsonDiff[0].key.Equals("role"))
                            {
                                sb = new StringBuilder(Properties.Resources.ReportRoleStaff);
                                string roleName = GranteeName;
                                sb.Append(" (" + roleName + ",");
                            }
                            else if (JsonDiff[0].key.Equals("name"))
                            {
                                sb.Append(" (" + Properties.Resources.ReportName + ",");
                            }
                            else if (JsonDiff[0].key.Equals("phone_number"))
                            {
                                sb.Append(" (" + Properties.Resources.ReportPhone + ",");
                            }
                            else
                            {
                                // A key without a label is shown raw.
                                sb.Append(" (" + JsonDiff[0].key + ",");
                            }
                            // Both values pass through GetRoleDisplay whatever the key. A role
                            // change therefore shows role display names, while other values are
                            // returned as written when they resolve to NONE.
                            sb.Append(" " + GetRoleDisplay(JsonDiff[0].oldValue));
                            sb.Append(" →");
                            sb.Append(" " + GetRoleDisplay(JsonDiff[0].newValue) + ") ");
                        }
                        return sb.ToString();
                    }
                    else if (Operation.ToLower().Contains("issue staffkey"))
                    {
                        // Each card type gets its type label and the grantee, and most types also
                        // show the validity window from JsonContext formatted with "g". A KeyType
                        // matching no branch leaves only the resource text. No errors are caught
                        // here, so KeyType must be set, and timed types need JsonContext with
                        // start_at and end_at that DateTime.Parse accepts.
                        StringBuilder sb = new StringBuilder(Properties.Resources.ReportIssueStaffkey);

                        if (KeyType.Equals("cardkey_ble"))
                        {
                            sb.Append(" (" + Properties.Resources.CardTypeBleSetup + ", "
                                     + GranteeName
                                     + ")");
                        }
                        else if (KeyType.Equals("cardkey_init"))
                        {
                            string start = JsonContext.start_at;
                            string end = JsonContext.end_at;
                            DateTime startTime = DateTime.Parse(start);
                            DateTime endTime = DateTime.Parse(end);
                            // Produces "<resource> (<initialize label>, X, <start> ~ <end>)", with
                            // both times in the culture's short format.
                            sb.Append($" ({Properties.Resources.CardTypeInitialize}, {GranteeName}, {startTime:g} ~ {endTime:g})");
                        }
                        else if (KeyType.Equals("cardkey_master"))
                        {
                            string start = JsonContext.start_at;
                            string end = JsonContext.end_at;
                            DateTime startTime = DateTime.Parse(start);
                            DateTime endTime = DateTime.Parse(end);
                            sb.Append($" ({Properties.Resources.CardTypeStaff}, {GranteeName}, {startTime:g} ~ {endTime:g})");
                        }
                        else if (KeyType.Equals("cardkey_opening"))
                        {
                            string start = JsonContext.start_at;
                            string end = JsonContext.end_at;
                            DateTime startTime = DateTime.Parse(start);
                            DateTime endTime = DateTime.Parse(end);
                            sb.Append($" ({Properties.Resources.CardTypeOpen}, {GranteeName}, {startTime:g} ~ {endTime:g})");
                        }
                        else if (KeyType.Equals("cardkey_building"))
                        {
                            string start = JsonContext.start_at;
                            string end = JsonContext.end_at;
                            DateTime startTime = DateTime.Parse(start);
                            DateTime endTime = DateTime.Parse(end);
                            // Building names are joined with "/", so buildings A and B give
                            // "[A/B]". A missing JsonContext or Buildings list gives "[]" here
                            // rather than an exception.
                            var buildingNames = string.Join("/", JsonContext?.Buildings?.Select(o => o.Name) ?? Enumerable.Empty<string>());
                            sb.Append($" ({Properties.Resources.CardTypeBuilding}, [{buildingNames}], {GranteeName}, {startTime:g} ~ {endTime:g})");
                        }
                        else if (KeyType.Equals("cardkey_floor"))
                        {
                            string start = JsonContext.start_at;
                            string end = JsonContext.end_at;
                            DateTime startTime = DateTime.Parse(start);
                            DateTime endTime = DateTime.Parse(end);
                            // Floors are joined the same way and follow the single Building name,
                            // for example "[B1][1F/2F]". A null Building leaves an empty "[]".
                            var floorNames = string.Join("/", JsonContext?.Floors?.Select(o => o.Name) ?? Enumerable.Empty<string>());
                            sb.Append($" ({Properties.Resources.CardTypeFloor}, [{JsonContext?.Building?.Name}][{floorNames}], {GranteeName}, {startTime:g} ~ {endTime:g})");
                        }
                        else if (KeyType.Equals("cardkey_cleandone"))
                        {
                            // Clean-done cards show only the label and the grantee, with no time
                            // range.
                            sb.Append(" (" + Properties.Resources.CardTypeCleanDone + ", " + GranteeName + ")");
                        }
                        else if (KeyType.Equals("cardkey_pincode_delete"))
                        {
                            string start = JsonContext.start_at;
                            string end = JsonContext.end_at;
                            DateTime startTime = DateTime.Parse(start);
                            DateTime endTime = DateTime.Parse(end);
                            sb.Append($" ({Properties.Resources.CardTypeDeletePinCode}, {GranteeName}, {startTime:g} ~ {endTime:g})");
                        }
                        else if (KeyType.Equals("mobilekey"))
                        {
                            // Mobile keys replace the prefix with ReportMobilekey and add the room
                            // names from RoomNames and the building name before the period.
                            sb = new StringBuilder(Properties.Resources.ReportMobilekey);
                            string start = JsonContext.start_at;
                            string end = JsonContext.end_at;
                            DateTime startTime = DateTime.Parse(start);
                            DateTime endTime = DateTime.Parse(end);
                            sb.Append($" ({GranteeName}, {RoomNames}, {BuildingName},  {startTime:g} ~ {endTime:g})");
                        }
                        return sb.ToString();
                    }
                    else if (Operation.ToLower().Equals("cancel staffkey"))
                    {
                        // Cancel shows only the card type label and the grantee, without times.
                        // cardkey_pincode_delete has no branch here, so it yields only the
                        // resource text.
                        StringBuilder sb = new StringBuilder(Properties.Resources.ReportStaffkeyCancel);
                        if (KeyType.Equals("cardkey_ble"))
                        {
                            sb.Append(" (" + Properties.Resources.CardTypeBleSetup + ", "
                                     + GranteeName
                                     + ")");
                        }
                        else if (KeyType.Equals("cardkey_init"))
                        {
                            sb.Append(" (" + Properties.Resources.CardTypeInitialize + ", "
                                     + GranteeName
                                     + ")");
                        }
                        else if (KeyType.Equals("cardkey_master"))
                        {
                            sb.Append(" (" + Properties.Resources.CardTypeStaff + ", "
                                     + GranteeName
                                     + ")");
                        }
                        else if (KeyType.Equals("cardkey_opening"))
                        {
                            sb.Append(" (" + Properties.Resources.CardTypeOpen + ", "
                                     + GranteeName
                                     + ")");
                        }
                        else if (KeyType.Equals("cardkey_building"))
                        {
                            sb.Append(" (" + Properties.Resources.CardTypeBuilding + ", "
                                     + GranteeName
                                     + ")");
                        }
                        else if (KeyType.Equals("cardkey_floor"))
                        {
                            sb.Append(" (" + Properties.Resources.CardTypeFloor + ", "
                                     + GranteeName
                                     + ")");
                        }
                        else if (KeyType.Equals("cardkey_cleandone"))
                        {
                            sb.Append(" (" + Properties.Resources.CardTypeCleanDone + ", "
                                     + GranteeName
                                     + ")");
                        }
                        else if (KeyType.Equals("mobilekey"))
                        {
                            // As when issuing, a mobile key swaps in its own resource text before
                            // adding the grantee.
                            sb = new StringBuilder(Properties.Resources.ReportMobilekeyCancel);
                            sb.Append(" (" + GranteeName + ")");
                        }
                        return sb.ToString();
                    }
                    else if (Operation.ToLower().Equals("start cleaning"))
                    {
                        // Cleaning entries join building and rooms with a hyphen, for example "
                        // (B-101,102)".
                        StringBuilder sb = new StringBuilder(Properties.Resources.ReportCleaning);
                        sb.Append(" (" + BuildingName + "-" + RoomNames + ")");
                        return sb.ToString();
                    }
                    else if (Operation.ToLower().Equals("end cleaning"))
                    {
                        StringBuilder sb = new StringBuilder(Properties.Resources.ReportCleaningComp);
                        sb.Append(" (" + BuildingName + "-" + RoomNames + ")");
                        return sb.ToString();
                    }
                    else if (Operation.ToLower().Equals("open staffmobilekey"))
                    {
                        // Adds the same building-room detail for the open staffmobilekey
                        // operation.
                        StringBuilder sb = new StringBuilder(Properties.Resources.ReportUseMobileKey);
                        sb.Append(" (" + BuildingName + "-" + RoomNames + ")");
                        return sb.ToString();
                    }

                }
                return null;
            }
        }

        /// <summary>
        /// Application that performed the operation
        /// </summary>
        [JsonIgnore]
        public string Application
        {
            get
            {
                if (Consumer == null)
                {
                    return null;
                }
                // Case-sensitive substring checks run in order and the first match wins, so a
                // consumer containing both "user" and "staff" shows "User App". These labels are
                // fixed text, not resources.
                if (Consumer.Contains("user"))
                {
                    return "User App";
                }
                else if (Consumer.Contains("IGRMS"))
                {
                    return "PC";
                }
                else if (Consumer.Contains("staff"))
                {
                    return "Staff App";
                }
                else if (Consumer.Contains("adminweb"))
                {
                    return "ADMIN";
                }
                return null;
            }
        }
        #endregion

        #region User
        /// <summary>
        /// Validity period
        /// </summary>
        [JsonIgnore]
        public string UserKeyPeriod
        {
            get
            {
                // A null JsonContext, or a start_at or end_at that DateTime.Parse rejects, makes
                // the catch return null rather than a partial range.
                try
                {
                    StringBuilder sb = new StringBuilder();
                    string start = JsonContext.start_at;
                    string end = JsonContext.end_at;
                    DateTime startTime = DateTime.Parse(start);
                    DateTime endTime = DateTime.Parse(end);
                    // Yields "<start> ~ <end>", each in the culture's "g" short date and time
                    // form.
                    sb.Append(startTime.ToString("g"));
                    sb.Append(" ~ ");
                    sb.Append(endTime.ToString("g"));
                    return sb.ToString();
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Display name of the issuer's role
        /// </summary>
        [JsonIgnore]
        public string StaffRole
        {
            get
            {
                // The issuer's role code becomes display text, or passes through unchanged when it
                // resolves to NONE.
                return GetRoleDisplay(ActorRole);
            }
        }
        #endregion

        #region tool
        /// <summary>
        /// Obtain the display name of a role
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string GetRoleDisplay(string value)
        {
            // An unknown code is expected to come back as RoleType.NONE, and in that case the raw
            // text is returned as it is.
            Enums.RoleType role = value == null ? Enums.RoleType.NONE : value.GetEnum<Enums.RoleType>(true);
            // A null value takes the NONE path and comes back as null.
            return role == Enums.RoleType.NONE ? value : role.ToDisplay();
        }

        /// <summary>
        /// Unix time conversion Datetime Types
        /// </summary>
        /// <param name="timestamp"></param>
        private DateTime? ConvertFromUnixTimestamp(string timestamp)
        {
            try
            {
                // The text is parsed as a double and then truncated to whole milliseconds by the
                // long cast, so "1500.9" is read as 1500 ms after the Unix epoch. Null or
                // non-numeric text returns null.
                if (double.TryParse(timestamp, out var ts))
                {
                    // FromUnixTimeMilliseconds throws for values outside the DateTimeOffset range,
                    // and the catch below turns that into null.
                    DateTimeOffset dateTimeOffset = DateTimeOffset.FromUnixTimeMilliseconds((long)ts);
                    // Converted to the machine's local time zone for display.
                    return dateTimeOffset.LocalDateTime;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion
    }
}
