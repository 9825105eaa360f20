using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;

namespace RentaRa.Resources.Services
{
    /// <summary>
    /// Runs the SQL files of "Upgrade SQL Files" on one database: the table and trigger files as
    /// they come, then every other script so that an object is created before the scripts that use
    /// it, and last the ELBEVIA_SYNCH version row. Scripts are split into batches at GO lines. A
    /// table or trigger batch that fails (its object is there already) is logged and passed over;
    /// an error in any other script stops the upgrade and is thrown to the caller.
    /// </summary>
    public class SqlProcedureExecutor
    {
        private static readonly Regex GoLine = new Regex(@"^\s*GO\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        private static readonly Regex CreatedObject = new Regex(@"CREATE\s+(?:OR\s+ALTER\s+)?(?:PROCEDURE|PROC|FUNCTION|VIEW|TRIGGER)\s+((?:\[?\w+\]?\.)?\[?(\w+)\]?)", RegexOptions.IgnoreCase);

        private readonly ILogger _logger;
        private readonly string _connectionString;

        /// <summary>
        /// appSqlDir is the service's script folder, which GeneralService also hands to each call.
        /// </summary>
        public SqlProcedureExecutor(ILogger logger, string appSqlDir, string connectionString)
        {
            _logger = logger;
            _connectionString = connectionString;
        }

        public void ProcessTablesOrTriggersFile(string path)
        {
            ExecuteScript(path, true);
        }

        private void ExecuteScript(string path, bool passOverErrors = false)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                foreach (string batch in GoLine.Split(File.ReadAllText(path)))
                {
                    if (string.IsNullOrWhiteSpace(batch))
                        continue;
                    try
                    {
                        using (var command = new SqlCommand(batch, connection))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    catch (SqlException ex) when (passOverErrors)
                    {
                        _logger.LogWarning("{File}: {Error}", path, ex.Message);
                    }
                }
            }
            _logger.LogInformation("Executed {File}", path);
        }

        /// <summary>
        /// The scripts of the shared folder (its own files only) and of the service's folder, except
        /// Tables.sql and trigger.sql, ordered so that a script naming another script's object runs
        /// after it.
        /// </summary>
        public static List<string> OrderByDependency(string mainSqlDir, string appSqlDir)
        {
            var files = Directory.GetFiles(mainSqlDir, "*.sql", SearchOption.TopDirectoryOnly)
                .Concat(Directory.GetFiles(appSqlDir, "*.sql", SearchOption.AllDirectories))
                .Where(f => !Path.GetFileName(f).Equals("Tables.sql", StringComparison.OrdinalIgnoreCase)
                         && !Path.GetFileName(f).Equals("trigger.sql", StringComparison.OrdinalIgnoreCase))
                .Distinct().OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList();
            var text = files.ToDictionary(f => f, File.ReadAllText);
            var creates = files.ToDictionary(f => f, f => CreatedObject.Matches(text[f]).Cast<Match>().Select(m => m.Groups[2].Value).ToList());

            var ordered = new List<string>();
            var remaining = new List<string>(files);
            while (remaining.Count > 0)
            {
                // A script is ready when no other remaining script creates an object it names; a
                // cycle takes the first remaining script.
                string ready = remaining.FirstOrDefault(f => !remaining.Any(o => o != f && creates[o].Any(name =>
                    !creates[f].Contains(name, StringComparer.OrdinalIgnoreCase)
                    && Regex.IsMatch(text[f], @"\b" + Regex.Escape(name) + @"\b", RegexOptions.IgnoreCase)))) ?? remaining[0];
                ordered.Add(ready);
                remaining.Remove(ready);
            }
            return ordered;
        }

        public async Task ExecuteAllSqlFilesWithDependencyOrderAsync(ProgressBar progressBar, Label label, string mainSqlDir, string appSqlDir, double appVersion)
        {
            List<string> files = OrderByDependency(mainSqlDir, appSqlDir);
            progressBar.Minimum = 0;
            progressBar.Maximum = files.Count;
            progressBar.Value = 0;
            for (int i = 0; i < files.Count; i++)
            {
                label.Text = (i + 1) + " / " + files.Count + "  " + Path.GetFileName(files[i]);
                string file = files[i];
                await Task.Run(() => ExecuteScript(file));
                progressBar.Value = i + 1;
            }
            new FileInfoInserter(_logger).InsertFileInfo(_connectionString, appVersion.ToString(CultureInfo.InvariantCulture));
        }
    }
}
