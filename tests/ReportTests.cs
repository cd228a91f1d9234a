/*
 * Builds one SQLite file from schema.sql and the Rows inserts, and points the report client at it
 * through INTEX_REPORT_DB. The tests check what YAB50AV95Data.GetABPOS returns: every column of a
 * finished order, the status, date, key and article filters, usage traced through K and G orders,
 * and an exception when the file is absent. The last test runs Program.Main against a copied
 * template and compares the written sheet row by row. Tests share the file, the variable and the
 * working directory, so each one sets the variable before it builds a client.
 */
using System;
using System.Data;
using System.Data.OracleClient;
using System.IO;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using WPFExcelReport;
using Xunit;

// One class, so that the tests, which set the stand-in's database and the working directory,
// run one after another.
public class ReportTests
{
    // D1-101-1: finished, every column filled, one dye house's name ends another's. D1-102-1:
    // open, no colour row, warp through the K order K1-601-1. D1-103-1: open, ply G1-701-1 with
    // a weft part and a K part. D1-104-1: open, starts before the dates that the tests ask for.
    static readonly string Rows =
        "INSERT INTO ABPOS VALUES ('00','D1','000101','001','GP','J','20261203','20261210','CT40','01','RED01','',120050),"
        + " ('00','D1','000102','001','GP','N','20261207','20261215','TS30','02','WH01','',0),"
        + " ('00','D1','000103','001','GP','N','20261212','20261220','CT40','01','RED01','',0),"
        + " ('00','D1','000104','001','GP','N','20261130','20261205','CT40','01','RED01','',0),"
        + " ('00','W1','000501','001','WP','','20261211','20261230','F2001','01','NAVY','R',0),"
        + " ('00','K1','000601','001','KP','','20261208','20261218','K600','01','WH01','K',0),"
        + " ('00','W1','000502','001','WP','','20261219','20261231','F2002','01','WHITE','R',0),"
        + " ('00','G1','000701','001','GP','','20261214','20261222','G700','01','RED01','G',0),"
        + " ('00','W1','000503','001','WP','','20261223','20261231','F2003','01','RED','R',0),"
        + " ('00','K1','000602','001','KP','','20261223','20261229','K601','01','RED','K',0),"
        + " ('00','W1','000504','001','WP','','20261230','20261231','F2004','02','RED','R',0);"
        + "INSERT INTO GSDAT VALUES ('00','CT40','01','" + Gb("精梳棉纱40支") + "'), ('00','TS30','02','" + Gb("天丝纱30支") + "');"
        + "INSERT INTO GSCOLOR VALUES ('00','CT40','01','RED01','" + Gb("大红") + "');"
        + "INSERT INTO GAAUF VALUES ('00','D1','000101','001','713',125000), ('00','D1','000102','001','713',80000),"
        + " ('00','D1','000103','001','713',45050), ('00','D1','000104','001','713',1000);"
        + "INSERT INTO ABAUFM VALUES ('00','D1','000101','001','0002','W1','000501','001'),"
        + " ('00','D1','000102','001','0002','K1','000601','001'), ('00','K1','000601','001','0002','W1','000502','001'),"
        + " ('00','D1','000103','001','0002','G1','000701','001'), ('00','G1','000701','001','0002','W1','000503','001'),"
        + " ('00','G1','000701','001','0003','K1','000602','001'), ('00','K1','000602','001','0002','W1','000504','001');"
        + "INSERT INTO GABEW VALUES ('D1','000101','001','22','20261204',62500), ('D1','000101','001','22','20261205',63000),"
        + " ('D1','000101','001','13','20261209',120050);"
        + "INSERT INTO ABFOLGE VALUES ('00','D1','000101','001','7001'), ('00','D1','000101','001','7002'), ('00','D1','000101','001','7003');"
        + "INSERT INTO LIEFDAT VALUES ('00','7001','" + Gb("华美染厂") + "'), ('00','7002','" + Gb("美染厂") + "'), ('00','7003','" + Gb("华美染厂") + " ');"
        + "INSERT INTO ABJOUR VALUES ('00','J0001','CA','D1','000101','001');"
        + "INSERT INTO TXTIND VALUES ('00','J0001','P0001','ABJ');"
        + "INSERT INTO TXTKON VALUES ('00','P0001','" + Gb("加急") + "');";

    /// <summary>
    /// A fresh folder for each test run, under the temp path, so a database from an earlier run is
    /// never reused; every test of this run shares it.
    /// </summary>
    static readonly string Folder = Path.Combine(Path.GetTempPath(), "yab50av95-" + Guid.NewGuid().ToString("N"));

    static string Gb(string text)
    {
        // Turns the text into its GB2312 bytes and keeps each byte as one Latin-1 character, so
        // the database holds the encoded bytes; the tests still expect the decoded text back from
        // GetABPOS.
        return Encoding.GetEncoding("ISO-8859-1").GetString(Encoding.GetEncoding("gb2312").GetBytes(text));
    }

    static void UseDatabase(string file)
    {
        // IntexReptServBLClient reads this variable in its field initializer, so it must be set
        // before a client is constructed; a client made earlier keeps its old file.
        Environment.SetEnvironmentVariable("INTEX_REPORT_DB", file);
    }

    static YAB50AV95Data Data()
    {
        string file = Path.Combine(Folder, "intex.db");
        // Only the first call in a run creates the database, and later calls reuse it.
        if (!File.Exists(file))
        {
            Directory.CreateDirectory(Folder);
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + file))
            {
                connection.Open();
                string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql"));
                // schema.sql and the inserts run as one command text, so the tables exist before
                // the rows are added.
                new SqliteCommand(schema + Rows, connection).ExecuteNonQuery();
            }
        }
        // Set on every call, because GetABPOS_RaisesWhenTheQueryFails leaves the variable on a
        // missing file.
        UseDatabase(file);
        return new YAB50AV95Data(new OracleConnection(), new IntexReptServBLClient());
    }

    static DataRow Filter(string erlkz, string aufkrs = "", string auflfd = "", string aufpos = "", string article = "")
    {
        DataTable dtFilter = new DataTable();
        foreach (string name in new[] { "STARTDATE", "ENDDATE", "ABPERLKZ", "ABPAUFKRS", "ABPAUFLFD", "ABPAUFPOS", "ARTICLE" })
        {
            dtFilter.Columns.Add(name);
        }
        // Every filter covers December 2026, so D1-104-1, which starts on 20261130, never comes
        // back. The five optional keys default to empty, which these tests use as no filter.
        return dtFilter.Rows.Add("20261201", "20261231", erlkz, aufkrs, auflfd, aufpos, article);
    }

    static DataRow Order(DataSet ds, string dorderno)
    {
        // Single throws when the order number is absent or listed twice, so each lookup also
        // asserts that the order appears exactly once.
        return ds.Tables["YABPOS"].Rows.Cast<DataRow>().Single(dw => dw["DORDERNO"].ToString() == dorderno);
    }

    [Fact]
    public void GetABPOS_FillsEveryColumnOfAnOrder()
    {
        // The order number is given as 101, while ABPOS stores 000101.
        DataRow dw = Order(Data().GetABPOS(Filter("J", "D1", "101")), "D1-101-1");

        Assert.Equal("完成", dw["STATUS"]);
        Assert.Equal("20261203", dw["ABPSTARTDAT"]);
        // Three dye houses give two names. The third name is the first one with a trailing space,
        // and the second name is the end of the first, yet both must be listed.
        Assert.Equal("华美染厂;美染厂;", dw["DFACTORY"]);
        // GAAUF holds 125000, which divided by 100 gives 1250.
        Assert.Equal("1250", dw["WEI"].ToString());
        Assert.Equal("CT40-01", dw["YARN"]);
        Assert.Equal("精梳棉纱40支", dw["YARNDES"]);
        Assert.Equal("RED01", dw["COLOR"]);
        Assert.Equal("大红", dw["COLORDES"]);
        Assert.Equal("纬纱;", dw["USAGE"]);
        Assert.Equal("F2001-NAVY-01;", dw["ARTICLE"]);
        Assert.Equal("20261205", dw["LASTDAT"]);
        // The two GABEW rows with code 22 weigh 62500 and 63000, a sum of 125500 that is expected
        // as 125.5; LASTDAT is the later of their two dates.
        Assert.Equal("125.5", dw["ISSWEI"]);
        Assert.Equal("20261209", dw["RECDAT"]);
        // The code 13 row holds 120050, which divided by 100 gives 1200.5, and RECDAT is that
        // row's date.
        Assert.Equal("1200.5", dw["RECWEI"].ToString());
        Assert.Equal("20261210", dw["ENDDAT"]);
        // The remark is reached from ABJOUR through TXTIND to TXTKON by the keys J0001 and P0001.
        Assert.Equal("加急", dw["REMARK"]);
    }

    [Fact]
    public void GetABPOS_FiltersByStatusDatesAndKeys_AndKeepsAnOrderWithoutColour()
    {
        // Sorts the order numbers, so the comparison does not depend on the row order GetABPOS
        // returns.
        Func<DataSet, string> orders = ds => string.Join(" ", ds.Tables["YABPOS"].Rows.Cast<DataRow>().Select(dw => dw["DORDERNO"]).OrderBy(o => o));
        YAB50AV95Data data = Data();

        // Status J also returns the finished D1-101-1, while N returns only the open orders; both
        // leave out D1-104-1 because of its start date.
        Assert.Equal("D1-101-1 D1-102-1 D1-103-1", orders(data.GetABPOS(Filter("J"))));
        Assert.Equal("D1-102-1 D1-103-1", orders(data.GetABPOS(Filter("N"))));
        // The article filter CT matches the yarn CT40, and the order number narrows the result to
        // 103.
        Assert.Equal("D1-103-1", orders(data.GetABPOS(Filter("J", "D1", "103", "001", "CT"))));
        DataSet byArticle = data.GetABPOS(Filter("J", "", "", "", "TS"));
        Assert.Equal("D1-102-1", orders(byArticle));
        // TS30 has no GSCOLOR row, so the order must still come back, with COLORDES empty.
        Assert.Equal("", Order(byArticle, "D1-102-1")["COLORDES"]);
        Assert.Equal("天丝纱30支", Order(byArticle, "D1-102-1")["YARNDES"]);
    }

    [Fact]
    public void GetABPOS_CollectsUsageThroughTheKAndGOrders()
    {
        DataSet ds = Data().GetABPOS(Filter("N"));

        // D1-102-1 reaches its article only through K1-601-1, whose ABAUFM row leads on to
        // W1-502-1.
        Assert.Equal("F2002-WHITE-01;", Order(ds, "D1-102-1")["ARTICLE"]);
        Assert.Equal("经纱;", Order(ds, "D1-102-1")["USAGE"]);
        // D1-103-1 leads to G1-701-1, whose 0002 link goes to W1-503-1 and whose 0003 link goes
        // through K1-602-1 to W1-504-1. Articles read article-colour-variant, as F2004-RED-02
        // shows.
        Assert.Equal("F2003-RED-01;F2004-RED-02;", Order(ds, "D1-103-1")["ARTICLE"]);
        Assert.Equal("纬纱;经纱;", Order(ds, "D1-103-1")["USAGE"]);
    }

    [Fact]
    public void GetABPOS_RaisesWhenTheQueryFails()
    {
        // FailIfMissing in the client's connection string makes opening this absent file throw,
        // and GetABPOS must let that exception through.
        UseDatabase(Path.Combine(Folder, "missing.db"));
        YAB50AV95Data data = new YAB50AV95Data(new OracleConnection(), new IntexReptServBLClient());

        Assert.ThrowsAny<Exception>(() => data.GetABPOS(Filter("J")));
    }

    [Fact]
    public void Start_WritesTheOrdersIntoTheTemplatesSheet()
    {
        Data();
        string work = Path.Combine(Folder, "work");
        // Places the template under C:/intex.w/Report/ZENVAREL, relative to the working directory
        // set below, where the run is expected to find it.
        Directory.CreateDirectory(Path.Combine(work, "C:", "intex.w", "Report", "ZENVAREL"));
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZENVARELPlanningReport.xls"),
            Path.Combine(work, "C:", "intex.w", "Report", "ZENVAREL", "ZENVARELPlanningReport.xls"));
        string before = Environment.CurrentDirectory;
        // The report is written relative to the current directory, so the directory is switched to
        // the work folder and restored in finally for the tests that follow.
        Environment.CurrentDirectory = work;
        try
        {
            // Only the dates and status J are given, so the four key and article filters are
            // empty.
            Program.Main(new[] { "20261201", "20261231", "J" });
        }
        finally
        {
            Environment.CurrentDirectory = before;
        }

        // The template's YAB50AV95 sheet supplies the two header rows that the copy must keep.
        ISheet template = new HSSFWorkbook(File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZENVARELPlanningReport.xls"))).GetSheet("YAB50AV95");
        string report = Path.Combine(work, "Planning", "染色", "染色订单进度" + DateTime.Now.ToString("yyyyMMdd") + ".xls");
        // Index 1 is the clone that CreateNewSheet appended after the template's sheet.
        ISheet sheet = new HSSFWorkbook(File.OpenRead(report)).GetSheetAt(1);
        // Joins a row's cell texts with "|", so a whole row is compared at once.
        Func<ISheet, int, string> line = (s, r) => string.Join("|", s.GetRow(r).Cells.Select(c => c.StringCellValue));
        Assert.Equal(line(template, 0), line(sheet, 0));
        Assert.Equal(line(template, 1), line(sheet, 1));
        // The first order fills every column of sheet row 3, with its weights divided as in the
        // first test.
        Assert.Equal("完成|20261203|华美染厂;美染厂;|1250|D1-101-1|CT40-01|精梳棉纱40支|RED01|大红|纬纱;|F2001-NAVY-01;|20261205|125.5|20261209|1200.5|20261210|加急", line(sheet, 2));
        Assert.NotNull(sheet.GetRow(4));
        // Rows 3 to 5 hold the three orders that status J returns, and nothing follows them.
        Assert.Null(sheet.GetRow(5));
    }
}
