namespace SydeLix.MultiFamily.Controls
{
    /// <summary>
    /// How a booking lies in the shown week (set by WeekViewPanel on each WeekItemContainer):
    /// WITHIN starts and ends in the week, ALLWEEK covers the whole week, PREVIEWSTART began before
    /// the week, AFTEREND ends after it.
    /// </summary>
    public enum WeekItemContainerType
    {
        WITHIN,
        ALLWEEK,
        PREVIEWSTART,
        AFTEREND,
    }
}
