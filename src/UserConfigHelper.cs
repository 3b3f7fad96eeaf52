using SydeLix.MultiFamily.Properties;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SydeLix.MultiFamily
{
    /// <summary>
    /// Carries settings over from an older per-user config location; runs only while the stored
    /// migration marker is older than the cutoff in NeedMigration.
    /// </summary>
    class UserConfigHelper
    {
        private static readonly string MigrationKey = "Migration";

        /// <summary>
        /// 지정된 파일에서 데이터 로드
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private static XElement Load(Settings settings, string filename)
        {
            XElement? element = null;
            try
            {
                // An unreadable or malformed file leaves element null, so nothing is loaded and
                // the method returns null instead of throwing.
                element = XElement.Parse(File.ReadAllText(filename));
            }
            catch
            {
            }

            if (element != null)
            {
                foreach (XElement section in element.Elements())
                {
                    switch (section.Name.LocalName)
                    {
                        case "userSettings":    // user.config
                        case "applicationSettings": // app.config
                            foreach (var prop in section.Elements())
                            {
                                // Only the section for this Settings class is copied; other
                                // settings sections in the same file are ignored.
                                if (prop.Name.LocalName == "SydeLix.MultiFamily.Properties.Settings")
                                {
                                    foreach (XElement value in prop.Elements())
                                        LoadSetting(settings, value);

                                    // 21.8.18, for MigrationUserConfig
                                    settings[MigrationKey] = DateTime.Now;
                                    settings.Save();
                                }
                            }
                            break;
                    }
                }
            }
            return element;
        }

        /// <summary>
        /// Reads the name, serializeAs and value of the setting element and
        /// assigns the value to the setting of that name.
        /// </summary>
        /// <param name="setting">
        /// Setting element whose value should be assigned.
        /// This is only done if name, serializeAs and value are all present and not empty
        /// </param>
        private static void LoadSetting(Settings settings, XElement setting)
        {
            string? name = null;
            string? serializeAs = null;
            string? value = null;

            if (setting.Name.LocalName == "setting")
            {
                XAttribute? elemName = setting.Attribute("name");
                if (elemName != null)
                {
                    name = elemName.Value;
                }

                XAttribute? elemSerType = setting.Attribute("serializeAs");
                if (elemSerType != null)
                {
                    serializeAs = elemSerType.Value;
                }

                XElement? elemValue = setting.Element("value");
                if (elemValue != null)
                {
                    value = elemValue.Value;
                }
            }

            // An entry missing any of name, serializeAs or value is skipped, so an empty value
            // never overwrites the current one.
            if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(serializeAs) && !string.IsNullOrEmpty(value))
            {
                // The raw string is assigned as is; the setting's own type must accept it.
                try
                {
                    settings[name] = value;
                }
                catch (Exception ex)
                {
                    L.Error(L.T.APP, $"{ex}");
                }
            }
        }

        public static void MigrationUserConfigIfNeededX(Settings settings)
        {
            // Unlike MigrationUserConfigIfNeeded, this variant loads values into Settings and does
            // not copy the file or set the marker when no file is found.
            if (!NeedMigration(settings)) return;

            L.Info(L.T.APP, "'user.config' needs to be migrated.");

            /*
              MSIX package location: C:\Users\<account>\AppData\Local\Packages\<App_publisher_ID>\LocalCache\Local\Microsoft\SydeLix.MultiFamily.exe_Url_*
              => MSIX version cannot run older version app, so it doesn't need to migration.
             */
            string? userConfigFilePath = null;
            try
            {
                userConfigFilePath = FindUserConfigFilePath();
            }
            catch (Exception ex)
            {
                L.Error(L.T.APP, $"{ex}");
            }
            if (userConfigFilePath != null)
            {
                L.Info(L.T.APP, userConfigFilePath);

                Load(settings, userConfigFilePath);
            }
        }

        private static bool NeedMigration(Settings settings)
        {
            DateTime migratedDate = DateTime.MinValue;
            try
            {
                // A missing or non-DateTime value throws; it is logged and MinValue is kept, which
                // means migration is needed.
                migratedDate = (DateTime)settings[MigrationKey];
            }
            catch (Exception ex)
            {
                L.Error(L.T.APP, $"{ex}");
            }

            // Any marker written before the cutoff date, including MinValue, triggers migration
            // again.
            return (migratedDate < new DateTime(2023, 3, 17));
        }

        /// <summary>
        /// 구버전 user.config 파일 경로 찾기
        /// (구버전 실행엔진간 user.config 경로가 동일하면, 구버전 엔진으로도 오동작하므로, user.config 는 MSIX 버전간 이전만 가능)
        /// </summary>
        /// <returns></returns>
        private static string? FindUserConfigFilePath()
        {
            foreach (var companyDir in Directory.EnumerateDirectories(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\SydeLix").Where(directory => Path.GetFileName(directory).StartsWith("SydeLix.MultiFamily.exe")))
            {
                // Among the folders starting with "1.", the most recently written one with a
                // user.config wins; the first matching company folder is searched before later
                // ones.
                foreach (var productDir in Directory.EnumerateDirectories(companyDir).Where(directory => Path.GetFileName(directory).StartsWith("1.")).OrderByDescending(directory => Directory.GetLastWriteTime(directory)))
                {
                    string userConfigFilePath = productDir + "\\user.config";
                    if (File.Exists(userConfigFilePath))
                        return userConfigFilePath;
                }
            }

            // Also returned when no candidate folder holds a user.config; a missing
            // LocalApplicationData\SydeLix folder makes the enumeration throw instead.
            return null;
        }

        /// <summary>
        /// 구버전 사용자 설정 파일 경로에 user.config 가 있으면, 새로운 사용자 설정 파일 경로로 이전.
        /// </summary>
        public static void MigrationUserConfigIfNeeded(Settings settings)
        {
            // The marker is written at the end even when no old file was found or the copy failed,
            // so migration is tried only once per cutoff.
            if (!NeedMigration(settings)) return;

            L.Info(L.T.APP, "'user.config' needs to be migrated.");

            try
            {
                // 구버전 사용자 설정 파일 경로 찾기
                string? userConfigFilePath = FindUserConfigFilePath();
                if (userConfigFilePath != null)
                {
                    L.Info(L.T.APP, userConfigFilePath);

                    // 새로운 사용자 설정 파일 경로
                    string cfgFilePath = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
                    L.Info(L.T.APP, "COPY " + userConfigFilePath + " ==> " + cfgFilePath);

                    // 폴더 생성
                    string? directoryPath = Path.GetDirectoryName(cfgFilePath);
                    if (!Directory.Exists(directoryPath))
                        Directory.CreateDirectory(directoryPath);

                    // 구 user.config 파일 -> 새로운 경로로 복사
                    File.Copy(userConfigFilePath, cfgFilePath, true);
                }
            }
            catch (Exception ex)
            {
                L.Error(L.T.APP, $"{ex}");
            }

            settings[MigrationKey] = DateTime.Now;
            settings.Save();
        }

        public static void MoveX86DllIfNeeded()
        {
            // Only on a 32-bit OS are the DLLs under redist\x86 moved next to the executable.
            if (System.Runtime.InteropServices.RuntimeInformation.OSArchitecture != System.Runtime.InteropServices.Architecture.X86)
                return;

            string? directoryPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string x86Directory = $@"{directoryPath}\redist\x86";
            L.Error(L.T.APP, $"x86Directory: {x86Directory}");

            // Enumerating a missing redist\x86 folder throws out of this method; per-file copy
            // errors are logged and the rest continue.
            foreach (string filepath in Directory.EnumerateFiles(x86Directory, "*.dll"))
            {
                string file = Path.GetFileName(filepath);
                try
                {
                    File.Copy(filepath, $@"{directoryPath}\{file}", true);
                    // Deleted only after a successful copy, so a failed copy leaves the source for
                    // another attempt.
                    File.Delete(filepath);
                }
                catch (Exception ex)
                {
                    L.Error(L.T.APP, $"{ex}");
                }
            }
        }
    }
}
