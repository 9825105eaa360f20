using System;
using System.Globalization;
using ClassLibrary.GlobalModels;
using CommonDll;
using Microsoft.Extensions.Logging;

namespace ClassLibrary
{
    /// <summary>
    /// The bill kinds a shop import writes; the value picks ImportData.BSellType (0) or
    /// BReSellType. SallBill is also the orders-mode flag of SallaIntServiceQuery.GenmnrBills.
    /// </summary>
    public enum BillTypeIndex
    {
        SallBill = 0,
        SallBillReturn = 1
    }

    /// <summary>
    /// The ERP reads of the Salla import and export, over CommonDll. Each logs a failure and returns
    /// the empty value.
    /// </summary>
    public static partial class Utility
    {
        /// <summary>
        /// The shop settings row: material references and the export price column.
        /// </summary>
        public static SettingData GetMnrStoresSetting(ILogger _logger, MSQLConnection connection)
        {
            var setting = new SettingData();
            try
            {
                using (var cmd = new MSQLCommand(connection, "SELECT TOP 1 * FROM mnrVertexSetting"))
                using (var rs = SallaResult(cmd))
                {
                    if (rs.Read())
                    {
                        setting.VrtxMatRef = rs.FldAsInt("VrtxMatRef");
                        setting.MnaraMatRef = rs.FldAsInt("MnaraMatRef");
                        setting.MatPrice = rs.FldAsInt("MatPrice");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetMnrStoresSetting " + ex.Message);
            }
            return setting;
        }

        /// <summary>
        /// The import options row: which bills, from when, and the ERP defaults of the bills.
        /// </summary>
        public static ImportData GetMnrImport(ILogger _logger, MSQLConnection connection)
        {
            var import = new ImportData();
            try
            {
                using (var cmd = new MSQLCommand(connection, "SELECT TOP 1 * FROM mnrVertexImport"))
                using (var rs = SallaResult(cmd))
                {
                    if (rs.Read())
                    {
                        import.UserID = rs.FldAsGUID("UserID");
                        import.CustAcc = rs.FldAsGUID("CustAcc");
                        import.bSellBill = rs.FldAsBool("bSellBill");
                        import.bReturnBill = rs.FldAsBool("bReturnBill");
                        import.DateStartSync = rs.FldAsDate("DateStartSync");
                        import.DefaultStore = rs.FldAsGUID("DefaultStore");
                        import.CostjobID = rs.FldAsGUID("CostjobID");
                        import.SellmanID = rs.FldAsGUID("SellmanID");
                        import.BSellType = rs.FldAsGUID("BSellType");
                        import.BReSellType = rs.FldAsGUID("BReSellType");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetMnrImport " + ex.Message);
            }
            return import;
        }

        /// <summary>
        /// The sale (BillTypeIndex.SallBill) or return bill type named by the import options.
        /// </summary>
        public static BillType GetmnrBillType(ILogger _logger, ImportData ImportRec, int BillFlag, MSQLConnection connection)
        {
            var billType = new BillType { ID = BillFlag == (int)BillTypeIndex.SallBill ? ImportRec.BSellType : ImportRec.BReSellType };
            try
            {
                using (var cmd = new MSQLCommand(connection, "SELECT TOP 1 * FROM mnrBillType WHERE ID = @ID"))
                {
                    cmd.AddParam("ID", billType.ID);
                    using (var rs = SallaResult(cmd))
                    {
                        if (rs.Read())
                        {
                            billType.Number = rs.FldAsInt("Number");
                            billType.DefAccID = rs.FldAsGUID("DefAccID");
                            billType.DefExtraAccID = rs.FldAsGUID("DefExtraAccID");
                            billType.DefDiscAccID = rs.FldAsGUID("DefDiscAccID");
                            billType.IsPosted = rs.FldAsBool("bAutoPost");
                            billType.IsAutoEntry = rs.FldAsBool("bAutoEntry");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetmnrBillType " + ex.Message);
            }
            return billType;
        }

        /// <summary>
        /// The next Number of a table (largest plus one).
        /// </summary>
        public static int GetNumberMSQL(ILogger _logger, string table, MSQLConnection connection)
        {
            return (int)GetDoubleNumberFilter(_logger, table, null, null, connection);
        }

        /// <summary>
        /// The next Number among the rows whose column holds the value (largest plus one); no
        /// column means the whole table.
        /// </summary>
        public static double GetDoubleNumberFilter(ILogger _logger, string table, string column, string value, MSQLConnection connection)
        {
            try
            {
                string sql = "SELECT ISNULL(MAX(Number), 0) + 1 AS Number FROM " + table + (column == null ? "" : " WHERE " + column + " = @Value");
                using (var cmd = new MSQLCommand(connection, sql))
                {
                    if (column != null)
                        cmd.AddParam("Value", value);
                    using (var rs = SallaResult(cmd))
                        if (rs.Read())
                            return rs.FldAsDouble("Number");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetDoubleNumberFilter " + table + " " + ex.Message);
            }
            return 1;
        }

        /// <summary>
        /// "Code-Name" of the row with this ID, read inside the caller's transaction; "" when none.
        /// </summary>
        public static string GetCodeName(ILogger _logger, string table, Guid id, MSQLTransaction transaction, MSQLConnection connection)
        {
            try
            {
                using (var cmd = new MSQLCommand(connection, "SELECT Code, Name FROM " + table + " WHERE ID = @ID", transaction))
                {
                    cmd.AddParam("ID", id);
                    using (var rs = SallaResult(cmd))
                        if (rs.Read())
                            return rs.FldAsStr("Code") + "-" + rs.FldAsStr("Name");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetCodeName " + table + " " + ex.Message);
            }
            return "";
        }

        /// <summary>
        /// The customer whose Name and Suffix are the first and last name (as imported customers
        /// are written); Guid.Empty when none.
        /// </summary>
        public static Guid IsCustFoundMSQL(ILogger _logger, string first_name, string last_name, MSQLConnection connection)
        {
            try
            {
                using (var cmd = new MSQLCommand(connection, "SELECT TOP 1 ID FROM mnrCust WHERE Name = @Name AND Suffix = @Suffix"))
                {
                    cmd.AddParam("Name", first_name ?? "");
                    cmd.AddParam("Suffix", last_name ?? "");
                    using (var rs = SallaResult(cmd))
                        if (rs.Read())
                            return rs.FldAsGUID("ID");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("IsCustFoundMSQL " + ex.Message);
            }
            return Guid.Empty;
        }

        /// <summary>
        /// The currency with this ISO code; an empty one when none.
        /// </summary>
        public static MnrCurrency GetCurrency(ILogger _logger, string code, MSQLConnection connection)
        {
            var currency = new MnrCurrency();
            try
            {
                using (var cmd = new MSQLCommand(connection, "SELECT TOP 1 ID, Name, CurrencyVal FROM mnrCurrency WHERE ISOCode = @Code"))
                {
                    cmd.AddParam("Code", code ?? "");
                    using (var rs = SallaResult(cmd))
                    {
                        if (rs.Read())
                        {
                            currency.ID = rs.FldAsGUID("ID");
                            currency.Name = rs.FldAsStr("Name");
                            currency.CurrencyVal = rs.FldAsDouble("CurrencyVal");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetCurrency " + ex.Message);
            }
            return currency;
        }

        /// <summary>
        /// The material whose reference column (Code, Name, Model or Barcode, which is any of the
        /// five barcodes) holds the value, read inside the caller's transaction; ID is Guid.Empty
        /// when none matches.
        /// </summary>
        public static MnrMaterial GetmnrMaterial(ILogger _logger, string value, string column, ImportData ImportRec, MSQLTransaction transaction, MSQLConnection connection)
        {
            var material = new MnrMaterial();
            try
            {
                string where = column == "Barcode" ? "@Value IN (Barcode1, Barcode2, Barcode3, Barcode4, Barcode5)" : column + " = @Value";
                using (var cmd = new MSQLCommand(connection, "SELECT TOP 1 ID, DefUnit, Unit2Rate, Unit3Rate, Unit4Rate, Unit5Rate FROM mnrMaterial WHERE " + where, transaction))
                {
                    cmd.AddParam("Value", value ?? "");
                    using (var rs = SallaResult(cmd))
                    {
                        if (rs.Read())
                        {
                            material.ID = rs.FldAsGUID("ID");
                            material.DefUnit = rs.FldAsInt("DefUnit");
                            material.Unit2Rate = rs.FldAsDouble("Unit2Rate");
                            material.Unit3Rate = rs.FldAsDouble("Unit3Rate");
                            material.Unit4Rate = rs.FldAsDouble("Unit4Rate");
                            material.Unit5Rate = rs.FldAsDouble("Unit5Rate");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetmnrMaterial " + ex.Message);
            }
            return material;
        }

        /// <summary>
        /// A shop date text as a SQL date literal, "yyyy-MM-dd HH:mm:ss" with the time or
        /// "yyyy-MM-dd" without; text that is no date is given back unchanged.
        /// </summary>
        public static string DateToStr(string date, bool withTime)
        {
            if (!DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value))
                return date;
            return value.ToString(withTime ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        private static MSQLRecSet SallaResult(MSQLCommand cmd)
        {
            cmd.Execute();
            return cmd.GetResult();
        }
    }
}
