using ClassLibrary;
using CommonDll;
using DTTSIntClassLibrary;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace DTTSIntService
{
    /// <summary>
    /// The track-and-trace data of the ERP database: the drug list (mnrAvailableDrug), branch
    /// accounts (mnrDTTSStore) and the packs of each bill (mnrDTTSBillItem, Status 0 pending, 1
    /// sent, 2 held back because the drug is not on the drug list). All members share the static
    /// connection and logger, which must be set and the connection opened first.
    /// </summary>
    public class DTTSIntServiceQuery
    {
        public static SqlConnection connection;
        public static ILogger _logger;
        /// <summary>
        /// The number of accounts the subscription allows: only that many branch accounts are used.
        /// </summary>
        public static int UserCount;
        public static string EmailTo = "";

        const string BillItemSelect = "SELECT i.ID, i.BillID, i.BillType, i.bInOut, i.BillDate, i.StoreID, i.GTIN, i.SN, i.BN, i.XD, ISNULL(i.GLN, '') AS GLN,"
            + " i.PatientNationalID, i.PrescriptionID, i.DR, i.Explanation,"
            + " (SELECT COUNT(*) FROM mnrAvailableDrug a WHERE a.GTIN = i.GTIN) AS Available"
            + " FROM mnrDTTSBillItem i ";

        public static int mnrAvailableDrugCount
        {
            get
            {
                using (var command = new SqlCommand("SELECT COUNT(*) FROM mnrAvailableDrug", connection))
                    return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// The branch accounts, as many as UserCount allows.
        /// </summary>
        public static List<Store> GetStoreList()
        {
            var stores = new List<Store>();
            using (var command = new SqlCommand("SELECT StoreID, UserName, Password FROM mnrDTTSStore WHERE ISNULL(UserName, '') <> '' ORDER BY GLN", connection))
            using (var reader = new MSQLRecSet(command.ExecuteReader()))
            {
                while (stores.Count < UserCount && reader.Read())
                    stores.Add(new Store { StoreID = reader.FldAsGUID("StoreID"), userName = reader.FldAsStr("UserName"), password = reader.FldAsStr("Password") });
            }
            return stores;
        }

        public static void AddAvailableDrug(List<AvailableDrug> AvailableDrugList)
        {
            foreach (var drug in AvailableDrugList)
            {
                using (var command = new SqlCommand("INSERT INTO mnrAvailableDrug (ID, GTIN, DrugName) VALUES (@ID, @GTIN, @DrugName)", connection))
                {
                    command.Parameters.AddWithValue("@ID", Guid.NewGuid());
                    command.Parameters.AddWithValue("@GTIN", drug.GTIN);
                    command.Parameters.AddWithValue("@DrugName", drug.DrugName);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Reads the packs not sent yet, ordered by bill. Packs whose drug is on the drug list go to
        /// DrugList, the others to WrongDrugList. Each is sent under its branch's account when
        /// bBranches is set and the branch is among the allowed accounts, else under the main one.
        /// </summary>
        public void GetbillsDrug(JsonSettingInfo JsonSettingInfo, DTTSSetting DTTSSettingObj, ref List<Drug> WrongDrugList, ref List<Drug> DrugList)
        {
            var stores = DTTSSettingObj.bBranches ? GetStoreList() : new List<Store>();
            DrugList.AddRange(ReadDrugs("WHERE i.Status <> @Status ORDER BY i.BillID, i.Number", 1, WrongDrugList));
            foreach (var drug in DrugList)
            {
                var store = stores.FirstOrDefault(s => s.StoreID == drug.StoreID);
                drug.UserName = store?.userName ?? DTTSSettingObj.Account;
                drug.Password = store?.password ?? DTTSSettingObj.Password;
            }
        }

        /// <summary>
        /// The packs in the given Status (2: held back from an earlier bill).
        /// </summary>
        public List<Drug> GetNotCompleteSentBills(JsonSettingInfo JsonSettingInfo, int Status)
        {
            return ReadDrugs("WHERE i.Status = @Status ORDER BY i.BillID, i.Number", Status, null);
        }

        /// <summary>
        /// Reads packs; with WrongDrugList given, those whose drug is not on the drug list go there.
        /// </summary>
        private static List<Drug> ReadDrugs(string where, int Status, List<Drug> WrongDrugList)
        {
            var drugs = new List<Drug>();
            using (var command = new SqlCommand(BillItemSelect + where, connection))
            {
                command.Parameters.AddWithValue("@Status", Status);
                using (var reader = new MSQLRecSet(command.ExecuteReader()))
                {
                    while (reader.Read())
                    {
                        var drug = new Drug
                        {
                            ID = reader.FldAsGUID("ID"),
                            BillID = reader.FldAsGUID("BillID"),
                            BillType = reader.FldAsInt("BillType"),
                            bInOut = reader.FldAsInt("bInOut"),
                            BillDate = reader.FldAsDate("BillDate"),
                            StoreID = reader.FldAsGUID("StoreID"),
                            GTIN = reader.FldAsStr("GTIN"),
                            SN = reader.FldAsStr("SN"),
                            BN = reader.FldAsStr("BN"),
                            XD = reader.FldAsDate("XD"),
                            GLN = reader.FldAsStr("GLN"),
                            PatientNationalID = reader.FldAsBigint("PatientNationalID"),
                            PrescriptionID = reader.FldAsStr("PrescriptionID"),
                            DR = reader.FldAsStr("DR"),
                            Explanation = reader.FldAsStr("Explanation"),
                        };
                        (WrongDrugList != null && reader.FldAsInt("Available") == 0 ? WrongDrugList : drugs).Add(drug);
                    }
                }
            }
            return drugs;
        }

        /// <summary>
        /// Records a bill as notified: its packs, apart from those held back in WrongDrugList, take
        /// Status and the service's notification ID.
        /// </summary>
        public void BillIntegration(DTTSSetting DTTSSettingObj, string NotificationID, int Status, Guid BillID, int BillType, List<Drug> NotCompleteSentBillsList,
            ref List<Drug> WrongDrugList, JsonSettingInfo JsonSettingInfo)
        {
            try
            {
                using (var command = new SqlCommand("UPDATE mnrDTTSBillItem SET Status = @Status, NotificationID = @NotificationID WHERE BillID = @BillID AND BillType = @BillType AND Status <> 1", connection))
                {
                    var held = WrongDrugList.Where(d => d.BillID == BillID).ToList();
                    for (int i = 0; i < held.Count; i++)
                    {
                        command.CommandText += " AND ID <> @Held" + i;
                        command.Parameters.AddWithValue("@Held" + i, held[i].ID);
                    }
                    command.Parameters.AddWithValue("@Status", Status);
                    command.Parameters.AddWithValue("@NotificationID", NotificationID);
                    command.Parameters.AddWithValue("@BillID", BillID);
                    command.Parameters.AddWithValue("@BillType", BillType);
                    command.ExecuteNonQuery();
                }
                _logger.LogInformation("dtts bill " + BillID + " notification " + NotificationID);
            }
            catch (Exception ex)
            {
                _logger.LogError("BillIntegration " + ex.Message);
            }
        }

        /// <summary>
        /// Holds back the packs whose drug is not on the drug list (Status 2), to be sent once it is.
        /// </summary>
        public void BillItemIntegration(List<Drug> WrongDrugList, JsonSettingInfo JsonSettingInfo)
        {
            foreach (var drug in WrongDrugList)
            {
                using (var command = new SqlCommand("UPDATE mnrDTTSBillItem SET Status = 2 WHERE ID = @ID", connection))
                {
                    command.Parameters.AddWithValue("@ID", drug.ID);
                    command.ExecuteNonQuery();
                }
                _logger.LogError("dtts drug not on the drug list, held back: GTIN " + drug.GTIN + " SN " + drug.SN);
            }
        }
    }
}
