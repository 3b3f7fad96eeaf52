/*
 * Receives a total count and a list of card log entries from JSON; Json.NET fills the private
 * setters because they carry JsonProperty.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SydeLix.MultiFamily.Service
{
    public class ResponseLog
    {

        [JsonProperty(PropertyName = "total")]
        public Int32 Total { get; private set; }
        [JsonProperty(PropertyName = "items")]
        public List<CardLog> Logs { get; private set; }
    }
}
