// The MDS entities: one class per mnr* table, with the columns the MDS queries read and write.
using System;

namespace MDSIntegration.Models
{
    /// <summary>
    /// The string members have no initializer, so they are null until set, unlike the DTTS classes
    /// whose strings default to "".
    /// </summary>
    public class MnrDistQuiz
    {
        /// <summary>
        /// A Guid cannot be null, so an ID that was never assigned reads as Guid.Empty and not as a
        /// missing value.
        /// </summary>
        public Guid ID { get; set; }
        public int Number { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string LatinName { get; set; }
        /// <summary>
        /// DateTime is a value type, so an unset UpdatedAt is DateTime.MinValue (year 1) rather
        /// than null.
        /// </summary>
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// Unlike MnrDistQuiz it declares no UpdatedAt member.
    /// </summary>
    public class MnrDistQuizItem
    {
        public Guid ID { get; set; }
        public int Number { get; set; }
        public Guid ParentID { get; set; }
        public string Question { get; set; }
        /// <summary>
        /// An int, the same type as QuestionType on MnrQuizVisitAnswer, so the two can be compared
        /// directly.
        /// </summary>
        public int QuestionType { get; set; }
    }

    /// <summary>
    /// Carries two non-nullable Guid references, ParentID and ParentItemID; either one left unset
    /// reads as Guid.Empty.
    /// </summary>
    public class MnrDistMultiAnswer
    {
        public Guid ID { get; set; }
        public int Number { get; set; }
        public Guid ParentID { get; set; }
        public Guid ParentItemID { get; set; }
        public string Answer { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// Amounts such as Budget, DeBIT, Credit, CurrencyVal and TaxValue are double, so sums pick up
    /// binary rounding. For example, 0.1 + 0.2 gives 0.30000000000000004, so totals should be
    /// rounded before they are compared.
    /// </summary>
    public class MnrAcc
    {
        public Guid ID { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        public string LatinName { get; set; }
        public string Code { get; set; }
        public string Notes { get; set; }
        public Guid ParentID { get; set; }
        public Guid FinalAccID { get; set; }
        public int Type { get; set; }
        public int BudgetType { get; set; }
        public double Budget { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so an unset MatchDate is DateTime.MinValue.
        /// </summary>
        public DateTime MatchDate { get; set; }
        public double DeBIT { get; set; }
        public double Credit { get; set; }
        public Guid CurrencyID { get; set; }
        public double CurrencyVal { get; set; }
        public Guid CustID { get; set; }
        public Guid ActivityID { get; set; }
        public int NSons { get; set; }
        public int UseFlage { get; set; }
        public int Balanced { get; set; }
        public int DirType { get; set; }
        /// <summary>
        /// Typed long here, while MnrGrp and MnrStore declare ExSMask1 and ExSMask2 as double. A
        /// value above 2^53 (9007199254740992) does not survive conversion to double exactly.
        /// </summary>
        public long ExSMask1 { get; set; }
        public long ExSMask2 { get; set; }
        public bool bEnterCostJob { get; set; }
        public Guid TaxAccID { get; set; }
        public bool bUseTax { get; set; }
        public bool bTaxFixed { get; set; }
        public double TaxValue { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// Number is double here, while most classes in this file declare Number as int.
    /// </summary>
    public class MnrAccItem
    {
        public Guid ID { get; set; }
        public Guid ParentID { get; set; }
        public Guid AccID { get; set; }
        public double Number { get; set; }
        public double Value { get; set; }
        public int Type { get; set; }
    }

    /// <summary>
    /// Holds both a string Answer and a Guid AnswerID. When unset they are null and Guid.Empty
    /// respectively, so each needs its own empty check.
    /// </summary>
    public class MnrQuizVisitAnswer
    {
        public Guid ID { get; set; }
        public Guid VisitID { get; set; }
        public Guid QuizID { get; set; }
        public Guid QuesID { get; set; }
        public int QuestionType { get; set; }
        public string Answer { get; set; }
        public Guid AnswerID { get; set; }
        public Guid UserID { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    public class MnrDistUnitQuiz
    {
        public Guid ID { get; set; }
        public int Number { get; set; }
        public Guid DistUnitID { get; set; }
        public Guid QuizID { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    public class MnrRackPortion
    {
        public Guid ID { get; set; }
        public Guid AccID { get; set; }
        public Guid UserID { get; set; }
        public Guid VisitID { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// Percent is a plain double and the property enforces no range. A value such as 150 or -5 is
    /// stored as given.
    /// </summary>
    public class MnrRackPortionItem
    {
        public Guid ID { get; set; }
        public Guid ParentID { get; set; }
        public Guid CompanyID { get; set; }
        public Guid ContGrpID { get; set; }
        public double Percent { get; set; }
    }

    public class MnrDistContGrp
    {
        public Guid ID { get; set; }
        public int Number { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string LatinName { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    public class MnrDistTerms
    {
        public Guid ID { get; set; }
        public int Number { get; set; }
        public string OldName { get; set; }
        public string NewName { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// Type is a string while SysType is an int, so the two cannot be compared without conversion.
    /// </summary>
    public class MnrFileInfo
    {
        public Guid ID { get; set; }
        public string Value { get; set; }
        public string Type { get; set; }
        public int SysType { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// Date and UpdatedAt are separate DateTime members and both default to DateTime.MinValue when
    /// unset.
    /// </summary>
    public class MnrCurHistory
    {
        public Guid ID { get; set; }
        public Guid CurrencyID { get; set; }
        public double CurrencyVal { get; set; }
        public DateTime Date { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// A generic row of six strings (StrValue1 to StrValue6), three Guids (G1 to G3) and three ints
    /// (iValue1 to iValue3). Unset members are null, Guid.Empty and 0.
    /// </summary>
    public class MnrFileOption
    {
        public Guid ID { get; set; }
        public int Number { get; set; }
        public int Value { get; set; }
        public string StrValue1 { get; set; }
        public string StrValue2 { get; set; }
        public string StrValue3 { get; set; }
        public string StrValue4 { get; set; }
        public string StrValue5 { get; set; }
        public string StrValue6 { get; set; }
        public Guid G1 { get; set; }
        public Guid G2 { get; set; }
        public Guid G3 { get; set; }
        public Guid UserID { get; set; }
        public int iValue1 { get; set; }
        public int iValue2 { get; set; }
        public int iValue3 { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// The permission members from Open to bCheck are int, not bool, so they can hold any integer
    /// rather than only two states.
    /// </summary>
    public class MnrUserObject
    {
        public Guid ID { get; set; }
        public int Number { get; set; }
        public Guid UserID { get; set; }
        public int Object { get; set; }
        public Guid TypeID { get; set; }
        public int Open { get; set; }
        public int Add { get; set; }
        public int Edit { get; set; }
        public int Delete { get; set; }
        public int Browse { get; set; }
        public int PrINT { get; set; }
        public int Type { get; set; }
        public int BrowsPost { get; set; }
        public int AddPost { get; set; }
        public int EditPost { get; set; }
        public int DeletePost { get; set; }
        public int PrINTPost { get; set; }
        public int Post { get; set; }
        public int GenEntry { get; set; }
        public int PostEntry { get; set; }
        public int ReadPrice { get; set; }
        public int ChangePrice { get; set; }
        public int Sms { get; set; }
        /// <summary>
        /// bCheck is int here, while bDisable and bAudit in MnrUsers are bool, so it cannot be
        /// assigned between them without conversion.
        /// </summary>
        public int bCheck { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// MinPrice is int while MaxDisc is double, the same pairing MnrUserDiscSec uses. An int
    /// MinPrice cannot hold a fractional amount such as 9.5.
    /// </summary>
    public class MnrUsers
    {
        public Guid ID { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        public string LName { get; set; }
        public string Password { get; set; }
        public string UID { get; set; }
        public bool Security { get; set; }
        public string Department { get; set; }
        public string DepartmentManager { get; set; }
        public string Address { get; set; }
        public string EMail { get; set; }
        public double MaxDisc { get; set; }
        public int MinPrice { get; set; }
        public bool bDisable { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Website { get; set; }
        public string Organization { get; set; }
        public string Responsibility { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string Mobile { get; set; }
        public Guid SalesmanID { get; set; }
        public bool bAudit { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    public class MnrUserDiscSec
    {
        public Guid ID { get; set; }
        public Guid UserID { get; set; }
        public Guid TypeID { get; set; }
        public int MinPrice { get; set; }
        public double MaxDisc { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// CreateDate and UpdatedAt are separate DateTime members, and both are DateTime.MinValue when
    /// never set.
    /// </summary>
    public class MnrImage
    {
        public Guid ID { get; set; }
        public Guid ObjID { get; set; }
        public int ObjType { get; set; }
        public int Number { get; set; }
        public string Notes { get; set; }
        public int ImageType { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    public class MnrDistSMS
    {
        public Guid ID { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Msg { get; set; }
        public string Sender { get; set; }
        public string To { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// ParentID is the only nullable member in this file (Guid?), so code reading it must handle
    /// both null and Guid.Empty.
    /// </summary>
    public class MnrGrp
    {
        public Guid ID { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        public string LatinName { get; set; }
        public string Code { get; set; }
        public string Notes { get; set; }
        public Guid? ParentID { get; set; }
        public int Type { get; set; }
        /// <summary>
        /// Typed double here, unlike the long ExSMask1 and ExSMask2 of MnrAcc.
        /// </summary>
        public double ExSMask1 { get; set; }
        public double ExSMask2 { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// Number is double here, as in MnrAccItem, rather than int.
    /// </summary>
    public class MnrGrpItem
    {
        public Guid ID { get; set; }
        public double Number { get; set; }
        public Guid ParentID { get; set; }
        public Guid GrpID { get; set; }
    }

    /// <summary>
    /// Date and ToDate are both non-nullable DateTime, so an unset ToDate reads as
    /// DateTime.MinValue.
    /// </summary>
    public class MnrCheckAcc
    {
        public Guid ID { get; set; }
        public Guid AccID { get; set; }
        public Guid UserID { get; set; }
        public double DeBIT { get; set; }
        public double Credit { get; set; }
        public Guid CurrencyID { get; set; }
        public double CurrencyVal { get; set; }
        public DateTime ToDate { get; set; }
        public DateTime Date { get; set; }
        public string Notes { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// The three coordinates are doubles that default to 0, so an unset location cannot be told
    /// apart from a real point at latitude 0, longitude 0. No range is enforced.
    /// </summary>
    public class MnrDistUnitLocation
    {
        public Guid ID { get; set; }
        public Guid ObjID { get; set; }
        public int ObjType { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public double Altitude { get; set; }
        public Guid UserID { get; set; }
        public DateTime Date { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    public class MnrStore
    {
        public Guid ID { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        public string LatinName { get; set; }
        public string Code { get; set; }
        public string Notes { get; set; }
        public Guid ParentID { get; set; }
        public double Length { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Weight { get; set; }
        public Guid CostJobID { get; set; }
        public Guid AccID { get; set; }
        public double ExSMask1 { get; set; }
        public double ExSMask2 { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// UDate is a string rather than a DateTime, so it needs parsing before use as a date. The
    /// class declares no UpdatedAt.
    /// </summary>
    public class MnrMdsversion
    {
        public Guid ID { get; set; }
        public int Version { get; set; }
        public string UDate { get; set; }
        public string Msg { get; set; }
    }

    /// <summary>
    /// bHoliday and IsActive are int rather than bool, and Number is double.
    /// </summary>
    public class MnrDISTPaths
    {
        public Guid ID { get; set; }
        public double Number { get; set; }
        public string Name { get; set; }
        public string LatinName { get; set; }
        public int bHoliday { get; set; }
        public double ExSMask1 { get; set; }
        public double ExSMask2 { get; set; }
        public int IsActive { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// The parent reference is named mnrEntryID, with the lowercase prefix that the bill classes
    /// also use for mnrBillID.
    /// </summary>
    public class MnrEntryItem
    {
        public Guid ID { get; set; }
        public Guid mnrEntryID { get; set; }
        public int Number { get; set; }
        public Guid AccID { get; set; }
        public double DeBIT { get; set; }
        public double Credit { get; set; }
        public Guid CurrencyID { get; set; }
        public double CurrencyVal { get; set; }
        public string Notes { get; set; }
        public Guid SalesmanID { get; set; }
        public Guid CostJobID { get; set; }
        public Guid ContraAccID { get; set; }
        public DateTime Date { get; set; }
        public string Class { get; set; }
        public string Vendor { get; set; }
        public double CurrencyVal2 { get; set; }
        /// <summary>
        /// ItemType and TaxType are ints and Tax is a double; nothing here ties Tax to TaxType.
        /// </summary>
        public int ItemType { get; set; }
        public int TaxType { get; set; }
        public double Tax { get; set; }
        public string EntityName { get; set; }
        public string TaxNum { get; set; }
        public string InvoiceNum { get; set; }
        public Guid TaxAccID { get; set; }
    }

    /// <summary>
    /// The header carries its own CurrencyID and CurrencyVal, separate from the per-term values in
    /// MnrPayTerm.
    /// </summary>
    public class MnrPay
    {
        public Guid ID { get; set; }
        public int Number { get; set; }
        public DateTime Date { get; set; }
        public string Notes { get; set; }
        public Guid CurrencyID { get; set; }
        public double CurrencyVal { get; set; }
        public Guid PayTypeID { get; set; }
        public Guid AccID { get; set; }
        public Guid BranchID { get; set; }
        public Guid CostJobID { get; set; }
        public Guid SalesmanID { get; set; }
        public Guid UserID { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// Val is double and Cnt is int; the class does no validation on either.
    /// </summary>
    public class MnrPayTerm
    {
        public Guid ID { get; set; }
        public Guid ParentID { get; set; }
        public int Number { get; set; }
        public double Val { get; set; }
        public int Type { get; set; }
        public int Cnt { get; set; }
        public string Notes { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// Guid1 to Guid4 are strings, not Guid, so their content is not checked as a Guid. An unset
    /// one is null.
    /// </summary>
    public class MnrLogFile
    {
        public Guid ID { get; set; }
        public Guid UserID { get; set; }
        public int DID { get; set; }
        public DateTime LogTime { get; set; }
        public string Computer { get; set; }
        public string SysUser { get; set; }
        public int Type { get; set; }
        public int SubType { get; set; }
        public Guid RecID { get; set; }
        public string RecNum { get; set; }
        public Guid RecTypeID { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public Guid CustID { get; set; }
        public Guid AccID { get; set; }
        public Guid GrpID { get; set; }
        public Guid MatID { get; set; }
        public Guid CostID { get; set; }
        public Guid SellManID { get; set; }
        public Guid StoreID { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Comparing one of these strings with a Guid member needs Guid.Parse or ToString, and the
        /// text case has to match for string equality.
        /// </summary>
        public string Guid1 { get; set; }
        public string Guid2 { get; set; }
        public string Guid3 { get; set; }
        public string Guid4 { get; set; }
        public string Str1 { get; set; }
        public string Str2 { get; set; }
        public string Str3 { get; set; }
        public string Str4 { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// None of the bill classes from here to the end of the file declare UpdatedAt.
    /// </summary>
    public class MnrBill
    {
        public Guid ID { get; set; }
        public int Number { get; set; }
        public DateTime Date { get; set; }
        public Guid BillTypeID { get; set; }
        public Guid CustID { get; set; }
        public Guid AccCustID { get; set; }
        public Guid StoreID { get; set; }
        public Guid CurrencyID { get; set; }
        public double CurrencyVal { get; set; }
        /// <summary>
        /// Total is a double, so it carries the same rounding as the other amounts and is not
        /// recomputed from items here.
        /// </summary>
        public double Total { get; set; }
        public string Notes { get; set; }
        public Guid UserID { get; set; }
    }

    /// <summary>
    /// Qty1 is double and Unit is int; the parent reference is mnrBillID.
    /// </summary>
    public class MnrBillItem
    {
        public Guid ID { get; set; }
        public Guid mnrBillID { get; set; }
        public int Number { get; set; }
        public Guid MatID { get; set; }
        public Guid StoreID { get; set; }
        public double Qty1 { get; set; }
        public int Unit { get; set; }
        public double Price { get; set; }
        public double Disc { get; set; }
        public string Notes { get; set; }
    }

    /// <summary>
    /// Disc and Extra are separate doubles, each with its own CurrencyID and CurrencyVal.
    /// </summary>
    public class MnrBillDisc
    {
        public Guid ID { get; set; }
        public Guid mnrBillID { get; set; }
        public int Number { get; set; }
        public Guid AccID { get; set; }
        public double Disc { get; set; }
        public double Extra { get; set; }
        public Guid CurrencyID { get; set; }
        public double CurrencyVal { get; set; }
        public string Notes { get; set; }
    }

    public class MnrAndBill
    {
        public Guid ID { get; set; }
        public int Number { get; set; }
        public DateTime Date { get; set; }
        public Guid BillTypeID { get; set; }
        public Guid CustID { get; set; }
        public Guid StoreID { get; set; }
        public Guid UserID { get; set; }
        public double Total { get; set; }
        public string Notes { get; set; }
    }

    /// <summary>
    /// Refers to its header through ParentID, while MnrBillItem uses mnrBillID for the same kind of
    /// link.
    /// </summary>
    public class MnrAndBillItem
    {
        public Guid ID { get; set; }
        public Guid ParentID { get; set; }
        public int Number { get; set; }
        public Guid MatID { get; set; }
        public double Qty { get; set; }
        public double Price { get; set; }
        public string Notes { get; set; }
    }

    /// <summary>
    /// Value is double; several rows may share one mnrBillID, since nothing here makes it unique.
    /// </summary>
    public class MnrBillPay
    {
        public Guid ID { get; set; }
        public Guid mnrBillID { get; set; }
        public Guid PayTypeID { get; set; }
        public double Value { get; set; }
        public Guid CurrencyID { get; set; }
        public double CurrencyVal { get; set; }
    }

    /// <summary>
    /// SN is a string tied to both an item (mnrBillItemID) and a MatID.
    /// </summary>
    public class MnrBillSN
    {
        public Guid ID { get; set; }
        public Guid mnrBillItemID { get; set; }
        public Guid MatID { get; set; }
        public string SN { get; set; }
    }

    /// <summary>
    /// Qty is double, so a quantity held per SN and store may be fractional.
    /// </summary>
    public class MnrSNStore
    {
        public Guid ID { get; set; }
        public Guid MatID { get; set; }
        public Guid StoreID { get; set; }
        public string SN { get; set; }
        public double Qty { get; set; }
    }
}
