using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;

namespace WPFExcelReport
{
    public class BaseFunction
    {
        public OracleConnection OracleDB;
        public IntexReptServBLClient proxy;
        public DataSet dsResult;
        public OracleCommand orlReadCommand;
        public string ABPOS = "";

        public BaseFunction()
        {
        }

        public BaseFunction(Dictionary<string, object> DicGlobalPara)
            : this((OracleConnection)DicGlobalPara["OracleDB"], (IntexReptServBLClient)DicGlobalPara["proxy"])
        {
        }

        public BaseFunction(OracleConnection _OracleDB, IntexReptServBLClient _proxy)
        {
            OracleDB = _OracleDB;
            proxy = _proxy;
        }

        /// <summary>
        /// Hands the command's SQL text and its named values to the report service and returns
        /// the DataSet it answers.
        /// </summary>
        public DataSet Connect2Proxy(OracleCommand orlCommand)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (OracleParameter parameter in orlCommand.Parameters)
            {
                values[parameter.ParameterName] = parameter.Value;
            }
            return proxy.GetData(orlCommand.CommandText, values);
        }

        /// <summary>
        /// Divides each queued numeric column of every row by 100. The names are taken off the
        /// queue, so a later call divides only what was queued after this one.
        /// </summary>
        public void DivideBy100(DataTable dtSource, Queue queFieldName)
        {
            while (queFieldName.Count > 0)
            {
                string strFieldName = queFieldName.Dequeue().ToString();
                foreach (DataRow dwTemp in dtSource.Rows)
                {
                    if (dwTemp[strFieldName] != DBNull.Value)
                    {
                        dwTemp[strFieldName] = Convert.ToDecimal(dwTemp[strFieldName]) / 100;
                    }
                }
            }
        }
    }
}
