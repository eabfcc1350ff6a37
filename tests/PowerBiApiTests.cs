/*
 * xUnit tests for PowerBiApi that run against an in-memory PowerBiService started with the
 * workspaces Sales and Marketing. xUnit builds a new instance for each test, so the constructor
 * takes a token and Dispose closes that test's listener. As a result, every test starts with no
 * datasets.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

public class PowerBiApiTests : IDisposable
{
    /// <summary>
    /// The field initializer runs before the constructor body, so the service is already listening
    /// when GetToken is called.
    /// </summary>
    readonly PowerBiService service = new PowerBiService("Sales", "Marketing");

    public PowerBiApiTests()
    {
        PowerBiApi.GetToken("test-client-id");
    }

    public void Dispose()
    {
        service.Dispose();
    }

    [Fact]
    public void ProbaGivesTheSampleDatasetSchema()
    {
        JObject dataset = JObject.Parse(PowerBiApi.proba());
        Assert.Equal("SalesMarketing", (string)dataset["name"]);
        JToken table = dataset["tables"].Single();
        Assert.Equal("Product", (string)table["name"]);
        JToken column = table["columns"].Single();
        Assert.Equal("ProductID", (string)column["name"]);
        Assert.Equal("Int64", (string)column["dataType"]);
    }

    [Fact]
    public void ACallAfterGetTokenIsAccepted()
    {
        Assert.Empty(PowerBiApi.GetDatasets());
    }

    [Fact]
    public void CreateDatasetThenGetDatasetsListsIt()
    {
        PowerBiApi.CreateDataset(PowerBiApi.proba());
        PowerBiApi.CreateDataset(PowerBiApi.proba());
        // Two datasets with the same name are both kept and listed in the order they were created.
        Assert.Equal(new[] { "SalesMarketing", "SalesMarketing" }, PowerBiApi.GetDatasets().Select(d => d.Name));
    }

    [Fact]
    public void GetDatasetIdFindsTheIdOrNull()
    {
        PowerBiApi.CreateDataset(PowerBiApi.proba());
        // With exactly one dataset, Single's id must equal the one found by name.
        Assert.Equal(PowerBiApi.GetDatasets().Single().Id, PowerBiApi.GetDatasetId("SalesMarketing"));
        Assert.Null(PowerBiApi.GetDatasetId("Unknown"));
    }

    [Fact]
    public void GetTablesListsTheTablesOrNullForAnUnknownDataset()
    {
        PowerBiApi.CreateDataset(PowerBiApi.proba());
        Assert.Equal("Product", PowerBiApi.GetTables(PowerBiApi.GetDatasetId("SalesMarketing")).Single().name);
        var output = new StringWriter();
        // Console output is captured to check the message GetTables writes when the service
        // answers 404 for an unknown dataset id.
        Console.SetOut(output);
        Assert.Null(PowerBiApi.GetTables("unknown"));
        // This restores an auto-flushing writer on standard output so that later output is not
        // lost.
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        Assert.Contains("NO api acces to table", output.ToString());
    }

    [Fact]
    public void AddRowsLeavesTheRowsInTheTable()
    {
        PowerBiApi.CreateDataset(PowerBiApi.proba());
        string id = PowerBiApi.GetDatasetId("SalesMarketing");
        PowerBiApi.row rows = new PowerBiApi.row();
        rows.rows.Add(new { ProductID = 1 });
        rows.rows.Add(new { ProductID = 2 });
        PowerBiApi.AddRows(id, "Product", JsonConvert.SerializeObject(rows));
        // The rows are read straight from the service's memory rather than through the API.
        Assert.Equal(new[] { 1, 2 }, service.Rows(id, "Product").Select(r => (int)r["ProductID"]));
    }

    [Fact]
    public void GetGroupsListsTheWorkspaces()
    {
        // The order matches the constructor arguments, because the service adds the workspaces to
        // its array in that order.
        Assert.Equal(new[] { "Sales", "Marketing" }, PowerBiApi.GetGroups().Select(g => g.Name));
    }
}
