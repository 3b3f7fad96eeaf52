/*
 * Static helpers: a random placeholder hotel image, searches down and up the WPF visual tree,
 * phone number parsing and formatting with libphonenumber, an email check, and Excel sheet-name
 * cleanup. The phone helpers read the logon region and number from the app settings, and match
 * countries against the list held by BindingDataService.
 */
using GalaSoft.MvvmLight.Ioc;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;
using PhoneNumbers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Windows;
using System.Windows.Media;

namespace SydeLix.MultiFamily.Commons
{
    public static class Util
    {
        private static List<string> defaultImages = new List<string>()
        {
            "/Resources/no_1.png",
            "/Resources/no_2.png",
        };

        public static string GetDefaultHotelImage()
        {
            Random rnd = new Random();

            // Picks either path with equal chance. The upper bound of Next is exclusive, so the
            // index stays inside the list.
            var defaultImage = rnd.Next(0, defaultImages.Count);

            return defaultImages[defaultImage];
        }


        /// <summary>
        /// A depth-first, pre-order search that includes the starting object itself and returns the
        /// first match, or null.
        /// </summary>
        public static T FindVisualObject<T>(DependencyObject visualDependencyObject) where T : DependencyObject
        {
            if (visualDependencyObject is T) return visualDependencyObject as T;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visualDependencyObject); i++)
            {
                T childType = FindVisualObject<T>(VisualTreeHelper.GetChild(visualDependencyObject, i));
                if (childType != null)
                    return childType;
            }
            return null;
        }

        public static T FindParent<T>(DependencyObject child)
             where T : DependencyObject
        {
            // The search starts at the parent, so the child itself is never returned. It climbs
            // until a match is found, or returns null at the root.
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            if (parentObject == null) return null;

            T parent = parentObject as T;
            if (parent != null)
            {
                return parent;
            }
            else
            {
                return FindParent<T>(parentObject);
            }
        }
        /// <summary>
        /// The number is parsed in the context of the region. When checkValid is true, it must also
        /// be valid for that region. Success gives the E.164 form without its leading '+', such as
        /// "12015550123" for "+1 201-555-0123". Any parse failure returns false with null output.
        /// </summary>
        public static bool PhoneNumberParse(string region, string number, out string output, bool checkValid = true)
        {
            try
            {
                PhoneNumberUtil instance = PhoneNumberUtil.GetInstance();

                PhoneNumber p = instance.Parse(number, region);

                if (checkValid && !instance.IsValidNumberForRegion(p, region))
                {
                    output = null;
                    return false;
                }
                else
                {
                    output = instance.Format(p, PhoneNumberFormat.E164)?.Trim('+');
                    return true;
                }
            }
            catch (Exception)
            {
                output = null;
                return false;
            }
        }

        /// <summary>
        /// With no region, the number is read as an international number whose '+' is missing,
        /// which is the form PhoneNumberParse outputs. The tuple holds the matching Country (null
        /// if none), then the national significant number, then a display string. The display
        /// string uses national format when the number's region equals the logon region, and
        /// international format otherwise.
        /// </summary>
        public static (Country Country, string PhoneNumber, string NationalSignificant) GetPhoneNumber(string number, string region = null)
        {
            try
            {
                PhoneNumberUtil instance = PhoneNumberUtil.GetInstance();
                BindingDataService service = SimpleIoc.Default.GetInstance<BindingDataService>();

                dynamic _parse = null;
                if (region == null)
                {
                    _parse = instance.Parse("+" + number, null);
                }
                else
                {
                    _parse = instance.Parse(number, region);
                }
                string regionCode = instance.GetRegionCodeForCountryCode(_parse.CountryCode);
                var countryCode = service.Countries.FirstOrDefault(o => o._code == regionCode);

                dynamic national = instance.GetNationalSignificantNumber(_parse);

                dynamic nationalNumber;
                if (regionCode == SydeLix.MultiFamily.Properties.Settings.Default.LogonRegion)
                {
                    nationalNumber = instance.Format(_parse, PhoneNumberFormat.NATIONAL);
                }
                else
                {
                    nationalNumber = instance.Format(_parse, PhoneNumberFormat.INTERNATIONAL);
                }

                return (countryCode, national, nationalNumber);
            }
            catch (Exception ex)
            {
                L.Error(L.T.APP, $"GetPhoneNumber : {ex}");
                // On any failure the error is logged, and the input is returned unchanged in both
                // string slots with no country.
                return (null, number, number);
            }
        }


        /// <summary>
        /// Valid exactly when MailAddress accepts the text; null or empty input throws too and
        /// gives false.
        /// </summary>
        internal static bool EmailValid(string email)
        {
            try
            {
                var addr = new MailAddress(email);
                return true;
            }
            catch
            {
                return false;
            }
        }

        internal static string GetLogonPhoneNumber()
        {
            // Null when the stored number does not parse or is not valid for the logon region.
            Util.PhoneNumberParse(SydeLix.MultiFamily.Properties.Settings.Default.LogonRegion, SydeLix.MultiFamily.Properties.Settings.Default.PhoneNumber, out var phone);
            return phone;
        }

        /// <summary>
        /// The name as Excel accepts it for a sheet: without []:*?/\, at most 31 characters and
        /// not starting or ending with an apostrophe; null when nothing is left.
        /// </summary>
        internal static string ToSheetName(string name)
        {
            // Truncation happens before the apostrophe trim, so the result can end up shorter than
            // 31 characters. For example, "'[Report]'" drops the brackets to give "'Report'", then
            // trims to "Report".
            var sheetName = new string((name ?? string.Empty).Where(c => "[]:*?/\\".IndexOf(c) < 0).ToArray());
            if (sheetName.Length > 31)
                sheetName = sheetName.Substring(0, 31);
            sheetName = sheetName.Trim('\'');
            return sheetName.Length > 0 ? sheetName : null;
        }
    }
}
