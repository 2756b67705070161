// A caller of Back end, run against the stand-ins that `dotnet run --project stubs` starts.
using System;
using System.IO;

SysHelper.ConSql = "Server=127.0.0.1,14330;Database=backend;User Id=sa;Password=stub;";
SysHelper.WeixinServiceIP = "http://127.0.0.1:18080";
SysHelper.appid = "wxbackendstub";
SysHelper.secret = "backendstubsecret";

new SqlData().ExceSql(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "WeixinUserMapping.sql")));
var users = new WeixinUser();
users.insert("openid-ann", "ann");
users.insert("openid-bob", "bob");
// getjson gives a "WeixinUser":[...] fragment without outer braces, so braces are added here to
// print it as an object.
Console.WriteLine("mappings: {" + users.getjson() + "}");
Console.WriteLine("userid of openid-bob: " + users.GetUserId("openid-bob"));

var weixin = new WeixinHelper(SysHelper.appid, SysHelper.secret);
Console.WriteLine("menu: " + weixin.CreateMenu("{\"button\":[{\"type\":\"click\",\"name\":\"News\",\"key\":\"NEWS\"},{\"type\":\"view\",\"name\":\"Site\",\"url\":\"http://127.0.0.1/\"}]}"));
// The authorize call answers with the sign-in code as its body, and GetOpenId can exchange each
// code only once.
string code = SysHelper.HttpGet(SysHelper.WeixinServiceIP + "/connect/oauth2/authorize?appid=" + SysHelper.appid + "&openid=openid-ann");
string openid = weixin.GetOpenId(code, SysHelper.appid, SysHelper.secret);
Console.WriteLine("signed in: " + openid + " (userid " + users.GetUserId(openid) + ")");
Console.WriteLine("message: " + weixin.SendMsg("{\"touser\":\"" + openid + "\",\"msgtype\":\"text\",\"text\":{\"content\":\"Welcome back\"}}"));
