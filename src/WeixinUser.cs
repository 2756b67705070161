/*
 * Keeps the link between a WeChat openid and an application userid in the WeixinUserMapping table,
 * creating a new SqlData for every call. insert checks exists before adding a row, so calling it
 * again with the same openid adds nothing. The lookups return the whole table, its JSON text or a
 * single userid.
 */
using System.Data.SqlClient;
using System.Linq;

/// <summary>
/// WeixinUser 的摘要说明
/// </summary>
public class WeixinUser
{

    public WeixinUser()
    {
    }
    
    public  void insert(string openid,string userid)
    {
        if (exists(openid)) return ;
        SqlData sqlhelper = new SqlData();
        string sql = "insert into WeixinUserMapping(openid, userid) values(@openid,@userid)";
        // Null arguments are stored as empty strings rather than as SQL NULL.
        sqlhelper.ExceSql(sql, new SqlParameter("@openid", openid ?? string.Empty), new SqlParameter("@userid", userid ?? string.Empty));
    
    }

    public bool exists(string openid)
    {
        SqlData sqlhelper = new SqlData();
        string sql = "select * from WeixinUserMapping where openid=@openid";
        System.Data.DataSet ds = sqlhelper.ExceDS(sql, new SqlParameter("@openid", openid ?? string.Empty));
        return (ds.Tables[0].Rows.Count > 0);
    }


    public System.Data.DataSet getdata()
    {
        SqlData sqlhelper = new SqlData();
        string sql = "select * from WeixinUserMapping ";
        System.Data.DataSet ds = sqlhelper.ExceDS(sql);
        return ds;
    }

    public string getjson()
    {
        SqlData sqlhelper = new SqlData();
        // Wraps the first table as a "WeixinUser":[...] fragment.
        return sqlhelper.DataTableToJson(getdata().Tables[0], "WeixinUser");
    }


    public string getjson(string url)
    {
        return SysHelper.HttpGet(url);
    }



    public string GetUserId(string openid)
    {

        string result = "";
        SqlData sqlhelper = new SqlData();
        string sql = "select userid from WeixinUserMapping where openid=@openid";

        System.Data.DataSet ds = sqlhelper.ExceDS(sql, new SqlParameter("@openid", openid ?? string.Empty));
        // An unknown openid gives an empty string; when several rows match, the first one returned
        // is used.
        if (ds.Tables[0].Rows.Count > 0) {
            result = ds.Tables[0].Rows[0][0].ToString();
        
        }
        return result;
    }



   


}
