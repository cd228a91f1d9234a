using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace WPFExcelReport
{
    /// <summary>
    /// Writes a report into a copy of a sheet of an .xls template.
    /// </summary>
    public class ExcelAgent
    {
        public string Company = "";
        public string strExcelFile = "";
        HSSFWorkbook workbook;
        ISheet sheet;
        string newFileName;

        public void Open(string strFile)
        {
            using (FileStream stream = new FileStream(strFile, FileMode.Open, FileAccess.Read))
            {
                workbook = new HSSFWorkbook(stream);
            }
        }

        /// <summary>
        /// Copies the template's sheet sheetName to a sheet named newSheetName, which the
        /// following cells go to, and keeps newFileName for Save, creating its folders.
        /// </summary>
        public void CreateNewSheet(string newFileName, string sheetName, string newSheetName, string strPara1, string strPara2)
        {
            sheet = workbook.CloneSheet(workbook.GetSheetIndex(sheetName));
            workbook.SetSheetName(workbook.GetSheetIndex(sheet), newSheetName);
            this.newFileName = newFileName;
            new FileInfo(newFileName).Directory.Create();
        }

        /// <summary>
        /// Row and column count from 1.
        /// </summary>
        public void SetCellValue(int row, int column, string text)
        {
            IRow sheetRow = sheet.GetRow(row - 1) ?? sheet.CreateRow(row - 1);
            (sheetRow.GetCell(column - 1) ?? sheetRow.CreateCell(column - 1)).SetCellValue(text);
        }

        public void Save()
        {
            using (FileStream stream = new FileStream(newFileName, FileMode.Create, FileAccess.Write))
            {
                workbook.Write(stream);
            }
            workbook.Close();
        }
    }
}
