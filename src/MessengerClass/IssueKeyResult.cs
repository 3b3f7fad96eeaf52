/*
 * Carries whether a key issue succeeded, fixed at construction, plus a settable check-in time.
 */
using System;

namespace SydeLix.MultiFamily.MessengerClass
{
    public class IssueKeyResult
    {
        public IssueKeyResult(bool result)
        {
            IsSuccess = result;
        }

        public bool IsSuccess { get; private set; }
        public DateTime Checkin { get; set; }
    }
}
