using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


/// <summary>
/// WeixinHelper 的摘要说明
/// </summary>
public class WeixinHelper
{

    private string _access_token;

    /// <summary>
    /// 微信 access_token
    /// </summary>
    public string access_token
    {
        get { return _access_token; }
        set { _access_token = value; }
    }


    public WeixinHelper()
    {
      
    }

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="appid"></param>
    /// <param name="appsecret"></param>
    public WeixinHelper( string appid, string appsecret)
    {
        string url = SysHelper.WeixinServiceIP + "/cgi-bin/token?grant_type=client_credential&appid=" + appid + "&secret=" + appsecret;
        string json = SysHelper.HttpGet(url);
        JObject jObject = (JObject)JsonConvert.DeserializeObject(json);
        access_token = (jObject["access_token"] ?? throw new System.Exception(json)).ToString();
    }


    /// <summary>
    /// 创建菜单
    /// </summary>
    /// <param name="body">菜单 json</param>
    /// <returns></returns>
    public string CreateMenu(string body  )
    {
       
        // The token is taken from the access_token property, so this instance must have been built
        // with appid and secret or have had the token set.
        string url = SysHelper.WeixinServiceIP + "/cgi-bin/menu/create?access_token=" + access_token;        
        return SysHelper.HttpPost(url, body,"application/json; encoding=utf-8" );
    }


    /// <summary>
    /// Exchanges a one-time sign-in code for the visitor's openid; reusing a code yields an error
    /// reply, which is thrown as the exception's message.
    /// </summary>
    public string GetOpenId(string c_code, string appid, string secret)
    {
        string url = SysHelper.WeixinServiceIP + "/sns/oauth2/access_token?appid=" + appid + "&secret=" + secret + "&code=" + c_code + "&grant_type=authorization_code";
        string json = SysHelper.HttpGet(url);
        JObject jObject = (JObject)JsonConvert.DeserializeObject(json);
        return (jObject["openid"] ?? throw new System.Exception(json)).ToString();
    }


    public string SendMsg(string body) {

        string url = SysHelper.WeixinServiceIP + "/cgi-bin/message/custom/send?access_token=" + access_token;
        return SysHelper.HttpPost(url, body, "application/json; encoding=utf-8");
    
    }


}
