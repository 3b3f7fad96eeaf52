/*
 * Drives a page for adding and deleting the floors of one building. An UpdateVMMessage addressed
 * to the EDIT_FLOOR page loads the building and rebuilds FloorList. Each entry in FloorList pairs
 * a floor name and server id with a flag for floors queued here but not yet saved. AddListCommand
 * queues names after checking for empty and duplicate names. DeleteCommand drops queued entries
 * locally and asks the server to delete saved ones. ClickCreate sends the queued floors to the
 * server. After any server change, floors are refreshed through BindingSvc and the FLOOR_MAIN page
 * is told to update.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.MessengerClass;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;

namespace SydeLix.MultiFamily.ViewModels
{
    public class EditFloorViewModel : BaseViewModel
    {

        private BuildingModel _currentBuilding;
        public BuildingModel CurrentBuilding
        {
            get => _currentBuilding;
            set => Set("CurrentBuilding", ref _currentBuilding, value);
        }
        private FloorModel _currentFloor;
        public FloorModel CurrentFloor
        {
            get => _currentFloor;
            set => Set("CurrentFloor", ref _currentFloor, value);
        }

        private string _BuildingType;
        public string BuildingType
        {
            get => _BuildingType;
            set => Set("BuildingType", ref _BuildingType, value);
        }

        private string _FloorName;
        public string FloorName
        {
            get => _FloorName;
            set => Set("FloorName", ref _FloorName, value);
        }

        private bool _IsErrorName;
        public bool IsErrorName
        {
            get => _IsErrorName;
            set => Set("IsErrorName", ref _IsErrorName, value);
        }
        private string _NameErrorText;
        public string NameErrorText
        {
            get => _NameErrorText;
            set => Set("NameErrorText", ref _NameErrorText, value);
        }
        /// <summary>
        /// Item1 is the floor name and Item2 the server id, which is null until the server has
        /// created the floor. Item3 is true for a floor queued on this page and not yet saved.
        /// </summary>
        private ObservableCollection<Tuple<string, string, bool>> _FloorList;
        public ObservableCollection<Tuple<string, string, bool>> FloorList
        {
            get => _FloorList;
            set => Set("FloorList", ref _FloorList, value);
        }

        public EditFloorViewModel()
        {
            // The EDIT_FLOOR token limits this handler to update messages addressed to this page.
            Messenger.Default.Register<UpdateVMMessage>(this, Enums.NavigationPageType.EDIT_FLOOR, OnReceiveUpdateVMMessage);
        }
        private void OnReceiveUpdateVMMessage(UpdateVMMessage message)
        {
            // Only index 1 of the message data is read, and it is read as a BuildingModel.
            CurrentBuilding = message.Datas[1] as BuildingModel;

            FloorName = string.Empty;
            IsErrorName = false;

            // A new collection replaces the old one rather than clearing it, so queued entries
            // from an earlier visit are dropped.
            FloorList = new ObservableCollection<Tuple<string, string, bool>>();
            foreach(var item in CurrentBuilding.Floors)
            {
                FloorList.Add(new Tuple<string, string, bool>(item.Name, item.Id, false));
            }
            // BuildingType stays null when no house type matches the building's BuildTypeId.
            var type = BindingSvc.HouseTypes.FirstOrDefault(o => o.Id == CurrentBuilding.BuildTypeId);
            BuildingType = type?.Name;
        }

        private RelayCommand _AddListCommand;
        public ICommand AddListCommand => _AddListCommand ?? (_AddListCommand = new RelayCommand(ExecuteAddListCommand, false));
        private void ExecuteAddListCommand()
        {
            IsErrorName = false;
            if (string.IsNullOrWhiteSpace(FloorName))
            {
                IsErrorName = true;
                NameErrorText = Resources.EmptyFloorName;
                return;
            }

            // The name is checked against the whole list, so it clashes with saved floors and with
            // names already queued. The comparison is case-sensitive.
            var sameview = FloorList.Any(o => o.Item1.Equals(FloorName));

            if (sameview)
            {
                NameErrorText = Resources.ErrorSameName;
                IsErrorName = true;
                return;
            }
            // The new entry has a null id and the queued flag set; nothing reaches the server
            // until ClickCreate.
            FloorList.Add(new Tuple<string, string, bool>(FloorName, null, true));
            FloorName = string.Empty;
        }

        private RelayCommand<object> _back;
        public ICommand ClickBack => _back ?? (_back = new RelayCommand<object>(ExecuteBack, false));
        private void ExecuteBack(object args)
        {
            // 뒤로가기처리
            Messenger.Default.Send(Enums.NavigationPageType.FLOOR_MAIN);
        }

        private RelayCommand<object> _deleteCommand;
        public ICommand DeleteCommand => _deleteCommand ?? (_deleteCommand = new RelayCommand<object>(ExecuteDelete, false));
        private async void ExecuteDelete(object args)
        {
            var parse = args as Tuple<string, string, bool>;
            if(parse != null)
            {
                // A queued floor exists only in this list, so it is removed without confirmation
                // or a server call.
                if (parse.Item3)
                {
                    FloorList.Remove(parse);
                    return;
                }
                bool? result = PopupManager.Instance.ShowMessage(Resources.DeleteFloorMessage, Resources.DeleteFloorTitle, Enums.PopupType.WARN, Enums.PopupBoxButton.CANCEL_DELETE);
                // Execution continues only when the popup returns true.
                if (!result.Value) return;

                var floor = CurrentBuilding.Floors.FirstOrDefault(o => o.Id == parse.Item2);
                if (floor == null)
                {
                    PopupManagerInstance.ShowError();
                    return;
                }
                // A floor that still holds rooms is refused here, before any request is sent.
                if (floor.Rooms.Count > 0)
                {

                    PopupManagerInstance.ShowMessage(Resources.DeleteRoomDisable, Resources.Check, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                    return;
                }
                try
                {
                    IsBusy = true;

                    // Code carries the server's status as a string, which is checked below when
                    // Result is false.
                    var (Result, Code) = await ServerManager.GetInstance().RequestFloorDelete(floor.PropertyId, CurrentBuilding.Id, floor.Id);

                    if (Result)
                    {
                        // The refresh comes first so that CurrentBuilding.Floors no longer holds
                        // the deleted floor when FLOOR_MAIN is told to update with the same
                        // building.
                        await BindingSvc.RefreshFloors(BindingSvc.CurrentProperty, CurrentBuilding);
                        FloorList.Remove(parse);

                        // ui 갱신
                        Messenger.Default.Send(new UpdateVMMessage(CurrentBuilding), Enums.NavigationPageType.FLOOR_MAIN);
                    }
                    else
                    {
                        // A 422 from the server gets the same message as the local room check
                        // above, not the general error.
                        if (Code == "422")
                        {

                            PopupManagerInstance.ShowMessage(Resources.DeleteRoomDisable, Resources.Check, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                            return;
                        }
                        PopupManagerInstance.ShowError();
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    // This runs on every path, including the early return after the 422 message.
                    IsBusy = false;
                }
            }
        }

        private RelayCommand<object> _create;
        public ICommand ClickCreate => _create ?? (_create = new RelayCommand<object>(ExecuteCreate, false));
        private async void ExecuteCreate(object args)
        {
            try
            {
                IsBusy = true;

                bool isError = false;
                bool added = false;
                // Queued floors are added one at a time, in list order. After the first failure
                // the loop stops; floors already added stay on the server and are no longer
                // marked as queued here, so saving again sends only the rest.
                foreach(var item in FloorList.Where(o => o.Item3).ToList())
                {
                    // Each request carries only the queued name; the server's reply gives success
                    // in Item1 and the created floor in Item2.
                    var ret = await ServerManager.GetInstance().RequestFloorAdd(CurrentBuilding.PropertyId, CurrentBuilding.Id, new RequestName(item.Item1));
                    if (!ret.Item1)
                    {
                        // 에러처리
                        PopupManager.Instance.ShowError();
                        isError = true;
                        break;
                    }
                    // The entry is replaced in place, which keeps its position and clears the
                    // queued flag. The ToList snapshot in the foreach allows FloorList to change
                    // during the loop. The id stays null when the reply carries no floor.
                    FloorList[FloorList.IndexOf(item)] = new Tuple<string, string, bool>(item.Item1, ret.Item2?.Id, false);
                    added = true;
                }

                // After an error nothing is refreshed and the page does not move, even if some
                // floors were added before the failure.
                if(!isError)
                {
                    // With no queued floors, saving shows nothing and stays on the page.
                    if(added)
                    {

                        // The refresh runs before the popup and navigation so that FLOOR_MAIN
                        // receives a building whose Floors include the new entries.
                        await BindingSvc.RefreshFloors(BindingSvc.CurrentProperty, CurrentBuilding);

                        //표시(팝업)
                        PopupManagerInstance.ShowMessage(string.Format(Resources.FloorAddComplete, CurrentBuilding.Name), Resources.FloorAddCompleteTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                        // 페이지 이동
                        Messenger.Default.Send(Enums.NavigationPageType.FLOOR_MAIN);

                        //갱신처리
                        Messenger.Default.Send(new UpdateVMMessage(CurrentBuilding), Enums.NavigationPageType.FLOOR_MAIN);
                    }
                    
                }


            }
            catch(Exception e)
            {
                throw e;
            }
            finally
            {
                // Clears the busy state after success, an error popup, or an exception.
                IsBusy = false;
            }
        }
    }
}
