/*
 * Starts the WPF application as a single instance. A named mutex decides whether this process is
 * the first. A later process brings another process of the same name to the foreground and shuts
 * down. The first process handles the command-line options: help text then exit, forced English or
 * German culture, or user mode; without any of these, the system UI language picks the culture. It
 * then stores the culture flag in Model, initializes Model with the user flag, and shows the main
 * window while a splash screen covers the startup.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace belsaLin;
/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// Win32 call used to raise the window of the instance that is already running; its return
    /// value is not checked below.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern bool SetForegroundWindow(IntPtr hWnd);

    /// <summary>
    /// Static field, so the mutex this process owns stays referenced for as long as the application
    /// runs.
    /// </summary>
    private static Mutex m_Mutex;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Logging is configured before any Serilog call further down in startup.
        Calsaria.Logging.CalsariaLogger.InitLogDefault(System.Reflection.Assembly.GetExecutingAssembly(), 1000);
        Calsaria.Logging.CalsariaLogger.LogLevel = Serilog.Events.LogEventLevel.Debug;

        bool createdNew;
        bool germanCulture;
        bool user;


        // With initiallyOwned set to true, createdNew is true only when no mutex by this name
        // exists yet, so the first process owns it and any later process takes the else branch.
        m_Mutex = new Mutex(true, "CalsariaSOFTMutex", out createdNew);
        if (createdNew)
        {
            user = false;
            // Help is checked before the splash screen is created, so asking for help shows no
            // window; Shutdown plus return ends startup here.
            if ((e.Args.Contains("--help") == true) || (e.Args.Contains("-h") == true) || (e.Args.Contains("/h") == true))
            {
                Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

                Console.WriteLine($"calsariaSOFT 3 {version}");
                Console.WriteLine("start options:");
                Console.WriteLine("--en   culture forced to EN");
                Console.WriteLine("--de   culture forced to DE");
                Console.WriteLine("--user user mode");
                Application.Current.Shutdown();
                return;
            }
            // The splash screen stays open through culture and model setup and is closed only
            // after the main window is shown.
            SplashScreen splashScreen = new SplashScreen();
            splashScreen.Show();
            germanCulture = false;

            // Options are tested in the order --en, --de, --user and only the first match applies,
            // so "--de --user" forces German but leaves user mode off, and "--user" alone leaves
            // germanCulture false instead of reading the system language.
            if (e.Args.Contains("--en") == true)
            {
                Serilog.Log.Information("culture forced to EN");
                germanCulture = false;
                System.Globalization.CultureInfo appCulture = new System.Globalization.CultureInfo("en-US");
                Thread.CurrentThread.CurrentCulture = appCulture;
                Thread.CurrentThread.CurrentUICulture = appCulture;
                // Overriding the Language metadata makes this culture the default for every
                // FrameworkElement; it runs at most once because only one branch executes.
                FrameworkElement.LanguageProperty.OverrideMetadata(
                  typeof(FrameworkElement),
                  new FrameworkPropertyMetadata(
                    System.Windows.Markup.XmlLanguage.GetLanguage(appCulture.IetfLanguageTag)));
            }
            else if ((e.Args.Contains("--de") == true))
            {
                Serilog.Log.Information("culture forced to DE");
                germanCulture = true;
                System.Globalization.CultureInfo appCulture = new System.Globalization.CultureInfo("de-DE");
                Thread.CurrentThread.CurrentCulture = appCulture;
                Thread.CurrentThread.CurrentUICulture = appCulture;
                FrameworkElement.LanguageProperty.OverrideMetadata(
                  typeof(FrameworkElement),
                  new FrameworkPropertyMetadata(
                    System.Windows.Markup.XmlLanguage.GetLanguage(appCulture.IetfLanguageTag)));
            }
            else if ((e.Args.Contains("--user") == true))
            {
                user = true;
            }
            else
            {
                // Without a culture option, German is chosen only when the UI culture's two-letter
                // language is "de": de-CH gives true, fr-FR gives false.
                germanCulture = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de";
            }
            // The culture flag is stored before Model.Init and before any window is built.
            Model.GermanCulture = germanCulture;
            Serilog.Log.Debug("initialize model");
            Model.Instance.Init(user);
            Serilog.Log.Debug("create main window");
            MainWindow wnd = new MainWindow();
            // With OnMainWindowClose, closing wnd ends the application even if other windows are
            // still open.
            Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            Application.Current.MainWindow = wnd;
            wnd.Show();
            Serilog.Log.Debug("close splash screen");
            splashScreen.Close();
            // Keeps the mutex referenced up to this point so the single-instance lock is not lost
            // to garbage collection.
            GC.KeepAlive(m_Mutex);
        }
        else
        {
            // get process of running application
            Process current = Process.GetCurrentProcess();
            // iterate over processes with the same name
            foreach (Process process in Process.GetProcessesByName(current.ProcessName))
            {
                // ignore the current process
                if (process.Id == current.Id)
                    continue;

                // set running instance as foreground window
                SetForegroundWindow(process.MainWindowHandle);

                // Only the first other process with the same name is raised.
                break;
            }
            // A second instance exits without initializing the model or creating a window.
            Application.Current.Shutdown();
            return;
        }
    }
}
