using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

// Starts the SQL Server stand-in in-process on free loopback ports and points SysHelper.ConSql at it.
public class StubsFixture
{
    public StubsFixture()
    {
        SysHelper.ConSql = "Server=127.0.0.1," + new SqlServerStub(0).Port + ";Database=backend;User Id=sa;Password=stub;";
        Assert.True(new SqlData().ExceSql(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "WeixinUserMapping.sql"))));
    }
}

[CollectionDefinition("stubs")]
public class StubsCollection : ICollectionFixture<StubsFixture> { }
