namespace SydeLix.MultiFamily.Controls.CustomControl
{
    /// <summary>
    /// Where the text of an ImageButton, ImageToggleButton or ImageRadioButton stands next to its
    /// image.
    /// </summary>
    public enum ImageButtonTextLocation
    {
        Right,
        Left,
        Bottom,
        Top,
    }
}
