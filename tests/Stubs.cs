/*
 * Gives every class in the "stubs" collection one shared fixture: xUnit builds StubsFixture once,
 * so the settings and database it sets up last for all those tests.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

// Starts both stand-ins in-process on free loopback ports and points the SysHelper settings at them.
public class StubsFixture
{
    public StubsFixture()
    {
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int weixinPort = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        new WeixinApiStub(weixinPort, "wxtest", "testsecret");
        SysHelper.WeixinServiceIP = "http://127.0.0.1:" + weixinPort;
        SysHelper.appid = "wxtest";
        SysHelper.secret = "testsecret";
        SysHelper.ConSql = "Server=127.0.0.1," + new SqlServerStub(0).Port + ";Database=backend;User Id=sa;Password=stub;";
        Assert.True(new SqlData().ExceSql(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "WeixinUserMapping.sql"))));
    }
}

[CollectionDefinition("stubs")]
public class StubsCollection : ICollectionFixture<StubsFixture> { }
