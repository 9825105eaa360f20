/*
 * Reads rows changed since the last successful export from a series of tables over a shared
 * connection, and maps each row into a model object. Every list reader builds its query from
 * SuccessExportLastRunTime, runs it through MSQLCommand, then walks the MSQLRecSet and copies
 * named columns into a new object for each row. The list readers share one failure contract: null
 * for a failed Execute or an exception, and an empty list when no rows match. GetUserAuthenticate
 * reads a single options row instead. AddTotalBill passes each list in a view model to per-record
 * Add methods inside one transaction that ends in Commit or, on an exception, Rollback.
 */
using CommonDll;
using MDSIntegration.Models;
using MDSIntegration.ViewModels;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace MdsIntService
{
    public partial class MdsIntServiceQuery
    {
        #region=====================Get Sync Tables=================
        /// <summary>
        /// Reads permission rows changed since the last successful export, ordered by Number. A
        /// failed Execute returns null and no rows returns an empty list, so callers can tell
        /// "query failed" from "nothing changed". An exception is logged and gives null as well,
        /// not the rows read before it.
        /// </summary>
        public List<MnrUserObject> GetUserObject()
        {
            List<MnrUserObject> list = new List<MnrUserObject>();
            try
            {
                // The cutoff is formatted to the minute, which drops the seconds, and is compared
                // with a strict greater-than. For a last run at 10:15:42 the text is 10:15, so a
                // row updated at 10:15:30 is read again on this pass, while a row stamped exactly
                // 10:15:00 is not. The value is spliced into the SQL text as a quoted literal, so
                // its format must stay one the server parses as a date.
                var sqlStmt = "SELECT * FROM mnrUserObject " +
                              " WHERE UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm") + "' ORDER BY Number";

                using (MSQLCommand Command2 = new MSQLCommand(connection, sqlStmt))
                {
                    // When Execute returns false the method ends with null before any record set
                    // is opened; the using block still disposes the command.
                    if (Command2.Execute() == false)
                        return null;
                    using (MSQLRecSet RecordSet2 = Command2.GetResult())
                    {
                        // With no rows, the still-empty list created at the top is returned. The
                        // using blocks dispose the record set and the command on this early
                        // return, even though Close below is skipped.
                        if (!RecordSet2.HasRows())
                            return list;
                        // Each Read moves to the next row and returns false after the last one.
                        // Every row gets its own new object, so no two list entries share an
                        // instance.
                        while (RecordSet2.Read())
                        {
                            MnrUserObject newItr = new MnrUserObject();

                            // Columns are looked up by name, so the order of these assignments
                            // does not matter, but each name must match a column returned by
                            // SELECT *.
                            newItr.ID = RecordSet2.FldAsGUID("ID");
                            newItr.Number = RecordSet2.FldAsInt("Number");
                            newItr.UserID = RecordSet2.FldAsGUID("UserID");
                            newItr.Object = RecordSet2.FldAsInt("Object");
                            newItr.TypeID = RecordSet2.FldAsGUID("TypeID");
                            newItr.Open = RecordSet2.FldAsInt("Open");
                            newItr.Add = RecordSet2.FldAsInt("Add");
                            newItr.Edit = RecordSet2.FldAsInt("Edit");
                            newItr.Delete = RecordSet2.FldAsInt("Delete");
                            newItr.Browse = RecordSet2.FldAsInt("Browse");
                            newItr.PrINT = RecordSet2.FldAsInt("PrINT");
                            newItr.Type = RecordSet2.FldAsInt("Type");
                            newItr.BrowsPost = RecordSet2.FldAsInt("BrowsPost");
                            newItr.AddPost = RecordSet2.FldAsInt("AddPost");
                            newItr.EditPost = RecordSet2.FldAsInt("EditPost");
                            newItr.DeletePost = RecordSet2.FldAsInt("DeletePost");
                            newItr.PrINTPost = RecordSet2.FldAsInt("PrINTPost");
                            newItr.Post = RecordSet2.FldAsInt("Post");
                            newItr.GenEntry = RecordSet2.FldAsInt("GenEntry");
                            newItr.PostEntry = RecordSet2.FldAsInt("PostEntry");
                            newItr.ReadPrice = RecordSet2.FldAsInt("ReadPrice");
                            newItr.ChangePrice = RecordSet2.FldAsInt("ChangePrice");
                            newItr.Sms = RecordSet2.FldAsInt("Sms");
                            newItr.bCheck = RecordSet2.FldAsInt("bCheck");
                            newItr.UpdatedAt = RecordSet2.FldAsDate("UpdatedAt");
                            list.Add(newItr);
                        }

                        // Close is reached only after the loop has consumed every row; the
                        // early-return and failure paths rely on the using blocks instead.
                        RecordSet2.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown; null tells the caller the read failed.
                _logger.LogError("select * from mnrUserObject " + ex.Message);
                return null;

            }
            return list;
        }

        /// <summary>
        /// Reads user rows changed since the last successful export, ordered by Number. It has the
        /// same null and empty-list rules as GetUserObject.
        /// </summary>
        public List<MnrUsers> GetUsers()
        {
            List<MnrUsers> list = new List<MnrUsers>();
            try
            {

                // Uses the same minute-level cutoff as GetUserObject, so mnrUsers must carry an
                // UpdatedAt column for the filter to work.
                var sqlStmt = "SELECT * FROM mnrUsers " +
                               " WHERE UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm") + "' ORDER BY Number";

                using (MSQLCommand Command2 = new MSQLCommand(connection, sqlStmt))
                {
                    if (Command2.Execute() == false)
                        return null;

                    using (MSQLRecSet RecordSet2 = Command2.GetResult())
                    {
                        if (!RecordSet2.HasRows())
                            return list;
                        while (RecordSet2.Read())
                        {
                            MnrUsers newItr = new MnrUsers();
                            newItr.ID = RecordSet2.FldAsGUID("ID");
                            newItr.Number = RecordSet2.FldAsInt("Number");
                            newItr.Name = RecordSet2.FldAsStr("Name");
                            newItr.LName = RecordSet2.FldAsStr("LName");
                            newItr.Password = RecordSet2.FldAsStr("Password");
                            newItr.UID = RecordSet2.FldAsStr("UID");
                            // Security, bDisable and bAudit are read as booleans, while MinPrice
                            // is read as an integer and MaxDisc as a double. Each accessor has to
                            // produce the type of the model property it is assigned to.
                            newItr.Security = RecordSet2.FldAsBool("Security");
                            newItr.Department = RecordSet2.FldAsStr("Department");
                            newItr.DepartmentManager = RecordSet2.FldAsStr("DepartmentManager");
                            newItr.Address = RecordSet2.FldAsStr("Address");
                            newItr.EMail = RecordSet2.FldAsStr("EMail");
                            newItr.MaxDisc = RecordSet2.FldAsDouble("MaxDisc");
                            newItr.MinPrice = RecordSet2.FldAsInt("MinPrice");
                            newItr.bDisable = RecordSet2.FldAsBool("bDisable");
                            newItr.FirstName = RecordSet2.FldAsStr("FirstName");
                            newItr.LastName = RecordSet2.FldAsStr("LastName");
                            newItr.Website = RecordSet2.FldAsStr("Website");
                            newItr.Organization = RecordSet2.FldAsStr("Organization");
                            newItr.Responsibility = RecordSet2.FldAsStr("Responsibility");
                            newItr.Phone1 = RecordSet2.FldAsStr("Phone1");
                            newItr.Phone2 = RecordSet2.FldAsStr("Phone2");
                            newItr.Mobile = RecordSet2.FldAsStr("Mobile");
                            newItr.SalesmanID = RecordSet2.FldAsGUID("SalesmanID");
                            newItr.bAudit = RecordSet2.FldAsBool("bAudit");
                            newItr.UpdatedAt = RecordSet2.FldAsDate("UpdatedAt");
                            list.Add(newItr);
                        }

                        RecordSet2.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // The table name is the log prefix, which tells apart which reader failed. Null is
                // returned just as in the other readers.
                _logger.LogError("select * from mnrUsers " + ex.Message);
                return null;

            }
            return list;
        }

        /// <summary>
        /// Reads per-user discount limits changed since the last successful export. There is no
        /// ORDER BY, so rows come back in whatever order the server chooses. Null means the query
        /// failed or threw, and an empty list means nothing changed.
        /// </summary>
        public List<MnrUserDiscSec> GetUserDiscSec()
        {
            // The list is created before the try so the no-rows path can return it empty. Every
            // failure path returns null instead, so a caller never receives a partly filled list.
            List<MnrUserDiscSec> list = new List<MnrUserDiscSec>();
            try
            {
                var sqlStmt = "SELECT * FROM mnrUserDiscSec " +
                              " WHERE UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm") + "'";

                using (MSQLCommand Command2 = new MSQLCommand(connection, sqlStmt))
                {
                    if (Command2.Execute() == false)
                        return null;

                    using (MSQLRecSet RecordSet2 = Command2.GetResult())
                    {

                        if (!RecordSet2.HasRows())
                            return list;
                        while (RecordSet2.Read())
                        {
                            MnrUserDiscSec newItr = new MnrUserDiscSec();
                            newItr.ID = RecordSet2.FldAsGUID("ID");
                            newItr.UserID = RecordSet2.FldAsGUID("UserID");
                            newItr.TypeID = RecordSet2.FldAsGUID("TypeID");
                            // MinPrice is read as an integer and MaxDisc as a double, the same
                            // accessors used for these columns in mnrUsers.
                            newItr.MinPrice = RecordSet2.FldAsInt("MinPrice");
                            newItr.MaxDisc = RecordSet2.FldAsDouble("MaxDisc");
                            newItr.UpdatedAt = RecordSet2.FldAsDate("UpdatedAt");
                            list.Add(newItr);
                        }

                        RecordSet2.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("select * from mnrUserDiscSec " + ex.Message);
                return null;

            }
            return list;
        }

        /// <summary>
        /// Reads image records changed since the last successful export, ordered by Number, with
        /// the same null-versus-empty contract as the other readers.
        /// </summary>
        public List<MnrImage> GetImage()
        {
            List<MnrImage> list = new List<MnrImage>();
            try
            {

                var sqlStmt = "SELECT * FROM mnrImage " +
                              " WHERE UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm") + "' ORDER BY Number";

                using (MSQLCommand Command2 = new MSQLCommand(connection, sqlStmt))
                {
                    if (Command2.Execute() == false)
                        return null;

                    using (MSQLRecSet RecordSet2 = Command2.GetResult())
                    {

                        if (!RecordSet2.HasRows())
                            return list;
                        while (RecordSet2.Read())
                        {
                            MnrImage newItr = new MnrImage();
                            newItr.ID = RecordSet2.FldAsGUID("ID");
                            newItr.ObjID = RecordSet2.FldAsGUID("ObjID");
                            newItr.ObjType = RecordSet2.FldAsInt("ObjType");
                            newItr.Number = RecordSet2.FldAsInt("Number");
                            newItr.Notes = RecordSet2.FldAsStr("Notes");
                            newItr.ImageType = RecordSet2.FldAsInt("ImageType");
                            // CreateDate is mapped alongside UpdatedAt, but only UpdatedAt takes
                            // part in the WHERE filter.
                            newItr.CreateDate = RecordSet2.FldAsDate("CreateDate");
                            newItr.UpdatedAt = RecordSet2.FldAsDate("UpdatedAt");
                            list.Add(newItr);
                        }

                        RecordSet2.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("select * from mnrImage " + ex.Message);
                return null;

            }
            return list;
        }

        /// <summary>
        /// Reads SMS rows changed since the last successful export, with no ORDER BY. Each row's
        /// UserName, Password, Msg, Sender and To are copied as plain strings, exactly as stored.
        /// </summary>
        public List<MnrDistSMS> GetDistSMS()
        {
            List<MnrDistSMS> list = new List<MnrDistSMS>();
            try
            {
                var sqlStmt = "SELECT * FROM mnrDistSMS " +
                              " WHERE UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm") + "'";

                using (MSQLCommand Command2 = new MSQLCommand(connection, sqlStmt))
                {
                    if (Command2.Execute() == false)
                        return null;

                    using (MSQLRecSet RecordSet2 = Command2.GetResult())
                    {

                        if (!RecordSet2.HasRows())
                            return list;
                        while (RecordSet2.Read())
                        {
                            MnrDistSMS newItr = new MnrDistSMS();
                            newItr.ID = RecordSet2.FldAsGUID("ID");
                            newItr.UserName = RecordSet2.FldAsStr("UserName");
                            newItr.Password = RecordSet2.FldAsStr("Password");
                            newItr.Msg = RecordSet2.FldAsStr("Msg");
                            newItr.Sender = RecordSet2.FldAsStr("Sender");
                            newItr.To = RecordSet2.FldAsStr("To");
                            newItr.UpdatedAt = RecordSet2.FldAsDate("UpdatedAt");
                            list.Add(newItr);
                        }

                        RecordSet2.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("select * from mnrDistSMS " + ex.Message);
                return null;

            }
            return list;
        }

        /// <summary>
        /// Reads group rows changed since the last successful export, ordered by Number. It returns
        /// null for a failed query or an exception, and an empty list when nothing changed.
        /// </summary>
        public List<MnrGrp> GetGrp()
        {
            List<MnrGrp> list = new List<MnrGrp>();
            try
            {

                var sqlStmt = "SELECT * FROM mnrGrp " +
                              " WHERE UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm") + "'" +
                              "ORDER BY Number";

                using (MSQLCommand Command2 = new MSQLCommand(connection, sqlStmt))
                {
                    if (Command2.Execute() == false)
                        return null;

                    using (MSQLRecSet RecordSet2 = Command2.GetResult())
                    {

                        if (!RecordSet2.HasRows())
                            return list;
                        while (RecordSet2.Read())
                        {
                            MnrGrp newItr = new MnrGrp();
                            newItr.ID = RecordSet2.FldAsGUID("ID");
                            newItr.Number = RecordSet2.FldAsInt("Number");
                            newItr.Name = RecordSet2.FldAsStr("Name");
                            newItr.LatinName = RecordSet2.FldAsStr("LatinName");
                            newItr.Code = RecordSet2.FldAsStr("Code");
                            newItr.Notes = RecordSet2.FldAsStr("Notes");
                            newItr.ParentID = RecordSet2.FldAsGUID("ParentID");
                            newItr.Type = RecordSet2.FldAsInt("Type");
                            // ExSMask1 and ExSMask2 are read as 64-bit integers and converted to
                            // double. A double holds every integer exactly only up to 2^53 in
                            // magnitude, so larger values are rounded; for example, 2^53 + 1
                            // becomes 2^53.
                            newItr.ExSMask1 = (double)RecordSet2.FldAsBigint("ExSMask1");
                            newItr.ExSMask2 = (double)RecordSet2.FldAsBigint("ExSMask2");
                            newItr.UpdatedAt = RecordSet2.FldAsDate("UpdatedAt");
                            list.Add(newItr);
                        }

                        RecordSet2.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("select * from mnrGrp " + ex.Message);
                return null;

            }
            return list;
        }

        /// <summary>
        /// Reads group-item links changed since the last successful export, ordered by Number. Only
        /// ID, Number, ParentID and GrpID are mapped, so UpdatedAt filters the rows but is not
        /// copied into the result.
        /// </summary>
        public List<MnrGrpItem> GetGrpItem()
        {
            List<MnrGrpItem> list = new List<MnrGrpItem>();
            try
            {

                var sqlStmt = "SELECT * FROM mnrGrpItem " +
                              " WHERE UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm") + "' ORDER BY Number";

                using (MSQLCommand Command2 = new MSQLCommand(connection, sqlStmt))
                {
                    if (Command2.Execute() == false)
                        return null;

                    using (MSQLRecSet RecordSet2 = Command2.GetResult())
                    {

                        if (!RecordSet2.HasRows())
                            return list;
                        while (RecordSet2.Read())
                        {
                            MnrGrpItem newItr = new MnrGrpItem();
                            newItr.ID = RecordSet2.FldAsGUID("ID");
                            // Number is read as a double here, while mnrGrp and mnrStore read
                            // their Number as an integer.
                            newItr.Number = RecordSet2.FldAsDouble("Number");
                            newItr.ParentID = RecordSet2.FldAsGUID("ParentID");
                            newItr.GrpID = RecordSet2.FldAsGUID("GrpID");
                            list.Add(newItr);
                        }

                        RecordSet2.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("select * from mnrGrpItem " + ex.Message);
                return null;

            }
            return list;
        }

        /// <summary>
        /// Reads account check rows changed since the last successful export, with no ORDER BY, so
        /// the server decides the row order.
        /// </summary>
        public List<MnrCheckAcc> GetCheckAcc()
        {
            List<MnrCheckAcc> list = new List<MnrCheckAcc>();
            try
            {

                var sqlStmt = "SELECT * FROM mnrCheckAcc " +
                              " WHERE UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm") + "'";

                using (MSQLCommand Command2 = new MSQLCommand(connection, sqlStmt))
                {
                    if (Command2.Execute() == false)
                        return null;

                    using (MSQLRecSet RecordSet2 = Command2.GetResult())
                    {

                        if (!RecordSet2.HasRows())
                            return list;
                        while (RecordSet2.Read())
                        {
                            MnrCheckAcc newItr = new MnrCheckAcc();
                            newItr.ID = RecordSet2.FldAsGUID("ID");
                            newItr.AccID = RecordSet2.FldAsGUID("AccID");
                            newItr.UserID = RecordSet2.FldAsGUID("UserID");
                            // The accessor is given the column name Debit, while the model
                            // property is DeBIT. The string passed to the accessor is what has to
                            // match the table.
                            newItr.DeBIT = RecordSet2.FldAsDouble("Debit");
                            newItr.Credit = RecordSet2.FldAsDouble("Credit");
                            newItr.CurrencyID = RecordSet2.FldAsGUID("CurrencyID");
                            newItr.CurrencyVal = RecordSet2.FldAsDouble("CurrencyVal");
                            // ToDate, Date and UpdatedAt are all read as dates, but only UpdatedAt
                            // drives the filter.
                            newItr.ToDate = RecordSet2.FldAsDate("ToDate");
                            newItr.Date = RecordSet2.FldAsDate("Date");
                            newItr.Notes = RecordSet2.FldAsStr("Notes");
                            newItr.UpdatedAt = RecordSet2.FldAsDate("UpdatedAt");
                            list.Add(newItr);
                        }

                        RecordSet2.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("select * from mnrCheckAcc " + ex.Message);
                return null;

            }
            return list;
        }

        /// <summary>
        /// Reads location points changed since the last successful export, with no ORDER BY. Each
        /// row ties a coordinate triple to an object through ObjID and ObjType, and to a user
        /// through UserID.
        /// </summary>
        public List<MnrDistUnitLocation> GetDistUnitLocation()
        {
            List<MnrDistUnitLocation> list = new List<MnrDistUnitLocation>();
            try
            {

                var sqlStmt = "SELECT * FROM mnrDistUnitLocation " +
                              " WHERE UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm") + "'";

                using (MSQLCommand Command2 = new MSQLCommand(connection, sqlStmt))
                {
                    if (Command2.Execute() == false)
                        return null;

                    using (MSQLRecSet RecordSet2 = Command2.GetResult())
                    {

                        if (!RecordSet2.HasRows())
                            return list;
                        while (RecordSet2.Read())
                        {
                            MnrDistUnitLocation newItr = new MnrDistUnitLocation();
                            newItr.ID = RecordSet2.FldAsGUID("ID");
                            newItr.ObjID = RecordSet2.FldAsGUID("ObjID");
                            newItr.ObjType = RecordSet2.FldAsInt("ObjType");
                            // Longitude, Latitude and Altitude are copied as doubles with no range
                            // check, so whatever the table holds is passed on unchanged.
                            newItr.Longitude = RecordSet2.FldAsDouble("Longitude");
                            newItr.Latitude = RecordSet2.FldAsDouble("Latitude");
                            newItr.Altitude = RecordSet2.FldAsDouble("Altitude");
                            newItr.UserID = RecordSet2.FldAsGUID("UserID");
                            newItr.Date = RecordSet2.FldAsDate("Date");
                            newItr.UpdatedAt = RecordSet2.FldAsDate("UpdatedAt");
                            list.Add(newItr);
                        }

                        RecordSet2.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("select * from mnrDistUnitLocation " + ex.Message);
                return null;
            }
            return list;
        }

        /// <summary>
        /// Reads store rows changed since the last successful export, ordered by Number, with the
        /// same null-versus-empty contract as the other readers.
        /// </summary>
        public List<MnrStore> GetStore()
        {
            List<MnrStore> list = new List<MnrStore>();
            try
            {

                var sqlStmt = "SELECT * FROM mnrStore " +
                              " WHERE UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm") + "' ORDER BY Number";

                using (MSQLCommand Command2 = new MSQLCommand(connection, sqlStmt))
                {
                    if (Command2.Execute() == false)
                        return null;

                    using (MSQLRecSet RecordSet2 = Command2.GetResult())
                    {

                        if (!RecordSet2.HasRows())
                            return list;
                        while (RecordSet2.Read())
                        {
                            MnrStore newItr = new MnrStore();
                            newItr.ID = RecordSet2.FldAsGUID("ID");
                            newItr.Number = RecordSet2.FldAsInt("Number");
                            newItr.Name = RecordSet2.FldAsStr("Name");
                            newItr.LatinName = RecordSet2.FldAsStr("LatinName");
                            newItr.Code = RecordSet2.FldAsStr("Code");
                            newItr.Notes = RecordSet2.FldAsStr("Notes");
                            newItr.ParentID = RecordSet2.FldAsGUID("ParentID");
                            newItr.Length = RecordSet2.FldAsDouble("Length");
                            newItr.Width = RecordSet2.FldAsDouble("Width");
                            newItr.Height = RecordSet2.FldAsDouble("Height");
                            newItr.Weight = RecordSet2.FldAsDouble("Weight");
                            newItr.CostJobID = RecordSet2.FldAsGUID("CostJobID");
                            newItr.AccID = RecordSet2.FldAsGUID("AccID");
                            // This is the same 64-bit to double conversion as in GetGrp, so it has
                            // the same rounding above 2^53.
                            newItr.ExSMask1 = (double)RecordSet2.FldAsBigint("ExSMask1");
                            newItr.ExSMask2 = (double)RecordSet2.FldAsBigint("ExSMask2");
                            newItr.UpdatedAt = RecordSet2.FldAsDate("UpdatedAt");
                            list.Add(newItr);
                        }

                        RecordSet2.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("select * from mnrStore " + ex.Message);
                return null;

            }
            return list;
        }
        /// <summary>
        /// Reads rows from mdsversion changed since the last successful export, with no ORDER BY.
        /// Only ID, Version, UDate and Msg are mapped, so UpdatedAt filters the rows but is not
        /// copied.
        /// </summary>
        public List<MnrMdsversion> GetMdsversion()
        {
            List<MnrMdsversion> list = new List<MnrMdsversion>();
            try
            {

                var sqlStmt = "SELECT * FROM mdsversion " +
                              " WHERE UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm") + "'";

                using (MSQLCommand Command2 = new MSQLCommand(connection, sqlStmt))
                {
                    if (Command2.Execute() == false)
                        return null;

                    using (MSQLRecSet RecordSet2 = Command2.GetResult())
                    {

                        if (!RecordSet2.HasRows())
                            return list;
                        while (RecordSet2.Read())
                        {
                            MnrMdsversion newItr = new MnrMdsversion();
                            newItr.ID = RecordSet2.FldAsGUID("ID");
                            newItr.Version = RecordSet2.FldAsInt("Version");
                            // UDate is read as a string, not as a date, so its text is passed
                            // through exactly as stored.
                            newItr.UDate = RecordSet2.FldAsStr("UDate");
                            newItr.Msg = RecordSet2.FldAsStr("Msg");
                            list.Add(newItr);
                        }

                        RecordSet2.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("select * from mdsversion " + ex.Message);
                return null;

            }
            return list;
        }

        /// <summary>
        /// Reads distribution path rows changed since the last successful export, ordered by
        /// Number.
        /// </summary>
        public List<MnrDISTPaths> GetDistPaths()
        {
            List<MnrDISTPaths> list = new List<MnrDISTPaths>();
            try
            {

                var sqlStmt = "SELECT * FROM mnrDistPaths " +
                              " WHERE UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm") + "' ORDER BY Number";

                using (MSQLCommand Command2 = new MSQLCommand(connection, sqlStmt))
                {
                    if (Command2.Execute() == false)
                        return null;

                    using (MSQLRecSet RecordSet2 = Command2.GetResult())
                    {

                        if (!RecordSet2.HasRows())
                            return list;
                        while (RecordSet2.Read())
                        {
                            MnrDISTPaths newItr = new MnrDISTPaths();
                            newItr.ID = RecordSet2.FldAsGUID("ID");
                            // Number is a double here, and bHoliday and IsActive are read as
                            // integers, not booleans.
                            newItr.Number = RecordSet2.FldAsDouble("Number");
                            newItr.Name = RecordSet2.FldAsStr("Name");
                            newItr.LatinName = RecordSet2.FldAsStr("LatinName");
                            newItr.bHoliday = RecordSet2.FldAsInt("bHoliday");
                            newItr.ExSMask1 = (double)RecordSet2.FldAsBigint("ExSMask1");
                            newItr.ExSMask2 = (double)RecordSet2.FldAsBigint("ExSMask2");
                            newItr.IsActive = RecordSet2.FldAsInt("IsActive");
                            newItr.UpdatedAt = RecordSet2.FldAsDate("UpdatedAt");
                            list.Add(newItr);
                        }

                        RecordSet2.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("select * from MnrDISTPaths " + ex.Message);
                return null;

            }
            return list;
        }

        /// <summary>
        /// Reads one UserName and Password pair from mnrDistOptions rows whose flag is 2. Its
        /// failure rules differ from the list readers. A failed Execute gives null, and no matching
        /// row gives an object with both fields unset. An exception is logged and the object is
        /// still returned, keeping any field that was read before the exception.
        /// </summary>
        public static UserAuthenticate GetUserAuthenticate()
        {
            UserAuthenticate userAuthenticate = new UserAuthenticate();
            try
            {
                // TOP 1 limits the result to at most one row, so the loop below runs at most once.
                // When several rows match, there is no ORDER BY to decide which one is returned.
                var sqlStmt = "SELECT top 1 username," +
                              "password\u00A0" +
                              " FROM mnrDistOptions" +
                              " WHERE flag =2";

                using (MSQLCommand Command2 = new MSQLCommand(connection, sqlStmt))
                {
                    if (Command2.Execute() == false)
                        return null;

                    using (MSQLRecSet RecordSet2 = Command2.GetResult())
                    {

                        // An empty result returns the freshly created object rather than null, so
                        // a caller has to check its fields to tell "no row" apart from a found
                        // row.
                        if (!RecordSet2.HasRows())
                            return userAuthenticate;
                        while (RecordSet2.Read())
                        {
                            userAuthenticate.UserName = RecordSet2.FldAsStr("UserName");
                            userAuthenticate.Password = RecordSet2.FldAsStr("Password");
                        }

                        RecordSet2.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the list readers, the catch does not return null; execution falls through
                // to return the object.
                _logger.LogError(" GetUserAuthenticate " + ex.Message);
            }
            // This return is reached after a read, after the loop, and after an exception. Only
            // the failed-Execute path returns null.
            return userAuthenticate;
        }
        #endregion

        /// <summary>
        /// Writes every record list in the view model inside one transaction. It returns true only
        /// if all the Add calls and the Commit complete without an exception. Null lists are
        /// skipped and empty lists add nothing; for example, a model with only BillItemList set
        /// inserts just those items.
        /// </summary>
        public bool AddTotalBill(MdsToMnrViewModel MdsToMnrobj)
        {
            bool returnVal = false;
            // The object created here is replaced by the result of BeginTransaction before any Add
            // call runs.
            MSQLTransaction transaction = new MSQLTransaction();
            // Idx is shared by all the loops and reset to zero by each for statement.
            Int32 Idx = 0;
            try
            {

                // Every Add call below receives this transaction and the same connection, so all
                // their writes belong to one unit that Commit or Rollback ends.
                transaction = connection.BeginTransaction();
                
                // Lists are written in a fixed order: bills, bill items, bill discounts, AndBill
                // records, AndBill items, bill payments, BillSN rows, then SNStore rows. Moving a
                // block changes the sequence of inserts within the transaction.
                if (MdsToMnrobj.BillList != null)
                    for (Idx = 0; Idx < MdsToMnrobj.BillList.Count; ++Idx)
                        AddBill(MdsToMnrobj.BillList[Idx], transaction,connection);
                 if (MdsToMnrobj.BillItemList != null)

                        for (Idx = 0; Idx < MdsToMnrobj.BillItemList.Count; ++Idx)
                        AddBillItem(MdsToMnrobj.BillItemList[Idx], transaction, connection);
                if (MdsToMnrobj.BillDiscList != null)

                    for (Idx = 0; Idx < MdsToMnrobj.BillDiscList.Count; ++Idx)
                    AddBillDisc(MdsToMnrobj.BillDiscList[Idx], transaction, connection);
                if (MdsToMnrobj.AndBillList != null)

                    for (Idx = 0; Idx < MdsToMnrobj.AndBillList.Count; ++Idx)
                    AddAndBill(MdsToMnrobj.AndBillList[Idx], transaction, connection);
                if (MdsToMnrobj.AndBillItemList != null)

                    for (Idx = 0; Idx < MdsToMnrobj.AndBillItemList.Count; ++Idx)
                    AddAndBillIem(MdsToMnrobj.AndBillItemList[Idx], transaction, connection);
                if (MdsToMnrobj.BillPayList != null)

                    for (Idx = 0; Idx < MdsToMnrobj.BillPayList.Count; ++Idx)
                    AddBillPay(MdsToMnrobj.BillPayList[Idx], transaction, connection);
                if (MdsToMnrobj.BillSNList != null)

                    for (Idx = 0; Idx < MdsToMnrobj.BillSNList.Count; ++Idx)
                    AddBillSN(MdsToMnrobj.BillSNList[Idx], transaction, connection);
                if (MdsToMnrobj.SNStoreList != null)

                    for (Idx = 0; Idx < MdsToMnrobj.SNStoreList.Count; ++Idx)
                    AddSNStore(MdsToMnrobj.SNStoreList[Idx], transaction, connection);
                // Commit runs only after every loop has finished without an exception, and
                // returnVal becomes true only once Commit has returned.
                transaction.Commit();
                returnVal = true;

            }
            catch (Exception e)
            {
                // Any exception from an Add call or from Commit is logged and followed by
                // Rollback, which undoes the writes made in this transaction. The exception is not
                // rethrown, and false is returned.
                _logger.LogError("insert into  Bills " + e.Message);
                transaction.Rollback();
            }



            return returnVal;
        }


    }
}
