using System;

namespace SydeLix.MultiFamily.Models
{
    /// <summary>
    /// One key of a booking in the issue page's history: "C" card, "M" mobile key, "P" PIN code.
    /// Times are local.
    /// </summary>
    public class KeyHistoryModel
    {
        public string KeyType { get; set; }
        public int Sequence { get; set; }
        public DateTime CheckIn { get; set; }
        public DateTime CheckOut { get; set; }
        public string Code { get; set; }
        public DateTime Created { get; set; }
        public string GuestName { get; set; }
        public string PhoneNumber { get; set; }
        public string UserId { get; set; }
        public string LogId { get; set; }
        public DateTime? Expire { get; set; }

        /// <summary>
        /// Whole hours left before a mobile key's exchange code expires (int.MaxValue when it has
        /// no expiry); null once it has expired.
        /// </summary>
        public int? MobileRemainHour
        {
            get
            {
                if (Expire == null) return int.MaxValue;
                var left = Expire.Value.ToUniversalTime() - DateTime.UtcNow;
                return left > TimeSpan.Zero ? (int)Math.Ceiling(left.TotalHours) : (int?)null;
            }
        }
    }
}
