namespace SydeLix.MultiFamily.Models
{
    /// <summary>
    /// An item that ComboBoxEx can filter by its text.
    /// </summary>
    public interface IComboFilterItem
    {
        string FilterText { get; }
    }
}
