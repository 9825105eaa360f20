/*
 * Writes journal entry items, payments, payment terms and log rows by building INSERT text with
 * the values inlined, then running it on the connection the sync stored on the class. The row
 * writers run inside a transaction the caller supplies; on an error they log it, roll that
 * transaction back and rethrow. The batch AddLogFile opens its own transaction, writes each log
 * row of one MDS batch and commits, returning false after a rollback instead of throwing. Text
 * goes through SqlText, and numbers and dates are formatted with the invariant culture.
 */
using MDSIntegration.Models;
using MDSIntegration.ViewModels;
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;
using CommonDll;
using ClassLibrary.GlobalModels;


namespace MdsIntService
{
    public partial class MdsIntServiceQuery
    {
        /// <summary>
        /// Ids, text and dates are quoted in the VALUES list, while Number, the amounts, ItemType
        /// and TaxType go in unquoted as numbers, so the order of values must match the column list
        /// exactly.
        /// </summary>
        public bool AddEntryItem(MnrEntryItem EntryItem, MSQLTransaction transaction, MSQLConnection conn)
        {
            string SqlStrQuery = "";
            try
            {
                // The command starts with empty text; the finished statement is set by SetSQL just
                // before it runs.
                using (MSQLCommand cmd = new MSQLCommand(connection, SqlStrQuery, transaction))
                {
                    // Invariant culture keeps the decimal point a dot: a DeBIT of 12.5 becomes
                    // 12.5, where a culture with a decimal comma would give 12,5 and split one
                    // value into two, making the VALUES list one item longer than the column list.
                    SqlStrQuery = "INSERT INTO mnrEntryItem(ID,mnrEntryID ,Number , AccID ,DeBIT ,Credit,CurrencyID,CurrencyVal ,Notes ,SalesmanID,CostJobID ,ContraAccID ,Date,Class ,Vendor,CurrencyVal2,ItemType,TaxType,Tax,EntityName,TaxNum,InvoiceNum,TaxAccID) VALUES ('"
                       + EntryItem.ID.ToString() + "','"
                       + EntryItem.mnrEntryID.ToString() + "',"
                       + EntryItem.Number.ToString() + ",'"
                       + EntryItem.AccID.ToString() + "',"
                       + EntryItem.DeBIT.ToString(CultureInfo.InvariantCulture) + ","
                       + EntryItem.Credit.ToString(CultureInfo.InvariantCulture) + ",'"
                       + EntryItem.CurrencyID.ToString() + "', "
                       + EntryItem.CurrencyVal.ToString(CultureInfo.InvariantCulture) + ",'"
                       + SqlText(EntryItem.Notes) + "','"
                       + EntryItem.SalesmanID.ToString() + "','"
                       + EntryItem.CostJobID.ToString() + "','"
                       + EntryItem.ContraAccID.ToString() + "','"
                       + EntryItem.Date.ToString(CultureInfo.InvariantCulture) + "' ,'"
                       + SqlText(EntryItem.Class) + "','"
                       + SqlText(EntryItem.Vendor) + "',"
                       + EntryItem.CurrencyVal2.ToString(CultureInfo.InvariantCulture) + ","
                       + EntryItem.ItemType.ToString() + ","
                       + EntryItem.TaxType.ToString() + ","
                       + EntryItem.Tax.ToString(CultureInfo.InvariantCulture) + ",'";
                    // Text columns pass through SqlText, so a value such as it's is written as
                    // it''s inside its quotes. A null text value makes SqlText return null, which
                    // string concatenation treats as empty, so the column gets ''.
                    SqlStrQuery += SqlText(EntryItem.EntityName) + "','"
                       + SqlText(EntryItem.TaxNum) + "','"
                       + SqlText(EntryItem.InvoiceNum) + "','"
                       + EntryItem.TaxAccID.ToString()
                       + "')";


                    // SetSQL replaces the empty text given to the constructor with the statement
                    // built above.
                    cmd.SetSQL(SqlStrQuery);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("insert into  mnrEntryItem " + ex.Message + "where id  " + EntryItem.ID.ToString());
                // The caller's transaction is undone here, before the exception is rethrown to the
                // caller.
                transaction.Rollback();
                throw;
            }
            return true;

        }
        /// <summary>
        /// Unlike AddEntryItem, every value here is quoted, including Number and CurrencyVal, and
        /// the only text column escaped is Notes.
        /// </summary>
        public bool AddPay(MnrPay Pay, MSQLTransaction transaction, MSQLConnection conn)
        {
            string SqlStrQuery = "";
            try
            {
                using (MSQLCommand cmd = new MSQLCommand(connection, SqlStrQuery, transaction))
                {
                    // Date and UpdatedAt use the invariant DateTime format, month first, so the
                    // text does not follow the culture of the machine running the service.
                    SqlStrQuery = "INSERT INTO  mnrPay(ID ,Number, Date, Notes ,CurrencyID  ,CurrencyVal ,PayTypeID , AccID ,BranchID , CostJobID ,SalesmanID,UserID,UpdatedAt) VALUES ('"
                        + Pay.ID.ToString() + "','"
                        + Pay.Number.ToString() + "','"
                        + Pay.Date.ToString(CultureInfo.InvariantCulture) + "','"
                        + SqlText(Pay.Notes) + "','"
                        + Pay.CurrencyID.ToString() + "','"
                        + Pay.CurrencyVal.ToString(CultureInfo.InvariantCulture) + "','"
                        + Pay.PayTypeID.ToString() + "','"
                        + Pay.AccID.ToString() + "','"
                        + Pay.BranchID.ToString() + "','"
                        + Pay.CostJobID.ToString() + "','";
                    SqlStrQuery += Pay.SalesmanID.ToString() + "','"
                        + Pay.UserID.ToString() + "','"
                        + Pay.UpdatedAt.ToString(CultureInfo.InvariantCulture)
                        + "')";



                    cmd.SetSQL(SqlStrQuery);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("insert into  mnrPay " + ex.Message + "where id  " + Pay.ID.ToString());
                transaction.Rollback();
                throw;
            }
            return true;

        }

        /// <summary>
        /// Number, Val, Type and Cnt go in unquoted, so each must print as a plain number; Val uses
        /// invariant culture for its decimal point.
        /// </summary>
        public bool AddPayTerm(MnrPayTerm PayTerm, MSQLTransaction transaction, MSQLConnection conn)
        {
            string SqlStrQuery = "";
            try
            {
                using (MSQLCommand cmd = new MSQLCommand(connection, SqlStrQuery, transaction))
                {
                    SqlStrQuery = "INSERT INTO  mnrPayTerm(ID ,ParentID, Number, Val ,Type,Cnt ,Notes,UpdatedAt) VALUES ('"
                        + PayTerm.ID.ToString() + "','"
                        + PayTerm.ParentID.ToString() + "',"
                        + PayTerm.Number.ToString() + ","
                        + PayTerm.Val.ToString(CultureInfo.InvariantCulture) + ","
                        + PayTerm.Type.ToString() + ",";
                    SqlStrQuery += PayTerm.Cnt.ToString() + ",'"
                        + SqlText(PayTerm.Notes) + "','"
                        + PayTerm.UpdatedAt.ToString(CultureInfo.InvariantCulture)
                        + "')";


                    cmd.SetSQL(SqlStrQuery);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("insert into  mnrPayTerm " + ex.Message + "where id  " + PayTerm.ID.ToString());
                transaction.Rollback();
                throw;
            }
            return true;

        }

        /// <summary>
        /// Called by Import for each batch after AddTotalBill, in a transaction of its own, so a
        /// failure here does not undo the bills already committed. A null LogFileList commits an
        /// empty transaction and returns true.
        /// </summary>
        public bool AddLogFile(MdsToMnrViewModel MdsToMnrobj)
        {
            bool flag = false;
            // Starting with a transaction object lets the catch below call Rollback even when
            // BeginTransaction itself throws.
            MSQLTransaction transaction = new MSQLTransaction();

            try
            {
                transaction = connection.BeginTransaction();
                if (MdsToMnrobj.LogFileList != null)
                    for (int i = 0; i < MdsToMnrobj.LogFileList.Count; i++)
                    {
                        // A failing row throws from the writer below, which skips Commit and lands
                        // in the catch here, so the log rows of this batch are all-or-nothing.
                        AddLogFile(MdsToMnrobj.LogFileList[i], transaction, connection);
                    }
                transaction.Commit();
                // Set only after Commit returns, so false means nothing from this batch's log list
                // was kept.
                flag = true;
            }
            catch (Exception ex)
            {
                _logger.LogError("insert into  LogFile " + ex.Message);
                transaction.Rollback();
            }

            return flag;


        }



        /// <summary>
        /// Writes one log row in the caller's transaction; like the other writers it returns true
        /// or throws, never false.
        /// </summary>
        public bool AddLogFile(MnrLogFile LogFile, MSQLTransaction transaction, MSQLConnection conn)
        {
            string SqlStrQuery = "";
            try
            {
                using (MSQLCommand cmd = new MSQLCommand(connection, SqlStrQuery, transaction))
                {
                    // DID, Type and SubType are unquoted numbers; the ids, dates and text are
                    // quoted, and RecNum, the Guid and Str columns are escaped as text.
                    SqlStrQuery = "INSERT INTO mnrLogFile(ID,UserID,DID,LogTime,Computer,SysUser ,Type , SubType,RecID,RecNum,RecTypeID,FromDate,ToDate,CustID,AccID,GrpID,MatID,CostID,SellManID, StoreID,Notes ,Guid1,Guid2,Guid3,Guid4,Str1,Str2,Str3,Str4,UpdatedAt )"
                       + "VALUES ('"
                       + LogFile.ID.ToString() + "','"
                       + LogFile.UserID.ToString() + "'," 
                       + LogFile.DID.ToString() + ",'" +
                         LogFile.LogTime.ToString(CultureInfo.InvariantCulture) + "','" +
                         SqlText(LogFile.Computer) + "','" +
                         SqlText(LogFile.SysUser) + "'," +
                         LogFile.Type.ToString() + "," +
                         LogFile.SubType.ToString() + ",'" +
                         LogFile.RecID.ToString() + "','" +
                         SqlText(LogFile.RecNum) + "','" +
                         LogFile.RecTypeID.ToString() + "','" +
                         LogFile.FromDate.ToString(CultureInfo.InvariantCulture) + "','" +
                         LogFile.ToDate.ToString(CultureInfo.InvariantCulture) + "','";
                    // The statement is built in two parts; the second continues right after the
                    // opening quote of CustID, which the first part ends with.
                    SqlStrQuery += LogFile.CustID.ToString() + "','" +
                                LogFile.AccID.ToString() + "','" +
                                LogFile.GrpID.ToString() + "','" +
                                LogFile.MatID.ToString() + "','" +
                                LogFile.CostID.ToString() + "','" +
                                LogFile.SellManID.ToString() + "','" +
                                LogFile.StoreID.ToString() + "','" +
                                SqlText(LogFile.Notes) + "','" +
                                SqlText(LogFile.Guid1) + "','" +
                                SqlText(LogFile.Guid2) + "','" +
                                SqlText(LogFile.Guid3) + "','" +
                                SqlText(LogFile.Guid4) + "','" +
                                SqlText(LogFile.Str1) + "','" +
                                SqlText(LogFile.Str2) + "','" +
                                SqlText(LogFile.Str3) + "','" +
                                SqlText(LogFile.Str4) + "','" +
                                LogFile.UpdatedAt.ToString(CultureInfo.InvariantCulture) +
                                "')";
                   



                    cmd.SetSQL(SqlStrQuery);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("insert into  mnrLogFile " + ex.Message + "where id  " + LogFile.ID.ToString());
                transaction.Rollback();
                throw;
            }
            return true;


        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its quotes in the statement; any
        /// object is turned into text with its own ToString first, and a null gives null.
        /// </summary>
        private static string SqlText(object value)
        {
            return value?.ToString()?.Replace("'", "''");
        }

    }
}
