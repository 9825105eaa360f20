/*
 * Data shapes for tax-service exchanges. A bill with its customer, taxes and items goes out as
 * BillRequest, and the reply comes back as BillResponse, with BillItem and BillTax entries in
 * WrongItems and WrongTaxes. LoginInfo and LoginRespons carry the credentials and a response whose
 * data holds a token. The classes hold only auto-properties with no logic, so their property names
 * and types are the whole contract of the exchanged data.
 */
using System;
using System.Collections.Generic;

namespace SyrianIntClassLibrary_Stage2
{
    /// <summary>
    /// The company's tax-service address and account, read from mnrFileinfo (EINVOICE_* rows).
    /// </summary>
    public class CompanyInformation
    {
        public string Url { get; set; }
        public string CompanyName { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public string TaxNum { get; set; }
    }

    /// <summary>
    /// One bill as it is posted to the tax service (the whole object is the request body).
    /// </summary>
    public class BillRequest
    {
        /// <summary>
        /// ID is a Guid, the same type as BillItem.BillID, so each item can name the bill it
        /// belongs to.
        /// </summary>
        public Guid ID { get; set; }
        public int BBillType { get; set; }
        public decimal BillValue { get; set; }
        public decimal ReturnedBillValue { get; set; }
        public decimal ExpenseValue { get; set; }
        public string Number { get; set; }
        public string BillNumber { get; set; }
        public string Code { get; set; }
        public string LinkID { get; set; }
        public string QrCode { get; set; }
        public string Currency { get; set; }
        public DateTime Date { get; set; }
        public string BillType { get; set; }
        public string ExpenseType { get; set; }
        public string ExProgram { get; set; }
        public CustomerVM Customer { get; set; }
        /// <summary>
        /// Both lists start empty rather than null, so taxes and items can be added right after
        /// construction.
        /// </summary>
        public List<BillTax> BillTaxes { get; set; } = new List<BillTax>();
        public List<BillItem> BillItems { get; set; } = new List<BillItem>();
    }

    public class CustomerVM
    {
        public string CustomerName { get; set; }
        public string CustomerTaxNumber { get; set; }
        public int CustomerType { get; set; }
    }

    public class BillTax
    {
        public string Tax { get; set; }
        /// <summary>
        /// Tax values are double, while the bill amounts on BillRequest are decimal.
        /// </summary>
        public double Value { get; set; }
    }

    public class BillItem
    {
        public Guid BillID { get; set; }
        public string Item { get; set; }
        public double Amount { get; set; }
        public string SourceName { get; set; }
        public string SourceCode { get; set; }
    }

    /// <summary>
    /// The tax service's answer to a bill; IsOK and SendDate are set locally.
    /// </summary>
    public class BillResponse
    {
        public bool IsOK { get; set; }
        public DateTime SendDate { get; set; }
        public bool succeed { get; set; }
        public string message { get; set; }
        public BillResponseData data { get; set; }
        /// <summary>
        /// WrongItems and WrongTaxes have no initializer, so they stay null unless they are
        /// assigned.
        /// </summary>
        public List<BillItem> WrongItems { get; set; }
        public List<BillTax> WrongTaxes { get; set; }
    }

    public class BillResponseData
    {
        public string randomNumber { get; set; }
    }

    public class LoginInfo
    {
        public string userName { get; set; }
        public string passWord { get; set; }
        public string taxNumber { get; set; }
    }

    public class LoginRespons
    {
        public bool succeed { get; set; }
        public string message { get; set; }
        /// <summary>
        /// data has no default value. The token is reachable only through it, so it must be checked
        /// for null first.
        /// </summary>
        public LoginResponsData data { get; set; }
    }

    public class LoginResponsData
    {
        public string token { get; set; }
    }
}
