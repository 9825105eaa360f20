// What MDS and this service send each other: the export body (MnrToMds), the bills MDS hands over
// for import (MdsToMnr), the MDS login and the reply to a request.
using MDSIntegration.Models;
using System.Collections.Generic;

namespace MDSIntegration.ViewModels
{
    /// <summary>
    /// The rows of every exported table changed since the last export, one list per Get* reader.
    /// </summary>
    public class MnrToMdsViewModel
    {
        public List<MnrDistQuiz> DistQuizList { get; set; }
        public List<MnrDistQuizItem> DistQuizItemList { get; set; }
        public List<MnrDistMultiAnswer> DistMultiAnswerList { get; set; }
        public List<MnrAcc> AccList { get; set; }
        public List<MnrAccItem> AccItemList { get; set; }
        public List<MnrQuizVisitAnswer> QuizVisitAnswerList { get; set; }
        public List<MnrDistUnitQuiz> DistUnitQuizList { get; set; }
        public List<MnrRackPortion> RackPortionList { get; set; }
        public List<MnrRackPortionItem> RackPortionItemList { get; set; }
        public List<MnrDistContGrp> DistContGrpList { get; set; }
        public List<MnrDistTerms> DistTermsList { get; set; }
        public List<MnrFileInfo> FileInfoList { get; set; }
        public List<MnrCurHistory> CurHistoryList { get; set; }
        public List<MnrFileOption> FileOptionList { get; set; }
        public List<MnrUserObject> UserObjectList { get; set; }
        public List<MnrUsers> UsersList { get; set; }
        public List<MnrUserDiscSec> UserDiscSecList { get; set; }
        public List<MnrImage> ImageList { get; set; }
        public List<MnrDistSMS> DistSMSList { get; set; }
        public List<MnrGrp> GrpList { get; set; }
        public List<MnrGrpItem> GrpItemList { get; set; }
        public List<MnrCheckAcc> CheckAccList { get; set; }
        public List<MnrDistUnitLocation> DistUnitLocationList { get; set; }
        public List<MnrStore> StoreList { get; set; }
        public List<MnrMdsversion> MdsversionList { get; set; }
        public List<MnrDISTPaths> DistPathsList { get; set; }
    }

    /// <summary>
    /// One batch of bills from MDS with their items, discounts, payments and serial numbers, and
    /// the log rows that go with them.
    /// </summary>
    public class MdsToMnrViewModel
    {
        public List<MnrBill> BillList { get; set; }
        public List<MnrBillItem> BillItemList { get; set; }
        public List<MnrBillDisc> BillDiscList { get; set; }
        public List<MnrAndBill> AndBillList { get; set; }
        public List<MnrAndBillItem> AndBillItemList { get; set; }
        public List<MnrBillPay> BillPayList { get; set; }
        public List<MnrBillSN> BillSNList { get; set; }
        public List<MnrSNStore> SNStoreList { get; set; }
        public List<MnrLogFile> LogFileList { get; set; }
    }

    public class UserAuthenticate
    {
        public string company { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class UserAuthenticationResponse
    {
        public string Token { get; set; }
    }

    public class RequestResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
