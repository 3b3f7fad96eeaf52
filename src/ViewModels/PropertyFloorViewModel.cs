/*
 * Shows the floors of one building and routes floor actions through the MVVM Light messenger. The
 * view model waits for an UpdateVMMessage under the FLOOR_MAIN token carrying a BuildingModel. It
 * then wraps the building's floor collection in its default collection view and applies the sort
 * chosen by Feature. Clicking or adding a floor sends a navigation message followed by the data
 * for the target page. Editing and deleting go through a dialog or confirmation, refresh the
 * floors through BindingSvc, and then resend the building to FLOOR_MAIN so this same view model
 * reloads itself.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.Database;
using SydeLix.MultiFamily.MessengerClass;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;
using SydeLix.MultiFamily.Windows;

namespace SydeLix.MultiFamily.ViewModels
{
    public class PropertyFloorViewModel : BaseViewModel
    {
        private BuildingModel _currentBuilding;
        public BuildingModel CurrentBuilding
        {
            get => this._currentBuilding;
            set => this.Set(ref this._currentBuilding, value);
        }

        private ICollectionView _CV;
        public ICollectionView CV
        {
            get => this._CV;
            set => this.Set(ref this._CV, value);
        }

        /// <summary>
        /// Selects the sort order: 1 puts the newest floors first by CreateTime, and any other
        /// value sorts by name. The setter re-sorts only when the value actually changes.
        /// </summary>
        private int _feature = 0;
        public int Feature
        {
            get => this._feature;
            set
            {
                if (this._feature != value)
                {
                    this._feature = value;
                    this.UpdateSorting();
                }
            }
        }

        private string _BuildingType;
        public string BuildingType
        {
            get => this._BuildingType;
            set => this.Set(ref this._BuildingType, value);
        }

        public ICommand ItemClick => this._clickCommand ?? (this._clickCommand = new RelayCommand<object>(this.ExecuteClick));
        private RelayCommand<object> _clickCommand;
        /// <summary>
        /// Only FloorModel arguments are acted on; anything else is logged and ignored. The first
        /// message carries the page type itself with no token. The second carries the floor under
        /// the HOUSE_ROOM token, so only recipients registered for that page get it.
        /// </summary>
        private void ExecuteClick(object args)
        {
            L.Debug(L.T.LS, $@"PropertyFloorViewModel : {args}");
            if (args is FloorModel model)
            {
                Messenger.Default.Send(Enums.NavigationPageType.HOUSE_ROOM);
                Messenger.Default.Send(new UpdateVMMessage(model), Enums.NavigationPageType.HOUSE_ROOM);
            }
        }

        public PropertyFloorViewModel()
        {
            // Registering under FLOOR_MAIN means this view model receives only building updates
            // addressed to the floor page, including the ones it sends itself after an edit or
            // delete.
            Messenger.Default.Register<UpdateVMMessage>(this, Enums.NavigationPageType.FLOOR_MAIN, this.OnReceiveUpdateVMMessage);
        }

        /// <summary>
        /// Expects Data to be a BuildingModel. The type name comes from the first entry in
        /// BindingSvc.HouseTypes whose Id matches BuildTypeId, and is null when none matches.
        /// GetDefaultView returns the view WPF shares for that collection, so the sort set here
        /// also applies to controls bound directly to Floors.
        /// </summary>
        private void OnReceiveUpdateVMMessage(UpdateVMMessage message)
        {
            this.CurrentBuilding = message.Data as BuildingModel;
            var type = BindingSvc.HouseTypes.FirstOrDefault(o => o.Id == this.CurrentBuilding.BuildTypeId);
            this.BuildingType = type?.Name;
            this.CV = CollectionViewSource.GetDefaultView(this.CurrentBuilding.Floors);
            this.UpdateSorting();
        }

        private void UpdateSorting()
        {
            // Clearing first keeps sort descriptions from piling up across calls. In every branch
            // Name follows NameDecimal, so floors with equal NameDecimal values are ordered by
            // Name.
            this.CV.SortDescriptions.Clear();

            if (this.Feature == 0)
            {
                this.CV.SortDescriptions.Add(new SortDescription("NameDecimal", ListSortDirection.Ascending));
                this.CV.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            }
            else if (this.Feature == 1)
            {
                // Most recently created floors come first; floors with the same CreateTime fall
                // back to the name ordering.
                this.CV.SortDescriptions.Add(new SortDescription("CreateTime", ListSortDirection.Descending));
                this.CV.SortDescriptions.Add(new SortDescription("NameDecimal", ListSortDirection.Ascending));
                this.CV.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            }
            else
            {
                this.CV.SortDescriptions.Add(new SortDescription("NameDecimal", ListSortDirection.Ascending));
                this.CV.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            }
        }

        #region COMMAND: AddFloor
        public ICommand AddFloor => this._addFloor ?? (this._addFloor = new RelayCommand<object>(this.AddFloorExecute));

        private ICommand _addFloor;

        private void AddFloorExecute(object args)
        {
            L.Debug(L.T.LS, $@"AddFloorExecute : {args}, {this.CurrentBuilding.Id}");
            Messenger.Default.Send(Enums.NavigationPageType.EDIT_FLOOR);
            // The edit page receives a two-element list: the current property from BindingSvc
            // first, then this building.
            Messenger.Default.Send(new UpdateVMMessage(new List<object>() { BindingSvc.CurrentProperty, this.CurrentBuilding }), Enums.NavigationPageType.EDIT_FLOOR);
        }
        #endregion

        #region COMMAND: Modify
        public ICommand Modify => this._modify ?? (this._modify = new RelayCommand<object>(this.ModifyExecute));
        private ICommand _modify;

        private async void ModifyExecute(object args)
        {
            if (args is FloorModel item)
            {
                L.Debug(L.T.LS, "ModifyExecute : " + item.Id);
                try
                {
                    // The dialog view model comes from the IoC container and is filled with the
                    // title, building and floor before the window is shown.
                    var vm = SimpleIoc.Default.GetInstance<EditFloorDialogViewModel>();
                    vm.UpdateData(Resources.FloorModify, this.CurrentBuilding, item);
                    var view = new DialogWindow(vm, withDim: false, withClose: false) { WindowStartupLocation = WindowStartupLocation.CenterScreen };
                    // ShowDialog blocks until the dialog closes; only a DialogResult of true
                    // triggers a reload.
                    view.ShowDialog();

                    if (view.DialogResult == true)
                    {
                        this.IsBusy = true;
                        await BindingSvc.RefreshFloors(BindingSvc.CurrentProperty, this.CurrentBuilding);
                        // Sending the refreshed building to FLOOR_MAIN re-enters
                        // OnReceiveUpdateVMMessage, which rebuilds CV and reapplies the sort.
                        Messenger.Default.Send(new UpdateVMMessage(this.CurrentBuilding), Enums.NavigationPageType.FLOOR_MAIN);
                    }
                }
                catch (System.Exception ex)
                {
                    L.Error(L.T.LS, $@"IssueCard Write : {ex}");
                }
                finally
                {
                    // Clearing IsBusy in finally ends the busy state whether the reload succeeds,
                    // throws, or was never started.
                    this.IsBusy = false;
                }
            }
        }
        #endregion

        #region COMMAND: Delete
        public ICommand Delete => this._delete ?? (this._delete = new RelayCommand<object>(this.DeleteExecute));
        private ICommand _delete;

        private async void DeleteExecute(object args)
        {
            if (args is FloorModel item)
            {
                L.Debug(L.T.LS, "DeleteExecute : " + item.Id);

                // The confirmation is asked before the room check, so for a floor that still has
                // rooms the user confirms first and then sees the info message.
                var isDelete = PopupManager.Instance.ShowMessage(Resources.DeleteFloorMessage, Resources.DeleteFloorTitle, Enums.PopupType.WARN, Enums.PopupBoxButton.CANCEL_DELETE).Value;
                if (isDelete)
                {
                    // Floors that still contain rooms are refused locally, without a server call.
                    if (item.Rooms.Count > 0)
                    {
                        this.PopupManagerInstance.ShowMessage(Resources.DeleteRoomDisable, Resources.Check, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                        return;
                    }

                    try
                    {
                        this.IsBusy = true;

                        // The server reply is a pair: Item1 reports success, and Item2 carries a
                        // status code string that is read when it fails.
                        var result = await ServerManager.GetInstance().RequestFloorDelete(item.PropertyId, item.BuildingId, item.Id);
                        if (result.Item1)
                        {
                            await BindingSvc.RefreshFloors(BindingSvc.CurrentProperty, this.CurrentBuilding);

                            Messenger.Default.Send(new UpdateVMMessage(this.CurrentBuilding), Enums.NavigationPageType.FLOOR_MAIN);
                        }
                        else
                        {
                            // Code 422 gets the same message as a floor with rooms; any other
                            // failure shows the generic error popup. The early return still runs
                            // finally, so IsBusy is reset.
                            if (result.Item2 == "422")
                            {
                                this.PopupManagerInstance.ShowMessage(Resources.DeleteRoomDisable, Resources.Check, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                                return;
                            }
                            this.PopupManagerInstance.ShowError();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        L.Error(L.T.APP, ex.ToString());
                    }
                    finally
                    {
                        this.IsBusy = false;
                    }
                }
            }
        }
        #endregion
    }
}
