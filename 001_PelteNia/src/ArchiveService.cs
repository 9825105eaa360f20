/*
 * Pulls the first tab-separated column out of one text entry inside a password-protected RAR
 * archive and returns it as a list of strings. The method opens the archive, picks the entry by
 * name, reads it line by line and logs failures instead of throwing, so the caller gets a list
 * back on every path, possibly empty or partial.
 */
using Microsoft.Extensions.Logging;
using SharpCompress.Archives.Rar;
using SharpCompress.Archives.Tar;
using SharpCompress.Archives.Zip;
using SharpCompress.Readers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


public class ArchiveService : DataService.IArchiveService
{

    private readonly Microsoft.Extensions.Logging.ILogger _logger;

    public ArchiveService(Microsoft.Extensions.Logging.ILogger logger)
    {
        _logger = logger;
    }
    /// <summary>
    /// Returns the first column of each line of the matched entry. A missing entry, a directory
    /// entry or any exception caught below leaves the list empty, or holding the rows read before
    /// the failure, and is reported only through the logger.
    /// </summary>
    public List<string> ReadFirstColumnFromRar(string rarFilePath, string password, string targetFileName)
    {
        List<string> firstColumnData = new List<string>();

        try
        {
            ReaderOptions rarOpenOptions = new ReaderOptions
            {
                Password = password,
                LookForHeader = true // If RAR is SFX
            };

            using (var rarArchive = RarArchive.Open(rarFilePath, rarOpenOptions))
            {
                // Matching uses the entry's file name without folder or extension, compared
                // case-insensitively, and takes the first hit: an entry stored as
                // "exports/IDS.txt" matches a target of "ids".
                var targetEntry = rarArchive.Entries
                    .FirstOrDefault(e => Path.GetFileNameWithoutExtension(e.Key)
                    .Equals(targetFileName, StringComparison.OrdinalIgnoreCase));

                if (targetEntry == null)
                {
                    _logger.LogError("File '{TargetFileName}' not found in the RAR archive.", targetFileName);
                    return firstColumnData;
                }

                if (targetEntry.IsDirectory)
                {
                    _logger.LogError("Entry '{TargetFileName}' is a directory, not a file.", targetFileName);
                    return firstColumnData;
                }

                using (Stream stream = targetEntry.OpenEntryStream())
                using (StreamReader reader = new StreamReader(stream))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // A line with no tab contributes the whole line, and an empty line
                        // contributes one empty string, because Split always returns at least one
                        // element.
                        string[] columns = line.Split('\t');
                        if (columns.Length > 0)
                        {
                            firstColumnData.Add(columns[0]);
                        }
                    }
                }
            }

            _logger.LogInformation("Extracted {Count} IDs from '{TargetFileName}'.", firstColumnData.Count, targetFileName);
        }
        catch (SharpCompress.Common.InvalidFormatException formatEx)
        {
            _logger.LogError(formatEx, "Invalid RAR format or corrupted archive.");
        }
        catch (SharpCompress.Common.CryptographicException cryptoEx)
        {
            _logger.LogError(cryptoEx, "Wrong password or encryption error.");
        }
        catch (FileNotFoundException fileEx)
        {
            _logger.LogError(fileEx, "RAR file not found: {RarFilePath}", rarFilePath);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error reading RAR file.");
        }

        return firstColumnData;
    }

}
