using System;
using System.Data.SqlClient;
using Xunit;

[Collection("stubs")]
public class SqlDataTests
{
    readonly SqlData sql = new SqlData();

    public SqlDataTests()
    {
        Assert.True(sql.ExceSql("create table if not exists T(id int, name nvarchar(20), price float)"));
        Assert.True(sql.ExceSql("delete from T"));
        Assert.True(sql.ExceSql("insert into T values(@id, @name, 1.5)", new SqlParameter("@id", 1), new SqlParameter("@name", "Ann")));
        Assert.True(sql.ExceSql("insert into T values(2, 'Bob', 2.25)"));
    }

    [Fact]
    public void ExceSql_FailsOnAMissingTable()
    {
        Assert.False(sql.ExceSql("insert into Missing values(1)"));
        Assert.False(sql.ExceSql("insert into Missing values(@id)", new SqlParameter("@id", 1)));
    }

    [Fact]
    public void ExceDS_ReadsRows()
    {
        var all = sql.ExceDS("select id, name, price from T order by id").Tables[0];
        Assert.Equal(2, all.Rows.Count);
        // price comes back as double because its values are not whole numbers; id comes back as
        // int because every value fits 32 bits.
        Assert.Equal(new object[] { 2, "Bob", 2.25 }, all.Rows[1].ItemArray);
        var one = sql.ExceDS("select name from T where id=@id", new SqlParameter("@id", 2)).Tables[0];
        Assert.Equal(1, one.Rows.Count);
        Assert.Equal("Bob", one.Rows[0][0]);
    }

    [Fact]
    public void ExceRead_ReadsRowsUntilClosed()
    {
        var reader = sql.ExceRead("select name from T order by id");
        Assert.True(reader.Read());
        Assert.Equal("Ann", reader.GetString(0));
        Assert.True(reader.Read());
        Assert.False(reader.Read());
        reader.Close();
        sql.Close();
        sql.Dispose();
        // The same SqlData must still answer queries after its reader is closed and it is closed
        // and disposed.
        Assert.Equal(2, sql.GetSingle("select count(*) from T"));
    }

    [Fact]
    public void GetSingle_GivesValueNullOrError()
    {
        Assert.Equal("Ann", sql.GetSingle("select name from T where id=1"));
        Assert.Null(sql.GetSingle("select name from T where id=3"));
        var e = Assert.Throws<Exception>(() => sql.GetSingle("select nosuch from T"));
        Assert.Contains("no such column", e.Message);
    }

    [Fact]
    public void Exists_CountsRows()
    {
        Assert.True(sql.Exists("select count(*) from T where id=2"));
        Assert.False(sql.Exists("select count(*) from T where id=3"));
        string conSql = SysHelper.ConSql;
        // Both objects are created while the string allows one pooled connection and a 3-second
        // wait, and ConSql is restored before they query; if they keep that string, the second
        // query gets a connection only once the first has given its own back.
        SysHelper.ConSql += "Max Pool Size=1;Connect Timeout=3;";
        SqlData first = new SqlData(), second = new SqlData();
        SysHelper.ConSql = conSql;
        Assert.True(first.Exists("select count(*) from T"));
        Assert.Equal(2, second.GetSingle("select count(*) from T"));
    }
}
