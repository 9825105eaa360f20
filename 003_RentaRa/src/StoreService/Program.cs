/*
 * Starts the settings window as a single-instance WinForms app. A generic host registers
 * SettingForm as a singleton and routes Microsoft logging to a Serilog file logger, then a scope
 * resolves the form. A named mutex lets only one copy run, so a second launch shows a message and
 * exits. Errors during setup or while the form runs are shown in a message box.
 */
using RentaRa;
using RentaRa.Resources.Services;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ServiceSetting;
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using StoreService;
using ClassLibrary;
using Microsoft.Win32;
using Serilog;

namespace StoreService
{
    static class Program
    {
        static public string Token = "";
        static public string CompanyName = "";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // The scope and its provider live until the form closes, so the singleton form and
                // its logger stay valid for the whole session.
                using (var app = new HostBuilder().ConfigureServices((hostContext, services) =>
                {
                    services.AddSingleton<SettingForm>();

                    var culture = new CultureInfo("en-US");
                    string logFolderPath = @"C:\Program Files (x86)\Ralvarex Integration/Logs/";
                    // The file name is fixed once at startup from the current date in yyyy-MM-dd
                    // form, so a session that runs past midnight keeps writing the earlier day's
                    // file.
                    logFolderPath += string.Format("log{0}.txt", DateTime.Now.ToString("yyyy-MM-dd"), culture);

                    // fileSizeLimitBytes caps the log file at 1,073,741,824 bytes (1 GiB), and
                    // retainedFileCountLimit is set to 31 files.
                    var serilogLogger = new Serilog.LoggerConfiguration()
                        .WriteTo.File(logFolderPath,
                            outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                            fileSizeLimitBytes: 1_073_741_824,
                            retainedFileCountLimit: 31)
                        .CreateLogger();

                    services.AddLogging(x =>
                    {
                        x.SetMinimumLevel(LogLevel.Information);
                        // The true argument hands the Serilog logger to the provider, which
                        // disposes it when the host's services are disposed.
                        x.AddSerilog(serilogLogger, true);
                    });
                }).Build().Services.CreateScope())
                {
                    var serviceProvider = app.ServiceProvider;
                    try
                    {
                        var settingForm = serviceProvider.GetRequiredService<SettingForm>();
                        using (Mutex mutex = new Mutex(false, "RentaRa"))
                        {

                            // WaitOne(0) tests ownership without waiting; it returns false when
                            // another process already owns the mutex named RentaRa.
                            if (!mutex.WaitOne(0, false))
                            {

                                MessageBox.Show("Setting form already Opened");
                                return;
                            }

                            // Blocks until the form closes, and the mutex stays owned for that
                            // whole time.
                            Application.Run(settingForm);
                        }
                    }
                    catch(Exception ex)
                    {
                        MessageBox.Show("Setting Form Error Occured" + ex.Message);
                    }
                   
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("main Setting Form Error Occured" + ex.Message);
            }
        }

    }
}
