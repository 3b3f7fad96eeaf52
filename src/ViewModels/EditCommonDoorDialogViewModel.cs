/*
 * Renames a common door in a dialog. It gets the current door and the list of existing doors
 * through an UpdateVMMessage sent under EDIT_COMMONROOM, so that message has to arrive before OK
 * is pressed. OK closes with false when the new name is blank, sets IsError and stays open when
 * the name matches an existing door, and otherwise closes with true.
 */
using SydeLix.MultiFamily.MessengerClass;
using SydeLix.MultiFamily.Models;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using static Enums;

namespace SydeLix.MultiFamily.ViewModels
{
    public class EditCommonDoorDialogViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// Doors that the new name is checked against, filled in by the update message.
        /// </summary>
        List<CommonDoorModel> _list;
        private string _Name, _ChangeName;

        public string Name
        {
            get { return _Name; }
            set { Set(ref _Name, value); }
        }

        public string ChangeName
        {
            // Reading trims the text, so "  Lobby " is compared as "Lobby", while the stored text
            // keeps its spaces.
            get { return _ChangeName?.Trim(); }
            set
            {
                Set(ref _ChangeName, value);
                // Any edit clears the duplicate-name error.
                IsError = false;
            }
        }

        private bool _IsError;
        public bool IsError
        {
            get { return _IsError; }
            set { Set(ref _IsError, value); }
        }

        public EditCommonDoorDialogViewModel()
        {
            Messenger.Default.Register<UpdateVMMessage>(this, NavigationPageType.EDIT_COMMONROOM, msg => OnReceivedUpdateVMMessage(msg));
        }

        private void OnReceivedUpdateVMMessage(UpdateVMMessage msg)
        {
            Name = string.Empty;
            ChangeName = string.Empty;
            IsError = false;

            // A null first entry leaves Name empty; the second entry is expected to be the door
            // list.
            if (msg.Datas[0] != null)
            {
                var obj = msg.Datas[0] as CommonDoorModel;
                Name = obj.Name;
            }

            _list = msg.Datas[1] as List<CommonDoorModel>;
        }

        private RelayCommand _ExitCommand;
        public ICommand ExitCommand => _ExitCommand ?? (_ExitCommand = new RelayCommand(Execute_ExitCommand));
        private void Execute_ExitCommand()
        {
            Close(false);
        }

        private RelayCommand _OkCommand;
        public ICommand OkCommand => _OkCommand ?? (_OkCommand = new RelayCommand(Execute_OkCommand));
        private void Execute_OkCommand()
        {
            // A blank new name is treated as cancel and closes with false.
            if (String.IsNullOrWhiteSpace(ChangeName))
            {
                Close(false);
                return;
            }

            // The comparison is exact and case-sensitive, so "lobby" is accepted next to "Lobby",
            // while re-entering the door's current name counts as a duplicate.
            if (_list.Any(o => o.Name == ChangeName))
            {
                IsError = true;
                return;
            }

            Close(true);
        }
    }
}
