/*
 * Backs a property-selection screen: InitData loads the shared BindingSvc.Properties list and
 * CreateCvs wraps it in a default collection view whose filter matches property names against
 * SearchKeyword. Typing a keyword refreshes that view and recomputes the match count and which of
 * two search panels is visible. The commands first check network status or kiosk mode. They then
 * refresh the clicked property and navigate to the category page, send navigation and update
 * messages to the edit page, or delete a property through the server and reload. CV stays null
 * until CreateCvs has run on the dispatcher, so every refresh of it is null-guarded.
 */
using SydeLix.MultiFamily.Commons;
using static Enums;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Service;
using SydeLix.MultiFamily.Views;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using SydeLix.MultiFamily.MessengerClass;
using SydeLix.MultiFamily.Properties;
using RestSharp;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace SydeLix.MultiFamily.ViewModels
{
    public class SelectPropertyViewModel : BaseViewModel
    {
        #region Variables

        int _SelectedIndex;
        public int SelectedIndex
        {
            get { return _SelectedIndex; }
            set { Set(ref _SelectedIndex, value); }
        }

        string _SearchKeyword;
        public string SearchKeyword
        {
            get => _SearchKeyword;
            set
            {
                // Assigning the same keyword again neither re-filters nor recomputes the search
                // state.
                if (_SearchKeyword != value)
                {
                    Set(ref _SearchKeyword, value);

                    // CV is null until CreateCvs has run, so typing before the first load
                    // completes skips the view refresh.
                    CV?.Refresh();
                    // UpdateSerchResult refreshes CV once more itself, then sets the count and
                    // panel visibility from the new keyword.
                    UpdateSerchResult();
                }
            }
        }

        /// <summary>
        /// Holds the keyword as last applied by UpdateSerchResult, which counts matches against
        /// this value.
        /// </summary>
        string _SearchResult;
        public string SearchResult
        {
            get => _SearchResult;
            set
            {
                Set(ref _SearchResult, value);
            }
        }

        int _SearchResultCount;
        public int SearchResultCount
        {
            get => _SearchResultCount;
            set
            {
                Set(ref _SearchResultCount, value);
            }
        }

        /// <summary>
        /// The default view over BindingSvc.Properties that the list binds to, set only by
        /// CreateCvs.
        /// </summary>
        ICollectionView _CV;
        public ICollectionView CV
        {
            get { return _CV; }
            set { Set(ref _CV, value); }
        }

        Visibility _SearchVisibility;
        public Visibility SearchVisibility
        {
            get => _SearchVisibility;
            set
            {
                Set(ref _SearchVisibility, value);
            }
        }
        Visibility _SearchEmptyVisibility;
        public Visibility SearchEmptyVisibility
        {
            get => _SearchEmptyVisibility;
            set
            {
                Set(ref _SearchEmptyVisibility, value);
            }
        }

        bool _IsErrorSearchText;
        public bool IsErrorSearchText
        {
            get => _IsErrorSearchText;
            set
            {
                Set(ref _IsErrorSearchText, value);
            }
        }
        #endregion

        /// <summary>
        /// Both search panels start collapsed, so neither the match count nor the empty message
        /// shows before anything is searched.
        /// </summary>
        public SelectPropertyViewModel()
        {
            this.SearchVisibility = Visibility.Collapsed;
            this.SearchEmptyVisibility = Visibility.Collapsed;
        }

        public PropertyModel SelectedProperty { get; set; }

        #region [Commands] 

        RelayCommand<object> _IssueClickCommand;
        /// <summary>
        /// Selects the clicked property.
        /// </summary>
        public RelayCommand<object> SelectPropertyCommand
        {
            // Created once on first access; the false argument is MvvmLight's keepTargetAlive
            // flag, so the command holds its handler weakly.
            get => _IssueClickCommand ?? (_IssueClickCommand = new RelayCommand<object>(OnExcute_IssueClickCommand, false));
        }

        private async void OnExcute_IssueClickCommand(object param)
        {
            // The view must pass the raw mouse event args; any other parameter makes the click a
            // no-op.
            var e = param as MouseButtonEventArgs;
            if (e == null)
                return;

            // Clicks that land on a Button are ignored here, so only clicks elsewhere on the item
            // select the property.
            if (e.OriginalSource is Button)
            {
                return;
            }

            var element = e.Source as FrameworkElement;
            if (element == null)
                return;

            // The clicked element's DataContext is the bound item; anything other than a
            // PropertyModel is ignored.
            var property = element.DataContext as PropertyModel;
            if (property == null)
                return;
            if (PopupManager.ShowKioskMode() == false)
                return;
            IsBusy = true;
            // CurrentProperty is set before the refresh, which reads its HotelId, and it stays set
            // even if the refresh fails.
            BindingSvc.CurrentProperty = property;

            try
            {
                await BindingSvc.RefreshProperty(BindingSvc.CurrentProperty.HotelId);
            }
            catch (Exception ex)
            {
                // A failed refresh is logged and shown as an error, and no navigation happens.
                L.Error(L.T.APP, ex.ToString());
                PopupManagerInstance.ShowError();
                return;
            }
            finally
            {
                IsBusy = false;
            }

            // Reached only when the refresh succeeded, and after finally has already cleared
            // IsBusy.
            Messenger.Default.Send<NavigationPageType>(NavigationPageType.VIEW_CATEGORY);
        }

        RelayCommand<object> _PropertyEditCommand;
        /// <summary>
        /// Edit the specified property
        /// </summary>
        public RelayCommand<object> PropertyEditCommand
        {
            get => _PropertyEditCommand ?? (_PropertyEditCommand = new RelayCommand<object>(OnExcute_PropertyEditCommand, false));
        }

        private void OnExcute_PropertyEditCommand(object param)
        {
            // Editing needs connectivity; offline, a generic error is shown and nothing is sent.
            if (NetworkStatusManager.Instance.IsOnline == false)
            {
                PopupManagerInstance.ShowError();
                return;
            }

            if (PopupManager.ShowKioskMode() == false)
                return;

            // The page switch is sent first, then an UpdateVMMessage with the EDIT_PROPERTY token,
            // so only recipients registered for that token get the property; a non-PropertyModel
            // param arrives as null.
            Messenger.Default.Send<NavigationPageType>(NavigationPageType.EDIT_PROPERTY);
            Messenger.Default.Send<UpdateVMMessage>(new UpdateVMMessage(param as PropertyModel), NavigationPageType.EDIT_PROPERTY);
        }

        RelayCommand<object> _SearchKeyDownCommand;
        /// <summary>
        /// Refreshes the property search.
        /// </summary>
        public RelayCommand<object> SearchKeyDownCommand
        {
            get => _SearchKeyDownCommand ?? (_SearchKeyDownCommand = new RelayCommand<object>(OnExcute_SearchKeyDownCommand, false));
        }

        private void OnExcute_SearchKeyDownCommand(object param)
        {
            CV?.Refresh();
            UpdateSerchResult();
        }

        RelayCommand<object> _PropertyDeleteCommand;
        /// <summary>
        /// Delete the specified property
        /// </summary>
        public RelayCommand<object> PropertyDeleteCommand
        {
            get => _PropertyDeleteCommand ?? (_PropertyDeleteCommand = new RelayCommand<object>(OnExcute_PropertyDeleteCommand, false));
        }

        private async void OnExcute_PropertyDeleteCommand(object param)
        {
            if (NetworkStatusManager.Instance.IsOnline == false)
            {
                PopupManagerInstance.ShowError();
                return;
            }

            if (PopupManager.ShowKioskMode() == false)
                return;


            // Deletion proceeds only when the warning dialog's result is true.
            if (PopupManager.Instance.ShowMessage(Resources.DeletePropertyMessage, Resources.DeletePropertyNotice, PopupType.WARN, Enums.PopupBoxButton.CANCEL_DELETE).Value)
            {
                var property = param as PropertyModel;

                if (property != null)
                {
                    try
                    {
                        IsBusy = true;
                        var server = ServerManager.GetInstance();
                        var resp = await server.RequestDeleteHotel(property.HotelId);
                        // A null response counts as failure, because null == true is false.
                        if (resp?.IsSuccessful == true)
                        {
                            // After a successful delete the list is reloaded with the true flag
                            // (InitData passes false), and the view is rebuilt over it.
                            await BindingSvc.RefreshData(true);
                            CreateCvs();
                        }
                        else
                        {
                            server.GetErrorCode(resp);
                            PopupManagerInstance.ShowMessage(Resources.DeletePropertyDisable, null, PopupType.INFO, PopupBoxButton.CLOSE);
                        }
                        IsBusy = false;
                    }
                    catch (Exception ex)
                    {
                        // IsBusy is cleared before the exception is logged and rethrown, so the
                        // busy state does not stay on.
                        IsBusy = false;
                        L.Error(L.T.APP, ex.ToString());
                        throw ex;
                    }

                }
            }

        }

        RelayCommand _AddPropertyCommand;
        public RelayCommand AddPropertyCommand
        {
            get => _AddPropertyCommand ?? (_AddPropertyCommand = new RelayCommand(OnExcute_AddPropertyCommand, false));
        }

        private void OnExcute_AddPropertyCommand()
        {
            if (NetworkStatusManager.Instance.IsOnline == false)
            {
                PopupManagerInstance.ShowError();
                return;
            }
            if (PopupManager.ShowKioskMode() == false)
                return;


            Messenger.Default.Send<NavigationPageType>(NavigationPageType.EDIT_PROPERTY);
            // Adding reuses the edit page but sends a null property instead of the clicked one.
            Messenger.Default.Send<UpdateVMMessage>(new UpdateVMMessage(null), NavigationPageType.EDIT_PROPERTY);
        }

        RelayCommand _RefreshCommand;

        public RelayCommand RefreshCommand
        {
            get => _RefreshCommand ?? (_RefreshCommand = new RelayCommand(OnExcute_RefreshCommand, false));
        }

        private void OnExcute_RefreshCommand()
        {
            // Clearing the shared list empties the bound view at once; InitData then reloads it
            // and rebuilds the view.
            BindingSvc.Properties.Clear();
            InitData();
        }
        #endregion
        /// <summary>
        /// The view is created and its filter assigned inside a dispatcher call. Callers do not
        /// await this method, so CV may be set after they return.
        /// </summary>
        private async void CreateCvs()
        {
            await Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                CV = CollectionViewSource.GetDefaultView(BindingSvc.Properties);
                CV.Filter = Filter;
            }));
        }

        /// <summary>
        /// Case-insensitive substring match of the trimmed keyword in the trimmed name, e.g.
        /// keyword " Bay " keeps "Seabay Inn" because "seabay inn" contains "bay"; an empty or
        /// whitespace keyword keeps every item. Each item is cast to PropertyModel.
        /// </summary>
        bool Filter(object item)
        {
            return (string.IsNullOrWhiteSpace(SearchKeyword) || ((PropertyModel)item).Name.ToLower().Trim().Contains(SearchKeyword.ToLower().Trim()));
        }

        void UpdateSerchResult()
        {
            // An empty or whitespace keyword sets IsErrorSearchText and hides both panels, so the
            // full unfiltered list shows with no count.
            if (string.IsNullOrWhiteSpace(SearchKeyword))
            {
                this.IsErrorSearchText = true;
                this.SearchVisibility = Visibility.Collapsed;
                this.SearchEmptyVisibility = Visibility.Collapsed;
                CV?.Refresh();
            }
            else
            {
                this.SearchResult = SearchKeyword;
                CV?.Refresh();
                // Counts over the full shared list rather than the view, lowercasing the name and
                // trimming only the keyword; e.g. "inn" against "Harbor Inn" and "Lakeside" gives
                // 1, which selects the results panel.
                this.SearchResultCount = BindingSvc.Properties.Where(o => o.Name.ToLower().Contains(SearchResult.ToLower().Trim())).Count();

                // A count of zero shows the empty-result panel instead of the results panel.
                if (SearchResultCount > 0)
                {
                    this.SearchVisibility = Visibility.Visible;
                    this.SearchEmptyVisibility = Visibility.Collapsed;
                }
                else
                {
                    this.SearchVisibility = Visibility.Collapsed;
                    this.SearchEmptyVisibility = Visibility.Visible;
                }
            }
        }

        public override async void InitData()
        {
            L.Debug(L.T.API, nameof(InitData));
            try
            {
                IsBusy = true;
                // The network status is checked first; then the property data is loaded with the
                // false flag.
                await NetworkStatusManager.Instance.CheckStatus();

                await BindingSvc.RefreshData(false);

                // Not awaited, so finally can clear IsBusy before the dispatcher has set CV.
                CreateCvs();
            }
            catch (Exception ex)
            {
                L.Error(L.T.APP, ex.ToString());
                // A failed check or load is logged and shown as a generic error, leaving CV as it
                // was.
                PopupManagerInstance.ShowError();
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
