/*
 * Holds shared settings that other classes read: the WeChat service base address, the database
 * connection string, and the account appid and secret, which start empty and must be assigned
 * before use. Its static helpers send blocking HTTP GET and POST requests and return the body
 * text. They also convert /Date(...)/ JSON date strings, filter and sort DataTables, trim JSON
 * text and parse numbers.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

/// <summary>
/// SysHelper 的摘要说明
/// </summary>
public class SysHelper
{
    //微信服务域名
    public static string WeixinServiceIP = "https://api.weixin.qq.com";
    /// <summary>
    /// 数据库连接字符串
    /// </summary>
    public static string ConSql="";
    /// <summary>
    /// 微信公众号基本设置 appid
    /// </summary>
    public static string appid = "";
    /// <summary>
    ///  微信公众号基本设置 secret
    /// </summary>
    public static string secret = "";


    public static string HttpGet(string url)
    {
        // GetResponse throws WebException for failed requests and error status codes, so callers
        // get an exception instead of an error body; the body is decoded as UTF-8.
        HttpWebRequest myHWR = (HttpWebRequest)WebRequest.Create(url);
  
        //返回请求反馈
       
        HttpWebResponse myHttpWebResponse=(HttpWebResponse)myHWR.GetResponse();
        //获得请求返回的流       
        StreamReader sr = new StreamReader(myHttpWebResponse.GetResponseStream(), Encoding.UTF8);
        //读取内容
        string result = sr.ReadToEnd();
        sr.Close();
        return result;
    }

    public static string HttpPost(string url,string body ,string contentType)
    {
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
        req.ContentType = contentType;
        req.Method = "POST";
        // Milliseconds, so the request waits up to 20 seconds.
        req.Timeout = 20000;
        byte[] btBodys = Encoding.UTF8.GetBytes(body);
        // This is the byte count of the UTF-8 body, not its character count; one CJK character
        // counts as 3 bytes.
        req.ContentLength = btBodys.Length;
        using (Stream reqStream = req.GetRequestStream()) reqStream.Write(btBodys, 0, btBodys.Length);
        //返回请求反馈
        HttpWebResponse myHttpWebResponse = (HttpWebResponse)req.GetResponse();
        //获得请求返回的流       
        StreamReader sr = new StreamReader(myHttpWebResponse.GetResponseStream());

        //读取内容
        string tmpstr = sr.ReadToEnd();

        myHttpWebResponse.Close();
        sr.Close();
        req.Abort();
        return tmpstr;


    }


    public static string GetDateByJsonDate(string Value)
    {
        string result = "";
        // /Date(1700000000000+0800)/: milliseconds since 1970-01-01 UTC, then an optional ±hhmm offset
        var match = System.Text.RegularExpressions.Regex.Match(Value, @"Date\((-?\d+)([+-]\d{4})?\)");
        if (match.Success)
        {
            // The offset is read as one signed number. +0800 gives 800, which is 8 hours and 0
            // minutes; -0530 gives -530, which is -5 hours and -30 minutes and sums to -05:30.
            // Without an offset the time is shown in UTC, and when nothing matches the result
            // stays empty.
            int offset = match.Groups[2].Success ? int.Parse(match.Groups[2].Value) : 0;
            result = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(match.Groups[1].Value)).ToOffset(new TimeSpan(offset / 100, offset % 100, 0))
                .ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }
        return result;
    }

       #region datatable
    public static System.Data.DataTable GetNewDataTable(System.Data.DataTable dt, string condition, string sort)
    {
        // Clone copies only the schema, so the new table starts empty; ImportRow then copies the
        // matching rows in the order set by sort and leaves the source table unchanged.
        System.Data.DataTable dtTemp = dt.Clone();//创建一个新表
        System.Data.DataRow[] dr = dt.Select(condition, sort);
        for (int i = 0; i < dr.Length; i++)
        {
            dtTemp.ImportRow(dr[i]);
        }

        return dtTemp;
    }
    #endregion

    /// <summary>
    /// 获得datacontract 输出格式字符串
    /// 去除大框
    /// </summary>
    /// <param name="Value"></param>
    /// <returns></returns>
    public static string getJsonStr(string Value)
    {
        string result = "";
        int type = 3;
        // Example: for {"d":[{"a":1}]} the colon is at index 4, i_F becomes 5 after the increment,
        // and dropping the final brace leaves [{"a":1}].
        int i_F = Value.IndexOf(":[{");  //到表头
        //数组：
        if (i_F < 0)
        {
            // In the single-object case {"d":{"a":1}} yields {"a":1}, which is wrapped in brackets
            // below so callers always get an array. If neither pattern is found, IndexOf gives -1,
            // i_F becomes 0, and the whole text minus its last character is wrapped.
            i_F = Value.IndexOf(":{");
            type = 1;
        }
        i_F++;
        if (type == 1)
        {
            // 非数组
            result = "[" + Value.Substring(i_F, Value.Length - i_F - 1) + "]";
        }
        else
            result = Value.Substring(i_F, Value.Length - i_F - 1);


        return result;
    }


    #region C#的字符串操作函数集合
    public static decimal StrToDecimal(string value)
    {
        // An empty string gives 0. A null reaches Convert.ToDecimal, which also returns 0. Other
        // text is parsed with the current culture and throws FormatException when it is not a
        // number.
        if (value != "")
        {
            return Convert.ToDecimal(value);
        }
        else
        {
            return 0;
        }
    }
    #endregion
}
