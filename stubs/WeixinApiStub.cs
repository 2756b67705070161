// WeChat API stand-in: not the WeChat API, a small server on http://127.0.0.1:PORT/ for running Back end
// where the real one can't be reached. It serves one official account, whose appid and secret it is
// given, and answers in JSON the calls that WeixinHelper makes: token, menu, sign-in code and message.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class WeixinApiStub
{
    readonly HttpListener listener = new HttpListener();
    readonly string appid, secret;
    /// <summary>
    /// Issued tokens never expire here, though 7200 seconds is reported as their lifetime, unlike
    /// the real API, where they lapse.
    /// </summary>
    readonly HashSet<string> tokens = new HashSet<string>();
    readonly Dictionary<string, string> codes = new Dictionary<string, string>(); // code -> openid, null once used

    public WeixinApiStub(int port, string appid, string secret)
    {
        this.appid = appid;
        this.secret = secret;
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(() => { while (listener.IsListening) Serve(listener.GetContext()); }) { IsBackground = true }.Start();
    }

    void Serve(HttpListenerContext context)
    {
        var q = context.Request.QueryString;
        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
        object reply;
        lock (codes)
        {
            switch (context.Request.Url.AbsolutePath)
            {
                case "/cgi-bin/token":
                    reply = Account(q) ?? new { access_token = Issue(), expires_in = 7200 };
                    break;
                case "/cgi-bin/menu/create":
                    var menu = Parse(body);
                    reply = Credential(q) ?? (!(menu?["button"] is JArray { Count: > 0 }) ? Error(40016, "invalid button size") : null);
                    if (reply == null)
                    {
                        Console.WriteLine("menu created: " + menu.ToString(Formatting.None));
                        reply = Error(0, "ok");
                    }
                    break;
                case "/connect/oauth2/authorize":
                    // The real authorize page signs the user in and redirects with a code; this
                    // returns the code as plain text, for whatever openid the query names.
                    reply = q["appid"] != appid ? Error(40013, "invalid appid") : null;
                    if (reply == null)
                    {
                        string code = Guid.NewGuid().ToString("N");
                        codes[code] = q["openid"];
                        reply = code;
                    }
                    break;
                case "/sns/oauth2/access_token":
                    string openid = null;
                    reply = Account(q) ?? (!codes.TryGetValue(q["code"] ?? "", out openid) ? Error(40029, "invalid code")
                        : openid == null ? Error(40163, "code been used") : null);
                    if (reply == null)
                    {
                        codes[q["code"]] = null;
                        reply = new { access_token = Guid.NewGuid().ToString("N"), expires_in = 7200, openid, scope = "snsapi_base" };
                    }
                    break;
                case "/cgi-bin/message/custom/send":
                    var message = Parse(body);
                    // Only an empty body is refused; the recipient and content go unchecked, where
                    // the real API rejects an unknown openid.
                    reply = Credential(q) ?? (body.Length == 0 ? Error(44002, "empty post data") : null);
                    if (reply == null)
                    {
                        Console.WriteLine("message to " + message?["touser"] + ": " + message?[(string)message?["msgtype"] ?? ""]?.ToString(Formatting.None));
                        reply = Error(0, "ok");
                    }
                    break;
                default:
                    reply = Error(-1, "system error");
                    break;
            }
        }
        var bytes = Encoding.UTF8.GetBytes(reply as string ?? JsonConvert.SerializeObject(reply));
        context.Response.ContentType = reply is string ? "text/plain; charset=utf-8" : "application/json; charset=utf-8";
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    object Account(System.Collections.Specialized.NameValueCollection q) =>
        q["appid"] != appid ? Error(40013, "invalid appid") : q["secret"] != secret ? Error(40125, "invalid appsecret") : null;

    object Credential(System.Collections.Specialized.NameValueCollection q) =>
        tokens.Contains(q["access_token"] ?? "") ? null : Error(40001, "invalid credential");

    string Issue()
    {
        string token = Guid.NewGuid().ToString("N");
        tokens.Add(token);
        return token;
    }

    static object Error(int errcode, string errmsg) => new { errcode, errmsg };

    static JObject Parse(string body)
    {
        try { return JToken.Parse(body) as JObject; }
        catch (JsonException) { return null; }
    }
}
