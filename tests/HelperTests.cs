/*
 * Checks the SqlData and SysHelper helpers that need no server, using a two-row Id/Name table
 * built in memory: JSON and text rendering of tables, filtering with sorting, JSON unwrapping,
 * decimal parsing and /Date(...)/ formatting.
 */
using System;
using System.Data;
using Xunit;

public class HelperTests
{
    static DataTable People()
    {
        var dt = new DataTable();
        dt.Columns.Add("Id", typeof(int));
        dt.Columns.Add("Name", typeof(string));
        dt.Rows.Add(1, "Ann");
        dt.Rows.Add(2, "Bob");
        return dt;
    }

    [Fact]
    public void DataTableToJson_GivesAFragment()
    {
        var sql = new SqlData();
        // The expected text has lowercased keys and the int Id as a quoted string; a null table
        // gives a message instead of an exception.
        Assert.Equal("\"people\":[{\"id\":\"1\",\"name\":\"Ann\"},{\"id\":\"2\",\"name\":\"Bob\"}]", sql.DataTableToJson(People(), "people"));
        Assert.Equal("DataTable Is Null ,So I Can't Do It To Json!", sql.DataTableToJson(null, "people"));
    }

    [Fact]
    public void TableToStr_GivesHeaderAndRows()
    {
        // The header pairs each column name with its lowercased type name, joined by ';', and
        // every line break is the literal text |#13#10|.
        Assert.Equal("Id,system.int32;Name,system.string|#13#10|1,Ann|#13#10|2,Bob", new SqlData().TableToStr(People()));
    }

    [Fact]
    public void GetNewDataTable_FiltersAndSorts()
    {
        var people = People();
        people.Rows.Add(3, "Cy");
        var dt = SysHelper.GetNewDataTable(people, "Id > 1", "Id desc");
        Assert.Equal(new object[] { "Cy", "Bob" }, new[] { dt.Rows[0]["Name"], dt.Rows[1]["Name"] });
        // The source still has all three rows, so GetNewDataTable must leave the table it is given
        // unchanged.
        Assert.Equal(3, people.Rows.Count);
    }

    [Fact]
    public void GetJsonStr_DropsTheOuterFrame()
    {
        Assert.Equal("[{\"a\":1},{\"a\":2}]", SysHelper.getJsonStr("{\"d\":[{\"a\":1},{\"a\":2}]}"));
        Assert.Equal("[{\"a\":1}]", SysHelper.getJsonStr("{\"d\":{\"a\":1}}"));
    }

    [Fact]
    public void StrToDecimal_EmptyIsZero()
    {
        Assert.Equal(0m, SysHelper.StrToDecimal(""));
        Assert.Equal(12.5m, SysHelper.StrToDecimal("12.5"));
    }

    [Fact]
    public void GetDateByJsonDate_AtTheValuesOffset()
    {
        // 1700000000000 ms is 2023-11-14 22:13:20 UTC; the results add the value's own offset (+8
        // h gives 06:13:20 next day, -5:30 gives 16:43:20), a value without one stays at UTC, and
        // non-dates give "".
        Assert.Equal("2023-11-15 06:13:20", SysHelper.GetDateByJsonDate("/Date(1700000000000+0800)/"));
        Assert.Equal("2023-11-14 22:13:20", SysHelper.GetDateByJsonDate("/Date(1700000000000)/"));
        Assert.Equal("2023-11-14 16:43:20", SysHelper.GetDateByJsonDate("/Date(1700000000000-0530)/"));
        Assert.Equal("2023-11-15 06:13:20", SysHelper.GetDateByJsonDate(@"\/Date(1700000000000+0800)\/"));
        Assert.Equal("", SysHelper.GetDateByJsonDate("2023-11-15"));
    }
}
