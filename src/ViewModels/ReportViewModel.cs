/*
 * Hosts four report view models and keeps four bound check flags mutually exclusive, like a tab
 * strip. Setting any flag to true calls ChangeType, which clears the other three flags and
 * refreshes the matching child view model. Setting a flag to false only stores it and notifies.
 * InitData resolves the children and selects the key report only when the network is online;
 * otherwise it loads nothing.
 */
using CommonServiceLocator;

namespace SydeLix.MultiFamily.ViewModels
{
    public class ReportViewModel : BaseViewModel
    {

        #region Member variable

        private bool _IsCheckedIssueKey;
        private bool _IsCheckedProperty;
        private bool _IsCheckedStaff;
        private bool _IsCheckedMobile;
        private ReportKeyViewModel _ReportKeyVM;
        private ReportPropertyViewModel _ReportPropertyVM;
        private ReportStaffViewModel _ReportStaffVM;
        private ReportMobileKeyViewModel _ReportMobileVM;
        /// <summary>
        /// Holds the most recently selected report type, which ChangeType sets on every call.
        /// </summary>
        private reportType _currentType;
        #endregion
        #region Properties
        /// <summary>
        /// The explicit values 0 to 3 identify the four report kinds that ChangeType switches on.
        /// </summary>
        private enum reportType
        {
            KEY = 0,
            PROPERTY = 1,
            STAFF = 2,
            MOBILE = 3
        };



        public bool IsCheckedIssueKey
        {
            get => _IsCheckedIssueKey;
            set
            {
                // ChangeType runs before the backing field is set, so the child refresh happens
                // while this flag still holds its old value. Clearing the other flags passes
                // false, which does not re-enter ChangeType.
                if (value)
                {
                    ChangeType(reportType.KEY);
                }

                Set(ref _IsCheckedIssueKey, value);
            }
        }

        public bool IsCheckedProperty
        {
            get => _IsCheckedProperty;
            set
            {
                if (value)
                {
                    ChangeType(reportType.PROPERTY);
                }

                Set(ref _IsCheckedProperty, value);
            }
        }

        public bool IsCheckedStaff
        {
            get => _IsCheckedStaff;
            set
            {
                if (value)
                {
                    ChangeType(reportType.STAFF);
                }

                Set(ref _IsCheckedStaff, value);
            }
        }

        public bool IsCheckedMobile
        {
            get => _IsCheckedMobile;
            set
            {
                if (value)
                {
                    ChangeType(reportType.MOBILE);
                }

                Set(ref _IsCheckedMobile, value);
            }
        }
        public ReportKeyViewModel ReportKeyVM
        {
            get => _ReportKeyVM;
            set => Set(ref _ReportKeyVM, value);
        }

        public ReportPropertyViewModel ReportPropertyVM
        {
            get => _ReportPropertyVM;
            set => Set(ref _ReportPropertyVM, value);
        }

        public ReportStaffViewModel ReportStaffVM
        {
            get => _ReportStaffVM;
            set => Set(ref _ReportStaffVM, value);
        }

        public ReportMobileKeyViewModel ReportMobileVM
        {
            get => _ReportMobileVM;
            set => Set(ref _ReportMobileVM, value);
        }

        #endregion

        /// <summary>
        /// The children are resolved before IsCheckedIssueKey is set because that setter
        /// immediately calls ReportKeyVM.Refresh through ChangeType.
        /// </summary>
        public override void InitData()
        {
            if (NetworkStatusManager.Instance.IsOnline)
            {
                base.InitData();
                ReportKeyVM = ServiceLocator.Current.GetInstance<ReportKeyViewModel>();
                ReportPropertyVM = ServiceLocator.Current.GetInstance<ReportPropertyViewModel>();
                ReportStaffVM = ServiceLocator.Current.GetInstance<ReportStaffViewModel>();
                ReportMobileVM = ServiceLocator.Current.GetInstance<ReportMobileKeyViewModel>();
                IsCheckedIssueKey = true;
            }

        }

        #region State

        /// <summary>
        /// The body runs on the calling thread and clears the other flags before refreshing, so a
        /// refresh that throws reaches the caller with the other flags already cleared.
        /// </summary>
        private void ChangeType(reportType value)
        {
            // Each case clears the other three flags through their setters so that bindings are
            // notified, then refreshes only the chosen child.
            _currentType = value;
            switch (value)
            {
                case reportType.KEY:
                    {
                        IsCheckedMobile = false;
                        IsCheckedProperty = false;
                        IsCheckedStaff = false;
                        ReportKeyVM.Refresh();
                        break;
                    }

                case reportType.PROPERTY:
                    {
                        IsCheckedIssueKey = false;
                        IsCheckedMobile = false;
                        IsCheckedStaff = false;
                        ReportPropertyVM.Refresh();
                        break;
                    }

                case reportType.STAFF:
                    {
                        IsCheckedIssueKey = false;
                        IsCheckedMobile = false;
                        IsCheckedProperty = false;
                        ReportStaffVM.Refresh();
                        break;
                    }

                case reportType.MOBILE:
                    IsCheckedIssueKey = false;
                    IsCheckedProperty = false;
                    IsCheckedStaff = false;
                    ReportMobileVM.Refresh();
                    break;
            }
        }

        #endregion
    }
}
