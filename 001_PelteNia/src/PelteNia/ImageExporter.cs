/*
 * Adds database images to an existing RAR archive. ExportImagesToRar reads the IDs listed in the
 * archive's mnrimage entry through IArchiveService, loads the matching rows of the mnrImage table,
 * and writes each picture to a temporary folder next to the archive as ID.extension. It then has
 * AddToRar run WinRAR to add that folder to the same archive. The static _logger and
 * connectionString must be set before the first call, and the temporary folder is deleted
 * afterwards whether or not the export succeeds.
 */
using DataService;
using Microsoft.Extensions.Logging;
using SharpCompress.Archives.Rar;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace PelteNia
{
    public static class ImageExporter
    {

        #region Global Data
        /// <summary>
        /// Used by every method, including the catch blocks.
        /// </summary>
        public static Microsoft.Extensions.Logging.ILogger _logger;
        /// <summary>
        /// SQL Server connection string for the mnrImage query.
        /// </summary>
        public static string connectionString;
        #endregion
        
        public static void ExportImagesToRar(string rarPath)
        {
            // Set true for every row read, so any row at all, even one whose type has no
            // extension, leads to AddToRar; a failed write resets it and returns.
            bool ImageExist = false;
            // Extract rar file            
            List<string> existingIDsList = null;
            string tempFolder ="";
            try{
                IArchiveService archiveService = new ArchiveService(_logger);
                string password = "mnrmmis";
                string targetFileName = "mnrimage";
                // The archive is opened with a password and only the first column of the named
                // entry is read, giving the image IDs.
                existingIDsList = archiveService.ReadFirstColumnFromRar(rarPath, password, targetFileName);
                // There is nothing to add when the entry is empty or unreadable, so the archive is
                // left as it is.
                if (existingIDsList == null || existingIDsList.Count == 0)
                {
                    _logger.LogInformation("there are no images to export");                    
                    return;
                }
                      
            }
            catch (Exception ex) {
                _logger.LogError("ExportImagesToRar ReadFirstColumnFromRar error" + ex.Message);
                return;
            }
            
            try
            {
                // Export images from database and save to file
                // Create temp folder 
                tempFolder = Path.Combine(Path.GetDirectoryName(rarPath), "temp_images");
                Directory.CreateDirectory(tempFolder);


                //Save each image to file
                try
                {
                    using (SqlConnection conn = new SqlConnection(connectionString))
                    {
                        conn.Open();
                        string errLogEmpty = "";
                        // Only IDs that parse as GUIDs are kept, each quoted from its parsed form;
                        // e.g. the entries abc and one valid GUID give a single quoted GUID in the
                        // IN list.
                        string idsString = string.Join(",", existingIDsList.Where(id => Guid.TryParse(id, out _)).Select(id => $"'{Guid.Parse(id)}'"));
                        using (var cmd = new SqlCommand($@"
                                        SELECT ID, Picture, ImageType
                                        FROM mnrImage 
                                        WHERE ID IN ({idsString})", conn))
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                try
                                {
                                    ImageExist = true;
                                    var id = reader.GetGuid(0);
                                    var imageData = (byte[])reader["Picture"];
                                    // Column 2 holds the numeric ImageType; types with no mapped
                                    // extension are skipped without writing a file.
                                    var extension = GetExtension(reader.GetInt32(2));
                                    if (extension == null) continue;
                                    // An existing file with the same name is overwritten.
                                    File.WriteAllBytes(Path.Combine(tempFolder, $"{id}.{extension}"), imageData);     
                                }
                                catch (Exception ex)
                                {
                                    ImageExist = false;
                                    _logger.LogError("Error saving image: " + ex.Message);
                                    // Stops the whole export on the first failed write; the
                                    // finally block still deletes the temp folder, and AddToRar is
                                    // not called.
                                    return;
                                }
                            }
                        }

                        conn.Close();
                    }
                    if (ImageExist)
                    {
                        // Add images to rar file
                        AddToRar(rarPath, tempFolder);
                    }
                    else 
                        _logger.LogInformation("no image ");
                }
                finally
                {
                    // Cleanup temp folder
                    try
                    {
                        if (Directory.Exists(tempFolder))
                        {
                            // The recursive delete removes the written images after they have been
                            // added, or after a failure.
                            Directory.Delete(tempFolder, true);
                            _logger.LogInformation("Deleted temp folder: " + tempFolder);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Cleanup failures are only logged as warnings, so they never replace the
                        // export's own outcome.
                        _logger.LogWarning("Could not delete temp folder: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("ExportImagesToRar error" + ex.Message);
            }

        }
       
        // 1 - BMP, 2 - GIF, 3 - JpegGreyScale, 4 - JpegColor, 5 - PngColor, 6 - Icon,
        //7 - UncompressedTiff, 8 - CompressedTiff, 9 - Targa, 10 - Pcx, 11 - Wbmp, 
        //12 - WindowsMetafile, 13 - MacPict, 14 - Jpeg2000, 15 - Jpeg2000Xr,
        //16 - JBig2, 18 - PDF.
        //int:1|2|3|4|5|6|7|8|9|10|11|12|13|14|15|16|18
        private static string GetExtension(int type)
        {
            // Maps an ImageType code to a file extension, e.g. 4 gives jpg and 13 gives wmf; any
            // code not listed, such as 17, gives null so the caller skips the row.
            switch (type)
            {
                case 1: return "bmp";
                case 2: return "gif";
                case 3: case 4: return "jpg";
                case 5: return "png";
                case 6: return "ico";
                case 7: case 8: return "tif";
                case 9: return "tga";
                case 10: return "pcx";
                case 11: return "wbmp";
                case 12: case 13: return "wmf";
                case 14: return "j2k";
                case 15: return "jp2";
                case 16: return "jbg";
                case 18: return "pdf";
                default: return null;
            }
        }

        /// <summary>
        /// Runs WinRAR with a to add, -r to recurse into subfolders and -ep1 to drop the base path
        /// from stored names, then waits for it to exit.
        /// </summary>
        private static void AddToRar(string rarPath,string folderPath)
        {
            try
            {

                string winRarPath = @"C:\Program Files\WinRAR\WinRAR.exe";
                if (!File.Exists(winRarPath))
                {
                    // A missing WinRAR.exe is only logged; Process.Start then throws, and the
                    // catch logs that too.
                    _logger.LogError("WinRAR.exe not found : " + winRarPath);
                }

                // Both paths are wrapped in quotes so spaces in them stay part of one argument.
                string arguments = $"a -r -ep1 \"{rarPath}\" \"{folderPath}\"";

                // No window is shown, and the call blocks until WinRAR exits, so ExportImagesToRar
                // returns only after the archive has been updated.
                using (Process process = Process.Start(new ProcessStartInfo
                {
                    FileName = winRarPath,
                    Arguments = arguments,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }))
                { process.WaitForExit(); }
            }
            catch (Exception ex)
            {
                _logger.LogError("AddToRar error" + ex.Message);
            }

        }



    }
}
