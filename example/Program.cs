/*
 * Runs one pass through PowerBiApi against a local PowerBiService that starts with two workspaces.
 * It takes a token, creates the sample dataset from proba, lists the datasets, looks up the new
 * dataset's id by name and lists its tables. It then pushes two Product rows and lists the
 * workspaces.
 */
using System;
using Newtonsoft.Json;

class Program
{
    static void Main()
    {
        // Disposing at the end of the block closes the local listener, so every API call has to
        // stay inside this block.
        using (new PowerBiService("Sales", "Marketing"))
        {
            PowerBiApi.GetToken("example-client-id");
            PowerBiApi.CreateDataset(PowerBiApi.proba());
            foreach (PowerBiApi.dataset dataset in PowerBiApi.GetDatasets())
                Console.WriteLine($"dataset {dataset.Id} {dataset.Name}");
            string id = PowerBiApi.GetDatasetId("SalesMarketing");
            Console.WriteLine($"SalesMarketing has id {id}");
            foreach (PowerBiApi.table table in PowerBiApi.GetTables(id))
                Console.WriteLine($"table {table.name}");
            PowerBiApi.row rows = new PowerBiApi.row();
            rows.rows.Add(new { ProductID = 1 });
            rows.rows.Add(new { ProductID = 2 });
            // The service appends the entries of the body's "rows" array to the table named in the
            // URL.
            PowerBiApi.AddRows(id, "Product", JsonConvert.SerializeObject(rows));
            foreach (PowerBiApi.group group in PowerBiApi.GetGroups())
                Console.WriteLine($"workspace {group.Id} {group.Name}");
        }
    }
}
