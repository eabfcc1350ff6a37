using Newtonsoft.Json.Linq;
using System.Linq;
using Xunit;

public class PowerBiApiTests
{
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
}
