using CommonDll;
using MDSIntegration.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;

namespace MdsIntService
{
    /// <summary>
    /// The shared state the MDS sync sets before a pass, and the bill writers AddTotalBill calls.
    /// Each writer inserts one row into the table of its entity, one column per property, inside
    /// the caller's transaction; an error is thrown, so AddTotalBill rolls the whole batch back.
    /// </summary>
    public partial class MdsIntServiceQuery
    {
        public static MSQLConnection connection;
        public static ILogger _logger;
        /// <summary>
        /// The last successful export: rows updated after it are exported.
        /// </summary>
        public static DateTime SuccessExportLastRunTime;

        public bool AddBill(MnrBill Bill, MSQLTransaction transaction, MSQLConnection conn) => Insert("mnrBill", Bill, transaction);
        public bool AddBillItem(MnrBillItem BillItem, MSQLTransaction transaction, MSQLConnection conn) => Insert("mnrBillItem", BillItem, transaction);
        public bool AddBillDisc(MnrBillDisc BillDisc, MSQLTransaction transaction, MSQLConnection conn) => Insert("mnrBillDisc", BillDisc, transaction);
        public bool AddAndBill(MnrAndBill AndBill, MSQLTransaction transaction, MSQLConnection conn) => Insert("mnrAndBill", AndBill, transaction);
        public bool AddAndBillIem(MnrAndBillItem AndBillItem, MSQLTransaction transaction, MSQLConnection conn) => Insert("mnrAndBillItem", AndBillItem, transaction);
        public bool AddBillPay(MnrBillPay BillPay, MSQLTransaction transaction, MSQLConnection conn) => Insert("mnrBillPay", BillPay, transaction);
        public bool AddBillSN(MnrBillSN BillSN, MSQLTransaction transaction, MSQLConnection conn) => Insert("mnrBillSN", BillSN, transaction);
        public bool AddSNStore(MnrSNStore SNStore, MSQLTransaction transaction, MSQLConnection conn) => Insert("mnrSNStore", SNStore, transaction);

        private static bool Insert(string table, object row, MSQLTransaction transaction)
        {
            var properties = row.GetType().GetProperties();
            using (MSQLCommand cmd = new MSQLCommand(connection, "INSERT INTO " + table + "(" + string.Join(",", properties.Select(p => p.Name))
                + ") VALUES (" + string.Join(",", properties.Select(p => "@" + p.Name)) + ")", transaction))
            {
                foreach (var property in properties)
                    cmd.AddParam(property.Name, property.GetValue(row));
                cmd.ExecuteNonQuery();
            }
            return true;
        }
    }
}
