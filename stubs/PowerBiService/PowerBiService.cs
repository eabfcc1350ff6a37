// Replacement of the Power BI REST API, which can't be reached here: an HttpListener on 127.0.0.1
// with only the endpoints PowerBiApi calls and its state in memory. While one runs, this process's
// requests for https://api.powerbi.com/ go to it, same path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class PowerBiService : IDisposable
{
    class Redirect : IWebRequestCreate
    {
        public WebRequest Create(Uri uri)
        {
            return WebRequest.Create(current.address + uri.PathAndQuery.TrimStart('/'));
        }
    }

    static PowerBiService current;
    static PowerBiService()
    {
        WebRequest.RegisterPrefix("https://api.powerbi.com/", new Redirect());
    }

    readonly HttpListener listener = new HttpListener();
    readonly string address;
    /// <summary>
    /// Each workspace here has only an id and a name, whereas the Power BI service also returns
    /// other fields, such as isReadOnly, for each group.
    /// </summary>
    readonly JArray groups = new JArray();
    readonly List<JObject> datasets = new List<JObject>();

    public PowerBiService(params string[] workspaces)
    {
        foreach (string name in workspaces)
            groups.Add(new JObject { ["id"] = Guid.NewGuid().ToString(), ["name"] = name });
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        address = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        listener.Prefixes.Add(address);
        listener.Start();
        current = this;
        new Thread(Serve) { IsBackground = true }.Start();
    }

    // The rows pushed so far into a table of a dataset.
    public JArray Rows(string datasetId, string tableName)
    {
        return (JArray)Table(Dataset(datasetId), tableName)?["rows"];
    }

    JObject Dataset(string id)
    {
        return datasets.FirstOrDefault(d => (string)d["id"] == id);
    }

    static JObject Table(JObject dataset, string name)
    {
        return (JObject)dataset?["tables"].FirstOrDefault(t => (string)t["name"] == name);
    }

    void Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); }
            catch (Exception) { return; } // stopped by Dispose
            Answer(context);
        }
    }

    void Answer(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string route = request.HttpMethod + " " + request.Url.AbsolutePath;
        string body = new StreamReader(request.InputStream).ReadToEnd();
        string auth = request.Headers["Authorization"] ?? "";
        Match tables = Regex.Match(route, "^GET /v1.0/myorg/datasets/([^/]+)/tables$");
        Match rows = Regex.Match(route, "^POST /v1.0/myorg/datasets/([^/]+)/tables/([^/]+)/rows$");
        JObject dataset = Dataset((tables.Success ? tables : rows).Groups[1].Value);
        JObject table = Table(dataset, rows.Groups[2].Value);
        int status = 200;
        JToken answer = null;
        string note = "";
        // In this stub any non-empty Bearer token is accepted, whereas the Power BI service
        // answers with an error unless the token is valid and issued by Azure AD.
        if (!auth.StartsWith("Bearer ") || auth.Substring(7).Trim() == "")
            status = 403;
        else if (route == "POST /v1.0/myorg/datasets")
        {
            JObject created = JObject.Parse(body);
            created["id"] = Guid.NewGuid().ToString();
            datasets.Add(created);
            status = 201;
            answer = new JObject { ["id"] = created["id"], ["name"] = created["name"] };
        }
        else if (route == "GET /v1.0/myorg/datasets")
            answer = new JObject { ["value"] = new JArray(datasets.Select(d => new JObject { ["id"] = d["id"], ["name"] = d["name"] })) };
        else if (route == "GET /v1.0/myorg/groups")
            answer = new JObject { ["value"] = groups };
        else if (tables.Success && dataset != null)
            answer = new JObject { ["value"] = new JArray(dataset["tables"].Select(t => new JObject { ["name"] = t["name"] })) };
        else if (rows.Success && table != null)
        {
            if (table["rows"] == null)
                table["rows"] = new JArray();
            ((JArray)table["rows"]).Merge(JObject.Parse(body)["rows"]);
            note = $" ({((JArray)table["rows"]).Count} rows in {table["name"]})";
        }
        else
            status = 404;

        Console.WriteLine($"{request.HttpMethod} {request.Url.AbsolutePath} {status}{note}");
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        byte[] bytes = Encoding.UTF8.GetBytes(answer == null ? "" : answer.ToString(Formatting.None));
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    public void Dispose()
    {
        listener.Close();
    }
}
