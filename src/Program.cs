using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;

namespace WPFExcelReport
{
    public static class Program
    {
        /// <summary>
        /// Arguments: STARTDATE ENDDATE ABPERLKZ, then optionally ABPAUFKRS ABPAUFLFD ABPAUFPOS
        /// ARTICLE; a missing one is empty. Reads the dye orders and writes the Excel report.
        /// </summary>
        public static void Main(string[] args)
        {
            string[] names = { "STARTDATE", "ENDDATE", "ABPERLKZ", "ABPAUFKRS", "ABPAUFLFD", "ABPAUFPOS", "ARTICLE" };
            DataTable dtFilter = new DataTable();
            for (int i = 0; i < names.Length; i++)
            {
                dtFilter.Columns.Add(names[i]).DefaultValue = i < args.Length ? args[i] : "";
            }
            DataRow dwABPOS = dtFilter.NewRow();

            YAB50AV95Data data = new YAB50AV95Data(new OracleConnection(), new IntexReptServBLClient());
            Dictionary<string, object> dicParameter = new Dictionary<string, object>();
            dicParameter["dsSource"] = data.GetABPOS(dwABPOS);
            dicParameter["Company"] = "ZENVAREL";
            dicParameter["ExcelFile"] = "ZENVAREL\\ZENVARELPlanningReport.xls";
            new YAB50AV95Report(dicParameter).WriteExcelReport("xls");
        }
    }
}
