/*
 * Backs a dialog that renames one floor of a building. UpdateData has to run first. It sets the
 * title, building and floor, and it fills EditFloor with the floor's current name, because
 * ButtonModify reads CurrentFloor and CurrentBuilding directly. ButtonModify closes with false
 * when the name is unchanged or blank. It keeps the dialog open with an error when another floor
 * already has the name. Otherwise it sends the rename to the server and closes with true only when
 * the server reports success.
 */
using System;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;
using SydeLix.MultiFamily.ViewModels;

namespace SydeLix.MultiFamily.ViewModels
{
    public class EditFloorDialogViewModel : BaseDialogViewModel
    {
        public bool IsOnline => NetworkStatusManager.Instance.IsOnline;

        private string _EditFloor;
        public string EditFloor
        {
            get => _EditFloor;
            set => Set("EditFloor", ref _EditFloor, value);
        }

        private BuildingModel _currentBuilding;
        public BuildingModel CurrentBuilding
        {
            get => _currentBuilding;
            set => Set("CurrentBuilding", ref _currentBuilding, value);
        }
        private FloorModel _CurrentFloor;
        public FloorModel CurrentFloor
        {
            get => _CurrentFloor;
            set => Set("CurrentFloor", ref _CurrentFloor, value);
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

        public EditFloorDialogViewModel()
        {
        }
        private ICommand _cancel;
        /// <summary>
        /// The command is created on first read and then reused. The false argument is MvvmLight's
        /// keepTargetAlive, so the command holds its handler weakly.
        /// </summary>
        public ICommand Cancel => _cancel ?? (_cancel = new RelayCommand<object>(ButtonCancel, false));
        private void ButtonCancel(object args)
        {
            L.Debug(L.T.LS, $"ButtonCancel : {args}");
            IsErrorName = false;
            // Clearing the name means a reopened dialog needs UpdateData again to show the floor's
            // name.
            EditFloor = string.Empty;
            Close(false);
        }

        private ICommand _modify;
        public ICommand Modify => _modify ?? (_modify = new RelayCommand<object>(ButtonModify, false));
        private async void ButtonModify(object args)
        {
            L.Debug(L.T.LS, $"ButtonModify : {args}, {EditFloor}");
            IsErrorName = false;

            // The comparison is ordinal and case-sensitive, so renaming "1F" to "1f" counts as a
            // change and goes on to the duplicate check.
            if(CurrentFloor.Name == EditFloor)
            {
                Close(false);
                return;
            }


            if (string.IsNullOrWhiteSpace(EditFloor))
            {
                Close(false);
                return;
            }

            // The current floor is also in Floors, but an unchanged name already returned above,
            // so any match here is a different floor. Equals is case-sensitive: "B1" clashes with
            // an existing "B1" but not with "b1".
            var sameview = CurrentBuilding.Floors.Any(o => o.Name.Equals(EditFloor));

            if (sameview)
            {
                NameErrorText = Resources.ErrorSameName;
                IsErrorName = true;
                return;
            }
            var result = await ServerManager.GetInstance().RequestFloorEdit(CurrentBuilding.PropertyId, CurrentBuilding.Id, CurrentFloor.Id, new RequestName(EditFloor));
            if (!result)
            {
                // On failure the dialog stays open with the typed name still in place, so the user
                // can try again.
                PopupManager.Instance.ShowError();
            }
            else
            {
                Close(true);
            }
        }

        internal void UpdateData(string title, BuildingModel building, FloorModel floor)
        {
            DialogTitle = title;
            CurrentBuilding = building;
            CurrentFloor = floor;
            EditFloor = CurrentFloor.Name;
            IsErrorName = false;
        }
    }
}
