/*
 * View model behind the card dialog, working on the card held in _card and its summary lines in
 * CardInfo. Delete erases the card. Copy switches the card to its matching write type and writes
 * it to a new card. Checkout erases the card, then deletes its booking on the server.
 * LocalCardDelete carries out erase, booking-delete and mobile-key-delete requests from the local
 * server and answers each with a pipe-delimited "KA|" line. Copy and checkout refuse to run while
 * CardInfo or _card is null, and each successful erase sets CardInfo to null, so a new read is
 * needed before another copy or checkout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;

using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.Card;
using SydeLix.MultiFamily.Database;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Service;
using SydeLix.MultiFamily.Properties;

namespace SydeLix.MultiFamily.ViewModels
{
    public partial class CardReadViewModel : BaseDialogViewModel
    {
        #region Properties

        /// <summary>
        /// Lines shown for the current card. Null means no usable card: it starts that way and is
        /// set back to null after every successful erase.
        /// </summary>
        private ObservableCollection<string> cardInfo;
        public ObservableCollection<string> CardInfo
        {
            get { return this.cardInfo; }
            set { Set(ref cardInfo, value); }
        }

        private ICommand _DeleteCommand;
        public ICommand DeleteCommand
        {
            // The RelayCommand is built on the first get and then cached, so the binding always
            // sees the same instance.
            get { return _DeleteCommand ?? (_DeleteCommand = new RelayCommand(() => Excute_Delete())); }
        }

        private void Excute_Delete()
        {
            // The erased card's uid is discarded here. Clearing CardInfo then blocks copy and
            // checkout until the next read. A failed erase shows the read-failure popup, since no
            // erase-specific message is used.
            if(CardModuleManager.Instance.Erase(out _))
            {
                this.CardInfo = null;
                PopupManager.Instance.ShowMessage(Resources.CardEraseMessage, Resources.CardEraseTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
            }
            else
            {
                PopupManager.Instance.ShowMessage(Resources.CardReadFailMessage, Resources.CardReadFailTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
            }
        }

        private ICommand _CopyCommand;
        public ICommand CopyCommand
        {
            get { return _CopyCommand ?? (_CopyCommand = new RelayCommand(() => Excute_CopyCommand())); }
        }

        private void Excute_CopyCommand()
        {
            try
            {
                if(this.CardInfo != null && this._card != null)
                {
                    var card = this._card as BaseCard;
                    // Each read type becomes its write counterpart so that Write encodes the same
                    // contents, e.g. IG_READ_GUEST becomes IG_WRITE_GUEST and
                    // IG_READ_STAFF_CLEANDONE becomes IG_WRITE_CLEAN_DONE. The change is made on
                    // _card itself, so a second copy finds a write type, matches no case and
                    // writes the card unchanged. IG_ERASE and any unlisted type are also written
                    // as they are.
                    switch(card.GetCardType())
                    {
                        case CardType.IG_READ_MASTER_INIT_CARD:
                            card.SetCardType(CardType.IG_WRITE_MASTER_INIT_CARD);
                            break;
                        case CardType.IG_READ_INITIALIZE_CARD:
                            card.SetCardType(CardType.IG_WRITE_INITIALIZE_CARD);
                            break;
                        case CardType.IG_READ_GUEST:
                            card.SetCardType(CardType.IG_WRITE_GUEST);
                            break;
                        case CardType.IG_READ_STAFF_MAINTENANCE:
                            card.SetCardType(CardType.IG_WRITE_STAFF_MAINTENANCE);
                            break;
                        case CardType.IG_READ_MASTER_EMERGENCY:
                            card.SetCardType(CardType.IG_WRITE_MASTER_EMERGENCY);
                            break;
                        case CardType.IG_READ_MASTER_SUPERVISOR:
                            card.SetCardType(CardType.IG_WRITE_MASTER_SUPERVISOR);
                            break;
                        case CardType.IG_READ_MASTER_OPEN:
                            card.SetCardType(CardType.IG_WRITE_MASTER_OPEN);
                            break;
                        case CardType.IG_READ_SETUP_BLE:
                            card.SetCardType(CardType.IG_WRITE_SETUP_BLE);
                            break;
                        case CardType.IG_READ_SETUP_TURNPIECE:
                            card.SetCardType(CardType.IG_WRITE_SETUP_TURNPIECE);
                            break;
                        case CardType.IG_READ_STAFF_BUILDING:
                            card.SetCardType(CardType.IG_WRITE_STAFF_BUILDING);
                            break;
                        case CardType.IG_READ_STAFF_FLOOR:
                            card.SetCardType(CardType.IG_WRITE_STAFF_FLOOR);
                            break;
                        case CardType.IG_READ_STAFF_CLEANDONE:
                            card.SetCardType(CardType.IG_WRITE_CLEAN_DONE);
                            break;
                        case CardType.IG_ERASE:
                            break;
                    }

                    // A null result is the only failure signal; any non-null result counts as a
                    // successful copy.
                    var result = CardModuleManager.Instance.Write(card);
                    if (result == null)
                    {
                        PopupManager.Instance.ShowMessage(Resources.CardReadFailMessage, Resources.CardReadFailTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                    }
                    else
                    {
                        PopupManager.Instance.ShowMessage(Resources.CardCopyMessage, Resources.CardCopyTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                    }
                }
                else
                {
                    PopupManager.Instance.ShowMessage(Resources.CardReadFailMessage, Resources.CardReadFailTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                }
            }
            catch (Exception)
            {
                PopupManager.Instance.ShowMessage(Resources.CardReadFailMessage, Resources.CardReadFailTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
            }
        }

        private ICommand _ReadCommand;
        public ICommand ReadCommand
        {
            get { return _ReadCommand ?? (_ReadCommand = new RelayCommand(() => Excute_ReadCommand())); }
        }

        /// <summary>
        /// The card from the last read; copy rewrites its type in place and checkout needs it set.
        /// </summary>
        private BaseCard _card;

        /// <summary>
        /// The booking that the last read of a guest card found for its room and period; the one
        /// that CheckoutCommand checks out.
        /// </summary>
        private BookingModel _booking;

        private ICommand _CheckoutCommand;
        public ICommand CheckoutCommand
        {
            get
            {
                return _CheckoutCommand ?? (_CheckoutCommand = new RelayCommand(() => Excute_CheckoutCommand()));
            }
        }

        /// <summary>
        /// Checks the read card's booking out the way a PMS "B" card delete does: the card is
        /// erased, then the booking is deleted on the server under the first property that takes
        /// the delete.
        /// </summary>
        private async void Excute_CheckoutCommand()
        {
            // The method is async void, so no caller can observe an exception; everything is
            // caught here, logged and shown as a generic error.
            try
            {
                if (this.CardInfo == null || this._card == null || this._booking == null)
                {
                    PopupManager.Instance.ShowMessage(Resources.CardReadFailMessage, Resources.CardReadFailTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                    return;
                }

                // The erase comes before any server call, so a card that cannot be erased leaves
                // the booking untouched.
                if (!CardModuleManager.Instance.Erase(out _))
                {
                    PopupManager.Instance.ShowMessage(Resources.CardReadFailMessage, Resources.CardReadFailTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                    return;
                }
                this.CardInfo = null;

                // _booking is taken and cleared before the first await, so a second press during
                // the server calls stops at the guard above instead of erasing again. The booking
                // stays cleared even if no server accepts the delete.
                var booking = _booking;
                _booking = null;
                var server = ServerManager.GetInstance();
                bool isComplted = false;
                // Each property's HotelId is tried in order, and the first one that accepts the
                // delete ends the loop. With no properties the flag stays false and the error
                // popup is shown.
                foreach (var property in SimpleIoc.Default.GetInstance<BindingDataService>().Properties)
                {
                    if (await server.RequestDeleteBooking(property.HotelId, booking.Id))
                    {
                        isComplted = true;
                        break;
                    }
                }

                if (isComplted)
                {
                    // When Room is null the name argument is null, and string.Format puts an empty
                    // string in its place.
                    PopupManager.Instance.ShowMessage(string.Format(Resources.KeyDeleteCompleted, booking.Room?.Name), Resources.KeyDeleteCompletedTitle, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE);
                }
                else
                {
                    PopupManager.Instance.ShowError();
                }
            }
            catch (Exception ex)
            {
                L.Error(L.T.APP, ex.ToString());
                PopupManager.Instance.ShowError();
            }
        }

        /// <summary>
        /// 외부에서 강제로 카드 읽기
        /// </summary>
        internal void Read()
        {
            // Runs the same handler as ReadCommand, without going through the command.
            Excute_ReadCommand();
        }

        /// <summary>
        /// BitArray numbers the bits least-significant first in each byte, so bit i is bit i%8 of
        /// byte i/8. Bytes {0x05} set bits 0 and 2, so the names of common rooms 0 and 2 are looked
        /// up and joined with no separator. Bits whose lookup finds no room or no name add nothing.
        /// An empty array gives "".
        /// </summary>
        private async Task<string> GetCommonString(string hotelId, string buildingId, byte[] CommonDoorPermissionBits)
        {
            var result = "";
            var commonDoorPermission = new BitArray(CommonDoorPermissionBits);
            int i = 0;
            while(i < commonDoorPermission.Length)
            {
                if(commonDoorPermission[i])
                {
                    var commonDoor = await DbManager.Instance.GetCommonRoom(hotelId, i);
                    var name = commonDoor.FirstOrDefault()?.Name;
                    if (name != null)
                    {
                        result += name;
                    }
                }
                i++;
            }

            return result.TrimEnd();
        }

        public static string GetTextWithNewLines(string value = "", int charactersToWrapAt = 35, int maxLength = 250)
        {
            if (string.IsNullOrWhiteSpace(value))
                return "";

            // Only one pass is made, so three spaces become two and leave an empty word after the
            // split.
            value = value.Replace("  ", " ");
            var sourceWords = value.Split(' ');
            var newText = new System.Text.StringBuilder();
            var newLine = new System.Text.StringBuilder();

            foreach (string word in sourceWords)
            {
                // Every word is counted with the space in front of it. With width 10, "aaa bbb
                // ccc" gives " aaa" (4), then " aaa bbb" (8); "ccc" would make 12, so it starts a
                // new line. The result is "aaa bbb" and "ccc" on separate lines. A word too long
                // for any line still gets a line of its own.
                if (newLine.Length + word.Length + 1 < charactersToWrapAt)
                {
                    newText.AppendFormat(" {0}", word);
                    newLine.AppendFormat(" {0}", word);
                }
                else
                {
                    newLine.Clear();
                    // Wrapped lines start with the word itself and no leading space, while newLine
                    // keeps the space so the next length check counts it.
                    newText.AppendFormat("{0}{1}", Environment.NewLine, word);
                    newLine.AppendFormat(" {0}", word);
                }
            }

            // The cut is taken from the untrimmed text, so a truncated result keeps its leading
            // space and may end mid-word before " ...".
            if (newText.Length > maxLength)
                return newText.ToString().Substring(0, maxLength) + " ...";

            return newText.ToString().Trim();
        }

        internal async void LocalCardDelete(string workstationId, string keycode, string bookId, string requestType)
        {
            var server = ServerManager.GetInstance();

            // "B" erases the card and deletes the booking, "D" or a blank type only erases, "R"
            // only deletes the booking, and "M" deletes the booking's mobile keys. Any other value
            // sends no reply, and "B" sends two replies, one per step.
            var eraseOnly = requestType == "B" || requestType == "D" || string.IsNullOrWhiteSpace(requestType);
            var mobilekey = requestType == "M";
            var serverOnly = requestType == "B" || requestType == "R";

            if(eraseOnly)
            {
                var result = CardModuleManager.Instance.Erase(out var uid);
                if (result)
                {
                    this.CardInfo = null;
                    // Each reply echoes the workstation (WS) and keycode (KC), then gives an
                    // overall status (AS) and a detail code (CT). On success, IN carries the
                    // erased uid formatted with X8: uppercase hex, zero-padded to eight digits.
                    LocalServer.LocalServerManager.Instance.SendData($"KA|WS{workstationId}|KC{keycode}|IN{uid:X8}|ASOK|CTOK|");
                }
                else
                {
                    LocalServer.LocalServerManager.Instance.SendData($"KA|WS{workstationId}|KC{keycode}|ASFAIL|CTFAILDELETE|");
                }
            }

            var bindingSvc = SimpleIoc.Default.GetInstance<BindingDataService>();
            if (serverOnly)
            {
                if (string.IsNullOrWhiteSpace(bookId))
                {
                    LocalServer.LocalServerManager.Instance.SendData($"KA|WS{workstationId}|KC{keycode}|ASFAIL|CTNOBOOK|");
                }
                else
                {
                    // Same first-property-that-accepts search as in checkout. An empty property
                    // list ends in CTNOBOOK.
                    bool isComplted = false;
                    foreach (var property in bindingSvc.Properties)
                    {
                        var hotelId = property.HotelId;
                        if (await server.RequestDeleteBooking(hotelId, bookId))
                        {
                            isComplted = true;
                            break;
                        }
                    }
                    if (isComplted)
                    {
                        LocalServer.LocalServerManager.Instance.SendData($"KA|WS{workstationId}|KC{keycode}|ASOK|CTOK|");
                    }
                    else
                    {
                        LocalServer.LocalServerManager.Instance.SendData($"KA|WS{workstationId}|KC{keycode}|ASFAIL|CTNOBOOK|");
                    }
                }
            }

            if(mobilekey)
            {
                if(string.IsNullOrWhiteSpace(bookId))
                {
                    LocalServer.LocalServerManager.Instance.SendData($"KA|WS{workstationId}|KC{keycode}|ASFAIL|CTNOBOOK|");
                }
                else
                {
                    // The first property that returns the booking's details settles the reply and
                    // returns. CTOK is sent only when every mobile key was deleted, CTFAIL when
                    // some deletes fail, and CTNOKEY when the booking has no keys.
                    foreach (var property in bindingSvc.Properties)
                    {
                        var hotelId = property.HotelId;
                        var model = await server.RequestBookingDetail(hotelId, bookId);
                        if (model.Item1)
                        {
                            var t = model.Item2 as BookingModel;
                            if (t.MobileKeys.Count > 0)
                            {
                                int count = 0;
                                foreach (var mobilekeyinfo in t?.MobileKeys)
                                {
                                    if (await server.RequestMobileKeyDelete(hotelId, bookId, mobilekeyinfo.UserId))
                                    {
                                        count++;
                                    }
                                }
                                // Deletes that fail still let the loop go on through the remaining
                                // keys, so the count shows how many succeeded; one failure among
                                // three keys gives CTFAIL.
                                if (count == t.MobileKeys.Count)
                                {
                                    LocalServer.LocalServerManager.Instance.SendData($"KA|WS{workstationId}|KC{keycode}|ASOK|CTOK|");
                                    return;
                                }
                                else
                                {
                                    LocalServer.LocalServerManager.Instance.SendData($"KA|WS{workstationId}|KC{keycode}|ASFAIL|CTFAIL|");
                                    return;
                                }
                            }
                            else
                            {
                                LocalServer.LocalServerManager.Instance.SendData($"KA|WS{workstationId}|KC{keycode}|ASFAIL|CTNOKEY|");
                                return;
                            }
                        }
                    }
                    // Reached only when no property returned the booking's details, including when
                    // there are no properties.
                    LocalServer.LocalServerManager.Instance.SendData($"KA|WS{workstationId}|KC{keycode}|ASFAIL|CTNOBOOK|");
                }
            }
        }
        #endregion
    }
}
