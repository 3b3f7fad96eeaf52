/*
 * Presents the current property's buildings as a sortable collection view and turns user actions
 * on them into page navigation and server calls. InitData builds the view over
 * BindingSvc.CurrentProperty.Buildings and applies the sort chosen by Feature, and changing
 * Feature re-sorts that same view. Click, add and modify each send a page type message and then an
 * UpdateVMMessage keyed to that page, so the target page can pick up the building or property.
 * Delete refreshes rooms, refuses when a room is issued, asks for confirmation, calls the server,
 * and then rebuilds the view from the refreshed building list.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.MessengerClass;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Service;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

namespace SydeLix.MultiFamily.ViewModels
{
    public class PropertyBuildingViewModel : BaseViewModel
    {
        #region 속성

        public bool IsOnline => NetworkStatusManager.Instance.IsOnline;
        public string BuildingCount { get; private set; }

        private ICollectionView _CV;
        /// <summary>
        /// Holds the default view of the current property's Buildings. It stays null until
        /// CreateCvs runs with a property selected.
        /// </summary>
        public ICollectionView CV
        {
            get => _CV;
            set => Set(ref _CV, value);
        }
        private int _feature;
        /// <summary>
        /// Sort mode index: 0 sorts by name, 1 puts the newest first, 2 puts the most rooms first,
        /// and any other value sorts by name. The setter re-sorts only when the value actually
        /// changes, and UpdateSorting uses CV, so the view must already exist.
        /// </summary>
        public int Feature
        {
            get => _feature;
            set
            {
                if (_feature != value)
                {
                    _feature = value;
                    UpdateSorting();
                }
            }
        }

        private RelayCommand<object> _clickCommand = null;
        public ICommand ItemClick => _clickCommand ?? (_clickCommand = new RelayCommand<object>(ExecuteClick));
        private void ExecuteClick(object args)
        {
            L.Debug(L.T.LS, string.Format("PropertyBuildingViewModel : {0}", args));
            var building = args as BuildingModel;
            if (building != null)
            {
                // 다른 페이지에서 데이터 가져올 수 있도록
                Messenger.Default.Send(Enums.NavigationPageType.FLOOR_MAIN);
                Messenger.Default.Send(new UpdateVMMessage(building), Enums.NavigationPageType.FLOOR_MAIN);
            }
        }

        private ICommand _addBuilding;
        public ICommand AddBuilding => _addBuilding ?? (_addBuilding = new RelayCommand<object>(AddBuildingExecute));
        private void AddBuildingExecute(object args)
        {
            L.Debug(L.T.LS, string.Format("AddBuildingExecute : {0}, {1}", args, BindingSvc.CurrentProperty.HotelId));
            
            // 다른 페이지에서 데이터 가져올 수 있도록
            Messenger.Default.Send(Enums.NavigationPageType.EDIT_BUILDING);
            // The edit page gets the current property rather than a building, because there is no
            // building yet.
            Messenger.Default.Send(new UpdateVMMessage(BindingSvc.CurrentProperty), Enums.NavigationPageType.EDIT_BUILDING);
        }
        private void UpdateSorting()
        {
            // Clearing first stops descriptions from stacking across mode switches. Name is the
            // tiebreaker: with Feature 2 and buildings of 10, 10 and 6 rooms, the two 10-room
            // buildings come first in name order.
            CV.SortDescriptions.Clear();
            if (Feature == 0)
            {
                // 이름순(가나다)
                CV.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            }
            else if (Feature == 1)
            {
                // 생성순
                CV.SortDescriptions.Add(new SortDescription("CreateTime", ListSortDirection.Descending));
                CV.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            }
            else if (Feature == 2)
            {
                // 객실순
                CV.SortDescriptions.Add(new SortDescription("RoomCount", ListSortDirection.Descending));
                CV.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            }
            else
            {
                CV.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            }
        }

        #endregion


        public override void InitData()
        {
            CreateCvs();
        }

        private void CreateCvs()
        {
            // With no property selected, CV keeps whatever view it already had.
            if (BindingSvc.CurrentProperty != null)
            {
                // GetDefaultView returns the one shared view for this collection, so the sort
                // applies to every binding that uses its default view.
                CV = CollectionViewSource.GetDefaultView(BindingSvc.CurrentProperty.Buildings);
                UpdateSorting();
            }
        }

        private ICommand _modify;
        public ICommand Modify => _modify ?? (_modify = new RelayCommand<object>(ModifyExecute));
        private void ModifyExecute(object args)
        {
            var building = args as BuildingModel;
            if (building != null)
            {
                L.Debug(L.T.LS, "ModifyExecute : " + building.Id);
                try
                {
                    // 다른 페이지에서 데이터 가져올 수 있도록
                    Messenger.Default.Send(Enums.NavigationPageType.EDIT_BUILDING);
                    Messenger.Default.Send(new UpdateVMMessage(building), Enums.NavigationPageType.EDIT_BUILDING);
                }
                catch (Exception err)
                {
                    L.Error(L.T.LS, $"IssueCard Write : {err}");
                }
            }
        }

        private ICommand _delete;
        public ICommand Delete => _delete ?? (_delete = new RelayCommand<object>(DeleteExecute));
        /// <summary>
        /// As an async void handler, it must catch everything itself. The finally resets IsBusy on
        /// every exit, including the early return for issued rooms.
        /// </summary>
        private async void DeleteExecute(object args)
        {
            try
            {
                IsBusy = true;
                var building = args as BuildingModel;
                if (building != null)
                {
                    L.Debug(L.T.LS, "DeleteExecute : " + building.Id);

                    // Rooms are reloaded from the server first, so IsIssued reflects current state
                    // before the check below.
                    await BindingSvc.RefreshRooms(building.Id);

                    foreach (var f in building.Floors)
                    {
                        // One issued room on any floor blocks deletion before the confirmation
                        // prompt is shown.
                        if (f.Rooms.Any(r => r.IsIssued))
                        {
                            PopupManager.Instance.ShowMessage(Properties.Resources.DeleteUnableBuilding, null, Enums.PopupType.INFO);
                            return;
                        }
                    }

                    var msgResult = PopupManager.Instance.ShowMessage(Properties.Resources.BuildingDeleteMessage, Properties.Resources.BuildingDeleteTitle, Enums.PopupType.WARN, Enums.PopupBoxButton.CANCEL_DELETE);
                    // Only an explicit true (the delete button) proceeds. Cancel or a closed popup
                    // does nothing.
                    if (msgResult.Value == true)
                    {
                        var result = await ServerManager.GetInstance().RequestBuildingDelete(BindingSvc.CurrentProperty.HotelId, building.Id);
                        // Item1 is the success flag and Item2 the status text. A "422" is reported
                        // as "building cannot be deleted" rather than as a generic error.
                        if (result.Item1 == true)
                        {
                            // 건물 목록 갱신
                            await BindingSvc.RefreshBuildings(BindingSvc.CurrentProperty.HotelId);
                            // Rebuilding points the view at whatever collection Buildings holds
                            // after the refresh and re-applies the current sort.
                            CreateCvs();
                        }
                        else if (result.Item2 == "422")
                        {
                            PopupManager.Instance.ShowMessage(Properties.Resources.DeleteUnableBuilding, null, Enums.PopupType.INFO);
                        }
                        else
                        {
                            PopupManager.Instance.ShowError();
                        }
                    }
                }
            }
            catch (Exception err)
            {
                L.Error(L.T.APP, err.ToString());
                PopupManagerInstance.ShowError();
            }
            finally
            {
                IsBusy = false;
            }
        }

    }
}
