/*
 * Top-level view model that decides which page is shown and which menu sections appear selected.
 * It listens on the messenger for login results, page-change requests and go-to-main requests.
 * Every page change goes through NavigateView, which assigns CurrentPage (so the new page's
 * InitData runs) and resets the menu flags. The constructor starts a background task that either
 * restores a saved session from settings and checks it with the server, or shows the login page
 * directly. A true login result starts the local server and opens the property list. A false
 * result logs out when online, destroys the session and returns to login.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.MessengerClass;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;
using SydeLix.MultiFamily.Views;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.IO;
using static SydeLix.MultiFamily.ViewModels.ReportViewModel;
using CommonServiceLocator;
using SydeLix.MultiFamily.LocalServer;
using NavigationPageType = Enums.NavigationPageType;
using PopupType = Enums.PopupType;
using PopupBoxButton = Enums.PopupBoxButton;

namespace SydeLix.MultiFamily.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// 자동 로그인 테스트
        /// </summary>
        public string SelectedId { get; private set; }

        /// <summary>
        /// 서버 URL
        /// </summary>
        public string Server { get; private set; }

        /// <summary>
        /// 로그인 여부
        /// </summary>
        private bool _IsLogin = default;
        /// <summary>
        /// Unlike the Set-based properties, this raises PropertyChanged on every assignment, even
        /// when the value does not change.
        /// </summary>
        public bool IsLogin { get => _IsLogin; set { _IsLogin = value; RaisePropertyChanged(nameof(IsLogin)); } }

        public bool IsDebug { get; private set; } = Global.IsDebug;

        /// <summary>
        /// 로딩창 표시 여부
        /// </summary>
        private bool _IsLoading = default;
        /// <summary>
        /// The setter can run on the constructor's thread-pool task, so the popup calls are queued
        /// to the UI dispatcher with BeginInvoke. The popup therefore appears or closes after the
        /// setter has already returned.
        /// </summary>
        public bool IsLoading
        {
            get => _IsLoading;
            set
            {
                // Returning early on an unchanged value keeps repeated true assignments from
                // queuing a second loading popup.
                if (_IsLoading == value)
                    return;

                Set(ref _IsLoading, value);
                if (value)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        PopupManager.Instance.ShowLoading();
                    }), null);
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        PopupManager.Instance.CloseLoading();
                    }), null);
                }
            }
        }

        /// <summary>
        /// 화면 전환
        /// </summary>
        private BaseViewModel _CurrentPage = default;
        /// <summary>
        /// InitData runs on every assignment, even when the same page instance is assigned again
        /// and Set raises nothing. Navigating to the page already shown therefore reloads its data.
        /// The value must not be null, because InitData is called on it.
        /// </summary>
        public BaseViewModel CurrentPage
        {
            get => _CurrentPage;
            set
            {
                Set(ref _CurrentPage, value);
                value.InitData();
            }
        }

        private bool _IsMain = default;
        public bool IsMain { get => _IsMain; set => Set(ref _IsMain, value); }

        private bool _IsVisibleLeftMenu = default;
        public bool IsVisibleLeftMenu { get => _IsVisibleLeftMenu; set => Set(ref _IsVisibleLeftMenu, value); }

        private bool _IsVisibleGlobalMenu = default;
        public bool IsVisibleGlobalMenu { get => _IsVisibleGlobalMenu; set => Set(ref _IsVisibleGlobalMenu, value); }

        private bool _isProperty;
        public bool IsProperty { get => _isProperty; set => Set(ref _isProperty, value); }

        private bool _IsIssue;
        public bool IsIssue { get => _IsIssue; set => Set(ref _IsIssue, value); }

        private bool _IsStaff;
        public bool IsStaff { get => _IsStaff; set => Set(ref _IsStaff, value); }

        private bool _IsLog;
        public bool IsLog { get => _IsLog; set => Set(ref _IsLog, value); }

        private bool _IsCheckedSetting;
        public bool IsCheckedSetting { get => _IsCheckedSetting; set => Set(ref _IsCheckedSetting, value); }

        private bool _IsCheckedAccount;
        public bool IsCheckedAccount { get => _IsCheckedAccount; set => Set(ref _IsCheckedAccount, value); }

        /// <summary>
        /// 사이트 정보
        /// </summary>
        private Session _SessionInfo;
        public Session SessionInfo { get => _SessionInfo; set => Set(ref _SessionInfo, value); }

        /// <summary>
        /// Records the last type passed to NavigateView. GlobalClickCommand uses it to decide
        /// whether to hide the global menu and which page to return to.
        /// </summary>
        private NavigationPageType _currentViewType = NavigationPageType.LOGIN;

        #region " Constructor "

        /// <summary>
        /// The handlers are registered before the background task starts, so the LoginMessage sent
        /// by auto-login reaches this instance.
        /// </summary>
        public MainViewModel()
        {
            L.Debug(L.T.LS, $"{nameof(MainViewModel)}({this})");

            // 로그인
            Messenger.Default.Register<LoginMessage>(this, OnReceiveLoginResult);

            // 화면 전환
            Messenger.Default.Register<NavigationPageType>(this, OnReceiveChangeView);

            // 메인 전환. 카드 읽기같은곳에서 사용함
            Messenger.Default.Register<INavigateMain>(this, OnReceiveToMain);

            // This runs on a thread-pool thread. Property changes and navigation in here happen
            // off the UI thread, except the loading popup, which IsLoading dispatches itself.
            Task.Factory.StartNew(() =>
            {
                if (Settings.Default.IsAutoLogin)
                {
                    L.Debug(L.T.LS, $"{nameof(MainViewModel)} AutoLogin");

                    try
                    {
                        IsLoading = true;
                        var server = ServerManager.GetInstance();

                        CardModuleManager.RefreshInstance();

                        // Rebuilds the session from the values saved in settings, so
                        // RequestSession can check them with the server.
                        server.Session = new Service.Session()
                        {
                            ApiKey = Settings.Default.SessionKey,
                            Id = Settings.Default.SessionId,
                            Name = Settings.Default.SessionName,
                            CreateDate = Settings.Default.SessionCreateTime,
                        };

                        // Reading task.Result blocks this background thread until the request
                        // finishes. A failure surfaces as an exception that the catch below
                        // handles.
                        var task = server.RequestSession();
                        // A missing response or a 4xx or 5xx status discards the saved session
                        // and returns to the login screen. Every other status, including 0 (no
                        // answer), is treated as a success and sends LoginMessage(true).
                        if (task.Result == null || (int)task.Result.StatusCode >= 400)
                        {
                            server.DestroySession();
                            NavigateView(NavigationPageType.LOGIN);
                            IsLoading = false;
                        }
                        else
                        {
                            // The login result goes through the messenger to OnReceiveLoginResult,
                            // which calls UpdateLogin(true) and opens the property list.
                            Messenger.Default.Send(new LoginMessage(true));
                        }
                    }
                    catch (System.Exception e)
                    {
                        // Any exception is handled the same way as a rejected session: the session
                        // is destroyed and the login page shown, with an error popup added.
                        L.Error(L.T.APP, e.ToString());
                        ServerManager.GetInstance().DestroySession();
                        NavigateView(NavigationPageType.LOGIN);
                        IsLoading = false;
                        PopupManagerInstance.ShowError();
                    }
                }
                else
                {
                    // Without auto-login, the login page is assigned directly rather than through
                    // NavigateView, so the menu flags keep their defaults.
                    CurrentPage = ServiceLocator.Current.GetInstance<LoginViewModel>();
                }
            });
        }

        #endregion End of " Constructor "

        #region " Message Event "

        /// <summary>
        ///  화면전환
        /// </summary>
        private void OnReceiveChangeView(NavigationPageType pageType)
        {
            NavigateView(pageType);
        }

        /// <summary>
        /// 메인으로 이동
        /// </summary>
        private void OnReceiveToMain(INavigateMain value)
        {
            // Navigation to the property list happens only when PopupManager.ShowKioskMode()
            // returns true.
            if (PopupManager.ShowKioskMode()) { NavigateView(NavigationPageType.SELECT_PROPERTY); }
        }

        /// <summary>
        /// 로그인 결과 수신
        /// </summary>
        private void OnReceiveLoginResult(LoginMessage result)
        {
            // Server is cleared on every login result, success or not.
            Server = string.Empty;
            UpdateLogin(result.IsLogin);
        }

        #endregion End of " Message Event "

        /// <summary>
        /// Declared async void, so nothing can await it. The outer catch keeps any exception from
        /// escaping: it logs the exception and shows an error popup instead.
        /// </summary>
        private async void UpdateLogin(bool value)
        {
            try
            {
                IsLogin = value;

                if (value)
                {
                    // Copies the session object that ServerManager holds after a successful login,
                    // for display bindings.
                    SessionInfo = ServerManager.GetInstance().Session;

                    L.Debug(L.T.LS, "NavigateView To Main");
                    NavigateView(NavigationPageType.SELECT_PROPERTY);
                    // Seeds the return target of GlobalClickCommand, so leaving the global menu
                    // right after login goes back to the property list.
                    _last = NavigationPageType.SELECT_PROPERTY;

                    // The local server start and the removal of old download files have their own
                    // try block. A failure there is only logged and does not undo the login or the
                    // navigation above.
                    try
                    {
                        LocalServerManager.Instance.Start();

                        // 로그인 성공시 이전 다운로드 경로 삭제
                        if (System.IO.Directory.Exists(Global.UPDATE_PATH_PREFIX))
                            System.IO.Directory.Delete(Global.UPDATE_PATH_PREFIX, true);
                    }
                    catch (System.Exception e)
                    {
                        L.Error(L.T.APP, $"LocalServerManager Exception - {e}");
                    }
                }
                else
                {
                    var server = ServerManager.GetInstance();
                    // Offline, the logout request is skipped. In both branches the local session
                    // is destroyed before returning to the login page.
                    if (NetworkStatusManager.Instance.IsOnline)
                    {
                        // The logout is awaited, so the session is destroyed only after the server
                        // has answered or failed.
                        var task = await server.RequestLogOut();
                        // A null response also counts as a failure here.
                        if (task?.IsSuccessful != true)
                        {
                            L.Error(L.T.APP, "logout fail " + task?.Content);
                        }

                        server.DestroySession();
                    }
                    else
                    {
                        server.DestroySession();
                    }
                    NavigateView(NavigationPageType.LOGIN);
                }
            }
            catch (System.Exception e)
            {
                L.Error(L.T.APP, e.ToString());
                PopupManagerInstance.ShowError();
            }
        }

        /// <summary>
        /// 화면 전환
        /// </summary>
        private void NavigateView(NavigationPageType pageType)
        {
            L.Debug(L.T.LS, $"NavigateView page type : {pageType}");

            // Defaults for every page: left menu shown, global menu hidden, IsMain false.
            // Individual cases override them below.
            IsVisibleLeftMenu = true;
            IsVisibleGlobalMenu = false;
            IsMain = false;

            // This is updated even for types that change nothing else, such as CREATE_ACCOUNT. It
            // is also updated for numeric values with no matching case.
            _currentViewType = pageType;

            switch (pageType)
            {
                // 로그인
                case NavigationPageType.LOGIN:
                    // Pre-login pages and the property list hide the left menu and clear all four
                    // section highlights.
                    IsVisibleLeftMenu = false;
                    CurrentPage = ServiceLocator.Current.GetInstance<LoginViewModel>();
                    IsProperty = false;
                    IsIssue = false;
                    IsStaff = false;
                    IsLog = false;
                    break;
                // 비밀번호 찾기
                case NavigationPageType.FIND_PASSWORD:
                    IsVisibleLeftMenu = false;
                    CurrentPage = ServiceLocator.Current.GetInstance<FindPasswordViewModel>();
                    IsProperty = false;
                    IsIssue = false;
                    IsStaff = false;
                    IsLog = false;
                    break;
                // 분류화면 (호텔, 고시원) 선택
                case NavigationPageType.VIEW_CATEGORY:
                    IsVisibleLeftMenu = false;
                    CurrentPage = ServiceLocator.Current.GetInstance<ViewCategoryViewModel>();
                    IsProperty = false;
                    IsIssue = false;
                    IsStaff = false;
                    IsLog = false;
                    break;
                // 계정에 따른 사업장 리스트
                case NavigationPageType.SELECT_PROPERTY:
                    // While this is null, PropertyExecute refuses to open the building page.
                    BindingSvc.CurrentProperty = null;    //최상위로 돌아오면 Clear.
                    IsVisibleLeftMenu = false;
                    CurrentPage = ServiceLocator.Current.GetInstance<SelectPropertyViewModel>();
                    IsProperty = false;
                    IsIssue = false;
                    IsStaff = false;
                    IsLog = false;
                    break;
                // 건물 리스트
                case NavigationPageType.BUILDING_MAIN:
                    // Building, floor and room pages and their edit pages select the Property
                    // section. The left menu stays visible from the defaults, except for
                    // EDIT_PROPERTY, which hides it.
                    CurrentPage = ServiceLocator.Current.GetInstance<PropertyBuildingViewModel>();
                    IsProperty = true;
                    IsIssue = false;
                    IsStaff = false;
                    IsLog = false;
                    break;
                // 층리스트
                case NavigationPageType.FLOOR_MAIN:
                    CurrentPage = ServiceLocator.Current.GetInstance<PropertyFloorViewModel>();
                    IsProperty = true;
                    IsIssue = false;
                    IsStaff = false;
                    IsLog = false;
                    break;
                // 브랜드 별 방 리스트
                case NavigationPageType.HOUSE_ROOM:
                    CurrentPage = ServiceLocator.Current.GetInstance<PropertyRoomViewModel>();
                    IsProperty = true;
                    IsIssue = false;
                    IsStaff = false;
                    IsLog = false;
                    break;

                // 일정 (예약) 관리 에 따른 예약상태 변경 화면
                case NavigationPageType.ISSUE_CALENDAR:
                    // The calendar, reservation edit and key-issue pages all select the Issue
                    // section.
                    CurrentPage = ServiceLocator.Current.GetInstance<IssueCalendarViewModel>();
                    IsProperty = false;
                    IsIssue = true;
                    IsStaff = false;
                    IsLog = false;
                    break;

                // 예약 편집
                case NavigationPageType.EDIT_RESERVATION:
                    CurrentPage = ServiceLocator.Current.GetInstance<EditReservationViewModel>();
                    IsProperty = false;
                    IsIssue = true;
                    IsStaff = false;
                    IsLog = false;
                    break;

                // 직원 목록
                case NavigationPageType.STAFF_MAIN:
                    CurrentPage = ServiceLocator.Current.GetInstance<StaffViewModel>();
                    IsProperty = false;
                    IsIssue = false;
                    IsStaff = true;
                    IsLog = false;
                    break;

                // 직원카드 관리
                case NavigationPageType.STAFF_KEY:
                    CurrentPage = ServiceLocator.Current.GetInstance<StaffCardViewModel>();
                    IsProperty = false;
                    IsIssue = false;
                    IsStaff = true;
                    IsLog = false;
                    break;

                // 사업장 수정
                case NavigationPageType.EDIT_PROPERTY:
                    IsVisibleLeftMenu = false;
                    CurrentPage = ServiceLocator.Current.GetInstance<EditPropertyViewModel>();
                    IsProperty = true;
                    IsIssue = false;
                    IsStaff = false;
                    IsLog = false;
                    break;
                // 건물 수정
                case NavigationPageType.EDIT_BUILDING:
                    CurrentPage = ServiceLocator.Current.GetInstance<EditBuildingViewModel>();
                    IsProperty = true;
                    IsIssue = false;
                    IsStaff = false;
                    IsLog = false;
                    break;
                // 층 편집
                case NavigationPageType.EDIT_FLOOR:
                    CurrentPage = ServiceLocator.Current.GetInstance<EditFloorViewModel>();
                    IsProperty = true;
                    IsIssue = false;
                    IsStaff = false;
                    IsLog = false;
                    break;
                // 방 리스트 편집 화면
                case NavigationPageType.EDIT_HOUSE_ROOM:
                    CurrentPage = ServiceLocator.Current.GetInstance<EditRoomViewModel>();
                    IsProperty = true;
                    IsIssue = false;
                    IsStaff = false;
                    IsLog = false;
                    break;
                // 방 상세 편집 화면
                case NavigationPageType.EDIT_HOUSE_DETAIL:
                    CurrentPage = ServiceLocator.Current.GetInstance<EditRoomDetailViewModel>();
                    IsProperty = true;
                    IsIssue = false;
                    IsStaff = false;
                    IsLog = false;
                    break;

                // 설정
                case NavigationPageType.GLOBAL_SETTING:
                    // The global pages show both menus and leave the four section flags as they
                    // were. Only IsCheckedSetting is set here; IsCheckedAccount keeps its previous
                    // value.
                    CurrentPage = ServiceLocator.Current.GetInstance<GlobalSettingViewModel>();
                    IsCheckedSetting = true;
                    IsVisibleLeftMenu = true;
                    IsVisibleGlobalMenu = true;
                    break;

                // 이용약관
                case NavigationPageType.GLOBAL_SERVICE:
                    CurrentPage = ServiceLocator.Current.GetInstance<GlobalServiceViewModel>();
                    IsVisibleLeftMenu = true;
                    IsVisibleGlobalMenu = true;
                    break;

                // 권한 설정 및 계정 관리
                case NavigationPageType.GLOBAL_ACCOUNT:
                    CurrentPage = ServiceLocator.Current.GetInstance<GlobalAccountViewModel>();
                    IsVisibleLeftMenu = true;
                    IsVisibleGlobalMenu = true;
                    IsCheckedSetting = false;
                    IsCheckedAccount = true;
                    break;

                // 권한 부여
                case NavigationPageType.CREATE_ACCOUNT: break;

                // 파일 다운로드
                case NavigationPageType.GLOBAL_HELP:
                    CurrentPage = ServiceLocator.Current.GetInstance<GlobalHelpViewModel>();
                    IsVisibleLeftMenu = true;
                    IsVisibleGlobalMenu = true;
                    break;

                // 리포트 (운영활동)
                case NavigationPageType.REPORT:
                    CurrentPage = ServiceLocator.Current.GetInstance<ReportViewModel>();
                    // The page is assigned first, so its InitData has already run. The null
                    // message is then sent with the REPORT token, which reaches only receivers
                    // registered under that token.
                    Messenger.Default.Send<UpdateVMMessage>(null, NavigationPageType.REPORT);
                    IsProperty = false;
                    IsIssue = false;
                    IsStaff = false;
                    IsLog = true;
                    break;

                // 발급 이력
                case NavigationPageType.ISSUE_KEY:
                    CurrentPage = ServiceLocator.Current.GetInstance<IssueKeyViewModel>();
                    IsProperty = false;
                    IsIssue = true;
                    IsStaff = false;
                    IsLog = false;
                    break;

                // 투숙객 접근제어
                case NavigationPageType.TENANT_PROHIBIT:
                    // The tenant access-control page is grouped under the Staff section.
                    CurrentPage = ServiceLocator.Current.GetInstance<TenantProhibitViewModel>();
                    IsProperty = false;
                    IsIssue = false;
                    IsStaff = true;
                    IsLog = false;
                    break;
            }
        }

        #region " Command "

        #region " AccountClickCommand "

        private ICommand _AccountClickCommand;
        public ICommand AccountClickCommand => _AccountClickCommand ?? (_AccountClickCommand = new RelayCommand(ExecuteAccountClickCommand));
        private void ExecuteAccountClickCommand()
        {
            // As with OnReceiveToMain, the account page opens only when ShowKioskMode() returns
            // true.
            if (PopupManager.ShowKioskMode()) { NavigateView(NavigationPageType.GLOBAL_ACCOUNT); }
        }

        #endregion End of " AccountClickCommand "

        #region " GlobalClickCommand "

        private ICommand _GlobalClickCommand;
        public ICommand GlobalClickCommand => _GlobalClickCommand ?? (_GlobalClickCommand = new RelayCommand(ExecuteGlobalClickCommand));
        /// <summary>
        /// The page that GlobalClickCommand returns to. It is set at login and just before the
        /// settings page opens.
        /// </summary>
        private NavigationPageType _last;

        /// <summary>
        /// Example: on STAFF_MAIN with IsVisibleGlobalMenu true and ShowKioskMode() true, _last
        /// becomes STAFF_MAIN and the settings page opens. A later call with the flag false
        /// navigates back to STAFF_MAIN.
        /// </summary>
        private void ExecuteGlobalClickCommand()
        {
            if (IsVisibleGlobalMenu)
            {
                // On the key-issue and calendar pages, the global menu is only hidden and no
                // navigation happens.
                if (new HashSet<NavigationPageType>() { NavigationPageType.ISSUE_KEY, NavigationPageType.ISSUE_CALENDAR }.Contains(_currentViewType))
                {
                    IsVisibleGlobalMenu = false;
                    return;
                }

                if (PopupManager.ShowKioskMode()) { _last = _currentViewType; NavigateView(NavigationPageType.GLOBAL_SETTING); }
                else { IsVisibleGlobalMenu = false; }
            }
            else
            {
                NavigateView(_last);
            }
        }

        #endregion End of " GlobalClickCommand "

        #region " GlobalClickMenuCommand "

        private ICommand _GlobalClickMenuCommand;
        public ICommand GlobalClickMenuCommand => _GlobalClickMenuCommand ?? (_GlobalClickMenuCommand = new RelayCommand<object>(ExecuteGlobalClickMenuCommand));
        private void ExecuteGlobalClickMenuCommand(object param)
        {
            // Parameters that fail to parse are ignored. Enum.TryParse also accepts numeric
            // strings whose value no member has. Such a value matches no case in NavigateView, so
            // only the menu defaults and _currentViewType change.
            if (param != null && Enum.TryParse(param.ToString(), out NavigationPageType option)) { NavigateView(option); }
        }

        #endregion End of " GlobalClickMenuCommand "

        #region " ClickMain "

        private ICommand _main;
        public ICommand ClickMain => _main ?? (_main = new RelayCommand<object>(MainExecute));
        private void MainExecute(object args)
        {
            // Going to the property list also clears BindingSvc.CurrentProperty inside
            // NavigateView.
            NavigateView(NavigationPageType.SELECT_PROPERTY);
        }

        #endregion End of " ClickMain "

        #region " ClickProperty "

        private ICommand _property;
        public ICommand ClickProperty => _property ?? (_property = new RelayCommand<object>(PropertyExecute));
        private void PropertyExecute(object args)
        {
            // CurrentProperty is set to null on the property list page. Without a chosen property
            // or without master authority, IsProperty is reset so the menu item does not appear
            // selected.
            if (BindingSvc.CurrentProperty?.IsMasterAuth != true)
            {
                PopupManager.Instance.ShowMessage(Resources.NoAccess, null, PopupType.INFO, PopupBoxButton.CLOSE, null);
                IsProperty = false;
                return;
            }

            NavigateView(NavigationPageType.BUILDING_MAIN);
        }

        #endregion End of " ClickProperty "

        #region " ClickIssue "

        private ICommand _issue;
        public ICommand ClickIssue => _issue ?? (_issue = new RelayCommand<object>(IssueExecute));
        private void IssueExecute(object args)
        {
            NavigateView(NavigationPageType.ISSUE_CALENDAR);
        }

        #endregion End of " ClickIssue "

        #region " ClickStaff "

        private ICommand _staff;
        public ICommand ClickStaff => _staff ?? (_staff = new RelayCommand<object>(StaffExecute));
        private void StaffExecute(object args)
        {
            NavigateView(NavigationPageType.STAFF_MAIN);
        }

        #endregion End of " ClickStaff "

        #region " ClickLog "

        private ICommand _log;
        public ICommand ClickLog => _log ?? (_log = new RelayCommand<object>(LogExecute));
        private void LogExecute(object args)
        {
            NavigateView(NavigationPageType.REPORT);
        }

        #endregion End of " ClickLog "

        #region " CardReadCommand "

        private ICommand _CardReadCommand;
        public ICommand CardReadCommand => _CardReadCommand ?? (_CardReadCommand = new RelayCommand(Excute_CardReadCommand));

        private void Excute_CardReadCommand()
        {
            // Read runs synchronously on the calling thread. The dialog opens only if it produced
            // card information; otherwise nothing is shown.
            var vm = ServiceLocator.Current.GetInstance<CardReadViewModel>();
            vm.Read();

            if (vm.CardInfo != null)
            {
                PopupManagerInstance.ShowDialog(vm, Resources.CardReadTitle);
            }
        }

        #endregion End of " CardReadCommand "

        #region " UpdateCommand "

        private ICommand _UpdateCommand;
        public ICommand UpdateCommand => _UpdateCommand ?? (_UpdateCommand = new RelayCommand(Excute_UpdateCommand));

        private void Excute_UpdateCommand()
        {
            // Starts Global.UrlUpdate as a process.
            Process.Start(Global.UrlUpdate);
        }

        #endregion End of " UpdateCommand "

        #region " NoticeCommand "

        private ICommand _NoticeCommand;

        public ICommand NoticeCommand { get => _NoticeCommand ?? (_NoticeCommand = new RelayCommand(Excute_NoticeCommand)); }

        private void Excute_NoticeCommand()
        {
            // Opens the same Global.UrlUpdate address as the update command.
            Process.Start(Global.UrlUpdate);
        }

        #endregion End of " NoticeCommand "

        #region " NetworkConfig "

        private ICommand _NetworkConfigCommand;
        public ICommand NetworkConfigCommand { get => _NetworkConfigCommand ?? (_NetworkConfigCommand = new RelayCommand(Excute_NetworkConfigCommand)); }

        private void Excute_NetworkConfigCommand()
        {
            // UseShellExecute is needed because NCPA.cpl is a Control Panel file, not an
            // executable. The shell opens the Windows Network Connections window with it.
            Process.Start(new ProcessStartInfo("NCPA.cpl") { UseShellExecute = true });
        }

        #endregion

        #endregion End of " Command "
    }
}
