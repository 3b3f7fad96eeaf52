/*
 * Compares a dotted version string with the Version read from JSON to decide whether an update
 * exists.
 */
using System;
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    [Obsolete("ClickOnce 배포 방식으로 변경됨.")]
    internal class VersionModel
    {
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "latest")]
        public string Latest { get; set; }

        internal bool CheckUpdate(string current)
        {
            var currents = current.Split('.');
            var versions = Version.Split('.');

            if (currents.Length > 2 && versions.Length > 2)
            {
                // Each part is weighted in steps of 100, so 1.2.3 becomes 10203, and 1.2.10 gives
                // 10210.
                var curVersion = int.Parse(currents[0]) * 10000 + int.Parse(currents[1]) * 100 + int.Parse(currents[2]);
                var version = int.Parse(versions[0]) * 10000 + int.Parse(versions[1]) * 100 + int.Parse(versions[2]);

                // Reports an update only when the current version is strictly lower; equal
                // versions return false.
                return curVersion < version;
            }

            // Strings with fewer than three parts never report an update, and a part that is not a
            // number makes int.Parse throw.
            return false;
        }
    }
}
