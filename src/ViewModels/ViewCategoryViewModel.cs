/*
 * Main category menu. Each command sends a NavigationPageType as a message so that a listener
 * switches the page, and a refresh command reloads the current property. Only the property page
 * checks access: it needs the "master" role, and any other role gets a no-access message. The
 * property-selection command sends through the view model's MessengerInstance, while the others
 * use Messenger.Default.
 */
using GalaSoft.MvvmLight.Command;
using SydeLix.MultiFamily.Commons;
using static Enums;
using SydeLix.MultiFamily.Properties;

namespace SydeLix.MultiFamily.ViewModels
{
    public class ViewCategoryViewModel : BaseViewModel
    {
        /// <summary>
        /// Nothing is set up here; each command is created on its first access.
        /// </summary>
        public ViewCategoryViewModel()
        {
        }

        /// <summary>
        /// Each command is built once and then reused, so bindings always get the same instance.
        /// </summary>
        private RelayCommand _PropertyClickCommand;
        /// <summary>
        /// 기준정보 관련 메인 페이지로 이동
        /// </summary>
        public RelayCommand PropertyClickCommand => _PropertyClickCommand ??
            (_PropertyClickCommand = new RelayCommand(OnExcute_PropertyClickCommand));

        private void OnExcute_PropertyClickCommand()
        {
            // This is an exact, case-sensitive string comparison, so any other value, including
            // null, is refused.
            if (BindingSvc.CurrentProperty.Role != "master")
            {
                PopupManager.Instance.ShowMessage(Resources.NoAccess);
                return;
            }

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(NavigationPageType.BUILDING_MAIN);
        }

        private RelayCommand _IssueClickCommand;
        /// <summary>
        /// 카드 발행과 관련된 메인 페이지로 이동
        /// </summary>
        public RelayCommand IssueClickCommand => _IssueClickCommand ??
            (_IssueClickCommand = new RelayCommand(OnExcute_IssueClickCommand));

        private void OnExcute_IssueClickCommand()
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(NavigationPageType.ISSUE_CALENDAR);
        }

        private RelayCommand _StaffClickCommand;
        /// <summary>
        /// 계정관련 메인 페이지로 이동
        /// </summary>
        public RelayCommand StaffClickCommand => _StaffClickCommand ??
            (_StaffClickCommand = new RelayCommand(OnExcute_StaffClickCommand));

        private void OnExcute_StaffClickCommand()
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(NavigationPageType.STAFF_MAIN);
        }

        private RelayCommand _LogClickCommand;
        /// <summary>
        /// 리포트 페이지로 이동
        /// </summary>
        public RelayCommand LogClickCommand => _LogClickCommand ??
            (_LogClickCommand = new RelayCommand(OnExcute_LogClickCommand));

        private void OnExcute_LogClickCommand()
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(NavigationPageType.REPORT);
        }

        private RelayCommand _SelectPropertyCommand;
        /// <summary>
        /// 숙소 변경페이지로 이동
        /// </summary>
        public RelayCommand SelectPropertyCommand => _SelectPropertyCommand ??
            (_SelectPropertyCommand = new RelayCommand(Excute_SelectPropertyCommand));

        private void Excute_SelectPropertyCommand()
        {
            MessengerInstance.Send(NavigationPageType.SELECT_PROPERTY);
        }


        private RelayCommand _RefreshCommand;
        public RelayCommand RefreshCommand => _RefreshCommand ??
            (_RefreshCommand = new RelayCommand(OnExcute_RefreshCommand));

        /// <summary>
        /// async void: an exception from the refresh is logged and shown as an error, and IsBusy is
        /// always reset.
        /// </summary>
        private async void OnExcute_RefreshCommand()
        {
            // Set before the await so the view shows busy for the whole refresh.
            IsBusy = true;
            try
            {
                // Reloads the property that is currently selected, by its HotelId.
                await BindingSvc.RefreshProperty(BindingSvc.CurrentProperty.HotelId, true);
            }
            catch (System.Exception ex)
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
