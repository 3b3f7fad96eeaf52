/*
 * Plain property bag for one card log entry, carrying no JSON attributes.
 */
using System;

namespace SydeLix.MultiFamily.Service
{
    public class InsertCardLogModel
    {
        public string Id { get; set; }
        public string CardId { get; set; }
        public string Type { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public string Guest { get; set; }
        public string Room { get; set; }
    }
}
