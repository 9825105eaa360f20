/*
 * Drives single timer ticks of Ralvarex_Integration_Service through reflection and checks what
 * each tick logs, given the Setting.json and Authorize.json files in the service's install folder.
 * Tick clears two static fields so that every run reads the settings again. It then calls the
 * private Process handler and polls a capturing logger until a line that ends one of the tested
 * paths appears, or twenty seconds pass. WriteSetting saves a settings file whose first entry has
 * a company name and an encrypted base URL that points at the fixture's web API. The "StandIns"
 * collection keeps these tests from running in parallel with the other classes in that collection.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ClassLibrary;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using ServiceSetting;
using StoreService;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One timer tick of the service at a time, in the install folder the service names, against the
    /// manager stand-in (which refuses every subscription).
    /// </summary>
    [Collection("StandIns")]
    public class ServiceTickTests
    {
        /// <summary>
        /// File names are appended straight to this string, so it must keep its trailing separator.
        /// </summary>
        private const string Dir = @"C:\Program Files (x86)\Ralvarex Integration/";
        private readonly StandIns standIns;

        public ServiceTickTests(StandIns standIns)
        {
            this.standIns = standIns;
            // xunit builds a new instance for each test, so every test starts without an
            // Authorize.json left by an earlier one; File.Delete does nothing when the file is
            // absent.
            File.Delete(Dir + "Authorize.json");
        }

        /// <summary>
        /// Keeps every formatted message in arrival order; the queue is concurrent because lines
        /// can still arrive while Tick is polling after Process has returned.
        /// </summary>
        internal class ListLogger : ILogger<Ralvarex_Integration_Service>
        {
            public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
            /// <summary>
            /// Scopes are not tracked, so null is returned.
            /// </summary>
            public IDisposable BeginScope<TState>(TState state) => null;
            public bool IsEnabled(LogLevel logLevel) => true;
            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                Lines.Enqueue(formatter(state, exception));
            }
        }

        /// <summary>
        /// Runs one tick as the timer does, with the settings read anew, and returns its log once the
        /// tick has ended.
        /// </summary>
        private static string[] Tick()
        {
            Type type = typeof(Ralvarex_Integration_Service);
            // These statics outlive the service instance, so without clearing them a tick would
            // reuse the settings and subscription of the previous tick instead of reading the
            // files.
            type.GetField("UserInfoobj", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            type.GetField("_subscribe", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            var logger = new ListLogger();
            var service = new Ralvarex_Integration_Service(logger);
            // Process takes one parameter, the timer state, which is passed as null.
            type.GetMethod("Process", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[] { null });
            var watch = Stopwatch.StartNew();
            // Each marker is the last line of one tested path: the subscription refusal, the
            // CheckAuthorizeDate line, a DTTSService failure and the update-required message.
            // Polling every 50 ms ends at the first marker or after 20 seconds.
            while (watch.Elapsed < TimeSpan.FromSeconds(20) && !logger.Lines.Any(l => l.Contains("zero subsecriber") || l.Contains("in Main thrid") || l.StartsWith("DTTSService") || l.Contains("يرجى تحديث")))
                Thread.Sleep(50);
            // Lines logged just after the marker get 200 ms to land before the snapshot is taken.
            Thread.Sleep(200);
            return logger.Lines.ToArray();
        }

        private void WriteSetting()
        {
            // The defaults are written, read back and edited, then saved, so only the first entry
            // differs from a new file.
            RegKey.CreateFile(NullLogger.Instance, Dir + "Setting.json");
            UserInfoDTO info = RegKey.ReadJsonInfo(NullLogger.Instance, Dir + "Setting.json");
            info.SettingInfoList[0].FormInfo.CompanyName = "Demo Company";
            // BaseUrl is stored encrypted because ReadJsonInfo decrypts it on reading.
            info.SettingInfoList[0].FormInfo.BaseUrl = Cryptography.EncryptPlainTextToCipherText(standIns.WebApisUrl);
            new RegKey().SaveUserInfo(NullLogger.Instance, info, Dir + "Setting.json");
        }

        [Fact]
        public void MissingSettingFileIsCreatedAndTheManagerRefusalRunsNothing()
        {
            File.Delete(Dir + "Setting.json");
            string[] log = Tick();
            // With no settings file, the tick creates the default one with 12 entries and stops at
            // the empty company name.
            Assert.Equal(12, RegKey.ReadJsonInfo(NullLogger.Instance, Dir + "Setting.json").SettingInfoList.Count);
            Assert.Contains("company name is empty", log);

            WriteSetting();
            log = Tick();
            // Once a company is set, the tick calls the manager API, gets the refusal, logs zero
            // subscribers and writes no Authorize.json.
            Assert.Contains(log, l => l.StartsWith("ApiAuth  Content"));
            Assert.Contains(log, l => l.Contains("zero subsecriber"));
            Assert.False(File.Exists(Dir + "Authorize.json"));
        }

        [Fact]
        public void AuthorizeFileWithoutNameIsIgnored()
        {
            WriteSetting();
            // The authorize date is current but SubscriptionName is missing; Assert.Single shows
            // the tick logs the date line and does nothing more.
            File.WriteAllText(Dir + "Authorize.json", "{\"OId\":[1001],\"CheckAuthorizeDate\":\"" + DateTime.Now.ToString("s") + "\"}");
            string[] log = Tick();
            Assert.Contains(log, l => l.StartsWith("in Main thrid CheckAuthorizeDate"));
            Assert.Single(log);
        }

        [Fact]
        public void NewerRequiredVersionStopsTheTick()
        {
            WriteSetting();
            // A minorVersion of 99.0, above the running 9.1, makes the update message the whole
            // log.
            File.WriteAllText(Dir + "Authorize.json", "{\"SubscriptionName\":\"Demo Company\",\"OId\":[1001],\"minorVersion\":99.0,\"CheckAuthorizeDate\":\"" + DateTime.Now.ToString("s") + "\"}");
            string[] log = Tick();
            File.Delete(Dir + "Authorize.json");
            Assert.Equal(new[] { "يرجى تحديث التطبيق إلى النسخة 99 أو أحدث. النسخة الحالية: 9.1." }, log);
        }

        [Fact]
        public void FailingIntegrationIsLoggedAndTheServiceLivesOn()
        {
            WriteSetting();
            // With OId 1002, the tick is expected to log a line starting with "DTTSService " when
            // that integration fails.
            File.WriteAllText(Dir + "Authorize.json", "{\"SubscriptionName\":\"Demo Company\",\"OId\":[1002],\"CheckAuthorizeDate\":\"" + DateTime.Now.ToString("s") + "\"}");
            string[] log = Tick();
            File.Delete(Dir + "Authorize.json");
            Assert.Contains(log, l => l.StartsWith("DTTSService "));
        }
    }
}
