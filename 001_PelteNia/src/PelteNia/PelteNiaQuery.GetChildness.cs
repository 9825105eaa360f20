/*
 * Loads table rows into a list of objects by matching each public property name to a column of the
 * same name through reflection. With no SQL given, it builds a query selecting the rows whose key
 * column equals a value; otherwise it runs the given SQL as is. Reads go through the class's
 * shared connection and logger.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using ClassLibrary;
using System.Data.Common;
using System.Reflection;
using static ServiceSetting.RegKey;
using Newtonsoft.Json.Linq;
using CommonDll;

namespace PelteNia
{
    public partial class PelteNiaQuery
    {
        /// <summary>
        /// Returns null when the command fails, an empty list when there are no rows or an error
        /// occurs before reading, and the rows read so far when reading fails part way through.
        /// </summary>
        public async static Task<List<ChildT>> GetChildness<ParentT, ChildT>(string Sql, string ChildKeyName, string KeyValue) where ParentT : class where ChildT : class
        {
            var classObj = new List<ChildT>();
            string tableName = typeof(ChildT).Name;
            classObj = new List<ChildT>();
            try
            {

                var sqlString = "";
                if (Sql == "")
                {
                    // The table name is ChildT's class name, and results are ordered by its ID
                    // column. Single quotes in KeyValue are doubled, so a'b becomes 'a''b', and a
                    // null KeyValue matches ''. When Sql is given, ChildKeyName and KeyValue are
                    // ignored.
                    sqlString = "SELECT * from " + tableName + " WHERE " + ChildKeyName + " = '" + (KeyValue ?? "").Replace("'", "''") + "'";
                    sqlString += " ORDER BY ID";
                }
                else
                {
                    sqlString = Sql;
                }

                using var command = new MSQLCommand(connection, sqlString);
                var execResult = await command.ExecuteAsync();
                if (!execResult)
                    return null;
                using var recSet = command.GetResult();

                if (!recSet.HasRows())
                    return classObj;


                Type? TypeObj = typeof(ChildT);
                var properties = typeof(ChildT).GetProperties();
                // ToDictionary throws if two properties differ only in letter case. The outer
                // catch then logs the error and an empty list is returned.
                var propDic = properties.ToDictionary(p => p.Name.ToUpper(), p => p);
                try
                {
                    while (await recSet.ReadAsync())
                    {
                        //1- create instance of Typeobj
                        ChildT obj1 = (ChildT)Activator.CreateInstance(TypeObj);
                        //2- loop through each prop

                        foreach (PropertyInfo prop in propDic.Values)
                        {
                            #region Native-typoe
                            // A null string column becomes "". Property types not listed below
                            // keep their default value.
                            if (prop.PropertyType == typeof(string))
                                prop.SetValue(obj1, recSet.FldAsStr(prop.Name) ?? "");
                           
                            else if (prop.PropertyType == typeof(Int32))
                                prop.SetValue(obj1, recSet.FldAsInt(prop.Name));
                            else if (prop.PropertyType == typeof(int?))
                                prop.SetValue(obj1, recSet.FldAsInt(prop.Name));
                            else if (prop.PropertyType == typeof(Double))
                                prop.SetValue(obj1, recSet.FldAsDouble(prop.Name));
                            else if (prop.PropertyType == typeof(double?))
                                prop.SetValue(obj1, recSet.FldAsDouble(prop.Name));
                            else if (prop.PropertyType == typeof(long))
                                prop.SetValue(obj1, recSet.FldAsBigint(prop.Name));
                            else if (prop.PropertyType == typeof(long?))
                                prop.SetValue(obj1, recSet.FldAsBigint(prop.Name));
                            else if (prop.PropertyType == typeof(bool))
                                prop.SetValue(obj1, recSet.FldAsBool(prop.Name));
                            else if (prop.PropertyType == typeof(bool?))
                                prop.SetValue(obj1, recSet.FldAsBool(prop.Name));
                            else if (prop.PropertyType == typeof(byte))
                                prop.SetValue(obj1, recSet.FldAsByte(prop.Name));
                            else if (prop.PropertyType == typeof(byte?))
                                prop.SetValue(obj1, recSet.FldAsByte(prop.Name));
                            else if (prop.PropertyType == typeof(DateTime))
                                prop.SetValue(obj1, recSet.FldAsDate(prop.Name));
                            else if (prop.PropertyType == typeof(DateTime?))
                                prop.SetValue(obj1, recSet.FldAsDate(prop.Name));
                            else if (prop.PropertyType == typeof(Guid))
                                prop.SetValue(obj1, recSet.FldAsGUID(prop.Name));
                            else if (prop.PropertyType == typeof(Guid?))
                                prop.SetValue(obj1, recSet.FldAsGUID(prop.Name));

                            #endregion
                        }
                        //4- append obj1 to nuew list created here
                        classObj.Add(obj1);
                    }


                }
                catch (Exception ex)
                {
                    // Objects already added stay in classObj and are returned.
                    _logger.LogError("error in " + tableName + " - " + ex.Message + " - " + ex.InnerException);
                }

                // On this path the reader is closed explicitly. If an exception reaches the outer
                // catch, the using declarations dispose it instead.
                recSet.Close();
                propDic = null;
            }
            catch (Exception ex)
            {
                _logger.LogError("select * from  " + tableName + " - " + ex.Message + " - " + ex.InnerException);
            }
            return classObj;
        }


    }
}
