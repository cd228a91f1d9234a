/*
 * Builds a dyed-yarn order progress report. YAB50AV95Data reads ABPOS order positions that match a
 * date range and text filters into a table named YABPOS. For each row it runs five more lookups,
 * and each lookup writes its own placeholder columns of that row in place. YAB50AV95Report then
 * opens a sheet and copies a fixed list of those columns, row by row, from the YABPOS table in the
 * inherited dsSource. GetYARNUSAGE keeps its query and result in inherited instance fields
 * (orlReadCommand, dsResult), so overlapping calls on one instance would overwrite each other's
 * state; the other lookups use only locals.
 */
#region Reflection Studio Assembly Import
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using System.Data.OracleClient;
using System.Diagnostics;
using ReflectionStudio.Core.Events;
#endregion

namespace WPFExcelReport
{
    /// <summary>
    /// Query side of the report: GetABPOS is the only public entry point, and the private Get*
    /// methods each enrich one row of its result.
    /// </summary>
    public class YAB50AV95Data : BaseFunction
    {
        public int ThreadCount = 0;
        public YAB50AV95Data()
            : base()
        {
        }

        public YAB50AV95Data(Dictionary<string, object> DicGlobalPara)
            : base(DicGlobalPara)
        {
        }

        public YAB50AV95Data(OracleConnection _OracleDB, IntexReptServBLClient _proxy)
            : base(_OracleDB, _proxy)
        {
        }

        /// <summary>
        /// When the object is collected, closes the inherited OracleDB connection if there is one.
        /// </summary>
        ~YAB50AV95Data()
        {
            if (OracleDB != null)
            {
                OracleDB.Close();
            }
        }

        /// <summary>
        /// dwABPOS carries the filter values and must have the columns ABPAUFKRS, ABPAUFLFD,
        /// ABPAUFPOS, ARTICLE, STARTDATE, ENDDATE and ABPERLKZ, or the indexer throws before any
        /// query runs. Returns a new DataSet holding the YABPOS table, or an empty DataSet when the
        /// query gives back no table.
        /// </summary>
        public DataSet GetABPOS(DataRow dwABPOS)
        {

            DataSet dsABPOS = new DataSet();
            DataSet dsTmp = new DataSet();
            DataTable dtYABPOS = null;
            #region Retrieve YABPOS
            try
            {
                OracleCommand orlReadCommand = OracleDB.CreateCommand();
                // These four values go into LIKE '%'||value||'%' patterns, so each is a substring
                // match. In Oracle an empty string is NULL, so an empty filter becomes '%%' and
                // matches every non-null value.
                string abpaufkrs = dwABPOS["ABPAUFKRS"].ToString();
                string abpauflfd = dwABPOS["ABPAUFLFD"].ToString();
                string abpaufpos = dwABPOS["ABPAUFPOS"].ToString();
                string article = dwABPOS["ARTICLE"].ToString();

                // Both dates are bound as text and compared with ABPSTARTDAT inclusively at both
                // ends, so their format has to compare correctly against that column.
                string startdate = dwABPOS["STARTDATE"].ToString();
                string recdate = dwABPOS["ENDDATE"].ToString();

                // The empty literal columns (DFACTORY, USAGE, ARTICLE, LASTDAT, ISSWEI, RECDAT,
                // REMARK) exist only so the per-row lookups below have a column to write into. The
                // (+) joins keep positions with no colour entry, whose COLORDES is then null,
                // while GSDAT and GAAUF (GASA '713', source of WEI) are inner joins and drop
                // positions without a match. DORDERNO strips leading zeros through TO_NUMBER:
                // 'D1', '000123', '005' becomes 'D1-123-5'. Passing 'J' as :ABPERLKZ disables the
                // status filter; any other value keeps only rows whose ABPERLKZ equals it.
                orlReadCommand.CommandText =
                 "SELECT P.ABPSTARTDAT,'' AS DFACTORY,G.GAKG1 AS WEI,   P.ABPAUFKRS,P.ABPAUFLFD,P.ABPAUFPOS,P.ABPERLKZ AS STATUS,   P.ABPAUFKRS||'-'||TO_NUMBER(P.ABPAUFLFD)||'-'||TO_NUMBER(P.ABPAUFPOS) AS DORDERNO,   TRIM(P.ABPART)||'-'||TRIM(P.ABPVAR) AS YARN, TRIM(B.GSHANDLNR) AS YARNDES,   TRIM(P.ABPFARBE) AS COLOR,TRIM(C.GSCBEZ) AS COLORDES,'' AS USAGE,'' AS ARTICLE,   '' AS LASTDAT,'' AS ISSWEI,'' AS RECDAT,P.ABPEAKG AS RECWEI,P.ABPENDDAT AS ENDDAT,'' AS REMARK     FROM ABPOS P,GSDAT B,GSCOLOR C,GAAUF G"
                + "   WHERE P.ABPMANDANT = B.GSMANDANT AND P.ABPART = B.GSART"
                + "   AND P.ABPMANDANT= G.GAMANDANT AND P.ABPAUFKRS = G.GAAUFKRS"
                + "   AND P.ABPAUFLFD = G.GAAUFLFD AND P.ABPAUFPOS = G.GAAUFPOS AND G.GASA = '713'"
                + "   AND P.ABPVAR = B.GSVAR AND P.ABPMANDANT = C.GSCMANDANT(+)"
                + "   AND P.ABPART = C.GSCART(+) AND P.ABPVAR = C.GSCVAR(+)"
                + "   AND P.ABPFARBE = C.GSCFARBE(+) AND P.ABPMANDANT = '00'"
                + "   AND P.ABPAUFART = 'GP' AND P.ABPAUFKRS LIKE 'D%'"
                + "   AND (ABPERLKZ = :ABPERLKZ OR :ABPERLKZ = 'J' )"
                + "   AND P.ABPSTARTDAT >= :STARTDATE"
                + "   AND P.ABPSTARTDAT <= :ENDDATE"
                + "   AND ABPAUFKRS LIKE '%'||:ABPAUFKRS||'%' AND ABPAUFLFD LIKE '%'||:ABPAUFLFD||'%' AND ABPAUFPOS LIKE '%'||:ABPAUFPOS||'%' AND ABPART LIKE '%'||:ARTICLE||'%' ";

                // ABPERLKZ occurs twice in the SQL but is bound once by name, and that one value
                // serves both places.
                orlReadCommand.Parameters.Add("ABPERLKZ", OracleType.NVarChar).Value = dwABPOS["ABPERLKZ"].ToString();
                orlReadCommand.Parameters.Add("STARTDATE", OracleType.NVarChar).Value = startdate;
                orlReadCommand.Parameters.Add("ENDDATE", OracleType.NVarChar).Value = recdate;
                orlReadCommand.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = abpaufkrs;
                orlReadCommand.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = abpauflfd;
                orlReadCommand.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = abpaufpos;
                orlReadCommand.Parameters.Add("ARTICLE", OracleType.NVarChar).Value = article;
                dsTmp = Connect2Proxy(orlReadCommand);

                // Only the first table of the result is used; if there is none, nothing is merged
                // and the returned DataSet stays empty.
                if (dsTmp.Tables.Count > 0)
                {
                    dtYABPOS = dsTmp.Tables[0];
                    // FillInExcelData looks the table up by this exact name, so renaming it here
                    // breaks the sheet output.
                    dtYABPOS.TableName = "YABPOS";


                    Queue queFieldName = new Queue();
                    queFieldName.Enqueue("WEI");
                    // DivideBy100 takes the field names off the queue, so WEI is divided once
                    // here and RECWEI once below.
                    DivideBy100(dtYABPOS, queFieldName);


                    queFieldName.Enqueue("RECWEI");
                    DivideBy100(dtYABPOS, queFieldName);


                    string strFieldName = "";
                    string status = "";
                    byte[] bb;
                    string strA;
                    foreach (DataRow dwTemp in dtYABPOS.Rows)
                    {
                        // Only the code 'J' is replaced by the completed label; any other status
                        // code is shown as stored.
                        status = dwTemp["STATUS"].ToString().Trim();
                        if (status == "J")
                        {
                            dwTemp["STATUS"] = "完成";
                        }
                        strFieldName = "YARNDES";
                        // The description arrives with each stored byte as one ISO-8859-1
                        // character. Turning it back into bytes with ISO-8859-1 and decoding them
                        // as gb2312 restores the Chinese text. Trimming happens before the round
                        // trip, so only single-byte spaces are removed.
                        bb = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(dwTemp[strFieldName].ToString().Trim());
                        strA = System.Text.Encoding.GetEncoding("gb2312").GetString(bb);
                        dwTemp[strFieldName] = strA;

                        strFieldName = "COLORDES";
                        bb = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(dwTemp[strFieldName].ToString().Trim());
                        strA = System.Text.Encoding.GetEncoding("gb2312").GetString(bb);
                        dwTemp[strFieldName] = strA;

                        // Each call writes different columns of dwTemp: DFACTORY; ARTICLE and
                        // USAGE; LASTDAT and ISSWEI; RECDAT; REMARK. Their returned DataSets are
                        // discarded. Every row therefore costs at least five more queries, plus
                        // one per nested sub-order in GetYARNUSAGE, so n rows need 5n or more
                        // round trips.
                        GetABFOLGE(dwTemp);
                        GetYARNUSAGE(dwTemp);
                        GetMATYARNINFO(dwTemp);
                        GetYARNINFO(dwTemp);
                        GetCAINFO(dwTemp);

                    }


                    // Merging copies the YABPOS table, including the values written by the row
                    // lookups, into the set that is returned.
                    dsABPOS.Merge(dsTmp);

                }



                #endregion
            }
            catch (Exception ex)
            {
                // A failure at any point, also in the calls that fill in a row, is logged and
                // raised again, so no report is written from missing or partial data.
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }


            return dsABPOS;
        }
        /// <summary>
        /// 获取坯纱规格用途
        /// </summary>
        /// <returns></returns>
        private DataSet GetYARNUSAGE(DataRow dwABPOS)  //获取坯纱规格用途
        {
            DataSet ds = new DataSet();
            // dsResult and orlReadCommand are inherited instance fields rather than locals, so
            // every call overwrites them.
            this.dsResult = new DataSet();
            String TypeName = "ABAUFM";
            try
            {
                // The nested branches assign new commands to this same field. This is harmless for
                // the outer loop because it iterates rows that were already fetched into dsResult,
                // not the command.
                this.orlReadCommand = OracleDB.CreateCommand();
                orlReadCommand.CommandText =
                 "select b.abpaufkrs,b.abpauflfd,b.abpaufpos,  b.abpwakz,b.ABPART,b.ABPVAR,b.ABPFARBE   from abaufm a,abpos b  where a.abamandant = b.abpmandant  AND ABAVKAUFKRS=ABPAUFKRS AND ABAVKAUFLFD=ABPAUFLFD AND ABAVKAUFPOS=ABPAUFPOS  and ABAAPOS>'0001'  AND ABAAUFKRS = :ABAAUFKRS AND ABAAUFLFD=:ABAAUFLFD AND ABAAUFPOS=:ABAAUFPOS";

                orlReadCommand.Parameters.Add("ABAAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                orlReadCommand.Parameters.Add("ABAAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                orlReadCommand.Parameters.Add("ABAAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();
                // Bound with the parent row's own order key, so this query lists the parent's
                // direct sub-orders.
                dsResult = Connect2Proxy(orlReadCommand);


                if (dsResult.Tables.Count > 0)
                {
                    // The loop below reads the table by this name, so the rename must come first.
                    dsResult.Tables[0].TableName = TypeName;


                    String Yarndes = "";
                    String YarndesTMP = "";
                    String YarndesName = "";
                    String YarndesNameTMP = "";

                    foreach (DataRow dr in dsResult.Tables[TypeName].Rows)
                    {

                        if (dr["ABPWAKZ"].ToString() == "R")
                        {
                            // Each entry has the form article-colour-variant;. The check looks for
                            // the entry after a ';', so only a whole repeated entry is skipped.
                            YarndesTMP = dr["ABPART"].ToString().Trim() + "-" + dr["ABPFARBE"].ToString().Trim() + "-" + dr["ABPVAR"].ToString().Trim() + ";";
                            if (!(";" + Yarndes).Contains(";" + YarndesTMP))
                            {
                                Yarndes = Yarndes + YarndesTMP;
                            }
                            YarndesNameTMP = "纬纱;";
                            // The labels are fixed strings, so a plain Contains check is enough to
                            // add each label at most once, with no ';' prefix needed.
                            if (!YarndesName.Contains(YarndesNameTMP))
                            {
                                YarndesName = YarndesName + YarndesNameTMP;
                            }
                        }
                        else if (dr["ABPWAKZ"].ToString() == "K")
                        {

                            //单倍股线
                            DataSet ds1 = new DataSet();
                            // Uses the child's key (dr), not the parent's, so this query lists
                            // grandchildren. Each grandchild is recorded as warp, with no further
                            // descent.
                            orlReadCommand = OracleDB.CreateCommand();
                            orlReadCommand.CommandText =

                                          "select b.abpaufkrs,b.abpauflfd,b.abpaufpos,  b.abpwakz,b.ABPART,b.ABPVAR,b.ABPFARBE  from abaufm a,abpos b where a.abamandant = b.abpmandant  AND ABAVKAUFKRS=ABPAUFKRS AND ABAVKAUFLFD=ABPAUFLFD AND ABAVKAUFPOS=ABPAUFPOS  and ABAAPOS>'0001' AND  ABAAUFKRS = :ABAAUFKRS AND ABAAUFLFD=:ABAAUFLFD AND ABAAUFPOS=:ABAAUFPOS";
                            orlReadCommand.Parameters.Add("ABAAUFKRS", OracleType.NVarChar).Value = dr["ABPAUFKRS"].ToString();
                            orlReadCommand.Parameters.Add("ABAAUFLFD", OracleType.NVarChar).Value = dr["ABPAUFLFD"].ToString();
                            orlReadCommand.Parameters.Add("ABAAUFPOS", OracleType.NVarChar).Value = dr["ABPAUFPOS"].ToString();
                            ds1 = Connect2Proxy(orlReadCommand);
                            if (ds1.Tables.Count > 0)
                            {
                                foreach (DataRow dr1 in ds1.Tables[0].Rows)
                                {

                                    YarndesTMP = dr1["ABPART"].ToString().Trim() + "-" + dr1["ABPFARBE"].ToString().Trim() + "-" + dr1["ABPVAR"].ToString().Trim() + ";";
                                    if (!(";" + Yarndes).Contains(";" + YarndesTMP))
                                    {
                                        Yarndes = Yarndes + YarndesTMP;

                                    }
                                    YarndesNameTMP = "经纱;";
                                    if (!YarndesName.Contains(YarndesNameTMP))
                                    {
                                        YarndesName = YarndesName + YarndesNameTMP;

                                    }

                                }



                            }

                        }
                        else if (dr["ABPWAKZ"].ToString() == "G")
                        {
                            //合股
                            DataSet ds1 = new DataSet();

                            // Unlike the K branch, each grandchild here is checked by its own
                            // ABPWAKZ before anything is recorded.
                            orlReadCommand = OracleDB.CreateCommand();
                            orlReadCommand.CommandText =

                                          "select b.abpaufkrs,b.abpauflfd,b.abpaufpos, b.abpwakz,b.ABPART,b.ABPVAR,b.ABPFARBE  from abaufm a,abpos b where a.abamandant = b.abpmandant  AND ABAVKAUFKRS=ABPAUFKRS AND ABAVKAUFLFD=ABPAUFLFD AND ABAVKAUFPOS=ABPAUFPOS  and ABAAPOS>'0001' AND  ABAAUFKRS = :ABAAUFKRS AND ABAAUFLFD=:ABAAUFLFD AND ABAAUFPOS=:ABAAUFPOS";
                            orlReadCommand.Parameters.Add("ABAAUFKRS", OracleType.NVarChar).Value = dr["ABPAUFKRS"].ToString();
                            orlReadCommand.Parameters.Add("ABAAUFLFD", OracleType.NVarChar).Value = dr["ABPAUFLFD"].ToString();
                            orlReadCommand.Parameters.Add("ABAAUFPOS", OracleType.NVarChar).Value = dr["ABPAUFPOS"].ToString();
                            ds1 = Connect2Proxy(orlReadCommand);
                            if (ds1.Tables.Count > 0)
                            {
                                foreach (DataRow dr2 in ds1.Tables[0].Rows)
                                {
                                    if (dr2["ABPWAKZ"].ToString() == "R")
                                    {
                                        YarndesTMP = dr2["ABPART"].ToString().Trim() + "-" + dr2["ABPFARBE"].ToString().Trim() + "-" + dr2["ABPVAR"].ToString().Trim() + ";";
                                        if (!(";" + Yarndes).Contains(";" + YarndesTMP))
                                        {
                                            Yarndes = Yarndes + YarndesTMP;
                                        }
                                        YarndesNameTMP = "纬纱;";
                                        if (!YarndesName.Contains(YarndesNameTMP))
                                        {
                                            YarndesName = YarndesName + YarndesNameTMP;
                                        }
                                    }
                                    else if (dr2["ABPWAKZ"].ToString() == "K")
                                    {
                                        // A K grandchild under G is expanded one more level, and
                                        // all of those rows are recorded as warp.
                                        DataSet ds2 = new DataSet();
                                        orlReadCommand = OracleDB.CreateCommand();
                                        orlReadCommand.CommandText =
                                           " select b.abpaufkrs,b.abpauflfd,b.abpaufpos,  b.abpwakz,b.ABPART,b.ABPVAR,b.ABPFARBE  from abaufm a,abpos b where a.abamandant = b.abpmandant  AND ABAVKAUFKRS=ABPAUFKRS AND ABAVKAUFLFD=ABPAUFLFD AND ABAVKAUFPOS=ABPAUFPOS  and ABAAPOS>'0001'  AND  ABAAUFKRS = :ABAAUFKRS AND ABAAUFLFD=:ABAAUFLFD AND ABAAUFPOS=:ABAAUFPOS";

                                        orlReadCommand.Parameters.Add("ABAAUFKRS", OracleType.NVarChar).Value = dr2["ABPAUFKRS"].ToString();
                                        orlReadCommand.Parameters.Add("ABAAUFLFD", OracleType.NVarChar).Value = dr2["ABPAUFLFD"].ToString();
                                        orlReadCommand.Parameters.Add("ABAAUFPOS", OracleType.NVarChar).Value = dr2["ABPAUFPOS"].ToString();
                                        ds2 = Connect2Proxy(orlReadCommand);
                                        if (ds2.Tables.Count > 0)
                                        {
                                            foreach (DataRow dr3 in ds2.Tables[0].Rows)
                                            {
                                                YarndesTMP = dr3["ABPART"].ToString().Trim() + "-" + dr3["ABPFARBE"].ToString().Trim() + "-" + dr3["ABPVAR"].ToString().Trim() + ";";
                                                if (!(";" + Yarndes).Contains(";" + YarndesTMP))
                                                {
                                                    Yarndes = Yarndes + YarndesTMP;
                                                }
                                                YarndesNameTMP = "经纱;";
                                                if (!YarndesName.Contains(YarndesNameTMP))
                                                {
                                                    YarndesName = YarndesName + YarndesNameTMP;
                                                }
                                            }
                                        }
                                    }
                                    else if (dr2["ABPWAKZ"].ToString() == "G")
                                    {
                                        // A G grandchild under G is expanded once more. At that
                                        // third level R and K are handled, but a further G is not
                                        // descended into.
                                        DataSet ds2 = new DataSet();
                                        orlReadCommand = OracleDB.CreateCommand();
                                        orlReadCommand.CommandText =
                                         " select b.abpaufkrs,b.abpauflfd,b.abpaufpos,  b.abpwakz,b.ABPART,b.ABPVAR,b.ABPFARBE  from abaufm a,abpos b where a.abamandant = b.abpmandant  AND ABAVKAUFKRS=ABPAUFKRS AND ABAVKAUFLFD=ABPAUFLFD AND ABAVKAUFPOS=ABPAUFPOS  and ABAAPOS>'0001'  AND  ABAAUFKRS = :ABAAUFKRS AND ABAAUFLFD=:ABAAUFLFD AND ABAAUFPOS=:ABAAUFPOS";

                                        orlReadCommand.Parameters.Add("ABAAUFKRS", OracleType.NVarChar).Value = dr2["ABPAUFKRS"].ToString();
                                        orlReadCommand.Parameters.Add("ABAAUFLFD", OracleType.NVarChar).Value = dr2["ABPAUFLFD"].ToString();
                                        orlReadCommand.Parameters.Add("ABAAUFPOS", OracleType.NVarChar).Value = dr2["ABPAUFPOS"].ToString();
                                        ds2 = Connect2Proxy(orlReadCommand);
                                        if (ds2.Tables.Count > 0)
                                        {
                                            foreach (DataRow dr3 in ds2.Tables[0].Rows)
                                            {
                                                if (dr3["ABPWAKZ"].ToString() == "R")
                                                {
                                                    YarndesTMP = dr3["ABPART"].ToString().Trim() + "-" + dr3["ABPFARBE"].ToString().Trim() + "-" + dr3["ABPVAR"].ToString().Trim() + ";";
                                                    if (!(";" + Yarndes).Contains(";" + YarndesTMP))
                                                    {
                                                        Yarndes = Yarndes + YarndesTMP;
                                                    }
                                                    YarndesNameTMP = "纬纱;";
                                                    if (!YarndesName.Contains(YarndesNameTMP))
                                                    {
                                                        YarndesName = YarndesName + YarndesNameTMP;
                                                    }
                                                }
                                                else if (dr3["ABPWAKZ"].ToString() == "K")
                                                {
                                                    // Deepest query: children of a K found at the third
                                                    // level, all recorded as warp.
                                                    DataSet ds4 = new DataSet();
                                                    orlReadCommand = OracleDB.CreateCommand();
                                                    orlReadCommand.CommandText =
                                                     " select b.abpaufkrs,b.abpauflfd,b.abpaufpos,  b.abpwakz,b.ABPART,b.ABPVAR,b.ABPFARBE  from abaufm a,abpos b where a.abamandant = b.abpmandant  AND ABAVKAUFKRS=ABPAUFKRS AND ABAVKAUFLFD=ABPAUFLFD AND ABAVKAUFPOS=ABPAUFPOS  and ABAAPOS>'0001'  AND  ABAAUFKRS = :ABAAUFKRS AND ABAAUFLFD=:ABAAUFLFD AND ABAAUFPOS=:ABAAUFPOS";

                                                    orlReadCommand.Parameters.Add("ABAAUFKRS", OracleType.NVarChar).Value = dr3["ABPAUFKRS"].ToString();
                                                    orlReadCommand.Parameters.Add("ABAAUFLFD", OracleType.NVarChar).Value = dr3["ABPAUFLFD"].ToString();
                                                    orlReadCommand.Parameters.Add("ABAAUFPOS", OracleType.NVarChar).Value = dr3["ABPAUFPOS"].ToString();
                                                    ds4 = Connect2Proxy(orlReadCommand);
                                                    if (ds4.Tables.Count > 0)
                                                    {

                                                        foreach (DataRow dra in ds4.Tables[0].Rows)
                                                        {
                                                            YarndesTMP = dra["ABPART"].ToString().Trim() + "-" + dra["ABPFARBE"].ToString().Trim() + "-" + dra["ABPVAR"].ToString().Trim() + ";";
                                                            if (!(";" + Yarndes).Contains(";" + YarndesTMP))
                                                            {
                                                                Yarndes = Yarndes + YarndesTMP;
                                                            }
                                                            YarndesNameTMP = "经纱;";
                                                            if (!YarndesName.Contains(YarndesNameTMP))
                                                            {
                                                                YarndesName = YarndesName + YarndesNameTMP;
                                                            }
                                                        }

                                                    }

                                                }

                                            }
                                        }


                                    }

                                }
                            }
                        }

                    }


                    // These are written only when the first query returned a table. If it returned
                    // no rows, both columns are set to empty strings, replacing the placeholders.
                    dwABPOS["ARTICLE"] = Yarndes;
                    dwABPOS["USAGE"] = YarndesName;

                }





                // The caller ignores this return value; the only effect that matters is the pair
                // of columns written to dwABPOS.
                ds.Merge(dsResult);

            }
            catch (Exception ex)
            {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
                throw;
            }
            return ds;
        }

        /// <summary>
        /// Fills LASTDAT and ISSWEI from GABEW bookings of type '22': the latest booking date and
        /// the sum of GABKG divided by 1000. For example, bookings of 25000 and 15000 give ISSWEI
        /// 40.
        /// </summary>
        private DataSet GetMATYARNINFO(DataRow dwABPOS)
        {
            DataSet ds = new DataSet();
            DataSet dsTmp = new DataSet();
            DataTable dtGABEW = null;
            try
            {
                OracleCommand orlReadCommand = OracleDB.CreateCommand();

                // An aggregate without GROUP BY always returns exactly one row, even when nothing
                // matches. With no bookings both values are null, and ToString turns them into
                // empty strings.
                orlReadCommand.CommandText =
 "SELECT MAX(GABBUCHDAT) AS LASTDAT,SUM(GABKG/1000) AS ISSWEI FROM GABEW "
+ " WHERE GABAUFKRS = :ABPAUFKRS AND GABAUFLFD = :ABPAUFLFD AND GABAUFPOS = :ABPAUFPOS "
+ " AND GABBS = '22' ";

                orlReadCommand.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                orlReadCommand.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                orlReadCommand.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();
                dsTmp = Connect2Proxy(orlReadCommand);

                if (dsTmp.Tables.Count > 0)
                {
                    dtGABEW = dsTmp.Tables[0];
                    dtGABEW.TableName = "GABEW";


                    // The loop runs once for the single aggregate row. If there were several rows,
                    // the last one would win.
                    foreach (DataRow dwTemp in dtGABEW.Rows)
                    {
                        dwABPOS["LASTDAT"] = dwTemp["LASTDAT"].ToString();
                        dwABPOS["ISSWEI"] = dwTemp["ISSWEI"].ToString();

                    }
                    ds.Merge(dsTmp);
                }



            }
            catch (Exception ex)
            {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
                throw;
            }
            return ds;

        }
        /// <summary>
        /// Fills RECDAT with the latest GABEW booking date of type '13' for the row's order key.
        /// With no such booking the aggregate row holds null and RECDAT becomes empty.
        /// </summary>
        private DataSet GetYARNINFO(DataRow dwABPOS)
        {
            DataSet ds = new DataSet();
            DataSet dsTmp = new DataSet();
            DataTable dtGABEW = null;
            try
            {
                OracleCommand orlReadCommand = OracleDB.CreateCommand();

                orlReadCommand.CommandText =
 "SELECT MAX(GABBUCHDAT) AS RECDAT FROM GABEW "
+ " WHERE GABAUFKRS = :ABPAUFKRS AND GABAUFLFD = :ABPAUFLFD AND GABAUFPOS = :ABPAUFPOS "
+ " AND GABBS = '13' ";

                orlReadCommand.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                orlReadCommand.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                orlReadCommand.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();
                dsTmp = Connect2Proxy(orlReadCommand);

                if (dsTmp.Tables.Count > 0)
                {
                    dtGABEW = dsTmp.Tables[0];
                    dtGABEW.TableName = "GABEW";


                    foreach (DataRow dwTemp in dtGABEW.Rows)
                    {
                        dwABPOS["RECDAT"] = dwTemp["RECDAT"].ToString();
                    }
                    ds.Merge(dsTmp);
                }



            }
            catch (Exception ex)
            {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
                throw;
            }
            return ds;

        }

        /// <summary>
        /// Collects the supplier names (LSNAME1) linked to the order through ABFOLGE.ABFLIEFNR and
        /// writes them to DFACTORY as a ';'-terminated list.
        /// </summary>
        private DataSet GetABFOLGE(DataRow dwABPOS)
        {
            DataSet ds = new DataSet();
            DataSet dsTmp = new DataSet();

            DataTable dtABFOLGE = null;
            try
            {
                OracleCommand orlReadCommand = OracleDB.CreateCommand();

                // DISTINCT compares the stored raw names, so two names that differ only in padding
                // both come back; the trimmed check in the loop removes those repeats.
                orlReadCommand.CommandText =
 " SELECT DISTINCT LSNAME1 FROM ABFOLGE F,LIEFDAT L"
+ " WHERE ABFMANDANT='00' "
+ " AND  ABFAUFKRS=:ABFAUFKRS AND ABFAUFLFD=:ABFAUFLFD AND ABFAUFPOS=:ABFAUFPOS "
+ " AND F.ABFLIEFNR=L.LSLIEFNR AND F.ABFMANDANT = L.LSMANDANT ";

                orlReadCommand.Parameters.Add("ABFAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                orlReadCommand.Parameters.Add("ABFAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                orlReadCommand.Parameters.Add("ABFAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();
                dsTmp = Connect2Proxy(orlReadCommand);

                if (dsTmp.Tables.Count > 0)
                {
                    dtABFOLGE = dsTmp.Tables[0];
                    dtABFOLGE.TableName = "ABFOLGE";


                    byte[] bb;
                    string strA;
                    string DFactoryTMP = "";
                    string DFactory = "";

                    foreach (DataRow dwTemp in dtABFOLGE.Rows)
                    {
                        bb = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(dwTemp["LSNAME1"].ToString().Trim());
                        strA = System.Text.Encoding.GetEncoding("gb2312").GetString(bb);
                        dwTemp["LSNAME1"] = strA;
                        DFactoryTMP = strA + ";";//因为染厂名字带有空格导致过滤不到相同名称。
                        // The ';' prefix on both sides limits the match to whole entries. For
                        // example, "X " then "X" gives "X;" once, while "AX" does not block "X". A
                        // name that is empty after trimming turns into ";" and is skipped.
                        if ((";" + DFactory).Contains(";" + DFactoryTMP) || DFactoryTMP == ";")
                        {

                        }
                        else
                        {
                            DFactory += DFactoryTMP;
                        }

                    }
                    // Written only when a table came back; otherwise DFACTORY keeps the empty
                    // placeholder from the main query.
                    dwABPOS["DFACTORY"] = DFactory;
                    // Logs the joined supplier list at verbose level, keyed with the inherited
                    // ABPOS value.
                    Tracer.Verbose(ABPOS + " 染纱厂", DFactory);
                    ds.Merge(dsTmp);
                }



            }
            catch (Exception ex)
            {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
                throw;
            }
            return ds;
        }

        /// <summary>
        /// 工单备注
        /// </summary>
        /// <param name="dwABPOS"></param>
        /// <returns></returns>
        private DataSet GetCAINFO(DataRow dwABPOS)
        {
            DataSet ds = new DataSet();
            DataSet dsTmp = new DataSet();
            DataTable dtABJOUR = null;
            try
            {
                OracleCommand orlReadCommand = OracleDB.CreateCommand();

                orlReadCommand.CommandText =
                " SELECT TRIM(C.TXTKTEXT) AS REMARK"
              + "   FROM ABJOUR A,TXTIND B,TXTKON C"
              + "   WHERE A.ABJMANDANT = B.TXTIMANDANT AND A.ABJKEY = B.TXTISIND"
              + "   AND B.TXTIMANDANT = C.TXTKMANDANT AND B.TXTIPIND = C.TXTKPIND"
              + "   AND B.TXTITXTART = 'ABJ' AND A.ABJAGANG = 'CA'"
              + "   AND A.ABJAUFKRS = :ABPAUFKRS AND A.ABJAUFLFD =:ABPAUFLFD "
              + "   AND A.ABJAUFPOS = :ABPAUFPOS ";

                orlReadCommand.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = dwABPOS["ABPAUFKRS"].ToString();
                orlReadCommand.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = dwABPOS["ABPAUFLFD"].ToString();
                orlReadCommand.Parameters.Add("ABPAUFPOS", OracleType.NVarChar).Value = dwABPOS["ABPAUFPOS"].ToString();
                dsTmp = Connect2Proxy(orlReadCommand);

                if (dsTmp.Tables.Count > 0)
                {
                    dtABJOUR = dsTmp.Tables[0];
                    dtABJOUR.TableName = "ABJOUR";

                    byte[] bb;
                    string strA;
                    string strFieldName = "";
                    string remark = "";

                    foreach (DataRow dwTemp in dtABJOUR.Rows)
                    {
                        strFieldName = "REMARK";
                        bb = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(dwTemp[strFieldName].ToString().Trim());
                        strA = System.Text.Encoding.GetEncoding("gb2312").GetString(bb);
                        dwTemp[strFieldName] = strA;
                        // Texts are joined with no separator, in whatever order the database
                        // returns them, because the query has no ORDER BY.
                        remark = remark + strA;
                    }
                    // Set only when a table came back; with no matching text it ends up empty.
                    dwABPOS["REMARK"] = remark;
                    ds.Merge(dsTmp);
                }



            }
            catch (Exception ex)
            {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
                throw;
            }
            return ds;

        }

    }


}

namespace WPFExcelReport
{
    /// <summary>
    /// Excel side of the report: writes the YABPOS rows into a new sheet of a workbook template.
    /// </summary>
    public class YAB50AV95Report : BaseReport
    {

        /// <summary>
        /// Default only; the constructor that takes parameters replaces it with the Company value.
        /// </summary>
        string strCompany = "ZENVAREL";
        string strExcelFile = "";
        public string StandardType = "";

        public YAB50AV95Report()
            : base()
        {


        }

        /// <summary>
        /// The dictionary must hold "Company" and "ExcelFile", or the indexer throws a
        /// KeyNotFoundException. The order of the 17 names added to the inherited columns list is
        /// the column order on the sheet, and every name must exist in the YABPOS table.
        /// </summary>
        public YAB50AV95Report(Dictionary<string, object> dicParameter)
            : base(dicParameter)
        {
            columns.Add("STATUS");
            columns.Add("ABPSTARTDAT");
            columns.Add("DFACTORY");
            columns.Add("WEI");
            columns.Add("DORDERNO");
            columns.Add("YARN");
            columns.Add("YARNDES");
            columns.Add("COLOR");
            columns.Add("COLORDES");
            columns.Add("USAGE");
            columns.Add("ARTICLE");
            columns.Add("LASTDAT");
            columns.Add("ISSWEI");
            columns.Add("RECDAT");
            columns.Add("RECWEI");
            columns.Add("ENDDAT");
            columns.Add("REMARK");

            this.strCompany = dicParameter["Company"].ToString().Trim();
            this.strExcelFile = dicParameter["ExcelFile"].ToString().Trim();
        }

        /// <summary>
        /// x advances once per data row and y once per listed column, both starting at their given
        /// values. Any error, for example a missing YABPOS table or a column name not in the table,
        /// is logged and not raised again. Filling then stops where it failed, and the caller
        /// carries on with a partly filled sheet.
        /// </summary>
        public void FillInExcelData(ArrayList columns, DataSet setSource, int xStart = 2, int yStart = 1)
        {
            try
            {
                int x = xStart, y = yStart;

                foreach (DataRow dw in setSource.Tables["YABPOS"].Rows)
                {
                    y = yStart;
                    foreach (string col in columns)
                    {
                        // Every value is written as text through ToString, so nulls become empty
                        // cells and numbers and dates keep their string form.
                        exAgent.SetCellValue(x, y, dw[col].ToString());
                        y++;
                    }
                    x++;
                }
            }
            catch (Exception ex)
            {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Opens the template, creates a new sheet, fills it from the inherited dsSource and then
        /// hands over to the base class with fileType. dsSource must already hold a YABPOS table.
        /// </summary>
        public void WriteExcelReport(string fileType)
        {
            string newFileName;
            string newSheetName = "";

            string sheetName = "YAB50AV95";
            // The template path is fixed here and replaces the value the constructor read from
            // ExcelFile.
            strExcelFile = "ZENVAREL\\ZENVARELPlanningReport.xls";

            string strFile = @"C:\intex.w\Report\" + strExcelFile;
         
            exAgent.Open(strFile);
            exAgent.Company = this.strCompany;
            exAgent.strExcelFile = this.strExcelFile;

            // The output file name ends in an eight-digit year-month-day stamp, so runs on the
            // same day share one file name.
            string day = System.DateTime.Now.ToString("yyyyMMdd");
            
            newFileName = "Planning\\染色\\染色订单进度"+day+".xls";
            // The new sheet is named after the current short time with the colons removed (for
            // example "1435").
            newSheetName = System.DateTime.Now.ToShortTimeString().Replace(":", "");

            // Runs before FillInExcelData so the cells are written after the new sheet has been
            // set up.
            exAgent.CreateNewSheet(newFileName, sheetName, newSheetName, "", "");


            // xStart 3 puts the first data row at x = 3, with the columns starting at the default
            // y = 1.
            FillInExcelData(columns, dsSource, 3);

            // Called only after filling, so the base class gets the finished sheet.
            base.WriteExcelReport(fileType);
        }

    }
}
