/// <summary>
/// What the .NET 6+ WinForms template generates, written out for net48; both programs compile this file.
/// </summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
