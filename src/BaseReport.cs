/*
 * Holds the DataSet a report is written from and the ExcelAgent that writes it. A subclass fills
 * exAgent's sheet, and then WriteExcelReport saves the workbook to the file name that
 * CreateNewSheet must have set first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace WPFExcelReport
{
    public class BaseReport
    {
        public ArrayList columns = new ArrayList();
        public DataSet dsSource;
        public ExcelAgent exAgent = new ExcelAgent();

        public BaseReport()
        {
        }

        public BaseReport(Dictionary<string, object> dicParameter)
        {
            dsSource = (DataSet)dicParameter["dsSource"];
        }

        /// <summary>
        /// Saves the workbook that exAgent filled and closes it.
        /// </summary>
        public virtual void WriteExcelReport(string fileType)
        {
            exAgent.Save();
        }
    }
}
