using System;
using System.Windows.Forms;
using serialPortUpperComputer;

namespace UserApplication;

internal static class Program
{
    /// <summary>
    /// 应用程序的主入口点。
    /// </summary>
    [STAThread]
    static void Main()
    {
        // To customize application configuration such as set high DPI settings or default font,
        // see https://aka.ms/applicationconfiguration.
        ApplicationConfiguration.Initialize();
        // The startup form only hides after connecting, because closing it would end this message
        // loop.
        Application.Run(new StartupForm());
    }
}
