/*
 * Builds the rows of a guest-details dialog as label/value pairs: CreateData fills List with a
 * usage-time row and a request row, then adds for each user a blank spacer row followed by name,
 * phone and email rows. ExitCommand closes the dialog with true.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using SydeLix.MultiFamily.Commons;
using SydeLix.MultiFamily.Models;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using SydeLix.MultiFamily.Properties;

namespace SydeLix.MultiFamily.ViewModels
{
    public class GuestInfoViewModel : BaseDialogViewModel
    {
        private List<Tuple<string, string>> _list;
        public List<Tuple<string, string>> List { get => _list; set => Set(ref _list, value); }

        #region " Command "
        private RelayCommand _ExitCommand;
        #endregion

        [PreferredConstructor]
        public GuestInfoViewModel()
        {
        }

        /// <summary>
        /// Writes the backing field directly, so List raises no change notification and this must
        /// run before the view reads List. Two users give 2 + 4 × 2 = 10 rows; a null users list
        /// throws when the loop starts.
        /// </summary>
        public void CreateData(List<User> users, string term, string desc)
        {
            _list = new List<Tuple<string, string>>();

            {
               Tuple<string, string> _item = new Tuple<string, string>
                    (
                        Resources.UsingTime,
                        term
                   );

                _list.Add(_item);
            }
            {
                Tuple<string, string> _item = new Tuple<string, string>
                   (
                        Resources.DemandTitle,
                        desc
                      );

                _list.Add(_item);
            }

            foreach (User user in users)
            {
                {
                    // The empty pair separates each guest's rows from the block above it.
                    Tuple<string, string> _item = new Tuple<string, string>
                       (
                            "",
                            ""
                         );

                    _list.Add(_item);
                }
                {
                    Tuple<string, string> _item = new Tuple<string, string>
                       (
                            Resources.GuestName,
                            user.Name
                         );

                    _list.Add(_item);
                }
                {
                    // The phone value is the third item of the tuple returned by
                    // Util.GetPhoneNumber.
                    Tuple<string, string> _item = new Tuple<string, string>
                       (
                            Resources.PhoneNumber,
                            Util.GetPhoneNumber(user.Phone).Item3
                         );
                    _list.Add(_item);
                }
                {
                    Tuple<string, string> _item = new Tuple<string, string>
                       (
                            Resources.EmailAddress,
                            user.Email
                         );
                    _list.Add(_item);
                }
            }
        }


        #region " Command "
        public ICommand ExitCommand => _ExitCommand ?? (_ExitCommand = new RelayCommand(ExecuteExitCommand));
        private void ExecuteExitCommand()
        {
            Close(true);
        }
        #endregion
    }
}
