using Xunit;

[Collection("stubs")]
public class WeixinUserTests
{
    [Fact]
    public void Insert_ThenReadTheMappings()
    {
        var user = new WeixinUser();
        new SqlData().ExceSql("delete from WeixinUserMapping");
        user.insert("o1", "u1");
        user.insert("o2", "u2");
        Assert.Equal(2, user.getdata().Tables[0].Rows.Count);
        Assert.Equal("\"WeixinUser\":[{\"openid\":\"o1\",\"userid\":\"u1\"},{\"openid\":\"o2\",\"userid\":\"u2\"}]", user.getjson());
        Assert.Equal("u2", user.GetUserId("o2"));
        Assert.Equal("", user.GetUserId("o3"));
    }
}
