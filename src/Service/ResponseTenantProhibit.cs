/*
 * Maps a tenant-prohibit response on top of ResponseCardBase, adding a building index, an action,
 * a single card number or a list of them, and the start, end and created times.
 */
using SydeLix.MultiFamily.Database;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SydeLix.MultiFamily.Service
{
    public class ResponseTenantProhibit : ResponseCardBase
    {
        [JsonProperty(PropertyName = "building_index")]
        internal byte BuildingIndex;

        [JsonProperty(PropertyName = "action")]
        internal byte Action;

        [JsonProperty(PropertyName = "prohibit_card_no")]
        internal string TenantCardNumber;

        [JsonProperty(PropertyName = "prohibit_card_nos")]
        internal List<string> TenantCardNumbers;

        [JsonProperty(PropertyName = "start_at")]
        internal DateTime Start;

        [JsonProperty(PropertyName = "end_at")]
        internal DateTime End;
        
        [JsonProperty(PropertyName = "created_at")]
        internal DateTime Created;

        /// <summary>
        /// Card numbers arrive as hex strings, so "1A2B" becomes 6699. A value above FFFF throws
        /// OverflowException, and a null string gives 0.
        /// </summary>
        public ushort Number => Convert.ToUInt16(TenantCardNumber, 16);
        /// <summary>
        /// Every list entry is parsed the same way each time this is read, and a null list throws
        /// ArgumentNullException from Select.
        /// </summary>
        public List<ushort> Numbers => TenantCardNumbers.Select(o => Convert.ToUInt16(o, 16)).ToList();
    }
}
