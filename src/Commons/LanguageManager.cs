/*
 * Holds the UI languages the app offers, English and Korean. It maps the culture string saved in
 * Settings.Default.Language onto one of them, falling back to English when the saved value is
 * unsupported or cannot be parsed. Saving a choice stores the chosen model's full culture string
 * for the getters to read back.
 */
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace SydeLix.MultiFamily.Commons
{
    public class LanguageManager
    {
        private static LanguageManager _instnace;

        public static LanguageManager Instance
        {
            get
            {
                lock (new object())
                {
                    if (_instnace == null)
                    {
                        _instnace = new LanguageManager();
                    }

                    return _instnace;
                }
            }
        }

        public ObservableCollection<LanguageModel> SupportLanguages { get; private set; }

        public LanguageManager()
        {
            SupportLanguages = new ObservableCollection<LanguageModel>();
            // Display texts are read from the resources once, here, when the instance is built.
            this.SupportLanguages.Add(new LanguageModel() { Name = "en", Display = SydeLix.MultiFamily.Properties.Resources.Language_en, CultureString = "en-US" });
            this.SupportLanguages.Add(new LanguageModel() { Name = "ko", Display = SydeLix.MultiFamily.Properties.Resources.Language_ko, CultureString = "ko-KR" });
        }

        /// <summary>
        /// The saved culture string is reduced to its two-letter ISO code and matched against Name.
        /// For example, "ko-KR" gives "ko" and the Korean model, while "fr-FR" finds no match and
        /// returns English. A null or invalid culture string makes CultureInfo throw, which also
        /// ends in English.
        /// </summary>
        public LanguageModel GetCurrentLanguageModel()
        {
            try
            {
                CultureInfo cul = new CultureInfo(Settings.Default.Language);

                var model = SupportLanguages.FirstOrDefault(o => o.Name.Equals(cul.TwoLetterISOLanguageName));

                return model != null ? model : SupportLanguages.FirstOrDefault(o => o.Name == "en");
            }
            catch (Exception)
            {
                return SupportLanguages.FirstOrDefault(o => o.Name == "en");
            }
        }

        /// <summary>
        /// Same matching as GetCurrentLanguageModel, but it returns the code itself: "ko" for
        /// "ko-KR", and "en" for anything unsupported or unparsable.
        /// </summary>
        public string GetCurrentLanguageCode()
        {
            try
            {
                CultureInfo cul = new CultureInfo(Settings.Default.Language);

                if (SupportLanguages.Any(o => o.Name.Equals(cul.TwoLetterISOLanguageName)))
                {
                    return cul.TwoLetterISOLanguageName;
                }

                return "en";
            }
            catch (Exception)
            {
                return "en";
            }
        }

        /// <summary>
        /// Stores the full culture string, such as "ko-KR", rather than Name; the two getters parse
        /// it back. Save persists it across runs.
        /// </summary>
        internal void SetCurrenLanguageCode(LanguageModel selected)
        {
            Settings.Default.Language = selected.CultureString;
            Settings.Default.Save();
        }
    }
}
