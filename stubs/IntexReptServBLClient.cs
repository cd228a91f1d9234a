// Stand-in for the client of the report service, which runs the report's SQL on the mill's
// Oracle database; neither can be had here. This one runs the SQL on a local SQLite database
// file, named by the setting INTEX_REPORT_DB (an environment variable; intex.db in the working
// directory when unset), and answers the rows as a DataSet.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace WPFExcelReport
{
    public class IntexReptServBLClient
    {
        string databaseFile = Environment.GetEnvironmentVariable("INTEX_REPORT_DB") ?? "intex.db";

        public DataSet GetData(string commandText, Dictionary<string, object> values)
        {
            DataSet ds = new DataSet();
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + databaseFile + ";FailIfMissing=True"))
            using (SqliteCommand command = new SqliteCommand(ToSqlite(commandText), connection))
            {
                foreach (KeyValuePair<string, object> value in values)
                {
                    command.Parameters.AddWithValue(":" + value.Key, value.Value);
                }
                new SqliteDataAdapter(command).Fill(ds);
            }
            return ds;
        }

        // SQLite lacks two Oracle forms of the given SQL: TO_NUMBER(x) becomes CAST(x AS NUMERIC),
        // and a table whose columns carry (+) leaves the FROM list for a LEFT JOIN on those conditions.
        static string ToSqlite(string sql)
        {
            sql = Regex.Replace(sql, @"TO_NUMBER\(([^()]*)\)", "CAST($1 AS NUMERIC)", RegexOptions.IgnoreCase);
            Regex outerCondition = new Regex(@"\s+AND\s+([\w.]+\s*=\s*(\w+)\.\w+)\(\+\)", RegexOptions.IgnoreCase);
            Dictionary<string, string> joins = new Dictionary<string, string>();
            foreach (Match m in outerCondition.Matches(sql))
            {
                string alias = m.Groups[2].Value;
                joins[alias] = joins.ContainsKey(alias) ? joins[alias] + " AND " + m.Groups[1].Value : m.Groups[1].Value;
            }
            sql = outerCondition.Replace(sql, "");
            foreach (KeyValuePair<string, string> join in joins)
            {
                int from = Regex.Match(sql, @"\sFROM\s", RegexOptions.IgnoreCase).Index;
                Match table = new Regex(@",\s*(\w+)\s+" + join.Key + @"\b").Match(sql, from);
                sql = sql.Remove(table.Index, table.Length);
                int where = Regex.Match(sql, @"\sWHERE\s", RegexOptions.IgnoreCase).Index;
                sql = sql.Insert(where, " LEFT JOIN " + table.Groups[1].Value + " " + join.Key + " ON " + join.Value);
            }
            return sql;
        }
    }
}
