/*
 * Wraps one lazily opened SqlConnection per instance, built from the shared SysHelper.ConSql
 * string, and runs commands, queries and scalar lookups on it. Each query method calls Open first,
 * and all but ExceRead close the connection again before returning, so one instance can serve
 * several calls in sequence. Dispose, or the finalizer, releases the connection object. The last
 * two methods turn a DataTable into text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
public class SqlData
{
    /// <summary>
    /// Created on the first Open and reused afterwards; Dispose sets it back to null so that the
    /// next Open builds a new one.
    /// </summary>
    protected SqlConnection conn;
    protected string conStr;
    public SqlData()
    {
        // The connection string is copied when the instance is constructed, so SysHelper.ConSql
        // must already hold it; changing it later does not affect existing instances.
        conStr = SysHelper.ConSql; 
    }
    private void Open()
    {
        if (conn == null)
        {
            conn = new SqlConnection(conStr);
            conn.Open();
        }
        else if (conn.State.Equals(ConnectionState.Closed)) conn.Open();
    }

    /// <summary>
    /// Only an open connection is closed; the object itself stays in conn so that a later Open can
    /// reopen it.
    /// </summary>
    public void Close()
    {
        if (conn.State.Equals(ConnectionState.Open))
        {
            conn.Close();
        }
    }
    public void Dispose()
    {
        if (conn != null)
        {
            conn.Dispose();
            conn = null;
        }
    }
    /// <summary>
    /// Exceptions are swallowed because an unhandled exception on the finalizer thread would end
    /// the process; calling Dispose after Close does nothing more once conn has been nulled.
    /// </summary>
    ~SqlData()
    {
        try { if (conn != null) conn.Close(); }
        catch { }
        try { Dispose(); }
        catch { }
    }

    /// <summary>
    /// Any failure during execution, including a SQL error, is reported only as false and the
    /// exception is discarded; the connection is closed either way. Open runs before the try, so a
    /// failure to connect still propagates as an exception.
    /// </summary>
    public bool ExceSql(string strSqlCom)
    {
        Open();
        SqlCommand cmd = new SqlCommand(strSqlCom, conn);
        try
        {
            cmd.ExecuteNonQuery();
            return true;
        }
        catch
        {
            return false;
        }
        finally
        {
            Close();
        }
    }

    /// <summary>
    /// Works like the single-argument overload but binds the given parameters; a SqlParameter
    /// instance can belong to only one command, so passing the same instance to a second call
    /// throws.
    /// </summary>
    public bool ExceSql(string strSqlCom, params SqlParameter[] parameters)
    {
        Open();
        SqlCommand cmd = new SqlCommand(strSqlCom, conn);
        if (parameters != null) cmd.Parameters.AddRange(parameters);
        try
        {
            cmd.ExecuteNonQuery();
            return true;
        }
        catch
        {
            return false;
        }
        finally
        {
            Close();
        }
    }

    /// <summary>
    /// The connection is left open because the returned reader streams rows over it; it stays open
    /// until Close or Dispose is called on this instance after the reader is finished.
    /// </summary>
    public SqlDataReader ExceRead(string sqlCom)
    {
        Open();
        SqlCommand cmd = new SqlCommand(sqlCom, conn);
        return cmd.ExecuteReader();
    }
    public DataSet ExceDS(string SqlStr)
    {
        Open();
        try
        {
            SqlCommand myCommand = new SqlCommand(SqlStr, conn);
            SqlDataAdapter MyDataAdapter = new SqlDataAdapter();
            MyDataAdapter.SelectCommand = myCommand;
            // Seconds, so queries may run up to three minutes instead of the default 30.
            myCommand.CommandTimeout = 180;
            DataSet MyDataSet = new DataSet();
            // Each result set of the batch becomes its own table, which is why callers read the
            // first one as Tables[0].
            MyDataAdapter.Fill(MyDataSet);
            return MyDataSet;
        }
        finally
        {
            conn.Close();
        }
    }

    public DataSet ExceDS(string SqlStr, params SqlParameter[] parameters)
    {
        Open();
        try
        {
            SqlCommand myCommand = new SqlCommand(SqlStr, conn);
            if (parameters != null) myCommand.Parameters.AddRange(parameters);
            SqlDataAdapter MyDataAdapter = new SqlDataAdapter();
            MyDataAdapter.SelectCommand = myCommand;
            myCommand.CommandTimeout = 180;
            DataSet MyDataSet = new DataSet();
            MyDataAdapter.Fill(MyDataSet);
            return MyDataSet;
        }
        finally
        {
            conn.Close();
        }
    }

    /// <summary>
    /// 执行查询语句，返回查询结果的首记录
    /// </summary>
    /// <param name="SQLString"></param>
    /// <returns></returns>
    public object GetSingle(string SQLString)
    {
        SqlCommand cmd = new SqlCommand(SQLString, conn);
        try
        {
            Open();
            // The command was built before Open, when conn may still have been null, so it is
            // attached again here to the connection Open created.
            cmd.Connection = conn;
            // ExecuteScalar returns the first column of the first row; it gives null when no row
            // comes back and DBNull.Value for a SQL NULL, and both become null here.
            object obj = cmd.ExecuteScalar();
            conn.Close();
            if ((Object.Equals(obj, null)) || (Object.Equals(obj, System.DBNull.Value)))
            {
                return null;
            }
            else
            {
                return obj;
            }
        }
        catch (SqlException e)
        {
            conn.Close();
            // Only the message is carried over into a plain Exception; other exception types pass
            // through unchanged.
            throw new Exception(e.Message);
        }
        finally
        {
            if (cmd != null) cmd.Dispose();

        }
    }

    /// <summary>
    /// 是否存在记录
    /// </summary>
    /// <param name="strSql"></param>
    /// <returns></returns>
    public bool Exists(string strSql)
    {
        // Intended for a scalar count. A result of 3 gives true, while 0, no row or NULL give
        // false; a value that is not integer text makes int.Parse throw FormatException.
        object obj = GetSingle(strSql);
        int cmdresult;
        if ((Object.Equals(obj, null)) || (Object.Equals(obj, System.DBNull.Value)))
        {
            cmdresult = 0;
        }
        else
        {
            cmdresult = int.Parse(obj.ToString());
        }
        if (cmdresult == 0)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// DataTableToJson 根据DataTable返回JSON格式的字符串
    /// </summary>
    /// <param name="dt"></param>
    /// <param name="JsonName">Json格式自动义名称</param>
    /// <returns></returns>
    public string DataTableToJson(DataTable dt, string JsonName)
    {
        try
        {
            if (dt == null)
            {
                return "DataTable Is Null ,So I Can't Do It To Json!";
            }

            // The result is a property fragment without enclosing braces: a table with columns Id
            // and Name, one row (1, a) and the name WeixinUser yields
            // "WeixinUser":[{"id":"1","name":"a"}]. Column names are lower-cased and every value
            // is written as a quoted string.
            string strJson = "\"" + JsonName + "\":[";
            string strValue = "";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                strValue += "{";
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    strValue += "\"" + dt.Columns[j].ColumnName.ToLower() + "\":\"" + dt.Rows[i][j] + "\"";
                    if (j != dt.Columns.Count - 1)
                    {
                        strValue += ",";
                    }
                }

                if (i == dt.Rows.Count - 1)
                {
                    strValue += "}";
                }
                else
                {
                    strValue += "},";
                }

            }
            strJson += strValue + "]";

            return strJson;
        }
        catch (Exception ex)
        {
            // Errors come back as ordinary return text rather than as an exception, like the null
            // case above, so callers receive a string either way.
            return "Codeing is Error----" + ex.ToString();
        }
    }


    public string TableToStr(DataTable dt)
    {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

        //类型转字符串 int varchar
        for (int i = 0; i < dt.Columns.Count; i++)
        {
            DataColumn dataColumn = dt.Columns[i];
            string strColumnName = dataColumn.ColumnName;
            string strColumnType = dataColumn.DataType.ToString().ToLower();

            // Puts a semicolon between column descriptions but not before the first one.
            if (stringBuilder.ToString().Length > 0)
            {
                stringBuilder.Append(";");
            }
            // Header example: columns Id of type int and Name of type string give
            // Id,system.int32;Name,system.string.
            stringBuilder.AppendFormat("{0},{1}", strColumnName, strColumnType);
        }

        for (int j = 0; j < dt.Rows.Count; j++)
        {
            // Every row, including the first, is preceded by this separator so that rows stay
            // apart from the header and from each other; cells are joined by commas with none
            // after the last. One row (1, a) appends |#13#10|1,a.
            stringBuilder.Append("|#13#10|");
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                string tableCell = dt.Rows[j][i].ToString(); //获取值
                if (i < dt.Columns.Count - 1)
                {
                    stringBuilder.Append(tableCell + ',');
                }
                else
                {
                    stringBuilder.Append(tableCell);
                }
            }
        }
        return stringBuilder.ToString();
    }


}
