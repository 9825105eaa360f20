/*
 * Starts the process as a Windows service. A generic host is built only to supply dependency
 * injection and logging, and the service class is resolved from a scope and handed to
 * ServiceBase.Run, which blocks until the service stops. Logging goes through Serilog to a dated
 * file under the install folder. If resolving or running the service throws, the error goes to the
 * Windows event log.
 */
using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.Globalization;
using System.ServiceProcess;
using System.Threading;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;

namespace StoreService
{
    static class Program
    {
        public static string Token = "";
        public static string CompanyName = "";
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            var builder = new HostBuilder()
           .ConfigureServices((hostContext, services) =>
           {

               // Build invokes this delegate on the calling thread, so this sets the culture of
               // the thread running Main.
               Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");


               System.Globalization.Calendar cal = new System.Globalization.GregorianCalendar();


               // Get the current date
               DateTime now = DateTime.Now;
               new DateTime(now.Year, now.Month, now.Day, cal);

               // Scoped registration; Main resolves it from one scope that lives until
               // ServiceBase.Run returns.
               services.AddScoped<Ralvarex_Integration_Service>();

               //Serilog Configuration



               CultureInfo _culture = new CultureInfo("en-US");

               string _logPath = @"C:\Program Files (x86)\Ralvarex Integration/Logs/";
               // D2 pads to two digits, so day 7 becomes 07, and the file name reads log, then
               // year-month-day, then .txt.
               string day = DateTime.Now.Day.ToString("D2");
               string month = DateTime.Now.Month.ToString("D2");
               string year = DateTime.Now.Year.ToString();
               string today = year + "-" + month + "-" + day;
               _logPath += String.Format("log{0}.txt", today, _culture);


                // With daily rolling, Serilog adds its own date stamp to this file name and starts
                // a new file each day.
                var serilogLogger = new Serilog.LoggerConfiguration()
                    .MinimumLevel.Information()
                    .WriteTo.File(_logPath, rollingInterval: RollingInterval.Day) // Log to a file
                    .CreateLogger();

               services.AddLogging(logging =>
               {
                   // Removes the default providers so only Serilog receives log calls; the true
                   // argument lets the provider dispose the Serilog logger.
                   logging.ClearProviders();
                   logging.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Information); // Set minimum log level
                   logging.AddSerilog(serilogLogger, true); // Use Serilog for logging

               });

           });



            var host = builder.Build();
            using (var serviceScope = host.Services.CreateScope())
            {
                var serviceProvider = serviceScope.ServiceProvider;


                try
                {

                    var service = serviceProvider.GetRequiredService<Ralvarex_Integration_Service>();


                    ServiceBase.Run(new ServiceBase[] { service });


                }
                catch (Exception ex)
                {
                    string message = ex.Message;
                    // Writes under the given source name when resolving the service or
                    // ServiceBase.Run throws.
                    EventLog.WriteEntry("Ralvarex Integration Service", ex.ToString(), EventLogEntryType.Error);

                }

            }

        }
    }
}
