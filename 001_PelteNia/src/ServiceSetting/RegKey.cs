/*
 * Reads and writes the JSON files that hold the service's settings and sync times, using
 * Newtonsoft.Json. CreateFile seeds a settings file from DefaultjsonVal. ReadJsonInfo loads that
 * file and decrypts the stored OAuth credentials and the first base URL, and SaveUserInfo writes a
 * settings object back. Write stamps one time in a SynchTimeInfo and saves it, and ReadFile
 * returns a file's raw text. Every method catches its own exceptions and logs them with the method
 * name and the path, so callers never see an exception, only a default or partial result.
 */
using ClassLibrary;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using Newtonsoft.Json;

namespace ServiceSetting
{
    public class RegKey
    {
        /// <summary>
        /// Holds the last text SaveUserInfo serialised; only that method sets it.
        /// </summary>
        private string jsonfile;


        public static void CreateFile(ILogger _logger, string SettingFilePath)
        {
            try
            {
                var DefaultJsonvalueObj = new DefaultjsonVal();
                string settingfile = JsonConvert.SerializeObject(DefaultJsonvalueObj.DefaultjsonValue(), Newtonsoft.Json.Formatting.Indented);

                // WriteAllText creates the file or overwrites an existing one.
                System.IO.File.WriteAllText(SettingFilePath, settingfile);
            }
            catch (Exception error)
            {
                _logger.LogError("CreateFile " + SettingFilePath + error.Message);
            }
        }

        //Read Information from Json file



        public static UserInfoDTO ReadJsonInfo(ILogger _logger, string FilePath)
        {
            // Returned as is when the file can't be opened or read. If the text deserialises to
            // null, the client id access below throws, and null is returned after logging.
            UserInfoDTO Obj = new UserInfoDTO();
            try
            {
                using (StreamReader r = new StreamReader(FilePath))
                {

                    var Jsonfile = r.ReadToEnd();
                    Obj = JsonConvert.DeserializeObject<UserInfoDTO>(Jsonfile);
                    Guid myuuid;
                    // A client id that already parses as a GUID counts as plain text, so neither
                    // it nor the secret is decrypted. Otherwise each non-empty value goes through
                    // DecryptCipherTextToPlainText, and empty ones stay empty.
                    bool myuuidAsString = Guid.TryParse(Obj.SallaOAuth2.client_id, out myuuid);

                    if (!myuuidAsString)
                    {
                        if (Obj.SallaOAuth2.client_id != "")
                        {
                            Obj.SallaOAuth2.client_id = (Cryptography.DecryptCipherTextToPlainText(Obj.SallaOAuth2.client_id));

                        }
                        if (Obj.SallaOAuth2.client_secret != "")
                        {
                            Obj.SallaOAuth2.client_secret = (Cryptography.DecryptCipherTextToPlainText(Obj.SallaOAuth2.client_secret));
                        }

                    }

                    // The first settings entry's BaseUrl is decrypted whenever it is non-empty,
                    // whatever the GUID check found. An empty SettingInfoList throws here, and the
                    // object is returned with only the credentials decrypted.
                    if (Obj.SettingInfoList[0].FormInfo.BaseUrl != "")
                        Obj.SettingInfoList[0].FormInfo.BaseUrl = (Cryptography.DecryptCipherTextToPlainText(Obj.SettingInfoList[0].FormInfo.BaseUrl));

                    r.Close();


                }
            }
            catch (Exception error)
            {
                _logger.LogError("ReadJsonInfo " + FilePath + error.Message);
            }

            return Obj;
        }
        public void SaveUserInfo(ILogger _logger, UserInfoDTO UserInfoobj, string FilePath)
        {
            try
            {

                // Null properties are left out of the JSON rather than written as null.
                jsonfile = JsonConvert.SerializeObject(UserInfoobj, Newtonsoft.Json.Formatting.Indented
                    , new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });
                System.IO.File.WriteAllText(FilePath, jsonfile);
            }
            catch (Exception error)
            {
                _logger.LogError("SaveUserInfo " + FilePath + error.Message);

            }
        }

        public void Write(ILogger _logger, int SyncFlag, string FilePath, SynchTimeInfo SynchTimeInfoObj)
        {
            try
            {

                // SyncFlag picks the stamp: 0 sets the export time, 1 the import time and 2 the
                // failure time, each to local now. Any other value, such as 3, replaces the object
                // with a new SynchTimeInfo and saves that instead.
                if (SyncFlag == 0)
                {
                    SynchTimeInfoObj.SuccessExportLastRunTime = DateTime.Now;
                }
                else if (SyncFlag == 1)
                {
                    SynchTimeInfoObj.SuccessImportLastRunTime = DateTime.Now;
                }
                else if (SyncFlag == 2)
                {
                    SynchTimeInfoObj.FailedLastRunTime = DateTime.Now;

                }
                else
                {
                    SynchTimeInfoObj = new SynchTimeInfo();
                }

                // Written without indentation, unlike the settings file.
                string lstsyncrecofile = JsonConvert.SerializeObject(SynchTimeInfoObj);
                System.IO.File.WriteAllText(FilePath, lstsyncrecofile);


            }

            catch (Exception error)
            {
                _logger.LogError("Write in  file 3" + FilePath + error.Message);
            }
        }
        public static string ReadFile(ILogger _logger, string FilePath)
        {
            // Stays empty when the file can't be read, so an empty result can also mean failure.
            string lstsyncrecofile = "";
            try
            {
                using (StreamReader r = new StreamReader(FilePath))
                {

                    lstsyncrecofile = r.ReadToEnd();
                }
            }
            catch (Exception error)
            {
                _logger.LogError("read  file " + FilePath + error.Message);
            }
            return lstsyncrecofile;
        }



    }
}
