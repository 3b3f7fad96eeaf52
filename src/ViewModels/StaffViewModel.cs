/*
 * Runs the staff management screen for the current property. It loads the staff list and the
 * issued staff keys from the server, fills an add/edit form, validates it, and sends add, edit and
 * delete requests, reloading the staff list after each success. Row commands take a StaffModel or
 * StaffKeyModel from the view and check permission with VerifyRole. They then fill the form, call
 * the server, or send navigation messages. The form state (Name, PhoneNumber, Country,
 * StaffRoleSelectedIndex, EditStaff, IsNew) is shared by the edit, add, commit and exit paths, and
 * InitUIData resets it. Role indexes 0 to 4 map to MASTER, MANAGER, HOUSEKEEPING,
 * MANAGER_MOBILEKEY and DOORLOCK_SETTING in both directions.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Service;
using SydeLix.MultiFamily.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace SydeLix.MultiFamily.ViewModels
{
    /// <summary>
    /// IsBusy is raised around each server round trip and cleared in a finally block, so the busy
    /// state is released even when a request throws.
    /// </summary>
    public class StaffViewModel : BaseViewModel
    {
        #region Properties

        /// <summary>
        /// Starts true, but InitData sets it to false once it runs while online, so the form is
        /// hidden until Add or Edit is chosen.
        /// </summary>
        private bool _IsEditMode = true;
        public bool IsEditMode
        {
            get => _IsEditMode;
            set => Set(ref _IsEditMode, value);
        }

        private bool _IsCheckedStaff = true;
        public bool IsCheckedStaff
        {
            get => _IsCheckedStaff;
            set => Set(ref _IsCheckedStaff, value);
        }

        private bool _IsCheckedStaffKey = false;
        public bool IsCheckedStaffKey
        {
            get => _IsCheckedStaffKey;
            set
            {
                // The guard means the key list is fetched only when the value changes from false
                // to true; setting true again or setting false never triggers a reload.
                if (_IsCheckedStaffKey != value)
                {
                    Set(ref _IsCheckedStaffKey, value);

                    if (value)
                    {
                        RefreshKeyList();
                    }
                }
            }
        }

        /// <summary>
        /// Read straight from the current property on each get; no change notification is raised
        /// for it here, so bindings see whatever the property holds when they read it.
        /// </summary>
        public bool IsSupportTenantProhibit
        {
            get
            {
                return BindingSvc.CurrentProperty.UseTenantProhibit;
            }
        }


        private ObservableCollection<StaffModel> _staffList;
        public ObservableCollection<StaffModel> StaffList
        {
            get => _staffList;
            set => Set(ref _staffList, value);
        }

        private ObservableCollection<StaffKeyModel> _StaffKeyList;
        public ObservableCollection<StaffKeyModel> StaffKeyList
        {
            get => _StaffKeyList;
            set => Set(ref _StaffKeyList, value);
        }

        private StaffModel _SelectedStaff;
        public StaffModel SelectedStaff
        {
            get => _SelectedStaff;
            set => Set(ref _SelectedStaff, value);
        }

        private string _Name;
        public string Name
        {
            get => _Name;
            set => Set(ref _Name, value);
        }

        private string _PhoneNumber;
        public string PhoneNumber
        {
            get => _PhoneNumber;
            set => Set(ref _PhoneNumber, value);
        }

        /// <summary>
        /// Backs StaffRoleSelectedIndex; 0 to 4 are the five roles in the order used by both role
        /// switches, and -1 means no role, which ValidParam reports as IsEmptyRole.
        /// </summary>
        private int _StaffSelectedIndex = 0;
        public int StaffRoleSelectedIndex
        {
            get => _StaffSelectedIndex;
            set => Set(ref _StaffSelectedIndex, value);
        }

        private object _StaffRoleSelectedItem;
        public object StaffRoleSelectedItem
        {
            get => _StaffRoleSelectedItem;
            set => Set(ref _StaffRoleSelectedItem, value);
        }

        private string _CommitButtonText;
        public string CommitButtonText
        {
            get => _CommitButtonText;
            set => Set(ref _CommitButtonText, value);
        }

        private Country _Country;
        public Country Country
        {
            get => _Country;
            set => Set(ref _Country, value);
        }

        /// <summary>
        /// The staff member loaded by the edit command, or null in add mode and after any reset;
        /// commit reads it for the last-master check and for the ID it sends.
        /// </summary>
        private StaffModel EditStaff { get; set; } = null;

        /// <summary>
        /// This flag and the three that follow are the form's error flags: commit clears all four,
        /// ValidParam and the phone parse set them, and InitUIData clears them again.
        /// </summary>
        private bool _IsEmptyName;
        public bool IsEmptyName
        {
            get => _IsEmptyName;
            set => Set(ref _IsEmptyName, value);
        }

        private bool _IsEmptyPhone;
        public bool IsEmptyPhone
        {
            get => _IsEmptyPhone;
            set => Set(ref _IsEmptyPhone, value);
        }

        private bool _IsErrorPhoneWrong;
        public bool IsErrorPhoneWrong
        {
            get => _IsErrorPhoneWrong;
            set => Set(ref _IsErrorPhoneWrong, value);
        }

        private bool _IsEmptyRole;
        public bool IsEmptyRole
        {
            get => _IsEmptyRole;
            set => Set(ref _IsEmptyRole, value);
        }

        #endregion

        #region Commands

        private RelayCommand _CommitCommand;
        public ICommand CommitCommand
        {
            get => _CommitCommand ?? (_CommitCommand = new RelayCommand(OnExecute_CommitCommand));
        }
        private async void OnExecute_CommitCommand()
        {
            try
            {
                // Clears errors left from a previous attempt, because ValidParam only ever sets
                // flags to true and never clears them.
                IsEmptyName = IsEmptyRole = IsEmptyPhone = IsErrorPhoneWrong = false;

                // Checked before validation, so a user without master authority who picks any role
                // other than index 2 sees only the no-access popup.
                if (!VerifyRole(StaffRoleSelectedIndex)) { return; }

                // The return value is not used; the flags it sets are tested after the phone
                // parse, so empty-field and bad-phone errors can all appear together.
                ValidParam();

                if (EditStaff != null && EditStaff.RoleType == Enums.RoleType.MASTER)
                {
                    // Stops demoting the last master. Example: EditStaff is the only MASTER, so
                    // the count is 1; picking index 1 fails the check and shows a warning. With
                    // two masters the count is 2 and the change goes ahead.
                    if (StaffList.Where(o => o.RoleType == Enums.RoleType.MASTER).Count() <= 1 && StaffRoleSelectedIndex != 0)
                    {
                        PopupManagerInstance.ShowMessage(Properties.Resources.StaffEditfail, Properties.Resources.StaffEditfailTitle, Enums.PopupType.WARN, Enums.PopupBoxButton.CLOSE);
                        return;
                    }
                }

                string phoneNumber = string.Empty;
                // Parsing is skipped when the phone is empty, so an empty phone never also shows
                // as wrong. The parsed phoneNumber, not the raw input, is what gets sent to the
                // server.
                if (!IsEmptyPhone && !SydeLix.MultiFamily.Commons.Util.PhoneNumberParse(Country._code, PhoneNumber, out phoneNumber))
                {
                    IsErrorPhoneWrong = true;
                }

                if (IsEmptyName || IsEmptyRole || IsEmptyPhone || IsErrorPhoneWrong) { return; }

                // Turns the selected index into the role's description string for the request; any
                // index outside 0 to 4 gives an empty string.
                string role = "";
                switch (StaffRoleSelectedIndex)
                {
                    case 0: role = Enums.RoleType.MASTER.GetDescription(); break;
                    case 1: role = Enums.RoleType.MANAGER.GetDescription(); break;
                    case 2: role = Enums.RoleType.HOUSEKEEPING.GetDescription(); break;
                    case 3: role = Enums.RoleType.MANAGER_MOBILEKEY.GetDescription(); break;
                    case 4: role = Enums.RoleType.DOORLOCK_SETTING.GetDescription(); break;
                    default: role = string.Empty; break;
                }

                IsBusy = true;

                var server = ServerManager.GetInstance();

                // IsNew is set by EditModeType, so Add leads to RequestStaffAdd and Edit leads to
                // RequestStaffEdit.
                if (IsNew)
                {
                    var isComplete = await server.RequestStaffAdd(BindingSvc.CurrentProperty.HotelId, phoneNumber, Name, role);
                    if (isComplete)
                    {
                        // If the reload fails, the old StaffList stays in place but the success
                        // popup is still shown, because the add itself succeeded.
                        var newList = await server.RequestStaffList(BindingSvc.CurrentProperty.HotelId);

                        if (newList.Item1)
                        {
                            StaffList = newList.Item2.ToObservableCollection();
                        }
                        PopupManager.Instance.ShowMessage(Properties.Resources.AddCompleteStaff, Properties.Resources.AddCompleteStaffTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);

                        IsEditMode = false;
                        InitUIData();
                        EditStaff = null;
                    }
                    else
                    {
                        PopupManager.Instance.ShowError();
                    }
                }
                else
                {
                    // Sends EditStaff's ID, and falls back to SelectedStaff only when no staff
                    // member was loaded through the edit command.
                    var result = await server.RequestStaffEdit(BindingSvc.CurrentProperty.HotelId, phoneNumber, Name, role, (EditStaff ?? SelectedStaff).ID);
                    if (result.Item1)
                    {
                        var newList = await server.RequestStaffList(BindingSvc.CurrentProperty.HotelId);

                        if (newList.Item1)
                        {
                            StaffList = newList.Item2.ToObservableCollection();
                        }
                        PopupManager.Instance.ShowMessage(Properties.Resources.EditCompleteStaff, Properties.Resources.EditCompleteStaffTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);

                        IsEditMode = false;
                        InitUIData();
                        EditStaff = null;
                    }
                    else
                    {
                        PopupManager.Instance.ShowError();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in validation, parsing or the requests is logged and shown as a
                // generic error; the finally block still clears IsBusy.
                L.Error(L.T.APP, ex.ToString());

                PopupManagerInstance.ShowError();
            }
            finally
            {
                IsBusy = false;
            }
        }

        private RelayCommand _TenantProhibitCommand;
        public ICommand TenantProhibitCommand
        {
            get => _TenantProhibitCommand ?? (_TenantProhibitCommand = new RelayCommand(OnExecute_TenantProhibitCommand));
        }
        private void OnExecute_TenantProhibitCommand()
        {
            // Sends the page type through the default messenger; whatever listens for
            // NavigationPageType switches to the tenant-prohibit page.
            Messenger.Default.Send(Enums.NavigationPageType.TENANT_PROHIBIT);
        }

        private RelayCommand _AddCommand;
        public ICommand AddCommand
        {
            get => _AddCommand ?? (_AddCommand = new RelayCommand(OnExecute_AddCommand));
        }
        private void OnExecute_AddCommand()
        {
            // Only the mode, IsNew and the button text change; Name, PhoneNumber, Country and
            // EditStaff keep any values already present.
            EditModeType(true);
        }

        private RelayCommand _ExitCommand;
        public ICommand ExitCommand
        {
            get => _ExitCommand ?? (_ExitCommand = new RelayCommand(OnExecute_ExitCommand));
        }
        private void OnExecute_ExitCommand()
        {
            // Leaves the form without saving: it hides the form, clears the fields and error
            // flags, and drops the edited staff reference.
            IsEditMode = false;
            InitUIData();
            EditStaff = null;
        }

        #endregion

        private bool ValidParam()
        {
            if (string.IsNullOrWhiteSpace(Name))
            {
                IsEmptyName = true;
            }

            // A missing Country counts as an empty phone, because the number cannot be parsed or
            // sent without a country code.
            if (string.IsNullOrWhiteSpace(PhoneNumber) || Country == null)
            {
                IsEmptyPhone = true;
            }

            if (StaffRoleSelectedIndex == -1)
            {
                IsEmptyRole = true;
            }

            if (IsEmptyName || IsEmptyRole || IsEmptyPhone)
            {
                return false;
            }

            return true;
        }

        private RelayCommand<object> _EditStaffCommand;
        public ICommand EditStaffCommand
        {
            get => _EditStaffCommand ?? (_EditStaffCommand = new RelayCommand<object>(OnExecute_EditStaffCommand));
        }
        private void OnExecute_EditStaffCommand(object param)
        {
            // Anything passed that is not a StaffModel is ignored without a message.
            var sm = param as StaffModel;
            if (sm != null)
            {
                if (VerifyRole(sm))
                {
                    EditStaff = sm;
                    EditModeType(false);
                    Name = sm.Name;

                    // Splits the stored full number into a country and the local part shown in the
                    // form; the third value of the tuple is discarded.
                    var (country, phoneNumber, _) = Util.GetPhoneNumber(sm.PhoneNumber);
                    Country = country;
                    PhoneNumber = phoneNumber;

                    switch (sm.RoleType)
                    {
                        case Enums.RoleType.MASTER: { StaffRoleSelectedIndex = 0; break; }
                        case Enums.RoleType.MANAGER: { StaffRoleSelectedIndex = 1; break; }
                        case Enums.RoleType.HOUSEKEEPING: { StaffRoleSelectedIndex = 2; break; }
                        case Enums.RoleType.MANAGER_MOBILEKEY: { StaffRoleSelectedIndex = 3; break; }
                        case Enums.RoleType.DOORLOCK_SETTING: { StaffRoleSelectedIndex = 4; break; }
                        // An unknown role clears both the item and the index, so committing
                        // without choosing a role flags IsEmptyRole.
                        default: { StaffRoleSelectedItem = null; StaffRoleSelectedIndex = -1; break; }
                    }
                }
            }
        }

        private RelayCommand<object> _DeleteStaffCommand;
        public ICommand DeleteStaffCommand
        {
            get => _DeleteStaffCommand ?? (_DeleteStaffCommand = new RelayCommand<object>(OnExecute_DeleteStaffCommand));
        }
        private async void OnExecute_DeleteStaffCommand(object param)
        {
            var sm = param as StaffModel;
            if (sm != null)
            {
                if (VerifyRole(sm))
                {
                    if (sm.RoleType == Enums.RoleType.MASTER)
                    {
                        // The last remaining MASTER cannot be deleted: with one master the count
                        // is 1 and a warning is shown, while with two the deletion goes on to the
                        // confirmation step.
                        if (StaffList.Where(s => s.RoleType == Enums.RoleType.MASTER).Count() <= 1)
                        {
                            PopupManagerInstance.ShowMessage(Properties.Resources.StaffDeletefail, Properties.Resources.StaffDeletefailTitle, Enums.PopupType.WARN, Enums.PopupBoxButton.CLOSE);
                            return;
                        }
                    }

                    var regiResult = PopupManager.Instance.ShowMessage(Properties.Resources.DeleteStaffMessage, Properties.Resources.DeleteStaffTitle, Enums.PopupType.WARN, Enums.PopupBoxButton.CANCEL_DELETE);
                    // The dialog result is a nullable bool; only an explicit true deletes, and a
                    // null or false result cancels.
                    if (regiResult != null && (bool)regiResult)
                    {
                        try
                        {
                            IsBusy = true;

                            var server = ServerManager.GetInstance();
                            var success = await server.RequestStaffDelete(BindingSvc.CurrentProperty.HotelId, sm.ID);
                            if (!success)
                            {
                                PopupManager.Instance.ShowError();
                                // This early return still passes through the finally block, so
                                // IsBusy is cleared on failure.
                                return;
                            }

                            var staffList = await server.RequestStaffList(BindingSvc.CurrentProperty.HotelId);
                            if (staffList.Item1)
                            {
                                StaffList = staffList.Item2.ToObservableCollection();
                            }
                            // Resets the form after the deletion, since the removed member may
                            // have been loaded into it.
                            InitUIData();
                            IsEditMode = false;
                            EditStaff = null;
                        }
                        catch (Exception ex)
                        {
                            L.Error(L.T.APP, ex.ToString());

                            PopupManagerInstance.ShowError();
                        }
                        finally
                        {
                            IsBusy = false;
                        }
                    }
                }
            }
        }

        private RelayCommand<object> _StaffIssuekeyCommand;
        public ICommand StaffIssuekeyCommand
        {
            get => _StaffIssuekeyCommand ?? (_StaffIssuekeyCommand = new RelayCommand<object>(OnExecute_StaffIssuekeyCommand));
        }
        private void OnExecute_StaffIssuekeyCommand(object param)
        {
            var sm = param as StaffModel;
            if (sm != null)
            {
                if (VerifyRole(sm))
                {
                    // Sends the navigation request first, then the chosen staff model with
                    // STAFF_KEY as its token, so only receivers registered under that token get
                    // the model.
                    MessengerInstance.Send(Enums.NavigationPageType.STAFF_KEY);
                    MessengerInstance.Send(sm, Enums.NavigationPageType.STAFF_KEY);
                }
            }
        }

        private RelayCommand<object> _DeleteStaffKeyCommand;
        public ICommand DeleteStaffKeyCommand
        {
            get => _DeleteStaffKeyCommand ?? (_DeleteStaffKeyCommand = new RelayCommand<object>(OnExecute_DeleteStaffKeyCommand));
        }
        private async void OnExecute_DeleteStaffKeyCommand(object param)
        {
            var sm = param as StaffKeyModel;
            if (sm != null)
            {
                var result = PopupManagerInstance.ShowMessage(Properties.Resources.DeleteStaffKeyMessage, Properties.Resources.DeleteStaffKeyTitle, Enums.PopupType.WARN, Enums.PopupBoxButton.CANCEL_DELETE);
                // No VerifyRole check is made here; permission is left to the server, whose "403"
                // error code below is shown as no access.
                if (result.Value)
                {
                    var server = ServerManager.GetInstance();

                    var (value, errorCode) = await server.RequestStaffKeysDelete(BindingSvc.CurrentProperty.HotelId, sm.Id);
                    if (!value)
                    {
                        if(errorCode == "403")
                        {
                            PopupManagerInstance.ShowMessage(Properties.Resources.NoAccess, null, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                        }
                        else
                        {
                            PopupManagerInstance.ShowError();
                        }
                        return;
                    }

                    // Reloads keys from the server rather than removing the row locally, so the
                    // list and building names match the server.
                    RefreshKeyList();
                }
            }
        }


        private RelayCommand<object> _ReIssueStaffKeyCommand;
        public ICommand ReIssueStaffKeyCommand
        {
            get => _ReIssueStaffKeyCommand ?? (_ReIssueStaffKeyCommand = new RelayCommand<object>(OnExecute_ReIssueStaffKeyCommand));
        }

        private void OnExecute_ReIssueStaffKeyCommand(object param)
        {
            var staff = param as StaffKeyModel;

            if (staff != null)
            {
                // Maps the key's grantee back to a member of the loaded StaffList, because
                // permission and navigation work on StaffModel.
                var staffModel = StaffList.FirstOrDefault(o => o.ID == staff.Grantee.Id);

                if (staffModel != null)
                {
                    if (VerifyRole(staffModel))
                    {
                        MessengerInstance.Send(Enums.NavigationPageType.STAFF_KEY);
                        MessengerInstance.Send(staffModel, Enums.NavigationPageType.STAFF_KEY);
                    }

                    // Returns even when VerifyRole fails, because VerifyRole has already shown its
                    // no-access popup; the generic error below covers only a missing key or
                    // grantee.
                    return;
                }
            }

            PopupManagerInstance.ShowError();
        }

        public override async void InitData()
        {
            try
            {
                // When offline nothing is loaded and no state changes, so the lists keep whatever
                // they held before.
                if (NetworkStatusManager.Instance.IsOnline)
                {
                    IsBusy = true;

                    IsEditMode = false;
                    EditStaff = null;

                    var server = ServerManager.GetInstance();
                    var staffList = await server.RequestStaffList(BindingSvc.CurrentProperty.HotelId);
                    if (staffList.Item1)
                    {
                        StaffList = staffList.Item2.ToObservableCollection();
                    }


                    var keyList = await server.RequestStaffKeys(BindingSvc.CurrentProperty.HotelId);
                    if (keyList.Item1)
                    {
                        // Keys are sorted newest first. Unlike RefreshKeyList, this load does not
                        // fill BuildingName.
                        StaffKeyList = keyList.Item2.OrderByDescending(o => o.CreatedAt).ToList().ToObservableCollection();
                    }

                    // Reset last, so the form's Country default comes from the property after both
                    // lists load.
                    InitUIData();
                }
            }
            catch (Exception ex)
            {
                L.Error(L.T.APP, ex.ToString());
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void InitUIData()
        {
            Name = string.Empty;
            PhoneNumber = string.Empty;
            // Clears the role selection item; the error flags are cleared as well, so a fresh form
            // shows no errors.
            StaffRoleSelectedItem = null;

            IsEmptyRole = false;
            IsEmptyName = false;
            IsEmptyPhone = false;
            IsErrorPhoneWrong = false;
            IsCheckedStaff = true;

            // First needs a country whose _code equals the property's country; if none matches it
            // throws.
            Country = BindingSvc.Countries.First(it => it._code.Equals(BindingSvc.CurrentProperty.Country));
        }

        #region User Info

        private bool _isNew;
        public bool IsNew
        {
            get => _isNew;
            set => Set(ref _isNew, value);
        }

        /// <summary>
        /// Shared by Add (isNew true) and Edit (isNew false): it shows the form, records which
        /// server request commit will use, and sets the matching button label.
        /// </summary>
        private void EditModeType(bool isNew)
        {
            IsEditMode = true;
            IsNew = isNew;
            if (isNew)
            {
                CommitButtonText = Properties.Resources.StaffAddButton;
            }
            else
            {
                CommitButtonText = Properties.Resources.StaffEditButton;
            }
        }

        #endregion

        /// <summary>
        /// Async void, so callers like the IsCheckedStaffKey setter and key deletion continue
        /// without waiting; errors are handled here by logging, nulling StaffKeyList and showing an
        /// error.
        /// </summary>
        private async void RefreshKeyList()
        {
            try
            {
                IsBusy = true;

                var server = ServerManager.GetInstance();
                var keyList = await server.RequestStaffKeys(BindingSvc.CurrentProperty.HotelId);
                if (keyList.Item1)
                {
                    StaffKeyList = keyList.Item2.OrderByDescending(o => o.CreatedAt).ToList().ToObservableCollection();
                    foreach(var staffKey in StaffKeyList)
                    {
                        // Only keys that resolve to a room get a building name; the rest keep
                        // whatever BuildingName they came with.
                        var roomId = staffKey.FindRoomIdForMobileKey();
                        if (roomId != null)
                        {
                            var room = BindingSvc.CurrentProperty.FindRoom(roomId);
                            // Looks up the room's building in the current property; if no building
                            // Id matches, the name is set to null.
                            var buildingName = BindingSvc.CurrentProperty.Buildings.FirstOrDefault(b => b.Id.Equals(room.BuildingId))?.Name;
                            staffKey.BuildingName = buildingName;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                StaffKeyList = null;
                L.Error(L.T.APP, ex.ToString());

                PopupManagerInstance.ShowError();
            }
            finally
            {
                IsBusy = false;
            }
        }

        private bool VerifyRole(StaffModel staff)
        {
            // Users with master authority pass for every staff member. For everyone else, acting
            // on a MASTER is refused, and acting on a MANAGER is refused unless its phone number
            // equals the session's own number.
            if (!BindingSvc.CurrentProperty.IsMasterAuth)
            {
                // Example: a non-master session with phone A may edit the MANAGER whose phone is
                // A, and any HOUSEKEEPING member, but not a MANAGER with phone B.
                if (staff.RoleType == Enums.RoleType.MASTER || (staff.RoleType == Enums.RoleType.MANAGER && staff.PhoneNumber != ServerManager.GetInstance().Session.PhoneNumber))
                {
                    PopupManagerInstance.ShowMessage(Properties.Resources.NoAccess, null, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                    return false;
                }
            }
            
            return true;
        }

        private bool VerifyRole(int selecteIdex)
        {
            if (!BindingSvc.CurrentProperty.IsMasterAuth)
            {
                // Without master authority, the only role that may be assigned on commit is index
                // 2, HOUSEKEEPING; every other index shows the no-access popup.
                if(selecteIdex != 2)
                {
                    PopupManagerInstance.ShowMessage(Properties.Resources.NoAccess, null, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                    return false;
                }
            }

            return true;
        }
    }
}
