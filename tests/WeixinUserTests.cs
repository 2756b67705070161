using Xunit;

[Collection("stubs")]
public class WeixinUserTests
{
    [Fact]
    public void Insert_ThenReadTheMappings()
    {
        var user = new WeixinUser();
        // The table is cleared first because the fixture and the other test use it too.
        new SqlData().ExceSql("delete from WeixinUserMapping");
        user.insert("o1", "u1");
        user.insert("o2", "u2");
        Assert.Equal(2, user.getdata().Tables[0].Rows.Count);
        Assert.Equal("\"WeixinUser\":[{\"openid\":\"o1\",\"userid\":\"u1\"},{\"openid\":\"o2\",\"userid\":\"u2\"}]", user.getjson());
        Assert.Equal("u2", user.GetUserId("o2"));
        Assert.Equal("", user.GetUserId("o3"));
    }

    [Fact]
    public void Insert_SkipsAStoredOpenid()
    {
        var user = new WeixinUser();
        user.insert("o9", "u9");
        user.insert("o9", "u10");
        Assert.True(user.exists("o9"));
        Assert.False(user.exists("u9"));
        Assert.Equal(1, new SqlData().GetSingle("select count(*) from WeixinUserMapping where openid='o9'"));
        Assert.Equal("u9", user.GetUserId("o9"));
    }
}
