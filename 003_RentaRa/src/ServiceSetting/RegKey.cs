/*
 * Reads and writes the JSON settings file as a UserInfoDTO. CreateFile writes default values,
 * ReadJsonInfo loads the file and decrypts the stored credentials, SallaOAuth2 keys and base URL,
 * SaveUserInfo writes a DTO as given, and ReadFile returns a file's raw text. Every method
 * rethrows any failure to its caller.
 */
using System;
using System.IO;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;


using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using ClassLibrary;

namespace ServiceSetting
{
    public class RegKey
    {
        string jsonfile = "";

        /// <summary>
        /// Overwrites any existing file at the path with the indented default settings.
        /// </summary>
        public void CreateFile(string SettingFilePath)
        {
            UserInfoDTO UserInfoobj;
            UserInfoobj=new DefaultjsonVal().DefaultjsonValue();
            try
            {
                
                var output = JsonConvert.SerializeObject(UserInfoobj, Formatting.Indented);
                File.WriteAllText(SettingFilePath, output);
            }
            catch (Exception ex)
            {
                throw ex;
            }
           
        }

        public UserInfoDTO ReadJsonInfo(string SettingFilePath)
        {
            UserInfoDTO UserInfoobj = new UserInfoDTO();
            try
            {
                using (StreamReader r = new StreamReader(SettingFilePath))
                {
                    string json = r.ReadToEnd();
                    UserInfoobj=JsonConvert.DeserializeObject<UserInfoDTO>(json);
                    // Empty strings stay as they are; only non-empty fields are passed to
                    // decryption.
                    if(UserInfoobj.Authentication.userName!="")
                        UserInfoobj.Authentication.userName = Cryptography.DecryptCipherTextToPlainText(UserInfoobj.Authentication.userName);

                    if (UserInfoobj.Authentication.password != "")
                        UserInfoobj.Authentication.password = Cryptography.DecryptCipherTextToPlainText(UserInfoobj.Authentication.password);

                    // Decrypt the Salla keys only when client_id is not a plain GUID
                    if (!Guid.TryParse(UserInfoobj.SallaOAuth2.client_id, out Guid guidResult))
                    {
                     // Because both decryptions sit inside the GUID test, a client_id that parses
                     // as a GUID also leaves client_secret undecrypted.
                     if (UserInfoobj.SallaOAuth2.client_id != "")
                            UserInfoobj.SallaOAuth2.client_id = Cryptography.DecryptCipherTextToPlainText(UserInfoobj.SallaOAuth2.client_id);

                        if (UserInfoobj.SallaOAuth2.client_secret != "")
                            UserInfoobj.SallaOAuth2.client_secret = Cryptography.DecryptCipherTextToPlainText(UserInfoobj.SallaOAuth2.client_secret);

                    }

                    // Only the first settings entry's BaseUrl is decrypted, and an empty
                    // SettingInfoList throws here.
                    if (UserInfoobj.SettingInfoList[0].FormInfo.BaseUrl != "")
                        UserInfoobj.SettingInfoList[0].FormInfo.BaseUrl = Cryptography.DecryptCipherTextToPlainText(UserInfoobj.SettingInfoList[0].FormInfo.BaseUrl);


                    r.Close();
                    return UserInfoobj;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
           
        }


        /// <summary>
        /// Static, and separate from the instance field of the same name. Returns the whole file as
        /// one string.
        /// </summary>
        public static string ReadFile(string pFilePath)
        {
            string jsonfile = "";
            try
            {
                using (StreamReader r = new StreamReader(pFilePath))
                {
                    jsonfile = r.ReadToEnd();
                    r.Close();
                }
                return jsonfile;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// No field is encrypted here, while ReadJsonInfo decrypts the non-empty credential,
        /// SallaOAuth2 and BaseUrl fields when it loads them.
        /// </summary>
        public void SaveUserInfo(UserInfoDTO UserInfoobj, string FilePath)
        {
            try
            {
                // Null properties are left out of the indented output, and jsonfile keeps the last
                // text this instance wrote.
                jsonfile = JsonConvert.SerializeObject(UserInfoobj, Formatting.Indented,
                                new JsonSerializerSettings
                                {
                                    NullValueHandling = NullValueHandling.Ignore
                                });
                File.WriteAllText(FilePath, jsonfile);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


    }
}
