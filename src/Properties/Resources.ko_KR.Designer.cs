namespace SydeLix.MultiFamily.Properties {
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources_ko_KR {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources_ko_KR() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SydeLix.MultiFamily.Properties.Resources.ko-KR", typeof(Resources_ko_KR).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AccountInfoChangedComplete {
            get {
                return ResourceManager.GetString("AccountInfoChangedComplete", resourceCulture);
            }
        }
        
        public static string AccountInfoChangedCompleteTitle {
            get {
                return ResourceManager.GetString("AccountInfoChangedCompleteTitle", resourceCulture);
            }
        }
        
        public static string AddCompleteStaff {
            get {
                return ResourceManager.GetString("AddCompleteStaff", resourceCulture);
            }
        }
        
        public static string AddCompleteStaffTitle {
            get {
                return ResourceManager.GetString("AddCompleteStaffTitle", resourceCulture);
            }
        }
        
        public static string AddReservation {
            get {
                return ResourceManager.GetString("AddReservation", resourceCulture);
            }
        }
        
        public static string Admin {
            get {
                return ResourceManager.GetString("Admin", resourceCulture);
            }
        }
        
        public static string Agree {
            get {
                return ResourceManager.GetString("Agree", resourceCulture);
            }
        }
        
        public static string AgreeAll {
            get {
                return ResourceManager.GetString("AgreeAll", resourceCulture);
            }
        }
        
        public static string AgreeAllTitle {
            get {
                return ResourceManager.GetString("AgreeAllTitle", resourceCulture);
            }
        }
        
        public static string AgreeTerms {
            get {
                return ResourceManager.GetString("AgreeTerms", resourceCulture);
            }
        }
        
        public static string AlarmNotice {
            get {
                return ResourceManager.GetString("AlarmNotice", resourceCulture);
            }
        }
        
        public static string AllBuildings {
            get {
                return ResourceManager.GetString("AllBuildings", resourceCulture);
            }
        }
        
        public static string AllSelect {
            get {
                return ResourceManager.GetString("AllSelect", resourceCulture);
            }
        }
        
        public static string AppDescription {
            get {
                return ResourceManager.GetString("AppDescription", resourceCulture);
            }
        }
        
        public static string ApplicationAlreadyRunning {
            get {
                return ResourceManager.GetString("ApplicationAlreadyRunning", resourceCulture);
            }
        }
        
        public static string ApplicationExit {
            get {
                return ResourceManager.GetString("ApplicationExit", resourceCulture);
            }
        }
        
        public static string ApplicationOpen {
            get {
                return ResourceManager.GetString("ApplicationOpen", resourceCulture);
            }
        }
        
        public static string Apply {
            get {
                return ResourceManager.GetString("Apply", resourceCulture);
            }
        }
        
        public static string AppTitle {
            get {
                return ResourceManager.GetString("AppTitle", resourceCulture);
            }
        }
        
        public static string AutoRunTitle {
            get {
                return ResourceManager.GetString("AutoRunTitle", resourceCulture);
            }
        }
        
        public static string AutoRunToolTip {
            get {
                return ResourceManager.GetString("AutoRunToolTip", resourceCulture);
            }
        }
        
        public static string BookingCancel {
            get {
                return ResourceManager.GetString("BookingCancel", resourceCulture);
            }
        }
        
        public static string BookingCompletedTitle {
            get {
                return ResourceManager.GetString("BookingCompletedTitle", resourceCulture);
            }
        }
        
        public static string BookingComplted {
            get {
                return ResourceManager.GetString("BookingComplted", resourceCulture);
            }
        }
        
        public static string BookingDelete {
            get {
                return ResourceManager.GetString("BookingDelete", resourceCulture);
            }
        }
        
        public static string BookingDeleteMessage {
            get {
                return ResourceManager.GetString("BookingDeleteMessage", resourceCulture);
            }
        }
        
        public static string BookingEdit {
            get {
                return ResourceManager.GetString("BookingEdit", resourceCulture);
            }
        }
        
        public static string BookingEditCompleted {
            get {
                return ResourceManager.GetString("BookingEditCompleted", resourceCulture);
            }
        }
        
        public static string BookingEditCompletedTtile {
            get {
                return ResourceManager.GetString("BookingEditCompletedTtile", resourceCulture);
            }
        }
        
        public static string BookingPreriod {
            get {
                return ResourceManager.GetString("BookingPreriod", resourceCulture);
            }
        }
        
        public static string Building {
            get {
                return ResourceManager.GetString("Building", resourceCulture);
            }
        }
        
        public static string BuildingAddCompleted {
            get {
                return ResourceManager.GetString("BuildingAddCompleted", resourceCulture);
            }
        }
        
        public static string BuildingAddCompletedButton {
            get {
                return ResourceManager.GetString("BuildingAddCompletedButton", resourceCulture);
            }
        }
        
        public static string BuildingAddCompletedTitle {
            get {
                return ResourceManager.GetString("BuildingAddCompletedTitle", resourceCulture);
            }
        }
        
        public static string BuildingAddTitle {
            get {
                return ResourceManager.GetString("BuildingAddTitle", resourceCulture);
            }
        }
        
        public static string BuildingDeleteMessage {
            get {
                return ResourceManager.GetString("BuildingDeleteMessage", resourceCulture);
            }
        }
        
        public static string BuildingDeleteTitle {
            get {
                return ResourceManager.GetString("BuildingDeleteTitle", resourceCulture);
            }
        }
        
        public static string BuildingEditCompleted {
            get {
                return ResourceManager.GetString("BuildingEditCompleted", resourceCulture);
            }
        }
        
        public static string BuildingEditCompletedButton {
            get {
                return ResourceManager.GetString("BuildingEditCompletedButton", resourceCulture);
            }
        }
        
        public static string BuildingEditCompletedTitle {
            get {
                return ResourceManager.GetString("BuildingEditCompletedTitle", resourceCulture);
            }
        }
        
        public static string BuildingEditMenu {
            get {
                return ResourceManager.GetString("BuildingEditMenu", resourceCulture);
            }
        }
        
        public static string BuildingEditTitle {
            get {
                return ResourceManager.GetString("BuildingEditTitle", resourceCulture);
            }
        }
        
        public static string BuildingHeader {
            get {
                return ResourceManager.GetString("BuildingHeader", resourceCulture);
            }
        }
        
        public static string BuildingList {
            get {
                return ResourceManager.GetString("BuildingList", resourceCulture);
            }
        }
        
        public static string BuildingName {
            get {
                return ResourceManager.GetString("BuildingName", resourceCulture);
            }
        }
        
        public static string BuildingSelect {
            get {
                return ResourceManager.GetString("BuildingSelect", resourceCulture);
            }
        }
        
        public static string BuildingStatus {
            get {
                return ResourceManager.GetString("BuildingStatus", resourceCulture);
            }
        }
        
        public static string BuildingType {
            get {
                return ResourceManager.GetString("BuildingType", resourceCulture);
            }
        }
        
        public static string BuildingTypeGroup {
            get {
                return ResourceManager.GetString("BuildingTypeGroup", resourceCulture);
            }
        }
        
        public static string ButtonAddBuilding {
            get {
                return ResourceManager.GetString("ButtonAddBuilding", resourceCulture);
            }
        }
        
        public static string ButtonAddFloor {
            get {
                return ResourceManager.GetString("ButtonAddFloor", resourceCulture);
            }
        }
        
        public static string ButtonAddHouse {
            get {
                return ResourceManager.GetString("ButtonAddHouse", resourceCulture);
            }
        }
        
        public static string ButtonAddProperty {
            get {
                return ResourceManager.GetString("ButtonAddProperty", resourceCulture);
            }
        }
        
        public static string ButtonBack {
            get {
                return ResourceManager.GetString("ButtonBack", resourceCulture);
            }
        }
        
        public static string ButtonCancel {
            get {
                return ResourceManager.GetString("ButtonCancel", resourceCulture);
            }
        }
        
        public static string ButtonDelete {
            get {
                return ResourceManager.GetString("ButtonDelete", resourceCulture);
            }
        }
        
        public static string ButtonFloorAdd {
            get {
                return ResourceManager.GetString("ButtonFloorAdd", resourceCulture);
            }
        }
        
        public static string ButtonFloorAddCompleted {
            get {
                return ResourceManager.GetString("ButtonFloorAddCompleted", resourceCulture);
            }
        }
        
        public static string ButtonKeyTagAdd {
            get {
                return ResourceManager.GetString("ButtonKeyTagAdd", resourceCulture);
            }
        }
        
        public static string ButtonLog {
            get {
                return ResourceManager.GetString("ButtonLog", resourceCulture);
            }
        }
        
        public static string ButtonModify {
            get {
                return ResourceManager.GetString("ButtonModify", resourceCulture);
            }
        }
        
        public static string ButtonRoomAdd {
            get {
                return ResourceManager.GetString("ButtonRoomAdd", resourceCulture);
            }
        }
        
        public static string ButtonRoomAddCompleted {
            get {
                return ResourceManager.GetString("ButtonRoomAddCompleted", resourceCulture);
            }
        }
        
        public static string ButtonRoomModify {
            get {
                return ResourceManager.GetString("ButtonRoomModify", resourceCulture);
            }
        }
        
        public static string CancelAdd {
            get {
                return ResourceManager.GetString("CancelAdd", resourceCulture);
            }
        }
        
        public static string CancelBookingMessage {
            get {
                return ResourceManager.GetString("CancelBookingMessage", resourceCulture);
            }
        }
        
        public static string CardCopy {
            get {
                return ResourceManager.GetString("CardCopy", resourceCulture);
            }
        }
        
        public static string CardCopyMessage {
            get {
                return ResourceManager.GetString("CardCopyMessage", resourceCulture);
            }
        }
        
        public static string CardCopyTitle {
            get {
                return ResourceManager.GetString("CardCopyTitle", resourceCulture);
            }
        }
        
        public static string CardErase {
            get {
                return ResourceManager.GetString("CardErase", resourceCulture);
            }
        }
        
        public static string CardEraseMessage {
            get {
                return ResourceManager.GetString("CardEraseMessage", resourceCulture);
            }
        }
        
        public static string CardEraseTitle {
            get {
                return ResourceManager.GetString("CardEraseTitle", resourceCulture);
            }
        }
        
        public static string CardId {
            get {
                return ResourceManager.GetString("CardId", resourceCulture);
            }
        }
        
        public static string CardIssueDate {
            get {
                return ResourceManager.GetString("CardIssueDate", resourceCulture);
            }
        }
        
        public static string CardKey {
            get {
                return ResourceManager.GetString("CardKey", resourceCulture);
            }
        }
        
        public static string CardKeyFail {
            get {
                return ResourceManager.GetString("CardKeyFail", resourceCulture);
            }
        }
        
        public static string CardKeyFailTitle {
            get {
                return ResourceManager.GetString("CardKeyFailTitle", resourceCulture);
            }
        }
        
        public static string CardNumber {
            get {
                return ResourceManager.GetString("CardNumber", resourceCulture);
            }
        }
        
        public static string CardReadAgain {
            get {
                return ResourceManager.GetString("CardReadAgain", resourceCulture);
            }
        }
        
        public static string CardReadFailMessage {
            get {
                return ResourceManager.GetString("CardReadFailMessage", resourceCulture);
            }
        }
        
        public static string CardReadFailTitle {
            get {
                return ResourceManager.GetString("CardReadFailTitle", resourceCulture);
            }
        }
        
        public static string CardReadTitle {
            get {
                return ResourceManager.GetString("CardReadTitle", resourceCulture);
            }
        }
        
        public static string CardSeq {
            get {
                return ResourceManager.GetString("CardSeq", resourceCulture);
            }
        }
        
        public static string CardType {
            get {
                return ResourceManager.GetString("CardType", resourceCulture);
            }
        }
        
        public static string CardTypeBleSetup {
            get {
                return ResourceManager.GetString("CardTypeBleSetup", resourceCulture);
            }
        }
        
        public static string CardTypeBleSetupInfo {
            get {
                return ResourceManager.GetString("CardTypeBleSetupInfo", resourceCulture);
            }
        }
        
        public static string CardTypeBuilding {
            get {
                return ResourceManager.GetString("CardTypeBuilding", resourceCulture);
            }
        }
        
        public static string CardTypeCleanDone {
            get {
                return ResourceManager.GetString("CardTypeCleanDone", resourceCulture);
            }
        }
        
        public static string CardTypeDeletePinCode {
            get {
                return ResourceManager.GetString("CardTypeDeletePinCode", resourceCulture);
            }
        }
        
        public static string CardTypeFloor {
            get {
                return ResourceManager.GetString("CardTypeFloor", resourceCulture);
            }
        }
        
        public static string CardTypeGuest {
            get {
                return ResourceManager.GetString("CardTypeGuest", resourceCulture);
            }
        }
        
        public static string CardTypeGuestInfo {
            get {
                return ResourceManager.GetString("CardTypeGuestInfo", resourceCulture);
            }
        }
        
        public static string CardTypeInitialize {
            get {
                return ResourceManager.GetString("CardTypeInitialize", resourceCulture);
            }
        }
        
        public static string CardTypeOpen {
            get {
                return ResourceManager.GetString("CardTypeOpen", resourceCulture);
            }
        }
        
        public static string CardTypePinCodeLockClear {
            get {
                return ResourceManager.GetString("CardTypePinCodeLockClear", resourceCulture);
            }
        }
        
        public static string CardTypeStaff {
            get {
                return ResourceManager.GetString("CardTypeStaff", resourceCulture);
            }
        }
        
        public static string CardTypeStaffInfo {
            get {
                return ResourceManager.GetString("CardTypeStaffInfo", resourceCulture);
            }
        }
        
        public static string CardTypeTurnPiece {
            get {
                return ResourceManager.GetString("CardTypeTurnPiece", resourceCulture);
            }
        }
        
        public static string CenterScreenTitle {
            get {
                return ResourceManager.GetString("CenterScreenTitle", resourceCulture);
            }
        }
        
        public static string CenterScreenToolTip {
            get {
                return ResourceManager.GetString("CenterScreenToolTip", resourceCulture);
            }
        }
        
        public static string CertifyComplete {
            get {
                return ResourceManager.GetString("CertifyComplete", resourceCulture);
            }
        }
        
        public static string Check {
            get {
                return ResourceManager.GetString("Check", resourceCulture);
            }
        }
        
        public static string Cleaning {
            get {
                return ResourceManager.GetString("Cleaning", resourceCulture);
            }
        }
        
        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        public static string CommitCertify {
            get {
                return ResourceManager.GetString("CommitCertify", resourceCulture);
            }
        }
        
        public static string CommonDoorAdd {
            get {
                return ResourceManager.GetString("CommonDoorAdd", resourceCulture);
            }
        }
        
        public static string CommonDoorAddTitle {
            get {
                return ResourceManager.GetString("CommonDoorAddTitle", resourceCulture);
            }
        }
        
        public static string CommonDoorAddTitleBuilding {
            get {
                return ResourceManager.GetString("CommonDoorAddTitleBuilding", resourceCulture);
            }
        }
        
        public static string CommonDoorCount {
            get {
                return ResourceManager.GetString("CommonDoorCount", resourceCulture);
            }
        }
        
        public static string CommonDoorDelete {
            get {
                return ResourceManager.GetString("CommonDoorDelete", resourceCulture);
            }
        }
        
        public static string CommonDoorDeleteMessage {
            get {
                return ResourceManager.GetString("CommonDoorDeleteMessage", resourceCulture);
            }
        }
        
        public static string CommonDoorDeleteRejection {
            get {
                return ResourceManager.GetString("CommonDoorDeleteRejection", resourceCulture);
            }
        }
        
        public static string CommonDoorDeleteTitle {
            get {
                return ResourceManager.GetString("CommonDoorDeleteTitle", resourceCulture);
            }
        }
        
        public static string CommonDoorEdit {
            get {
                return ResourceManager.GetString("CommonDoorEdit", resourceCulture);
            }
        }
        
        public static string CommonDoorEditTitle {
            get {
                return ResourceManager.GetString("CommonDoorEditTitle", resourceCulture);
            }
        }
        
        public static string CommonProperty {
            get {
                return ResourceManager.GetString("CommonProperty", resourceCulture);
            }
        }
        
        public static string CompeletPassword {
            get {
                return ResourceManager.GetString("CompeletPassword", resourceCulture);
            }
        }
        
        public static string ConsumerTypeHeader {
            get {
                return ResourceManager.GetString("ConsumerTypeHeader", resourceCulture);
            }
        }
        
        public static string CopyCard {
            get {
                return ResourceManager.GetString("CopyCard", resourceCulture);
            }
        }
        
        public static string Copyright {
            get {
                return ResourceManager.GetString("Copyright", resourceCulture);
            }
        }
        
        public static string CountBracket {
            get {
                return ResourceManager.GetString("CountBracket", resourceCulture);
            }
        }
        
        public static string Country {
            get {
                return ResourceManager.GetString("Country", resourceCulture);
            }
        }
        
        public static string CreateAccount {
            get {
                return ResourceManager.GetString("CreateAccount", resourceCulture);
            }
        }
        
        public static string CreatePropertyButton {
            get {
                return ResourceManager.GetString("CreatePropertyButton", resourceCulture);
            }
        }
        
        public static string DateRange {
            get {
                return ResourceManager.GetString("DateRange", resourceCulture);
            }
        }
        
        public static string DateRangeDay {
            get {
                return ResourceManager.GetString("DateRangeDay", resourceCulture);
            }
        }
        
        public static string DateRangeHour {
            get {
                return ResourceManager.GetString("DateRangeHour", resourceCulture);
            }
        }
        
        public static string DateRangeInputTitle {
            get {
                return ResourceManager.GetString("DateRangeInputTitle", resourceCulture);
            }
        }
        
        public static string DateRangeMin {
            get {
                return ResourceManager.GetString("DateRangeMin", resourceCulture);
            }
        }
        
        public static string Day {
            get {
                return ResourceManager.GetString("Day", resourceCulture);
            }
        }
        
        public static string DayAndHour {
            get {
                return ResourceManager.GetString("DayAndHour", resourceCulture);
            }
        }
        
        public static string DeleteBuilding {
            get {
                return ResourceManager.GetString("DeleteBuilding", resourceCulture);
            }
        }
        
        public static string DeleteCheck {
            get {
                return ResourceManager.GetString("DeleteCheck", resourceCulture);
            }
        }
        
        public static string DeleteError {
            get {
                return ResourceManager.GetString("DeleteError", resourceCulture);
            }
        }
        
        public static string DeleteFloor {
            get {
                return ResourceManager.GetString("DeleteFloor", resourceCulture);
            }
        }
        
        public static string DeleteFloorMessage {
            get {
                return ResourceManager.GetString("DeleteFloorMessage", resourceCulture);
            }
        }
        
        public static string DeleteFloorTitle {
            get {
                return ResourceManager.GetString("DeleteFloorTitle", resourceCulture);
            }
        }
        
        public static string DeleteKeyTagTitle {
            get {
                return ResourceManager.GetString("DeleteKeyTagTitle", resourceCulture);
            }
        }
        
        public static string DeletePropertyDisable {
            get {
                return ResourceManager.GetString("DeletePropertyDisable", resourceCulture);
            }
        }
        
        public static string DeletePropertyMessage {
            get {
                return ResourceManager.GetString("DeletePropertyMessage", resourceCulture);
            }
        }
        
        public static string DeletePropertyNotice {
            get {
                return ResourceManager.GetString("DeletePropertyNotice", resourceCulture);
            }
        }
        
        public static string DeleteRoomDisable {
            get {
                return ResourceManager.GetString("DeleteRoomDisable", resourceCulture);
            }
        }
        
        public static string DeleteRoomMessage {
            get {
                return ResourceManager.GetString("DeleteRoomMessage", resourceCulture);
            }
        }
        
        public static string DeleteRoomTitle {
            get {
                return ResourceManager.GetString("DeleteRoomTitle", resourceCulture);
            }
        }
        
        public static string DeleteStaffKeyMessage {
            get {
                return ResourceManager.GetString("DeleteStaffKeyMessage", resourceCulture);
            }
        }
        
        public static string DeleteStaffKeyTitle {
            get {
                return ResourceManager.GetString("DeleteStaffKeyTitle", resourceCulture);
            }
        }
        
        public static string DeleteStaffMessage {
            get {
                return ResourceManager.GetString("DeleteStaffMessage", resourceCulture);
            }
        }
        
        public static string DeleteStaffTitle {
            get {
                return ResourceManager.GetString("DeleteStaffTitle", resourceCulture);
            }
        }
        
        public static string DeleteSuccess {
            get {
                return ResourceManager.GetString("DeleteSuccess", resourceCulture);
            }
        }
        
        public static string DeleteUnableBuilding {
            get {
                return ResourceManager.GetString("DeleteUnableBuilding", resourceCulture);
            }
        }
        
        public static string DeleteUnableProperty {
            get {
                return ResourceManager.GetString("DeleteUnableProperty", resourceCulture);
            }
        }
        
        public static string DemandMessage {
            get {
                return ResourceManager.GetString("DemandMessage", resourceCulture);
            }
        }
        
        public static string DemandTitle {
            get {
                return ResourceManager.GetString("DemandTitle", resourceCulture);
            }
        }
        
        public static string DetailHouseType {
            get {
                return ResourceManager.GetString("DetailHouseType", resourceCulture);
            }
        }
        
        public static string Disable {
            get {
                return ResourceManager.GetString("Disable", resourceCulture);
            }
        }
        
        public static string DoorLockSetting {
            get {
                return ResourceManager.GetString("DoorLockSetting", resourceCulture);
            }
        }
        
        public static string EditCompleteStaff {
            get {
                return ResourceManager.GetString("EditCompleteStaff", resourceCulture);
            }
        }
        
        public static string EditCompleteStaffTitle {
            get {
                return ResourceManager.GetString("EditCompleteStaffTitle", resourceCulture);
            }
        }
        
        public static string Email {
            get {
                return ResourceManager.GetString("Email", resourceCulture);
            }
        }
        
        public static string EmailAddress {
            get {
                return ResourceManager.GetString("EmailAddress", resourceCulture);
            }
        }
        
        public static string EmailWrong {
            get {
                return ResourceManager.GetString("EmailWrong", resourceCulture);
            }
        }
        
        public static string EmptyAddress {
            get {
                return ResourceManager.GetString("EmptyAddress", resourceCulture);
            }
        }
        
        public static string EmptyBuilding {
            get {
                return ResourceManager.GetString("EmptyBuilding", resourceCulture);
            }
        }
        
        public static string EmptyBuildingName {
            get {
                return ResourceManager.GetString("EmptyBuildingName", resourceCulture);
            }
        }
        
        public static string EmptyBuildingType {
            get {
                return ResourceManager.GetString("EmptyBuildingType", resourceCulture);
            }
        }
        
        public static string EmptyChangeName {
            get {
                return ResourceManager.GetString("EmptyChangeName", resourceCulture);
            }
        }
        
        public static string EmptyCity {
            get {
                return ResourceManager.GetString("EmptyCity", resourceCulture);
            }
        }
        
        public static string EmptyCode {
            get {
                return ResourceManager.GetString("EmptyCode", resourceCulture);
            }
        }
        
        public static string EmptyCommonDoor {
            get {
                return ResourceManager.GetString("EmptyCommonDoor", resourceCulture);
            }
        }
        
        public static string EmptyCountry {
            get {
                return ResourceManager.GetString("EmptyCountry", resourceCulture);
            }
        }
        
        public static string EmptyDetail {
            get {
                return ResourceManager.GetString("EmptyDetail", resourceCulture);
            }
        }
        
        public static string EmptyEmail {
            get {
                return ResourceManager.GetString("EmptyEmail", resourceCulture);
            }
        }
        
        public static string EmptyFloorName {
            get {
                return ResourceManager.GetString("EmptyFloorName", resourceCulture);
            }
        }
        
        public static string EmptyGuestName {
            get {
                return ResourceManager.GetString("EmptyGuestName", resourceCulture);
            }
        }
        
        public static string EmptyKey {
            get {
                return ResourceManager.GetString("EmptyKey", resourceCulture);
            }
        }
        
        public static string EmptyName {
            get {
                return ResourceManager.GetString("EmptyName", resourceCulture);
            }
        }
        
        public static string EmptyNameHint {
            get {
                return ResourceManager.GetString("EmptyNameHint", resourceCulture);
            }
        }
        
        public static string EmptyPhone {
            get {
                return ResourceManager.GetString("EmptyPhone", resourceCulture);
            }
        }
        
        public static string EmptyProperty {
            get {
                return ResourceManager.GetString("EmptyProperty", resourceCulture);
            }
        }
        
        public static string EmptyPropertyName {
            get {
                return ResourceManager.GetString("EmptyPropertyName", resourceCulture);
            }
        }
        
        public static string EmptyPwd {
            get {
                return ResourceManager.GetString("EmptyPwd", resourceCulture);
            }
        }
        
        public static string EmptyRole {
            get {
                return ResourceManager.GetString("EmptyRole", resourceCulture);
            }
        }
        
        public static string EmptyRoom {
            get {
                return ResourceManager.GetString("EmptyRoom", resourceCulture);
            }
        }
        
        public static string EmptyRoomName {
            get {
                return ResourceManager.GetString("EmptyRoomName", resourceCulture);
            }
        }
        
        public static string EmptySearch {
            get {
                return ResourceManager.GetString("EmptySearch", resourceCulture);
            }
        }
        
        public static string EmptyState {
            get {
                return ResourceManager.GetString("EmptyState", resourceCulture);
            }
        }
        
        public static string EmptyTenantCardNumber {
            get {
                return ResourceManager.GetString("EmptyTenantCardNumber", resourceCulture);
            }
        }
        
        public static string EmptyTimeZone {
            get {
                return ResourceManager.GetString("EmptyTimeZone", resourceCulture);
            }
        }
        
        public static string EmptyType {
            get {
                return ResourceManager.GetString("EmptyType", resourceCulture);
            }
        }
        
        public static string End {
            get {
                return ResourceManager.GetString("End", resourceCulture);
            }
        }
        
        public static string EndTime {
            get {
                return ResourceManager.GetString("EndTime", resourceCulture);
            }
        }
        
        public static string ErrorAgree {
            get {
                return ResourceManager.GetString("ErrorAgree", resourceCulture);
            }
        }
        
        public static string ErrorCapsLock {
            get {
                return ResourceManager.GetString("ErrorCapsLock", resourceCulture);
            }
        }
        
        public static string ErrorCertify {
            get {
                return ResourceManager.GetString("ErrorCertify", resourceCulture);
            }
        }
        
        public static string ErrorCheckin {
            get {
                return ResourceManager.GetString("ErrorCheckin", resourceCulture);
            }
        }
        
        public static string ErrorCheckout {
            get {
                return ResourceManager.GetString("ErrorCheckout", resourceCulture);
            }
        }
        
        public static string ErrorDate {
            get {
                return ResourceManager.GetString("ErrorDate", resourceCulture);
            }
        }
        
        public static string ErrorEmail {
            get {
                return ResourceManager.GetString("ErrorEmail", resourceCulture);
            }
        }
        
        public static string ErrorEmailType {
            get {
                return ResourceManager.GetString("ErrorEmailType", resourceCulture);
            }
        }
        
        public static string ErrorPassword {
            get {
                return ResourceManager.GetString("ErrorPassword", resourceCulture);
            }
        }
        
        public static string ErrorPasswordShort {
            get {
                return ResourceManager.GetString("ErrorPasswordShort", resourceCulture);
            }
        }
        
        public static string ErrorPhoneNumber {
            get {
                return ResourceManager.GetString("ErrorPhoneNumber", resourceCulture);
            }
        }
        
        public static string ErrorProperty {
            get {
                return ResourceManager.GetString("ErrorProperty", resourceCulture);
            }
        }
        
        public static string ErrorPwd {
            get {
                return ResourceManager.GetString("ErrorPwd", resourceCulture);
            }
        }
        
        public static string ErrorRole {
            get {
                return ResourceManager.GetString("ErrorRole", resourceCulture);
            }
        }
        
        public static string ErrorSameName {
            get {
                return ResourceManager.GetString("ErrorSameName", resourceCulture);
            }
        }
        
        public static string ErrorSameNameHotelMessage {
            get {
                return ResourceManager.GetString("ErrorSameNameHotelMessage", resourceCulture);
            }
        }
        
        public static string ErrorService {
            get {
                return ResourceManager.GetString("ErrorService", resourceCulture);
            }
        }
        
        public static string ErrorServiceSignout {
            get {
                return ResourceManager.GetString("ErrorServiceSignout", resourceCulture);
            }
        }
        
        public static string ErrorServiceSignoutTitle {
            get {
                return ResourceManager.GetString("ErrorServiceSignoutTitle", resourceCulture);
            }
        }
        
        public static string ErrorSignIn {
            get {
                return ResourceManager.GetString("ErrorSignIn", resourceCulture);
            }
        }
        
        public static string ErrorTenantCardNumber {
            get {
                return ResourceManager.GetString("ErrorTenantCardNumber", resourceCulture);
            }
        }
        
        public static string ErrorTenantProhibitMax {
            get {
                return ResourceManager.GetString("ErrorTenantProhibitMax", resourceCulture);
            }
        }
        
        public static string ExcelError {
            get {
                return ResourceManager.GetString("ExcelError", resourceCulture);
            }
        }
        
        public static string ExchangeKeyExpired {
            get {
                return ResourceManager.GetString("ExchangeKeyExpired", resourceCulture);
            }
        }
        
        public static string ExchangeKeyWaiting {
            get {
                return ResourceManager.GetString("ExchangeKeyWaiting", resourceCulture);
            }
        }
        
        public static string ExistPassword {
            get {
                return ResourceManager.GetString("ExistPassword", resourceCulture);
            }
        }
        
        public static string ExistPhoneNumber {
            get {
                return ResourceManager.GetString("ExistPhoneNumber", resourceCulture);
            }
        }
        
        public static string ExistTime {
            get {
                return ResourceManager.GetString("ExistTime", resourceCulture);
            }
        }
        
        public static string Exit {
            get {
                return ResourceManager.GetString("Exit", resourceCulture);
            }
        }
        
        public static string FacilityHeader {
            get {
                return ResourceManager.GetString("FacilityHeader", resourceCulture);
            }
        }
        
        public static string FailExcel {
            get {
                return ResourceManager.GetString("FailExcel", resourceCulture);
            }
        }
        
        public static string FindPassword {
            get {
                return ResourceManager.GetString("FindPassword", resourceCulture);
            }
        }
        
        public static string Floor {
            get {
                return ResourceManager.GetString("Floor", resourceCulture);
            }
        }
        
        public static string FloorAddComplete {
            get {
                return ResourceManager.GetString("FloorAddComplete", resourceCulture);
            }
        }
        
        public static string FloorAddCompleteTitle {
            get {
                return ResourceManager.GetString("FloorAddCompleteTitle", resourceCulture);
            }
        }
        
        public static string FloorCount {
            get {
                return ResourceManager.GetString("FloorCount", resourceCulture);
            }
        }
        
        public static string FloorEditMenu {
            get {
                return ResourceManager.GetString("FloorEditMenu", resourceCulture);
            }
        }
        
        public static string FloorList {
            get {
                return ResourceManager.GetString("FloorList", resourceCulture);
            }
        }
        
        public static string FloorModify {
            get {
                return ResourceManager.GetString("FloorModify", resourceCulture);
            }
        }
        
        public static string FloorSelect {
            get {
                return ResourceManager.GetString("FloorSelect", resourceCulture);
            }
        }
        
        public static string FloorTitle {
            get {
                return ResourceManager.GetString("FloorTitle", resourceCulture);
            }
        }
        
        public static string FloorTotal {
            get {
                return ResourceManager.GetString("FloorTotal", resourceCulture);
            }
        }
        
        public static string Gateway {
            get {
                return ResourceManager.GetString("Gateway", resourceCulture);
            }
        }
        
        public static string GatewayIp {
            get {
                return ResourceManager.GetString("GatewayIp", resourceCulture);
            }
        }
        
        public static string GatewayPort {
            get {
                return ResourceManager.GetString("GatewayPort", resourceCulture);
            }
        }
        
        public static string Grantee {
            get {
                return ResourceManager.GetString("Grantee", resourceCulture);
            }
        }
        
        public static string Grantor {
            get {
                return ResourceManager.GetString("Grantor", resourceCulture);
            }
        }
        
        public static string Guest {
            get {
                return ResourceManager.GetString("Guest", resourceCulture);
            }
        }
        
        public static string GuestName {
            get {
                return ResourceManager.GetString("GuestName", resourceCulture);
            }
        }
        
        public static string GuestNamePhoneTitle {
            get {
                return ResourceManager.GetString("GuestNamePhoneTitle", resourceCulture);
            }
        }
        
        public static string GuestNameTitle {
            get {
                return ResourceManager.GetString("GuestNameTitle", resourceCulture);
            }
        }
        
        public static string GuestPhoneNumber {
            get {
                return ResourceManager.GetString("GuestPhoneNumber", resourceCulture);
            }
        }
        
        public static string GuideCity {
            get {
                return ResourceManager.GetString("GuideCity", resourceCulture);
            }
        }
        
        public static string GuidePhoneNumber {
            get {
                return ResourceManager.GetString("GuidePhoneNumber", resourceCulture);
            }
        }
        
        public static string GuideState {
            get {
                return ResourceManager.GetString("GuideState", resourceCulture);
            }
        }
        
        public static string Help {
            get {
                return ResourceManager.GetString("Help", resourceCulture);
            }
        }
        
        public static string HotelID {
            get {
                return ResourceManager.GetString("HotelID", resourceCulture);
            }
        }
        
        public static string HotelName {
            get {
                return ResourceManager.GetString("HotelName", resourceCulture);
            }
        }
        
        public static string HouseCount {
            get {
                return ResourceManager.GetString("HouseCount", resourceCulture);
            }
        }
        
        public static string HouseCount2 {
            get {
                return ResourceManager.GetString("HouseCount2", resourceCulture);
            }
        }
        
        public static string Housekeeping {
            get {
                return ResourceManager.GetString("Housekeeping", resourceCulture);
            }
        }
        
        public static string HouseList {
            get {
                return ResourceManager.GetString("HouseList", resourceCulture);
            }
        }
        
        public static string HouseModify {
            get {
                return ResourceManager.GetString("HouseModify", resourceCulture);
            }
        }
        
        public static string HouseName {
            get {
                return ResourceManager.GetString("HouseName", resourceCulture);
            }
        }
        
        public static string HouseTitle {
            get {
                return ResourceManager.GetString("HouseTitle", resourceCulture);
            }
        }
        
        public static string ImageSize {
            get {
                return ResourceManager.GetString("ImageSize", resourceCulture);
            }
        }
        
        public static string InputCertify {
            get {
                return ResourceManager.GetString("InputCertify", resourceCulture);
            }
        }
        
        public static string InstallNewVersion {
            get {
                return ResourceManager.GetString("InstallNewVersion", resourceCulture);
            }
        }
        
        public static string IssuebyHeader {
            get {
                return ResourceManager.GetString("IssuebyHeader", resourceCulture);
            }
        }
        
        public static string IssueCard {
            get {
                return ResourceManager.GetString("IssueCard", resourceCulture);
            }
        }
        
        public static string IssueCardCount {
            get {
                return ResourceManager.GetString("IssueCardCount", resourceCulture);
            }
        }
        
        public static string IssueCardKey {
            get {
                return ResourceManager.GetString("IssueCardKey", resourceCulture);
            }
        }
        
        public static string IssueCardKeyCompleted {
            get {
                return ResourceManager.GetString("IssueCardKeyCompleted", resourceCulture);
            }
        }
        
        public static string IssueCardKeyCompletedTitle {
            get {
                return ResourceManager.GetString("IssueCardKeyCompletedTitle", resourceCulture);
            }
        }
        
        public static string IssueCardKeyCompletedTitleStaff {
            get {
                return ResourceManager.GetString("IssueCardKeyCompletedTitleStaff", resourceCulture);
            }
        }
        
        public static string IssueCardStaff {
            get {
                return ResourceManager.GetString("IssueCardStaff", resourceCulture);
            }
        }
        
        public static string IssueCardTenantProhibit {
            get {
                return ResourceManager.GetString("IssueCardTenantProhibit", resourceCulture);
            }
        }
        
        public static string IssueCheckIn {
            get {
                return ResourceManager.GetString("IssueCheckIn", resourceCulture);
            }
        }
        
        public static string IssueCheckOut {
            get {
                return ResourceManager.GetString("IssueCheckOut", resourceCulture);
            }
        }
        
        public static string Issued {
            get {
                return ResourceManager.GetString("Issued", resourceCulture);
            }
        }
        
        public static string IssueDate {
            get {
                return ResourceManager.GetString("IssueDate", resourceCulture);
            }
        }
        
        public static string IssuedateHeader {
            get {
                return ResourceManager.GetString("IssuedateHeader", resourceCulture);
            }
        }
        
        public static string IssueDayDesp1 {
            get {
                return ResourceManager.GetString("IssueDayDesp1", resourceCulture);
            }
        }
        
        public static string IssueDayDesp2 {
            get {
                return ResourceManager.GetString("IssueDayDesp2", resourceCulture);
            }
        }
        
        public static string IssueDayDesp3 {
            get {
                return ResourceManager.GetString("IssueDayDesp3", resourceCulture);
            }
        }
        
        public static string IssueDeleteSuccess {
            get {
                return ResourceManager.GetString("IssueDeleteSuccess", resourceCulture);
            }
        }
        
        public static string IssueDetail {
            get {
                return ResourceManager.GetString("IssueDetail", resourceCulture);
            }
        }
        
        public static string IssueDetailExport {
            get {
                return ResourceManager.GetString("IssueDetailExport", resourceCulture);
            }
        }
        
        public static string IssueDetailGuest {
            get {
                return ResourceManager.GetString("IssueDetailGuest", resourceCulture);
            }
        }
        
        public static string IssuedetailHeader {
            get {
                return ResourceManager.GetString("IssuedetailHeader", resourceCulture);
            }
        }
        
        public static string IssueDetailHouse {
            get {
                return ResourceManager.GetString("IssueDetailHouse", resourceCulture);
            }
        }
        
        public static string IssueDetailKey {
            get {
                return ResourceManager.GetString("IssueDetailKey", resourceCulture);
            }
        }
        
        public static string IssueDetailPeriod {
            get {
                return ResourceManager.GetString("IssueDetailPeriod", resourceCulture);
            }
        }
        
        public static string IssueDetailPinCode {
            get {
                return ResourceManager.GetString("IssueDetailPinCode", resourceCulture);
            }
        }
        
        public static string IssueDetailRefresh {
            get {
                return ResourceManager.GetString("IssueDetailRefresh", resourceCulture);
            }
        }
        
        public static string IssueDurationDay {
            get {
                return ResourceManager.GetString("IssueDurationDay", resourceCulture);
            }
        }
        
        public static string IssueDurationHour {
            get {
                return ResourceManager.GetString("IssueDurationHour", resourceCulture);
            }
        }
        
        public static string IssueDurationLong {
            get {
                return ResourceManager.GetString("IssueDurationLong", resourceCulture);
            }
        }
        
        public static string IssueDurationMinute {
            get {
                return ResourceManager.GetString("IssueDurationMinute", resourceCulture);
            }
        }
        
        public static string IssueExchangeCode {
            get {
                return ResourceManager.GetString("IssueExchangeCode", resourceCulture);
            }
        }
        
        public static string IssueHourDesp2 {
            get {
                return ResourceManager.GetString("IssueHourDesp2", resourceCulture);
            }
        }
        
        public static string IssueHourDesp3 {
            get {
                return ResourceManager.GetString("IssueHourDesp3", resourceCulture);
            }
        }
        
        public static string IssueHourDesp4 {
            get {
                return ResourceManager.GetString("IssueHourDesp4", resourceCulture);
            }
        }
        
        public static string IssueHouseButton {
            get {
                return ResourceManager.GetString("IssueHouseButton", resourceCulture);
            }
        }
        
        public static string IssueId {
            get {
                return ResourceManager.GetString("IssueId", resourceCulture);
            }
        }
        
        public static string IssueInfinityDesp {
            get {
                return ResourceManager.GetString("IssueInfinityDesp", resourceCulture);
            }
        }
        
        public static string IssueKey {
            get {
                return ResourceManager.GetString("IssueKey", resourceCulture);
            }
        }
        
        public static string IssueKeyHistory {
            get {
                return ResourceManager.GetString("IssueKeyHistory", resourceCulture);
            }
        }
        
        public static string IssueKeyHouses {
            get {
                return ResourceManager.GetString("IssueKeyHouses", resourceCulture);
            }
        }
        
        public static string IssueKeyManage {
            get {
                return ResourceManager.GetString("IssueKeyManage", resourceCulture);
            }
        }
        
        public static string IssueKeyManageCount {
            get {
                return ResourceManager.GetString("IssueKeyManageCount", resourceCulture);
            }
        }
        
        public static string IssueKeyOverCount {
            get {
                return ResourceManager.GetString("IssueKeyOverCount", resourceCulture);
            }
        }
        
        public static string IssueKeyOverCountTitle {
            get {
                return ResourceManager.GetString("IssueKeyOverCountTitle", resourceCulture);
            }
        }
        
        public static string IssueKeyPushPinCodeDesc1 {
            get {
                return ResourceManager.GetString("IssueKeyPushPinCodeDesc1", resourceCulture);
            }
        }
        
        public static string IssueKeyPushPinCodeDesc2 {
            get {
                return ResourceManager.GetString("IssueKeyPushPinCodeDesc2", resourceCulture);
            }
        }
        
        public static string IssueKeyReport {
            get {
                return ResourceManager.GetString("IssueKeyReport", resourceCulture);
            }
        }
        
        public static string IssueKeyResultError {
            get {
                return ResourceManager.GetString("IssueKeyResultError", resourceCulture);
            }
        }
        
        public static string IssueKeyResultSuccess {
            get {
                return ResourceManager.GetString("IssueKeyResultSuccess", resourceCulture);
            }
        }
        
        public static string IssueKeyRoom {
            get {
                return ResourceManager.GetString("IssueKeyRoom", resourceCulture);
            }
        }
        
        public static string IssueKeyTypeHeader {
            get {
                return ResourceManager.GetString("IssueKeyTypeHeader", resourceCulture);
            }
        }
        
        public static string IssueMinDesp2 {
            get {
                return ResourceManager.GetString("IssueMinDesp2", resourceCulture);
            }
        }
        
        public static string IssueMinDesp3 {
            get {
                return ResourceManager.GetString("IssueMinDesp3", resourceCulture);
            }
        }
        
        public static string IssueMobileKey {
            get {
                return ResourceManager.GetString("IssueMobileKey", resourceCulture);
            }
        }
        
        public static string IssueMobileKeyButton {
            get {
                return ResourceManager.GetString("IssueMobileKeyButton", resourceCulture);
            }
        }
        
        public static string IssueMobileKeyComplated {
            get {
                return ResourceManager.GetString("IssueMobileKeyComplated", resourceCulture);
            }
        }
        
        public static string IssueMobileKeyComplatedTitle {
            get {
                return ResourceManager.GetString("IssueMobileKeyComplatedTitle", resourceCulture);
            }
        }
        
        public static string IssueNewCard {
            get {
                return ResourceManager.GetString("IssueNewCard", resourceCulture);
            }
        }
        
        public static string IssueNewMobileKey {
            get {
                return ResourceManager.GetString("IssueNewMobileKey", resourceCulture);
            }
        }
        
        public static string IssueNewMobileKeyButton {
            get {
                return ResourceManager.GetString("IssueNewMobileKeyButton", resourceCulture);
            }
        }
        
        public static string IssueNewPincode {
            get {
                return ResourceManager.GetString("IssueNewPincode", resourceCulture);
            }
        }
        
        public static string IssuePinCode {
            get {
                return ResourceManager.GetString("IssuePinCode", resourceCulture);
            }
        }
        
        public static string IssuePinCodeButton {
            get {
                return ResourceManager.GetString("IssuePinCodeButton", resourceCulture);
            }
        }
        
        public static string IssueStaffBuildingCompleted {
            get {
                return ResourceManager.GetString("IssueStaffBuildingCompleted", resourceCulture);
            }
        }
        
        public static string IssueStaffCleanDoneCompleted {
            get {
                return ResourceManager.GetString("IssueStaffCleanDoneCompleted", resourceCulture);
            }
        }
        
        public static string IssueStaffFloorCompleted {
            get {
                return ResourceManager.GetString("IssueStaffFloorCompleted", resourceCulture);
            }
        }
        
        public static string IssueStaffMasterCompleted {
            get {
                return ResourceManager.GetString("IssueStaffMasterCompleted", resourceCulture);
            }
        }
        
        public static string IssueStaffOpenCompleted {
            get {
                return ResourceManager.GetString("IssueStaffOpenCompleted", resourceCulture);
            }
        }
        
        public static string KeyDelete {
            get {
                return ResourceManager.GetString("KeyDelete", resourceCulture);
            }
        }
        
        public static string KeyDeleteCompleted {
            get {
                return ResourceManager.GetString("KeyDeleteCompleted", resourceCulture);
            }
        }
        
        public static string KeyDeleteCompletedTitle {
            get {
                return ResourceManager.GetString("KeyDeleteCompletedTitle", resourceCulture);
            }
        }
        
        public static string KeyHistory {
            get {
                return ResourceManager.GetString("KeyHistory", resourceCulture);
            }
        }
        
        public static string Keys {
            get {
                return ResourceManager.GetString("Keys", resourceCulture);
            }
        }
        
        public static string KeyTag {
            get {
                return ResourceManager.GetString("KeyTag", resourceCulture);
            }
        }
        
        public static string KeyTagAdd {
            get {
                return ResourceManager.GetString("KeyTagAdd", resourceCulture);
            }
        }
        
        public static string KeyTagDelete {
            get {
                return ResourceManager.GetString("KeyTagDelete", resourceCulture);
            }
        }
        
        public static string KeyTagModify {
            get {
                return ResourceManager.GetString("KeyTagModify", resourceCulture);
            }
        }
        
        public static string KeyTagNameSuffix {
            get {
                return ResourceManager.GetString("KeyTagNameSuffix", resourceCulture);
            }
        }
        
        public static string KeyTagTitle {
            get {
                return ResourceManager.GetString("KeyTagTitle", resourceCulture);
            }
        }
        
        public static string KeytypeHeader {
            get {
                return ResourceManager.GetString("KeytypeHeader", resourceCulture);
            }
        }
        
        public static string KioskModeTitle {
            get {
                return ResourceManager.GetString("KioskModeTitle", resourceCulture);
            }
        }
        
        public static string Language_en {
            get {
                return ResourceManager.GetString("Language_en", resourceCulture);
            }
        }
        
        public static string Language_ko {
            get {
                return ResourceManager.GetString("Language_ko", resourceCulture);
            }
        }
        
        public static string LanguageChanged {
            get {
                return ResourceManager.GetString("LanguageChanged", resourceCulture);
            }
        }
        
        public static string LanguageComplete {
            get {
                return ResourceManager.GetString("LanguageComplete", resourceCulture);
            }
        }
        
        public static string LanguageTitle {
            get {
                return ResourceManager.GetString("LanguageTitle", resourceCulture);
            }
        }
        
        public static string LastUpdateTime {
            get {
                return ResourceManager.GetString("LastUpdateTime", resourceCulture);
            }
        }
        
        public static string LocalServerChanged {
            get {
                return ResourceManager.GetString("LocalServerChanged", resourceCulture);
            }
        }
        
        public static string LocalServerComplete {
            get {
                return ResourceManager.GetString("LocalServerComplete", resourceCulture);
            }
        }
        
        public static string LoginAuto {
            get {
                return ResourceManager.GetString("LoginAuto", resourceCulture);
            }
        }
        
        public static string LoginTime {
            get {
                return ResourceManager.GetString("LoginTime", resourceCulture);
            }
        }
        
        public static string LoginTime2 {
            get {
                return ResourceManager.GetString("LoginTime2", resourceCulture);
            }
        }
        
        public static string LogOutMessage {
            get {
                return ResourceManager.GetString("LogOutMessage", resourceCulture);
            }
        }
        
        public static string LogTitle {
            get {
                return ResourceManager.GetString("LogTitle", resourceCulture);
            }
        }
        
        public static string LogUploadSuccess {
            get {
                return ResourceManager.GetString("LogUploadSuccess", resourceCulture);
            }
        }
        
        public static string MainIssueKey {
            get {
                return ResourceManager.GetString("MainIssueKey", resourceCulture);
            }
        }
        
        public static string MainLog {
            get {
                return ResourceManager.GetString("MainLog", resourceCulture);
            }
        }
        
        public static string MainProperty {
            get {
                return ResourceManager.GetString("MainProperty", resourceCulture);
            }
        }
        
        public static string MainStaff {
            get {
                return ResourceManager.GetString("MainStaff", resourceCulture);
            }
        }
        
        public static string MainStatus {
            get {
                return ResourceManager.GetString("MainStatus", resourceCulture);
            }
        }
        
        public static string Manager {
            get {
                return ResourceManager.GetString("Manager", resourceCulture);
            }
        }
        
        public static string ManagerMobileKey {
            get {
                return ResourceManager.GetString("ManagerMobileKey", resourceCulture);
            }
        }
        
        public static string Maxcount4 {
            get {
                return ResourceManager.GetString("Maxcount4", resourceCulture);
            }
        }
        
        public static string Maxcount7 {
            get {
                return ResourceManager.GetString("Maxcount7", resourceCulture);
            }
        }
        
        public static string MenuIssue {
            get {
                return ResourceManager.GetString("MenuIssue", resourceCulture);
            }
        }
        
        public static string MenuLog {
            get {
                return ResourceManager.GetString("MenuLog", resourceCulture);
            }
        }
        
        public static string MenuMain {
            get {
                return ResourceManager.GetString("MenuMain", resourceCulture);
            }
        }
        
        public static string MenuProperty {
            get {
                return ResourceManager.GetString("MenuProperty", resourceCulture);
            }
        }
        
        public static string MenuStaff {
            get {
                return ResourceManager.GetString("MenuStaff", resourceCulture);
            }
        }
        
        public static string MismatchPasswordMessage {
            get {
                return ResourceManager.GetString("MismatchPasswordMessage", resourceCulture);
            }
        }
        
        public static string MobileKey {
            get {
                return ResourceManager.GetString("MobileKey", resourceCulture);
            }
        }
        
        public static string MobileKeyFailMessage {
            get {
                return ResourceManager.GetString("MobileKeyFailMessage", resourceCulture);
            }
        }
        
        public static string MobileKeyFailTitle {
            get {
                return ResourceManager.GetString("MobileKeyFailTitle", resourceCulture);
            }
        }
        
        public static string MobileKeyNotice {
            get {
                return ResourceManager.GetString("MobileKeyNotice", resourceCulture);
            }
        }
        
        public static string MobileKeyNotice2 {
            get {
                return ResourceManager.GetString("MobileKeyNotice2", resourceCulture);
            }
        }
        
        public static string MobileKeyNotice3 {
            get {
                return ResourceManager.GetString("MobileKeyNotice3", resourceCulture);
            }
        }
        
        public static string MobileKeyReport {
            get {
                return ResourceManager.GetString("MobileKeyReport", resourceCulture);
            }
        }
        
        public static string Myinfo {
            get {
                return ResourceManager.GetString("Myinfo", resourceCulture);
            }
        }
        
        public static string NameChangeButton {
            get {
                return ResourceManager.GetString("NameChangeButton", resourceCulture);
            }
        }
        
        public static string NameChangeCompledte {
            get {
                return ResourceManager.GetString("NameChangeCompledte", resourceCulture);
            }
        }
        
        public static string NameChangeCompleted {
            get {
                return ResourceManager.GetString("NameChangeCompleted", resourceCulture);
            }
        }
        
        public static string NameChangeTitle {
            get {
                return ResourceManager.GetString("NameChangeTitle", resourceCulture);
            }
        }
        
        public static string NetworkDisconnect {
            get {
                return ResourceManager.GetString("NetworkDisconnect", resourceCulture);
            }
        }
        
        public static string Networksetting {
            get {
                return ResourceManager.GetString("Networksetting", resourceCulture);
            }
        }
        
        public static string NewCard {
            get {
                return ResourceManager.GetString("NewCard", resourceCulture);
            }
        }
        
        public static string NewMobileKey {
            get {
                return ResourceManager.GetString("NewMobileKey", resourceCulture);
            }
        }
        
        public static string NewPassword {
            get {
                return ResourceManager.GetString("NewPassword", resourceCulture);
            }
        }
        
        public static string NewPasswordComfirm {
            get {
                return ResourceManager.GetString("NewPasswordComfirm", resourceCulture);
            }
        }
        
        public static string NewPincode {
            get {
                return ResourceManager.GetString("NewPincode", resourceCulture);
            }
        }
        
        public static string NewVersion {
            get {
                return ResourceManager.GetString("NewVersion", resourceCulture);
            }
        }
        
        public static string NoAccess {
            get {
                return ResourceManager.GetString("NoAccess", resourceCulture);
            }
        }
        
        public static string NoExistCommonDoor {
            get {
                return ResourceManager.GetString("NoExistCommonDoor", resourceCulture);
            }
        }
        
        public static string NoExistCommonDoorTitle {
            get {
                return ResourceManager.GetString("NoExistCommonDoorTitle", resourceCulture);
            }
        }
        
        public static string NoExistHouse {
            get {
                return ResourceManager.GetString("NoExistHouse", resourceCulture);
            }
        }
        
        public static string NoExistTenantCard {
            get {
                return ResourceManager.GetString("NoExistTenantCard", resourceCulture);
            }
        }
        
        public static string NoneBooking {
            get {
                return ResourceManager.GetString("NoneBooking", resourceCulture);
            }
        }
        
        public static string NoticeTitle {
            get {
                return ResourceManager.GetString("NoticeTitle", resourceCulture);
            }
        }
        
        public static string NotifyIconTitle {
            get {
                return ResourceManager.GetString("NotifyIconTitle", resourceCulture);
            }
        }
        
        public static string NotifyIconToolTip {
            get {
                return ResourceManager.GetString("NotifyIconToolTip", resourceCulture);
            }
        }
        
        public static string NotImpletement {
            get {
                return ResourceManager.GetString("NotImpletement", resourceCulture);
            }
        }
        
        public static string Notyet {
            get {
                return ResourceManager.GetString("Notyet", resourceCulture);
            }
        }
        
        public static string Offline {
            get {
                return ResourceManager.GetString("Offline", resourceCulture);
            }
        }
        
        public static string OkTitle {
            get {
                return ResourceManager.GetString("OkTitle", resourceCulture);
            }
        }
        
        public static string Online {
            get {
                return ResourceManager.GetString("Online", resourceCulture);
            }
        }
        
        public static string OperationModeTitle {
            get {
                return ResourceManager.GetString("OperationModeTitle", resourceCulture);
            }
        }
        
        public static string Password {
            get {
                return ResourceManager.GetString("Password", resourceCulture);
            }
        }
        
        public static string PasswordChangeNotice {
            get {
                return ResourceManager.GetString("PasswordChangeNotice", resourceCulture);
            }
        }
        
        public static string PasswordChangeTitle {
            get {
                return ResourceManager.GetString("PasswordChangeTitle", resourceCulture);
            }
        }
        
        public static string PasswordCheck {
            get {
                return ResourceManager.GetString("PasswordCheck", resourceCulture);
            }
        }
        
        public static string PasswordComplete {
            get {
                return ResourceManager.GetString("PasswordComplete", resourceCulture);
            }
        }
        
        public static string PasswordInput {
            get {
                return ResourceManager.GetString("PasswordInput", resourceCulture);
            }
        }
        
        public static string PasswordSetting {
            get {
                return ResourceManager.GetString("PasswordSetting", resourceCulture);
            }
        }
        
        public static string PasswordWrong {
            get {
                return ResourceManager.GetString("PasswordWrong", resourceCulture);
            }
        }
        
        public static string PeriodHeader {
            get {
                return ResourceManager.GetString("PeriodHeader", resourceCulture);
            }
        }
        
        public static string PhoneInput {
            get {
                return ResourceManager.GetString("PhoneInput", resourceCulture);
            }
        }
        
        public static string PhoneNumber {
            get {
                return ResourceManager.GetString("PhoneNumber", resourceCulture);
            }
        }
        
        public static string PhoneNumberChange {
            get {
                return ResourceManager.GetString("PhoneNumberChange", resourceCulture);
            }
        }
        
        public static string PhoneNumberChangeNotice {
            get {
                return ResourceManager.GetString("PhoneNumberChangeNotice", resourceCulture);
            }
        }
        
        public static string PhonenumberHeader {
            get {
                return ResourceManager.GetString("PhonenumberHeader", resourceCulture);
            }
        }
        
        public static string PhoneNumberHint {
            get {
                return ResourceManager.GetString("PhoneNumberHint", resourceCulture);
            }
        }
        
        public static string PhoneNumberInput {
            get {
                return ResourceManager.GetString("PhoneNumberInput", resourceCulture);
            }
        }
        
        public static string PhoneNumberSave {
            get {
                return ResourceManager.GetString("PhoneNumberSave", resourceCulture);
            }
        }
        
        public static string PhoneNumberWrong {
            get {
                return ResourceManager.GetString("PhoneNumberWrong", resourceCulture);
            }
        }
        
        public static string Pincode {
            get {
                return ResourceManager.GetString("Pincode", resourceCulture);
            }
        }
        
        public static string PincodeComplated {
            get {
                return ResourceManager.GetString("PincodeComplated", resourceCulture);
            }
        }
        
        public static string PincodeComplatedTitle {
            get {
                return ResourceManager.GetString("PincodeComplatedTitle", resourceCulture);
            }
        }
        
        public static string PincodeExchagecode {
            get {
                return ResourceManager.GetString("PincodeExchagecode", resourceCulture);
            }
        }
        
        public static string PincodeFailMessage {
            get {
                return ResourceManager.GetString("PincodeFailMessage", resourceCulture);
            }
        }
        
        public static string PincodeNotice {
            get {
                return ResourceManager.GetString("PincodeNotice", resourceCulture);
            }
        }
        
        public static string PincodeNotice2 {
            get {
                return ResourceManager.GetString("PincodeNotice2", resourceCulture);
            }
        }
        
        public static string PincodeNotice3 {
            get {
                return ResourceManager.GetString("PincodeNotice3", resourceCulture);
            }
        }
        
        public static string PincodeType {
            get {
                return ResourceManager.GetString("PincodeType", resourceCulture);
            }
        }
        
        public static string PropertyDelete {
            get {
                return ResourceManager.GetString("PropertyDelete", resourceCulture);
            }
        }
        
        public static string PropertyEdit {
            get {
                return ResourceManager.GetString("PropertyEdit", resourceCulture);
            }
        }
        
        public static string PropertyEditMenu {
            get {
                return ResourceManager.GetString("PropertyEditMenu", resourceCulture);
            }
        }
        
        public static string PropertyLogo {
            get {
                return ResourceManager.GetString("PropertyLogo", resourceCulture);
            }
        }
        
        public static string PropertyModify {
            get {
                return ResourceManager.GetString("PropertyModify", resourceCulture);
            }
        }
        
        public static string PropertyName {
            get {
                return ResourceManager.GetString("PropertyName", resourceCulture);
            }
        }
        
        public static string PropertyNameTitle {
            get {
                return ResourceManager.GetString("PropertyNameTitle", resourceCulture);
            }
        }
        
        public static string PropertyRegion {
            get {
                return ResourceManager.GetString("PropertyRegion", resourceCulture);
            }
        }
        
        public static string PropertyReport {
            get {
                return ResourceManager.GetString("PropertyReport", resourceCulture);
            }
        }
        
        public static string PropertyTitle {
            get {
                return ResourceManager.GetString("PropertyTitle", resourceCulture);
            }
        }
        
        public static string PushPinCodeTitle {
            get {
                return ResourceManager.GetString("PushPinCodeTitle", resourceCulture);
            }
        }
        
        public static string Refresh {
            get {
                return ResourceManager.GetString("Refresh", resourceCulture);
            }
        }
        
        public static string RegionInput {
            get {
                return ResourceManager.GetString("RegionInput", resourceCulture);
            }
        }
        
        public static string RegistAccount {
            get {
                return ResourceManager.GetString("RegistAccount", resourceCulture);
            }
        }
        
        public static string RegistComplete {
            get {
                return ResourceManager.GetString("RegistComplete", resourceCulture);
            }
        }
        
        public static string RegistDate {
            get {
                return ResourceManager.GetString("RegistDate", resourceCulture);
            }
        }
        
        public static string ReIssueKey {
            get {
                return ResourceManager.GetString("ReIssueKey", resourceCulture);
            }
        }
        
        public static string ReIssueKeyMenu {
            get {
                return ResourceManager.GetString("ReIssueKeyMenu", resourceCulture);
            }
        }
        
        public static string RemainTime {
            get {
                return ResourceManager.GetString("RemainTime", resourceCulture);
            }
        }
        
        public static string ReportAddress {
            get {
                return ResourceManager.GetString("ReportAddress", resourceCulture);
            }
        }
        
        public static string ReportCleaning {
            get {
                return ResourceManager.GetString("ReportCleaning", resourceCulture);
            }
        }
        
        public static string ReportCleaningComp {
            get {
                return ResourceManager.GetString("ReportCleaningComp", resourceCulture);
            }
        }
        
        public static string ReportCountry {
            get {
                return ResourceManager.GetString("ReportCountry", resourceCulture);
            }
        }
        
        public static string ReportCreateBuiliding {
            get {
                return ResourceManager.GetString("ReportCreateBuiliding", resourceCulture);
            }
        }
        
        public static string ReportCreateCommon {
            get {
                return ResourceManager.GetString("ReportCreateCommon", resourceCulture);
            }
        }
        
        public static string ReportCreateHotel {
            get {
                return ResourceManager.GetString("ReportCreateHotel", resourceCulture);
            }
        }
        
        public static string ReportCreateRoom {
            get {
                return ResourceManager.GetString("ReportCreateRoom", resourceCulture);
            }
        }
        
        public static string ReportDayFeature {
            get {
                return ResourceManager.GetString("ReportDayFeature", resourceCulture);
            }
        }
        
        public static string ReportDeleteBuilding {
            get {
                return ResourceManager.GetString("ReportDeleteBuilding", resourceCulture);
            }
        }
        
        public static string ReportDeleteCommon {
            get {
                return ResourceManager.GetString("ReportDeleteCommon", resourceCulture);
            }
        }
        
        public static string ReportDeleteHotel {
            get {
                return ResourceManager.GetString("ReportDeleteHotel", resourceCulture);
            }
        }
        
        public static string ReportDeleteRoom {
            get {
                return ResourceManager.GetString("ReportDeleteRoom", resourceCulture);
            }
        }
        
        public static string ReportGrantStaff {
            get {
                return ResourceManager.GetString("ReportGrantStaff", resourceCulture);
            }
        }
        
        public static string ReportInstallDooklock {
            get {
                return ResourceManager.GetString("ReportInstallDooklock", resourceCulture);
            }
        }
        
        public static string ReportIssueStaffkey {
            get {
                return ResourceManager.GetString("ReportIssueStaffkey", resourceCulture);
            }
        }
        
        public static string ReportMobilekey {
            get {
                return ResourceManager.GetString("ReportMobilekey", resourceCulture);
            }
        }
        
        public static string ReportMobilekeyCancel {
            get {
                return ResourceManager.GetString("ReportMobilekeyCancel", resourceCulture);
            }
        }
        
        public static string ReportMonthFeature {
            get {
                return ResourceManager.GetString("ReportMonthFeature", resourceCulture);
            }
        }
        
        public static string ReportName {
            get {
                return ResourceManager.GetString("ReportName", resourceCulture);
            }
        }
        
        public static string ReportPhone {
            get {
                return ResourceManager.GetString("ReportPhone", resourceCulture);
            }
        }
        
        public static string ReportRevokeStaff {
            get {
                return ResourceManager.GetString("ReportRevokeStaff", resourceCulture);
            }
        }
        
        public static string ReportRoleStaff {
            get {
                return ResourceManager.GetString("ReportRoleStaff", resourceCulture);
            }
        }
        
        public static string ReportStaffkeyCancel {
            get {
                return ResourceManager.GetString("ReportStaffkeyCancel", resourceCulture);
            }
        }
        
        public static string ReportTimezone {
            get {
                return ResourceManager.GetString("ReportTimezone", resourceCulture);
            }
        }
        
        public static string ReportUninstallDoorlock {
            get {
                return ResourceManager.GetString("ReportUninstallDoorlock", resourceCulture);
            }
        }
        
        public static string ReportUpdateBuilding {
            get {
                return ResourceManager.GetString("ReportUpdateBuilding", resourceCulture);
            }
        }
        
        public static string ReportUpdateCommon {
            get {
                return ResourceManager.GetString("ReportUpdateCommon", resourceCulture);
            }
        }
        
        public static string ReportUpdateHotel {
            get {
                return ResourceManager.GetString("ReportUpdateHotel", resourceCulture);
            }
        }
        
        public static string ReportUpdateRoom {
            get {
                return ResourceManager.GetString("ReportUpdateRoom", resourceCulture);
            }
        }
        
        public static string ReportUpdateStaff {
            get {
                return ResourceManager.GetString("ReportUpdateStaff", resourceCulture);
            }
        }
        
        public static string ReportUseMobileKey {
            get {
                return ResourceManager.GetString("ReportUseMobileKey", resourceCulture);
            }
        }
        
        public static string ReportWeekFeature {
            get {
                return ResourceManager.GetString("ReportWeekFeature", resourceCulture);
            }
        }
        
        public static string RequestCertify {
            get {
                return ResourceManager.GetString("RequestCertify", resourceCulture);
            }
        }
        
        public static string RequestRegist {
            get {
                return ResourceManager.GetString("RequestRegist", resourceCulture);
            }
        }
        
        public static string RequestVerify {
            get {
                return ResourceManager.GetString("RequestVerify", resourceCulture);
            }
        }
        
        public static string ReservationAdd {
            get {
                return ResourceManager.GetString("ReservationAdd", resourceCulture);
            }
        }
        
        public static string ReservationEdit {
            get {
                return ResourceManager.GetString("ReservationEdit", resourceCulture);
            }
        }
        
        public static string ResetPasswordButton {
            get {
                return ResourceManager.GetString("ResetPasswordButton", resourceCulture);
            }
        }
        
        public static string Retry {
            get {
                return ResourceManager.GetString("Retry", resourceCulture);
            }
        }
        
        public static string Role {
            get {
                return ResourceManager.GetString("Role", resourceCulture);
            }
        }
        
        public static string Room {
            get {
                return ResourceManager.GetString("Room", resourceCulture);
            }
        }
        
        public static string RoomAddComplete {
            get {
                return ResourceManager.GetString("RoomAddComplete", resourceCulture);
            }
        }
        
        public static string RoomAddCompleteTitle {
            get {
                return ResourceManager.GetString("RoomAddCompleteTitle", resourceCulture);
            }
        }
        
        public static string RoomBookingPeriod {
            get {
                return ResourceManager.GetString("RoomBookingPeriod", resourceCulture);
            }
        }
        
        public static string RoomDeleteMenu {
            get {
                return ResourceManager.GetString("RoomDeleteMenu", resourceCulture);
            }
        }
        
        public static string RoomEditMenu {
            get {
                return ResourceManager.GetString("RoomEditMenu", resourceCulture);
            }
        }
        
        public static string RoomSelect {
            get {
                return ResourceManager.GetString("RoomSelect", resourceCulture);
            }
        }
        
        public static string RoomStatus {
            get {
                return ResourceManager.GetString("RoomStatus", resourceCulture);
            }
        }
        
        public static string SamePassword {
            get {
                return ResourceManager.GetString("SamePassword", resourceCulture);
            }
        }
        
        public static string SearchGuide {
            get {
                return ResourceManager.GetString("SearchGuide", resourceCulture);
            }
        }
        
        public static string SearchList {
            get {
                return ResourceManager.GetString("SearchList", resourceCulture);
            }
        }
        
        public static string SearchResult {
            get {
                return ResourceManager.GetString("SearchResult", resourceCulture);
            }
        }
        
        public static string SearchResultCount {
            get {
                return ResourceManager.GetString("SearchResultCount", resourceCulture);
            }
        }
        
        public static string SearchResultEmpty {
            get {
                return ResourceManager.GetString("SearchResultEmpty", resourceCulture);
            }
        }
        
        public static string Select {
            get {
                return ResourceManager.GetString("Select", resourceCulture);
            }
        }
        
        public static string SelectCommonDoor {
            get {
                return ResourceManager.GetString("SelectCommonDoor", resourceCulture);
            }
        }
        
        public static string SelectProperty {
            get {
                return ResourceManager.GetString("SelectProperty", resourceCulture);
            }
        }
        
        public static string SelectPropertyButton {
            get {
                return ResourceManager.GetString("SelectPropertyButton", resourceCulture);
            }
        }
        
        public static string Send {
            get {
                return ResourceManager.GetString("Send", resourceCulture);
            }
        }
        
        public static string Sequence {
            get {
                return ResourceManager.GetString("Sequence", resourceCulture);
            }
        }
        
        public static string Server {
            get {
                return ResourceManager.GetString("Server", resourceCulture);
            }
        }
        
        public static string ServerDev {
            get {
                return ResourceManager.GetString("ServerDev", resourceCulture);
            }
        }
        
        public static string ServiceStatus {
            get {
                return ResourceManager.GetString("ServiceStatus", resourceCulture);
            }
        }
        
        public static string ServiceUpgrade {
            get {
                return ResourceManager.GetString("ServiceUpgrade", resourceCulture);
            }
        }
        
        public static string Setting {
            get {
                return ResourceManager.GetString("Setting", resourceCulture);
            }
        }
        
        public static string SettingOraclePms {
            get {
                return ResourceManager.GetString("SettingOraclePms", resourceCulture);
            }
        }
        
        public static string SettingOverwritePreviousBooking {
            get {
                return ResourceManager.GetString("SettingOverwritePreviousBooking", resourceCulture);
            }
        }
        
        public static string SettingSelectCommonDoors {
            get {
                return ResourceManager.GetString("SettingSelectCommonDoors", resourceCulture);
            }
        }
        
        public static string SettingTime {
            get {
                return ResourceManager.GetString("SettingTime", resourceCulture);
            }
        }
        
        public static string SignIn {
            get {
                return ResourceManager.GetString("SignIn", resourceCulture);
            }
        }
        
        public static string SignOut {
            get {
                return ResourceManager.GetString("SignOut", resourceCulture);
            }
        }
        
        public static string SmsCompleted {
            get {
                return ResourceManager.GetString("SmsCompleted", resourceCulture);
            }
        }
        
        public static string SmsCompltedTitle {
            get {
                return ResourceManager.GetString("SmsCompltedTitle", resourceCulture);
            }
        }
        
        public static string Sorry {
            get {
                return ResourceManager.GetString("Sorry", resourceCulture);
            }
        }
        
        public static string SortCreate {
            get {
                return ResourceManager.GetString("SortCreate", resourceCulture);
            }
        }
        
        public static string SortName {
            get {
                return ResourceManager.GetString("SortName", resourceCulture);
            }
        }
        
        public static string SortRooms {
            get {
                return ResourceManager.GetString("SortRooms", resourceCulture);
            }
        }
        
        public static string StaffAddButton {
            get {
                return ResourceManager.GetString("StaffAddButton", resourceCulture);
            }
        }
        
        public static string StaffCard {
            get {
                return ResourceManager.GetString("StaffCard", resourceCulture);
            }
        }
        
        public static string StaffDeletefail {
            get {
                return ResourceManager.GetString("StaffDeletefail", resourceCulture);
            }
        }
        
        public static string StaffDeletefailTitle {
            get {
                return ResourceManager.GetString("StaffDeletefailTitle", resourceCulture);
            }
        }
        
        public static string StaffDelMenu {
            get {
                return ResourceManager.GetString("StaffDelMenu", resourceCulture);
            }
        }
        
        public static string StaffEditButton {
            get {
                return ResourceManager.GetString("StaffEditButton", resourceCulture);
            }
        }
        
        public static string StaffEditfail {
            get {
                return ResourceManager.GetString("StaffEditfail", resourceCulture);
            }
        }
        
        public static string StaffEditfailTitle {
            get {
                return ResourceManager.GetString("StaffEditfailTitle", resourceCulture);
            }
        }
        
        public static string StaffEditMenu {
            get {
                return ResourceManager.GetString("StaffEditMenu", resourceCulture);
            }
        }
        
        public static string StaffGranting {
            get {
                return ResourceManager.GetString("StaffGranting", resourceCulture);
            }
        }
        
        public static string StaffInputTitle {
            get {
                return ResourceManager.GetString("StaffInputTitle", resourceCulture);
            }
        }
        
        public static string StaffIssueKey {
            get {
                return ResourceManager.GetString("StaffIssueKey", resourceCulture);
            }
        }
        
        public static string StaffKeyManage {
            get {
                return ResourceManager.GetString("StaffKeyManage", resourceCulture);
            }
        }
        
        public static string StaffKeySelect {
            get {
                return ResourceManager.GetString("StaffKeySelect", resourceCulture);
            }
        }
        
        public static string StaffName {
            get {
                return ResourceManager.GetString("StaffName", resourceCulture);
            }
        }
        
        public static string StaffNameHeader {
            get {
                return ResourceManager.GetString("StaffNameHeader", resourceCulture);
            }
        }
        
        public static string StaffReport {
            get {
                return ResourceManager.GetString("StaffReport", resourceCulture);
            }
        }
        
        public static string StaffRoleInputTitle {
            get {
                return ResourceManager.GetString("StaffRoleInputTitle", resourceCulture);
            }
        }
        
        public static string StaffTypeHeader {
            get {
                return ResourceManager.GetString("StaffTypeHeader", resourceCulture);
            }
        }
        
        public static string Start {
            get {
                return ResourceManager.GetString("Start", resourceCulture);
            }
        }
        
        public static string Starting {
            get {
                return ResourceManager.GetString("Starting", resourceCulture);
            }
        }
        
        public static string StartTime {
            get {
                return ResourceManager.GetString("StartTime", resourceCulture);
            }
        }
        
        public static string Status {
            get {
                return ResourceManager.GetString("Status", resourceCulture);
            }
        }
        
        public static string SuccessAddProperty {
            get {
                return ResourceManager.GetString("SuccessAddProperty", resourceCulture);
            }
        }
        
        public static string SuccessAddPropertyTitle {
            get {
                return ResourceManager.GetString("SuccessAddPropertyTitle", resourceCulture);
            }
        }
        
        public static string SuccessEditProperty {
            get {
                return ResourceManager.GetString("SuccessEditProperty", resourceCulture);
            }
        }
        
        public static string SuccessEditPropertyButton {
            get {
                return ResourceManager.GetString("SuccessEditPropertyButton", resourceCulture);
            }
        }
        
        public static string SuccessEditPropertyTitle {
            get {
                return ResourceManager.GetString("SuccessEditPropertyTitle", resourceCulture);
            }
        }
        
        public static string SuccessRegist {
            get {
                return ResourceManager.GetString("SuccessRegist", resourceCulture);
            }
        }
        
        public static string SystemOption {
            get {
                return ResourceManager.GetString("SystemOption", resourceCulture);
            }
        }
        
        public static string SystemServerMode {
            get {
                return ResourceManager.GetString("SystemServerMode", resourceCulture);
            }
        }
        
        public static string SystemSetting {
            get {
                return ResourceManager.GetString("SystemSetting", resourceCulture);
            }
        }
        
        public static string TenantCardAdd {
            get {
                return ResourceManager.GetString("TenantCardAdd", resourceCulture);
            }
        }
        
        public static string TenantCardDelete {
            get {
                return ResourceManager.GetString("TenantCardDelete", resourceCulture);
            }
        }
        
        public static string TenantCardList {
            get {
                return ResourceManager.GetString("TenantCardList", resourceCulture);
            }
        }
        
        public static string TenantCardTitle {
            get {
                return ResourceManager.GetString("TenantCardTitle", resourceCulture);
            }
        }
        
        public static string TenantProhibitButton {
            get {
                return ResourceManager.GetString("TenantProhibitButton", resourceCulture);
            }
        }
        
        public static string TenantProhibitCardNoEmpty {
            get {
                return ResourceManager.GetString("TenantProhibitCardNoEmpty", resourceCulture);
            }
        }
        
        public static string TenantProhibitHistory {
            get {
                return ResourceManager.GetString("TenantProhibitHistory", resourceCulture);
            }
        }
        
        public static string Terms1 {
            get {
                return ResourceManager.GetString("Terms1", resourceCulture);
            }
        }
        
        public static string Terms2 {
            get {
                return ResourceManager.GetString("Terms2", resourceCulture);
            }
        }
        
        public static string TimeWrong {
            get {
                return ResourceManager.GetString("TimeWrong", resourceCulture);
            }
        }
        
        public static string TimeWrongTitle {
            get {
                return ResourceManager.GetString("TimeWrongTitle", resourceCulture);
            }
        }
        
        public static string TitleBuildingSelect {
            get {
                return ResourceManager.GetString("TitleBuildingSelect", resourceCulture);
            }
        }
        
        public static string TitleFloorAdd {
            get {
                return ResourceManager.GetString("TitleFloorAdd", resourceCulture);
            }
        }
        
        public static string TitleFloorSelect {
            get {
                return ResourceManager.GetString("TitleFloorSelect", resourceCulture);
            }
        }
        
        public static string TitleRoom {
            get {
                return ResourceManager.GetString("TitleRoom", resourceCulture);
            }
        }
        
        public static string TitleRoomAdd {
            get {
                return ResourceManager.GetString("TitleRoomAdd", resourceCulture);
            }
        }
        
        public static string TitleRooms {
            get {
                return ResourceManager.GetString("TitleRooms", resourceCulture);
            }
        }
        
        public static string Uninstall {
            get {
                return ResourceManager.GetString("Uninstall", resourceCulture);
            }
        }
        
        public static string UninstallDoor {
            get {
                return ResourceManager.GetString("UninstallDoor", resourceCulture);
            }
        }
        
        public static string UnInstallDoorTitle {
            get {
                return ResourceManager.GetString("UnInstallDoorTitle", resourceCulture);
            }
        }
        
        public static string UnistallDoor {
            get {
                return ResourceManager.GetString("UnistallDoor", resourceCulture);
            }
        }
        
        public static string Unknown {
            get {
                return ResourceManager.GetString("Unknown", resourceCulture);
            }
        }
        
        public static string Update {
            get {
                return ResourceManager.GetString("Update", resourceCulture);
            }
        }
        
        public static string UpdateNote {
            get {
                return ResourceManager.GetString("UpdateNote", resourceCulture);
            }
        }
        
        public static string UpdateTitle {
            get {
                return ResourceManager.GetString("UpdateTitle", resourceCulture);
            }
        }
        
        public static string UpdateVersion {
            get {
                return ResourceManager.GetString("UpdateVersion", resourceCulture);
            }
        }
        
        public static string UpdateVersionMessage {
            get {
                return ResourceManager.GetString("UpdateVersionMessage", resourceCulture);
            }
        }
        
        public static string UploadImageLogo {
            get {
                return ResourceManager.GetString("UploadImageLogo", resourceCulture);
            }
        }
        
        public static string UsedateHeader {
            get {
                return ResourceManager.GetString("UsedateHeader", resourceCulture);
            }
        }
        
        public static string User {
            get {
                return ResourceManager.GetString("User", resourceCulture);
            }
        }
        
        public static string UserKeyOperationHeader {
            get {
                return ResourceManager.GetString("UserKeyOperationHeader", resourceCulture);
            }
        }
        
        public static string UserName {
            get {
                return ResourceManager.GetString("UserName", resourceCulture);
            }
        }
        
        public static string UserNameHeader {
            get {
                return ResourceManager.GetString("UserNameHeader", resourceCulture);
            }
        }
        
        public static string UsingTime {
            get {
                return ResourceManager.GetString("UsingTime", resourceCulture);
            }
        }
        
        public static string View {
            get {
                return ResourceManager.GetString("View", resourceCulture);
            }
        }
        
        public static string ViewDetail {
            get {
                return ResourceManager.GetString("ViewDetail", resourceCulture);
            }
        }
        
        public static string VisitorName {
            get {
                return ResourceManager.GetString("VisitorName", resourceCulture);
            }
        }
        
        public static string Warn {
            get {
                return ResourceManager.GetString("Warn", resourceCulture);
            }
        }
        
        public static string WarnIssueCard {
            get {
                return ResourceManager.GetString("WarnIssueCard", resourceCulture);
            }
        }
        
        public static string WarnIssueCode {
            get {
                return ResourceManager.GetString("WarnIssueCode", resourceCulture);
            }
        }
        
        public static string WarnIssueMobile {
            get {
                return ResourceManager.GetString("WarnIssueMobile", resourceCulture);
            }
        }
        
        public static string Welcome {
            get {
                return ResourceManager.GetString("Welcome", resourceCulture);
            }
        }
        
        public static string Withdraw {
            get {
                return ResourceManager.GetString("Withdraw", resourceCulture);
            }
        }
        
        public static string WithdrawMessage1 {
            get {
                return ResourceManager.GetString("WithdrawMessage1", resourceCulture);
            }
        }
        
        public static string WithdrawMessage2 {
            get {
                return ResourceManager.GetString("WithdrawMessage2", resourceCulture);
            }
        }
        
        public static string WithdrawMessage3 {
            get {
                return ResourceManager.GetString("WithdrawMessage3", resourceCulture);
            }
        }
        
        public static string WithdrawMessage4 {
            get {
                return ResourceManager.GetString("WithdrawMessage4", resourceCulture);
            }
        }
    }
}
