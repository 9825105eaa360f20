/*
 * Reads rows changed since the last successful export from a set of mnr tables and maps each row
 * into a model object, with one public method per table. Each method builds a SELECT that compares
 * UpdatedAt with SuccessExportLastRunTime, runs it through an MSQLCommand on the shared
 * connection, and copies named columns from the MSQLRecSet into a new list. The item tables (quiz
 * items, account items, rack portion items) are not filtered on a column of their own; they are
 * joined to their parent table and filtered on the parent's UpdatedAt. Every method returns null
 * when Execute fails or an exception is thrown, an empty list when no row matches, and the filled
 * list otherwise, so a caller can tell a failed read from having nothing new. Every query reads
 * SuccessExportLastRunTime when the method runs, so that value decides the time window.
 */
using CommonDll;
using ClassLibrary;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using MDSIntegration.Models;


namespace MdsIntService
{
    public partial class MdsIntServiceQuery
    {
        /// <summary>
        /// Returns quizzes whose own UpdatedAt is later than SuccessExportLastRunTime, ordered by
        /// Number. A null result means the command failed or threw, and an empty list means no quiz
        /// changed.
        /// </summary>
        public List<MnrDistQuiz> GetDistQuiz()
        {
            // The list is created before the try so that the no-rows path and the normal end both
            // return a list, never null.
            List<MnrDistQuiz> lstdistQuizs = new List<MnrDistQuiz>();
            try
            {
                // The bound is formatted to the minute with no seconds, so a last-run time of
                // 14:05:59 appears in the SQL as 14:05. The comparison is a strict greater-than
                // against that literal.
                string statement =
                    "SELECT * " +
                    "FROM mnrDistQuiz  " +
                    "WHERE UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm")+"'"+
                    "  ORDER BY Number";
                // The command and the reader below sit in using blocks, so every return path,
                // including the early ones, leaves through their disposal.
                using (MSQLCommand command = new MSQLCommand(connection, statement))
                {
                    // A false Execute result ends the call with null before any reader is opened.
                    // The caller gets the same null it would get from an exception.
                    if (!command.Execute())
                        return null;

                    using (MSQLRecSet reader = command.GetResult())
                    {
                        // With no matching rows the still-empty list is returned at once, and the
                        // loop and Close below are skipped.
                        if (!reader.HasRows())
                        {
                            return lstdistQuizs;
                        }
                        // Each Read moves to the next row. Fields are fetched by column name, so
                        // the column order that SELECT * produces does not affect the mapping.
                        while (reader.Read())
                        {
                            MnrDistQuiz distquiz = new MnrDistQuiz();

                            // Of the fields mapped here, ID and ParentID-style links are GUIDs and
                            // Number is an int, as for the other tables in this class that read
                            // those columns.
                            distquiz.ID = reader.FldAsGUID("ID");
                            distquiz.Number = reader.FldAsInt("Number");
                            distquiz.Code = reader.FldAsStr("Code");
                            distquiz.Name = reader.FldAsStr("Name");
                            distquiz.LatinName = reader.FldAsStr("LatinName");
                            distquiz.UpdatedAt = reader.FldAsDate("UpdatedAt");
                            lstdistQuizs.Add(distquiz);
                        }
                        // Close is reached only on the path that read at least one row. Every
                        // other exit depends on the using block.
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // The message names the table so a failure can be matched to its query. Only
                // ex.Message is logged, not the stack trace.
                _logger.LogError("select * from mnrDistQuiz " + ex.Message);
                return null;
            }
            // This point is reached only after a successful Execute and a reader that had rows.
            return lstdistQuizs;
        }

        /// <summary>
        /// Returns quiz items that belong to quizzes changed since the last export, ordered by item
        /// Number. Execute failure or an exception gives null.
        /// </summary>
        public List<MnrDistQuizItem> GetDistQuizItem()
        {
            List<MnrDistQuizItem> lstdistQuizItems = new List<MnrDistQuizItem>();
            try
            {
                // The inner join means an item is returned only when its parent quiz's UpdatedAt
                // passes the filter. For example, if a changed quiz has three items, all three are
                // returned, while an item whose quiz is unchanged is not returned at all. Only
                // qi.* is selected, so ID and Number below are the item's own columns.
                string statement =
                    "SELECT " +
                        " qi.*  " +
                        " FROM " +
                        " mnrDistQuiz  AS q  " +
                        " INNER JOIN " +
                        " mnrDistQuizItem qi ON q.id =qi.ParentID " +
                    " WHERE q.UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm") + "'" +
                    "  ORDER BY qi.Number";
                // Execution, the empty-result check and the mapping follow the same steps as
                // GetDistQuiz.
                using (MSQLCommand command = new MSQLCommand(connection, statement))
                {
                    if (!command.Execute())
                        return null;

                    using (MSQLRecSet reader = command.GetResult())
                    {
                        if (!reader.HasRows())
                            return lstdistQuizItems;

                        // The ORDER BY uses the item Number across the whole result, so items of
                        // different quizzes can interleave instead of being grouped by ParentID.
                        while (reader.Read())
                        {
                            MnrDistQuizItem distQuizItem = new MnrDistQuizItem();
                            // No UpdatedAt is read for items. Their freshness comes only from the
                            // parent filter in the query.
                            distQuizItem.ID = reader.FldAsGUID("ID");
                            distQuizItem.Number = reader.FldAsInt("Number");
                            // ParentID ties each item back to the quiz row from the join, so a
                            // caller can regroup the flat list by quiz.
                            distQuizItem.ParentID = reader.FldAsGUID("ParentID");
                            distQuizItem.Question = reader.FldAsStr("Question");
                            distQuizItem.QuestionType = reader.FldAsInt("QuestionType");
                            lstdistQuizItems.Add(distQuizItem);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("select * from mnrDistQuizItem " + ex.Message);
                return null;
            }
            return lstdistQuizItems;
        }

        /// <summary>
        /// Returns multi-choice answers filtered on their own UpdatedAt, ordered by Number. Unlike
        /// quiz items, they are not joined to a parent, so they are selected whether or not their
        /// quiz changed.
        /// </summary>
        public List<MnrDistMultiAnswer> GetDistMultiAnswer()
        {
            List<MnrDistMultiAnswer> lstDistquizMultiAnswers = new List<MnrDistMultiAnswer>();
            try
            {
                // Only the answer table's own UpdatedAt decides which rows are selected.
                string statement =
                    "SELECT * " +
                    "FROM mnrDistMultiAnswer  " +
                    "WHERE UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm") + "'" +
                    "  ORDER BY Number";
                using (MSQLCommand command = new MSQLCommand(connection, statement))
                {
                    // A false Execute result returns null, as in the other methods.
                    if (!command.Execute())
                        return null;

                    using (MSQLRecSet reader = command.GetResult())
                    {
                        if (!reader.HasRows())
                            return lstDistquizMultiAnswers;

                        while (reader.Read())
                        {
                            MnrDistMultiAnswer distMultiAnswer = new MnrDistMultiAnswer();

                            distMultiAnswer.ID = reader.FldAsGUID("ID");
                            distMultiAnswer.Number = reader.FldAsInt("Number");
                            // Each answer carries two links, ParentID and ParentItemID, both read
                            // as GUIDs. That lets it be placed under a quiz and under a specific
                            // quiz item.
                            distMultiAnswer.ParentID = reader.FldAsGUID("ParentID");
                            distMultiAnswer.ParentItemID = reader.FldAsGUID("ParentItemID");
                            distMultiAnswer.Answer = reader.FldAsStr("Answer");
                            distMultiAnswer.UpdatedAt = reader.FldAsDate("UpdatedAt");
                            lstDistquizMultiAnswers.Add(distMultiAnswer);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception returns null, so a failure mid-read is not taken for a complete
                // list.
                _logger.LogError("select * from mnrDistMultiAnswer " + ex.Message);
                return null;

            }
            return lstDistquizMultiAnswers;
        }

        /// <summary>
        /// Returns accounts changed since the last export, ordered by Number. Execute failure gives
        /// null, and so does an exception.
        /// </summary>
        public List<MnrAcc> GetAcc()
        {
            // The list starts empty, so the no-rows path returns an empty list rather than null.
            List<MnrAcc> lstAccs = new List<MnrAcc>();
            try
            {
                // mnrAcc is filtered on its own UpdatedAt. GetAccItem reuses this same condition
                // through its join, so both methods select the same set of accounts.
                string statement =
                    "SELECT * " +
                    "FROM mnrAcc  " +
                    "WHERE UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm") + "'" +
                    "  ORDER BY Number";
                using (MSQLCommand command = new MSQLCommand(connection, statement))
                {

                    if (!command.Execute())
                        return null;

                    using (MSQLRecSet reader = command.GetResult())
                    {
                        if (!reader.HasRows())
                            return lstAccs;

                        while (reader.Read())
                        {
                            MnrAcc acc = new MnrAcc();
                            // Each column is read with the FldAs method that matches its property
                            // type: GUIDs, ints, strings, doubles, dates, big integers and
                            // booleans.
                            acc.ID = reader.FldAsGUID("ID");
                            acc.Number = reader.FldAsInt("Number");
                            acc.Name = reader.FldAsStr("Name");
                            acc.LatinName = reader.FldAsStr("LatinName");
                            acc.Code = reader.FldAsStr("Code");
                            acc.Notes = reader.FldAsStr("Notes");
                            // ParentID, FinalAccID, CurrencyID, CustID, ActivityID and TaxAccID
                            // are GUID links to other records, copied as stored.
                            acc.ParentID = reader.FldAsGUID("ParentID");
                            acc.FinalAccID = reader.FldAsGUID("FinalAccID");
                            acc.Type = reader.FldAsInt("Type");
                            acc.BudgetType = reader.FldAsInt("BudgetType");
                            acc.Budget = reader.FldAsDouble("Budget");
                            acc.MatchDate = reader.FldAsDate("MatchDate");
                            // The column named Debit is stored in the property DeBIT. The names
                            // differ only in letter case.
                            acc.DeBIT = reader.FldAsDouble("Debit");
                            acc.Credit = reader.FldAsDouble("Credit");
                            acc.CurrencyID = reader.FldAsGUID("CurrencyID");
                            acc.CurrencyVal = reader.FldAsDouble("CurrencyVal");
                            acc.CustID = reader.FldAsGUID("CustID");
                            acc.ActivityID = reader.FldAsGUID("ActivityID");
                            acc.NSons = reader.FldAsInt("NSons");
                            acc.UseFlage = reader.FldAsInt("UseFlage");
                            acc.Balanced = reader.FldAsInt("Balanced");
                            acc.DirType = reader.FldAsInt("DirType");
                            // The two mask columns are read with FldAsBigint, unlike the int flags
                            // around them.
                            acc.ExSMask1 = reader.FldAsBigint("ExSMask1");
                            acc.ExSMask2 = reader.FldAsBigint("ExSMask2");
                            // The three b-prefixed columns are read as booleans.
                            acc.bEnterCostJob = reader.FldAsBool("bEnterCostJob");
                            acc.TaxAccID = reader.FldAsGUID("TaxAccID");
                            acc.bUseTax = reader.FldAsBool("bUseTax");
                            acc.bTaxFixed = reader.FldAsBool("bTaxFixed");
                            acc.TaxValue = reader.FldAsDouble("TaxValue");
                            acc.UpdatedAt = reader.FldAsDate("UpdatedAt");
                            lstAccs.Add(acc);
                        }
                        // Close is reached only when rows were read. Earlier returns rely on the
                        // using disposal.
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception returns null, not the list as built up to it.
                _logger.LogError("select * from mnrAcc " + ex.Message);
                return null;
            }
            return lstAccs;
        }

        /// <summary>
        /// Returns account items whose parent account changed since the last export, ordered by
        /// item Number. Execute failure or an exception gives null.
        /// </summary>
        public List<MnrAccItem> GetAccItem()
        {
            List<MnrAccItem> lstAccitems = new List<MnrAccItem>();
            try
            {
                // The join keeps only items whose ParentID matches an account that passes the
                // UpdatedAt filter. An item edited under an unchanged account is not selected.
                string statement =
                    "SELECT " +
                        " acci.*  " +
                        " FROM " +
                        " mnrAcc  acc  " +
                        " INNER JOIN " +
                        " mnrAccItem acci ON acc.ID =acci.ParentID " +
                    " WHERE acc.UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm") + "'" +
                    "  ORDER BY acci.Number";

                // Execution follows the same null-or-list rules as GetAcc.
                using (MSQLCommand command = new MSQLCommand(connection, statement))
                {

                    if (!command.Execute())
                        return null;

                    using (MSQLRecSet reader = command.GetResult())
                    {
                        if (!reader.HasRows())
                        {
                            return lstAccitems;
                        }

                        while (reader.Read())
                        {
                            MnrAccItem accitem = new MnrAccItem();
                            accitem.ID = reader.FldAsGUID("ID");
                            accitem.ParentID = reader.FldAsGUID("ParentID");
                            accitem.AccID = reader.FldAsGUID("AccID");
                            // Number is read as a double here, while every other method in this
                            // class reads Number as an int.
                            accitem.Number = reader.FldAsDouble("Number");
                            accitem.Value = reader.FldAsDouble("Value");
                            // No UpdatedAt is read for account items. Selection depends only on
                            // the parent account in the join.
                            accitem.Type = reader.FldAsInt("Type");
                            lstAccitems.Add(accitem);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception returns null, not the partial list.
                _logger.LogError("select * from mnrAccItem " + ex.Message);
                return null;
            }
            return lstAccitems;
        }

        /// <summary>
        /// Returns visit answers changed since the last export. The query has no ORDER BY, so the
        /// order of the list is whatever the database returns.
        /// </summary>
        public List<MnrQuizVisitAnswer> GetQuizVisitAnswer()
        {
            List<MnrQuizVisitAnswer> lstmnrQuizVisitAnswer = new List<MnrQuizVisitAnswer>();
            try
            {
                // There is no join here. Each answer row is filtered on its own UpdatedAt.
                string statement =
                    "SELECT * " +
                    "FROM mnrQuizVisitAnswer  " +
                    "WHERE UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm") + "'" ;

                using (MSQLCommand command = new MSQLCommand(connection, statement))
                {

                    // Execute failure returns null, and so does an exception below.
                    if (!command.Execute())
                        return null;

                    using (MSQLRecSet reader = command.GetResult())
                    {
                        if (!reader.HasRows())
                        {
                            return lstmnrQuizVisitAnswer;
                        }

                        while (reader.Read())
                        {
                            MnrQuizVisitAnswer quizVisitAnswer = new MnrQuizVisitAnswer();
                            // Each answer links a visit, a quiz, a question, a chosen answer and a
                            // user through GUIDs. The answer text and QuestionType are copied
                            // alongside them.
                            quizVisitAnswer.ID = reader.FldAsGUID("ID");
                            quizVisitAnswer.VisitID = reader.FldAsGUID("VisitID");
                            quizVisitAnswer.QuizID = reader.FldAsGUID("QuizID");
                            quizVisitAnswer.QuesID = reader.FldAsGUID("QuesID");
                            quizVisitAnswer.QuestionType = reader.FldAsInt("QuestionType");
                            quizVisitAnswer.Answer = reader.FldAsStr("Answer");
                            // AnswerID and the Answer string are both read. Which of the two is
                            // filled for a given question type is not decided in this method.
                            quizVisitAnswer.AnswerID= reader.FldAsGUID("AnswerID");
                            quizVisitAnswer.UserID = reader.FldAsGUID("UserID");
                            quizVisitAnswer.UpdatedAt = reader.FldAsDate("UpdatedAt");
                            lstmnrQuizVisitAnswer.Add(quizVisitAnswer);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception returns null, not the partial list.
                _logger.LogError("select * from mnrQuizVisitAnswer " + ex.Message);
                return null;
            }
            return lstmnrQuizVisitAnswer;
        }

        /// <summary>
        /// Returns the links between distribution units and quizzes changed since the last export,
        /// ordered by Number.
        /// </summary>
        public List<MnrDistUnitQuiz> GetDistUnitQuiz()
        {
            List<MnrDistUnitQuiz> lstMnrDistUnitQuiz = new List<MnrDistUnitQuiz>();
            try
            {
                // Filtered on the link table's own UpdatedAt. A changed quiz does not bring its
                // unit links with it.
                string statement =
                    "SELECT * " +
                    "FROM mnrDistUnitQuiz  " +
                    "WHERE UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm") + "'"+
                    "  ORDER BY Number";

                using (MSQLCommand command = new MSQLCommand(connection, statement))
                {

                    // Execute failure or an exception returns null.
                    if (!command.Execute())
                        return null;

                    using (MSQLRecSet reader = command.GetResult())
                    {
                        if (!reader.HasRows())
                        {
                            return lstMnrDistUnitQuiz;
                        }

                        while (reader.Read())
                        {
                            MnrDistUnitQuiz mnrdistUnitQuiz = new MnrDistUnitQuiz();

                            mnrdistUnitQuiz.ID = reader.FldAsGUID("ID");
                            mnrdistUnitQuiz.Number = reader.FldAsInt("Number");
                            // DistUnitID and QuizID are the two ends of the link, and both are
                            // GUIDs.
                            mnrdistUnitQuiz.DistUnitID = reader.FldAsGUID("DistUnitID");
                            mnrdistUnitQuiz.QuizID = reader.FldAsGUID("QuizID");
                            mnrdistUnitQuiz.UpdatedAt = reader.FldAsDate("UpdatedAt");
                            lstMnrDistUnitQuiz.Add(mnrdistUnitQuiz);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("select * from mnrDistUnitQuiz " + ex.Message);
                return null;
            }
            return lstMnrDistUnitQuiz;
        }

        /// <summary>
        /// Returns rack portions changed since the last export. The query has no ORDER BY.
        /// </summary>
        public List<MnrRackPortion> GetRackPortion()
        {
            List<MnrRackPortion> lstMnrRackPortions = new List<MnrRackPortion>();
            try
            {
                // Filtered on mnrRackPortion's own UpdatedAt. GetRackPortionItem applies the same
                // condition through its join.
                string statement =
                    "SELECT * " +
                    "FROM mnrRackPortion  " +
                    "WHERE UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm")+"'";

                using (MSQLCommand command = new MSQLCommand(connection, statement))
                {

                    // Execute failure or an exception returns null.
                    if (!command.Execute())
                        return null;

                    using (MSQLRecSet reader = command.GetResult())
                    {
                        if (!reader.HasRows())
                        {
                            return lstMnrRackPortions;
                        }

                        while (reader.Read())
                        {
                            MnrRackPortion rackPortion = new MnrRackPortion();
                            // A rack portion row holds only links (account, user, visit) and
                            // UpdatedAt. Its percentages are held in the item rows.
                            rackPortion.ID = reader.FldAsGUID("ID");
                            rackPortion.AccID = reader.FldAsGUID("AccID");
                            rackPortion.UserID = reader.FldAsGUID("UserID");
                            rackPortion.VisitID = reader.FldAsGUID("VisitID");
                            rackPortion.UpdatedAt = reader.FldAsDate("UpdatedAt");
                            lstMnrRackPortions.Add(rackPortion);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("select * from mnrRackPortion " + ex.Message);
                return null;
            }
            return lstMnrRackPortions;
        }

        /// <summary>
        /// Returns rack portion items whose parent rack portion changed since the last export. The
        /// query has no ORDER BY.
        /// </summary>
        public List<MnrRackPortionItem> GetRackPortionItem()
        {
            List<MnrRackPortionItem> lstrackPortionItems = new List<MnrRackPortionItem>();
            try
            {
                // The fragments carry leading spaces so the concatenated SQL keeps its keywords
                // and alias apart. For example, " rp" follows " mnrRackPortion". The join
                // condition rp.ID = rpi.ParentID limits the items to those of changed portions.
                string statement =
                    "SELECT" +
                        " rpi.* " +
                    " FROM" +
                        " mnrRackPortion" +
                    " rp" +
                    " INNER JOIN" +
                    " mnrRackPortionItem rpi ON rp.ID =rpi.ParentID" +
                    " WHERE rp.UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm") + "'";

                using (MSQLCommand command = new MSQLCommand(connection, statement))
                {

                    // Execute failure returns null, and so does an exception below.
                    if (!command.Execute())
                        return null;

                    using (MSQLRecSet reader = command.GetResult())
                    {
                        if (!reader.HasRows())
                        {
                            return lstrackPortionItems;
                        }

                        while (reader.Read())
                        {
                            MnrRackPortionItem rackPortionItem = new MnrRackPortionItem();
                            rackPortionItem.ID = reader.FldAsGUID("ID");
                            rackPortionItem.ParentID = reader.FldAsGUID("ParentID");
                            rackPortionItem.CompanyID = reader.FldAsGUID("CompanyID");
                            rackPortionItem.ContGrpID = reader.FldAsGUID("ContGrpID");
                            // Percent is read as a double. This method does not check that the
                            // percentages of one parent add up to any total.
                            rackPortionItem.Percent = reader.FldAsDouble("Percent");
                            lstrackPortionItems.Add(rackPortionItem);
                        }

                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception returns null.
                _logger.LogError("select * from mnrRackPortionItem " + ex.Message);
                return null;
            }
            return lstrackPortionItems;
        }

        /// <summary>
        /// Returns content groups changed since the last export, ordered by Number. The fields
        /// mapped are the same as for quizzes.
        /// </summary>
        public List<MnrDistContGrp> GetDistContGrp()
        {
            List<MnrDistContGrp> lstDistContGrps = new List<MnrDistContGrp>();
            try
            {
                // The trailing and leading spaces in these fragments keep the table name, WHERE
                // and ORDER BY apart once they are joined.
                string statement =
                    "SELECT * " +
                    "FROM mnrDistContGrp  " +
                   "WHERE UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm") + "'" +
                    " ORDER BY Number";

                using (MSQLCommand command = new MSQLCommand(connection, statement))
                {

                    // Execute failure or an exception returns null.
                    if (!command.Execute())
                        return null;

                    using (MSQLRecSet reader = command.GetResult())
                    {
                        if (!reader.HasRows())
                        {
                            return lstDistContGrps;
                        }

                        while (reader.Read())
                        {
                            MnrDistContGrp distContGrp = new MnrDistContGrp();

                            // ID, Number, Code, Name, LatinName and UpdatedAt are mapped one to
                            // one from columns of the same names.
                            distContGrp.ID = reader.FldAsGUID("ID");
                            distContGrp.Number = reader.FldAsInt("Number");
                            distContGrp.Code = reader.FldAsStr("Code");
                            distContGrp.Name = reader.FldAsStr("Name");
                            distContGrp.LatinName = reader.FldAsStr("LatinName");
                            distContGrp.UpdatedAt = reader.FldAsDate("UpdatedAt");
                            lstDistContGrps.Add(distContGrp);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("select * from mnrDistContGrp " + ex.Message);
                return null;
            }
            return lstDistContGrps;
        }

        /// <summary>
        /// Returns term-renaming rows changed since the last export, ordered by Number. Each row
        /// pairs an OldName with a NewName.
        /// </summary>
        public List<MnrDistTerms> GetDistTerms()
        {
            List<MnrDistTerms> lstDistTerms = new List<MnrDistTerms>();
            try
            {
                // Filtered only on the row's own UpdatedAt.
                string statement =
                    "SELECT * " +
                    "FROM mnrDistTerms  " +
                   "WHERE UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm") + "'" +
                    " ORDER BY Number";

                using (MSQLCommand command = new MSQLCommand(connection, statement))
                {

                    // Execute failure or an exception returns null.
                    if (!command.Execute())
                        return null;

                    using (MSQLRecSet reader = command.GetResult())
                    {
                        if (!reader.HasRows())
                        {
                            return lstDistTerms;
                        }

                        while (reader.Read())
                        {
                            MnrDistTerms distTerms = new MnrDistTerms();

                            distTerms.ID = reader.FldAsGUID("ID");
                            distTerms.Number = reader.FldAsInt("Number");
                            // The names are copied as stored, and no substitution is applied here.
                            distTerms.OldName = reader.FldAsStr("OldName");
                            distTerms.NewName = reader.FldAsStr("NewName");
                            distTerms.UpdatedAt = reader.FldAsDate("UpdatedAt");
                            lstDistTerms.Add(distTerms);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("select * from mnrDistTerms " + ex.Message);
                return null;
            }
            return lstDistTerms;
        }

        /// <summary>
        /// Returns file-info rows changed since the last export. The query has no ORDER BY.
        /// </summary>
        public List<MnrFileInfo> GetFileInfo()
        {
            List<MnrFileInfo> lstfileInfos = new List<MnrFileInfo>();
            try
            {
                string statement =
                    "SELECT * " +
                    "FROM mnrFileInfo  " +
                   "WHERE UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm") + "'";

                using (MSQLCommand command = new MSQLCommand(connection, statement))
                {

                    // Execute failure or an exception returns null.
                    if (!command.Execute())
                        return null;

                    using (MSQLRecSet reader = command.GetResult())
                    {
                        if (!reader.HasRows())
                        {
                            return lstfileInfos;
                        }

                        while (reader.Read())
                        {
                            MnrFileInfo fileInfo = new MnrFileInfo();

                            fileInfo.ID = reader.FldAsGUID("ID");
                            fileInfo.Value = reader.FldAsStr("Value");
                            // Type is read as a string and SysType as an int. The two are separate
                            // columns.
                            fileInfo.Type= reader.FldAsStr("Type");
                            fileInfo.SysType= reader.FldAsInt("SysType");
                            fileInfo.UpdatedAt = reader.FldAsDate("UpdatedAt");
                            lstfileInfos.Add(fileInfo);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("select * from mnrFileInfo " + ex.Message);
                return null;
            }
            return lstfileInfos;
        }

        /// <summary>
        /// Returns currency history rows changed since the last export. The query has no ORDER BY.
        /// </summary>
        public List<MnrCurHistory> GetCurHistory()
        {
            List<MnrCurHistory> lstCurHistories = new List<MnrCurHistory>();
            try
            {
                // The filter uses UpdatedAt, not the rate's own Date column. A rate dated far in
                // the past but edited after the last run is still returned.
                string statement =
                    "SELECT * " +
                    "FROM mnrCurHistory  " +
                    "WHERE UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm") + "'";

                using (MSQLCommand command = new MSQLCommand(connection, statement))
                {

                    // Execute failure or an exception returns null.
                    if (!command.Execute())
                        return null;

                    using (MSQLRecSet reader = command.GetResult())
                    {
                        if (!reader.HasRows())
                        {
                            return lstCurHistories;
                        }

                        while (reader.Read())
                        {
                            MnrCurHistory curHistory = new MnrCurHistory();
                            curHistory.ID= reader.FldAsGUID("ID");
                            curHistory.CurrencyID= reader.FldAsGUID("CurrencyID");
                            // CurrencyVal is a double and is paired with Date. Together they form
                            // one historical rate for CurrencyID.
                            curHistory.CurrencyVal= reader.FldAsDouble("CurrencyVal");
                            curHistory.Date= reader.FldAsDate("Date");
                            curHistory.UpdatedAt = reader.FldAsDate("UpdatedAt");
                            lstCurHistories.Add(curHistory);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("select * from mnrCurHistory " + ex.Message);
                return null;
            }
            return lstCurHistories;
        }

        /// <summary>
        /// Returns file options changed since the last export, ordered by Number.
        /// </summary>
        public List<MnrFileOption> GetFileOption()
        {
            List<MnrFileOption> lstfileOptions = new List<MnrFileOption>();
            try
            {
                // The space after the closing quote keeps "ORDER BY" from being glued to the date
                // literal. The other methods get the same spacing from a leading space on the next
                // fragment.
                string statement =
                    "SELECT * " +
                    "FROM mnrFileOption  " +
                    "WHERE UpdatedAt > '" + SuccessExportLastRunTime.ToString("yyyy-MM-dd HH:mm") + "' " +
                    "ORDER BY Number";

                using (MSQLCommand command = new MSQLCommand(connection, statement))
                {

                    // Execute failure or an exception returns null.
                    if (!command.Execute())
                        return null;

                    using (MSQLRecSet reader = command.GetResult())
                    {
                        if (!reader.HasRows())
                        {
                            return lstfileOptions;
                        }
                        while (reader.Read())
                        {
                            MnrFileOption fileOption = new MnrFileOption();

                            fileOption.ID = reader.FldAsGUID("ID");
                            fileOption.Number= reader.FldAsInt("Number");
                            // Value is read as an int here, while MnrFileInfo reads its Value
                            // column as a string.
                            fileOption.Value= reader.FldAsInt("Value");
                            fileOption.StrValue1= reader.FldAsStr("StrValue1");
                            fileOption.StrValue2= reader.FldAsStr("StrValue2");
                            fileOption.StrValue3 = reader.FldAsStr("StrValue3");
                            // G1 to G3 are GUID slots and StrValue1 to StrValue6 and iValue1 to
                            // iValue3 are string and int slots, all copied by column name.
                            fileOption.G1= reader.FldAsGUID("G1");
                            fileOption.G2 = reader.FldAsGUID("G2");
                            fileOption.G3 = reader.FldAsGUID("G3");
                            fileOption.UserID = reader.FldAsGUID("UserID");
                            fileOption.StrValue4 = reader.FldAsStr("StrValue4");
                            fileOption.StrValue5 = reader.FldAsStr("StrValue5");
                            fileOption.StrValue6 = reader.FldAsStr("StrValue6");
                            fileOption.iValue1 = reader.FldAsInt("iValue1");
                            fileOption.iValue2 = reader.FldAsInt("iValue2");
                            fileOption.iValue3 = reader.FldAsInt("iValue3");
                            fileOption.UpdatedAt = reader.FldAsDate("UpdatedAt");
                            lstfileOptions.Add(fileOption);
                        }
                        // Close is reached only after at least one row was read.
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception returns null, not the rows read before it.
                _logger.LogError("select * from mnrFileOption " + ex.Message);
                return null;
            }
            return lstfileOptions;
        }

    }
}
