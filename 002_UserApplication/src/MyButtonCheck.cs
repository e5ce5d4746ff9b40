namespace UserApplication
{
    /// <summary>
    /// Look the settings pages give their check box; nothing reads it.
    /// </summary>
    public enum CheckStyle
    {
        style3
    }

    /// <summary>
    /// Check box of the settings pages, holding the style they set.
    /// </summary>
    public class MyButtonCheck : CheckBox
    {
        public CheckStyle CheckStyleX { get; set; }
    }
}
