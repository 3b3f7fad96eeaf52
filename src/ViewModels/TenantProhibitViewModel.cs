/*
 * Builds a tenant-prohibit card. The user collects tenant card numbers and picks a building and a
 * check-in/check-out window; the server is then asked for the card data, and the card module
 * writes the card. Card numbers are checked as they are added: not empty, not already listed, at
 * most 32, and a whole number from 1 to 16384. The CheckIn and CheckOut setters keep CheckOut from
 * falling before CheckIn, and the hour-step commands go through those setters. InitData resets the
 * form, and switching IsTenantHistory on loads past cards from the server into History.
 */
using GalaSoft.MvvmLight.Command;
using SydeLix.MultiFamily.Card;
using SydeLix.MultiFamily.Commons;
using static Enums;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace SydeLix.MultiFamily.ViewModels
{
    public class TenantProhibitViewModel : BaseViewModel
    {
        #region -- Properties --
        private bool _IsTenantProhibit;

        public bool IsTenantProhibit
        {
            get => _IsTenantProhibit;
            set => base.Set(ref _IsTenantProhibit, value);
        }

        private bool _IsTenantHistory;
        public bool IsTenantHistory
        {
            get => _IsTenantHistory;
            set
            {
                if (_IsTenantHistory != value)
                {
                    base.Set(ref _IsTenantHistory, value);
                    // History loads only on the switch to true; turning it off leaves the last
                    // loaded History in place.
                    if(value) RefreshHistory();
                }
            }
        }

        private string _TenantCardNumber;

        public string TenantCardNumber
        {
            get => _TenantCardNumber;
            set => base.Set(ref _TenantCardNumber, value);
        }
        private string _TenantCardNumberErrorText;

        public string TenantCardNumberErrorText
        {
            get => _TenantCardNumberErrorText;
            set => base.Set(ref _TenantCardNumberErrorText, value);
        }

        private string _BuildingErrorText;

        public string BuildingErrorText
        {
            get => _BuildingErrorText;
            set => base.Set(ref _BuildingErrorText, value);
        }

        private ObservableCollection<TenantProhibitHistoryModel> _History;

        public ObservableCollection<TenantProhibitHistoryModel> History
        {
            get => _History;
            set => base.Set(ref _History, value);
        }

        private ObservableCollection<TenantCardModel> _TenantCardNumbers;
        public ObservableCollection<TenantCardModel> TenantCardNumbers
        {
            // Created lazily, so the add, delete and issue commands never see a null list.
            get => _TenantCardNumbers ?? (_TenantCardNumbers = new ObservableCollection<TenantCardModel>());
            set => base.Set(ref _TenantCardNumbers, value);
        }

        private BuildingModel _SelectedBuilding;
        public BuildingModel SelectedBuilding
        {
            // With no building chosen, the getter falls back to the first entry of Buildings2, so
            // after InitData clears the field the form still shows a building.
            get => _SelectedBuilding ?? BindingSvc.CurrentProperty.Buildings2.First();
            set
            {
                if (_SelectedBuilding != value)
                {
                    base.Set(ref _SelectedBuilding, value);
                    // Setting null leaves any building error text as it was.
                    if(value != null) BuildingErrorText = string.Empty;
                }

            }

        }

        private DateTime? _CheckIn;
        public DateTime? CheckIn
        {
            get => _CheckIn;
            set
            {
                if (_CheckIn != value)
                {
                    if(value.HasValue)
                    {
                        base.Set(ref _CheckIn, value);

                        // After CheckIn moves, a CheckOut that is now earlier is pushed to one
                        // hour past the new CheckIn. For example, moving CheckIn from 14:00 to
                        // 20:00 with CheckOut at 18:00 gives a CheckOut of 21:00.
                        if (CheckOut.HasValue && IsValidCheckOut(CheckOut.Value) == false)
                        {
                            CheckOut = value.Value.AddHours(1);
                        }
                    }
                    else
                    {
                        base.Set(ref _CheckIn, value);
                    }
                }
            }
        }

        private DateTime? _CheckOut;

        public DateTime? CheckOut
        {
            get => _CheckOut;
            set
            {
                if (_CheckOut != value)
                {
                    if(value.HasValue)
                    {
                        // A CheckOut earlier than CheckIn is dropped and the old value stays. An
                        // equal time is accepted, and any time is accepted while CheckIn is null.
                        if (IsValidCheckOut(value.Value))
                        {
                            base.Set(ref _CheckOut, value);
                        }
                    }
                    else
                    {
                        base.Set(ref _CheckOut, value);
                    }
                }
            }
        }
        #endregion

        #region -- ICommands --
        private RelayCommand<object> _AddTenantCardCommand;
        public ICommand AddTenantCardCommand => _AddTenantCardCommand ??
            (_AddTenantCardCommand = new RelayCommand<object>(ExecuteAddTenantCardCommand));

        private void ExecuteAddTenantCardCommand(object args)
        {
            // Cleared first so a successful add leaves no old message behind.
            TenantCardNumberErrorText = string.Empty;
            if (string.IsNullOrWhiteSpace(TenantCardNumber))
            {
                TenantCardNumberErrorText = Resources.EmptyTenantCardNumber;
                return;
            }

            // find duplicate
            if (TenantCardNumbers.Any(o => o.Name.Equals(TenantCardNumber)) == false)
            {
                try
                {
                    // validate maximum
                    if (TenantCardNumbers.Count >= 32)
                    {
                        TenantCardNumberErrorText = Resources.ErrorTenantProhibitMax;
                        return;
                    }

                    // Convert.ToUInt32 throws on non-numeric, negative or too-large text, and the
                    // catch turns that into the card-number error. For example, "abc" and "-5"
                    // land in the catch, while "20000" parses but fails the range check.
                    var number = Convert.ToUInt32(TenantCardNumber);
                    if(number >= 1 && number <= 16384)
                    {
                        TenantCardNumbers.Add(new TenantCardModel(number));
                        // The input is emptied only after a successful add, so rejected text stays
                        // for the user to correct.
                        TenantCardNumber = string.Empty;
                    }
                    else
                    {
                        TenantCardNumberErrorText = Resources.ErrorTenantCardNumber;
                    }
                }
                catch (Exception)
                {
                    TenantCardNumberErrorText = Resources.ErrorTenantCardNumber;
                }
            }
            else
            {
                TenantCardNumberErrorText = Resources.ErrorSameName;
            }
        }

        private RelayCommand<object> _DeleteTenantCardCommand;
        public ICommand DeleteTenantCardCommand => _DeleteTenantCardCommand ??
            (_DeleteTenantCardCommand = new RelayCommand<object>(ExecuteDeleteTenantCardCommand));

        private void ExecuteDeleteTenantCardCommand(object args)
        {
            // The command parameter must be the TenantCardModel to remove. Removing a card that is
            // not in the list changes nothing.
            TenantCardNumbers.Remove((TenantCardModel)args);
        }



        private RelayCommand<object> _TenantCardCommand;
        public ICommand TenantCardCommand => _TenantCardCommand ??
            (_TenantCardCommand = new RelayCommand<object>(ExecuteTenantCardCommand));

        /// <summary>
        /// Checks run in order: building, then a non-empty card list, then both dates. Missing
        /// dates return without any message.
        /// </summary>
        private async void ExecuteTenantCardCommand(object args)
        {
            // validate building
            if (SelectedBuilding == null)
            {
                BuildingErrorText = Resources.EmptyBuilding;
                return;
            }

            // validate card key list
            if (TenantCardNumbers.Count == 0)
            {
                PopupManagerInstance.ShowMessage(Resources.TenantProhibitCardNoEmpty, Resources.CardKey);
                return;
            }

            // validate check-in/check-out
            if (!CheckIn.HasValue || !CheckOut.HasValue) return;

            var bid = SelectedBuilding.Id;
            // The "0" entry is replaced by the Id of the last entry in Buildings before the
            // request is built.
            if ("0".Equals(bid)) bid = BindingSvc.CurrentProperty.Buildings.Last().Id; // all building

            var req = new RequestTenantProhibit(BindingSvc.CurrentProperty.HotelId)
            {
                BuildingId = bid,
                Start = CheckIn,
                End = CheckOut
            };
            // Cards are sent as their NumberHex values, in list order.
            req.TenantCardNumbers.AddRange(TenantCardNumbers.Select(i => i.NumberHex));

            // confirm to issue card with tenant input
            var (ok, data) = await ServerManager.GetInstance().RequestTenantProhibitCard(req);
            if (ok)
            {
                var m = data;

                // The card takes the hotel id, card number, action and numbers from the server
                // reply, not from the local list; only the time window comes from the form.
                var card = new CardTenantProhibit(m.HotelId, m.CardNo);
                card.SetAction(m.Action);
                card.SetProhibitCard(m.Numbers);
                // The card gets the window in UTC. CheckIn and CheckOut are checked for values
                // before the request is sent.
                card.SetTime(CheckIn.Value.ToUniversalTime(), CheckOut.Value.ToUniversalTime());

                var result = CardModuleManager.Instance.Write(card);
                // A null write result counts as failure, and the card list is kept so the user can
                // issue again.
                if (result == null)
                {
                    PopupManagerInstance.ShowMessage(Resources.CardKeyFail, Resources.CardKeyFailTitle, PopupType.WARN);
                    return;
                }

                // The list is cleared only after the card is written.
                TenantCardNumbers.Clear();
                PopupManagerInstance.ShowMessage(Resources.IssueCardTenantProhibit, Resources.CardKey);
            }
            else
            {
                PopupManagerInstance.ShowMessage(Resources.ErrorService, null, PopupType.WARN);
            }
        }


        private RelayCommand<object> _CheckInUpCommand;
        public ICommand CheckInUpCommand => _CheckInUpCommand ??(
            _CheckInUpCommand = new RelayCommand<object>(ExecuteCheckInUpCommand));

        private void ExecuteCheckInUpCommand(object args)
        {
            if (CheckIn.HasValue)
            {
                // Goes through the CheckIn setter, so stepping CheckIn past CheckOut also moves
                // CheckOut to one hour after it.
                CheckIn = CheckIn.Value.AddHours(1);
            }
        }


        private RelayCommand<object> _CheckInDownCommand;
        public ICommand CheckInDownCommand => _CheckInDownCommand ??(
            _CheckInDownCommand = new RelayCommand<object>(ExecuteCheckinDownCommand));

        private void ExecuteCheckinDownCommand(object args)
        {
            if (CheckIn.HasValue)
            {
                CheckIn = CheckIn.Value.AddHours(-1);
            }
        }



        private RelayCommand<object> _CheckOutUpCommand;
        public ICommand CheckOutUpCommand => _CheckOutUpCommand ??(
            _CheckOutUpCommand = new RelayCommand<object>(ExecuteCheckOutUpCommand));

        private void ExecuteCheckOutUpCommand(object args)
        {
            if (CheckOut.HasValue)
            {
                // Stepping up always passes the setter's check, because CheckOut only moves
                // further from CheckIn.
                CheckOut = CheckOut.Value.AddHours(1);
            }
        }


        private RelayCommand<object> _CheckOutDownCommand;
        public ICommand CheckOutDownCommand => _CheckOutDownCommand ??(
            _CheckOutDownCommand = new RelayCommand<object>(ExecuteCheckOutDownCommand));

        private void ExecuteCheckOutDownCommand(object args)
        {
            if (CheckOut.HasValue)
            {
                // The setter rejects a step below CheckIn. For example, with both at 14:00,
                // CheckOut stays at 14:00 instead of going to 13:00.
                CheckOut = CheckOut.Value.AddHours(-1);
            }
        }


        private RelayCommand _ExitCommand;
        public ICommand ExitCommand => _ExitCommand ??
            (_ExitCommand = new RelayCommand(OnExecute_ExitCommand));

        private void OnExecute_ExitCommand()
        {
            // Navigation goes through the default messenger, like the menu commands.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(NavigationPageType.STAFF_MAIN);
        }

        #endregion


        private bool IsValidCheckOut(DateTime time)
        {
            // While CheckIn is null the lifted comparison is false, so every time counts as valid.
            if (CheckIn > time) return false;

            return true;
        }

        public override void InitData()
        {
            // Clearing the field makes SelectedBuilding fall back to the first building.
            SelectedBuilding = null; // reset
            IsTenantProhibit = true;

            TenantCardNumberErrorText = string.Empty;
            BuildingErrorText = string.Empty;
            var now = DateTime.Now;
            // CheckIn is cut to the start of the current hour (09:47 becomes 09:00) and CheckOut
            // is one day later. CheckIn is set first so that CheckOut's check compares against the
            // new value.
            CheckIn = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
            CheckOut = CheckIn.Value.AddDays(1);
        }

        public async void RefreshHistory()
        {
            try
            {
                IsBusy = true;
                var bmap = BindingSvc.CurrentProperty.Buildings.ToDictionary(b => b.CardIndex, b => b.Name);
                var resp = await ServerManager.GetInstance().GetTenantProhibitCard(BindingSvc.CurrentProperty.HotelId);
                // Items are grouped by cardNo, so each issued card gives one history row. The row
                // holds its numbers ordered and joined with ", ", the all-buildings label, and the
                // Created value of the group's first item.
                var dict = resp.Item2.Items.GroupBy(it => it.cardNo)
                    .ToDictionary(g => g.Key, g =>
                    {
                        var first = g.First();
                        return new TenantProhibitHistoryModel(
                            string.Join(", ", g.Select(i => i.Number).OrderBy(i => i)),
                        Resources.AllBuildings, first.Created);
                    });
                History = new ObservableCollection<TenantProhibitHistoryModel>(dict.Values);
            }
            finally
            {
                // IsBusy is reset whether or not the request or grouping throws.
                IsBusy = false;
            }

        }
    }
}
