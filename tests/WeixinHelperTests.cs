using System;
using Newtonsoft.Json.Linq;
using Xunit;

[Collection("stubs")]
public class WeixinHelperTests
{
    const string Menu = "{\"button\":[{\"type\":\"click\",\"name\":\"Hi\",\"key\":\"HI\"}]}";

    [Fact]
    public void Token_NeedsTheAccountsSecret()
    {
        Assert.False(string.IsNullOrEmpty(new WeixinHelper(SysHelper.appid, SysHelper.secret).access_token));
        // A wrong secret gets errcode 40125, and the constructor must throw on that reply rather
        // than keep it.
        Assert.ThrowsAny<Exception>(() => new WeixinHelper(SysHelper.appid, "wrong"));
    }

    [Fact]
    public void CreateMenu_NeedsAnIssuedToken()
    {
        Assert.Equal(0, (int)JObject.Parse(new WeixinHelper(SysHelper.appid, SysHelper.secret).CreateMenu(Menu))["errcode"]);
        Assert.Equal(40001, (int)JObject.Parse(new WeixinHelper { access_token = "forged" }.CreateMenu(Menu))["errcode"]);
    }

    [Fact]
    public void GetOpenId_TakesACodeOnce()
    {
        // The code comes back as plain text; exchanging it a second time gets errcode 40163, on
        // which GetOpenId must throw.
        string code = SysHelper.HttpGet(SysHelper.WeixinServiceIP + "/connect/oauth2/authorize?appid=" + SysHelper.appid + "&openid=o5");
        var helper = new WeixinHelper();
        Assert.Equal("o5", helper.GetOpenId(code, SysHelper.appid, SysHelper.secret));
        Assert.ThrowsAny<Exception>(() => helper.GetOpenId(code, SysHelper.appid, SysHelper.secret));
    }

    [Fact]
    public void SendMsg_IsAccepted()
    {
        string reply = new WeixinHelper(SysHelper.appid, SysHelper.secret).SendMsg("{\"touser\":\"o5\",\"msgtype\":\"text\",\"text\":{\"content\":\"hello\"}}");
        Assert.Equal(0, (int)JObject.Parse(reply)["errcode"]);
    }

    [Fact]
    public void HttpHelpers_GiveTheRepliesText()
    {
        string url = SysHelper.WeixinServiceIP + "/cgi-bin/token?grant_type=client_credential&appid=" + SysHelper.appid + "&secret=wrong";
        Assert.Contains("40125", SysHelper.HttpGet(url));
        Assert.Contains("40125", new WeixinUser().getjson(url));
        // An empty body gets errcode 44002, even with a valid token.
        Assert.Contains("44002", SysHelper.HttpPost(SysHelper.WeixinServiceIP + "/cgi-bin/message/custom/send?access_token=" + new WeixinHelper(SysHelper.appid, SysHelper.secret).access_token, "", "application/json"));
    }
}
