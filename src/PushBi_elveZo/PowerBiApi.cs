/*
 * Wraps calls to the Power BI REST API. An interactive Azure AD sign-in stores a bearer token in a
 * static field, and the other calls reuse it to create datasets, list datasets and tables, add
 * rows, and find a dataset id by name. GetToken must run first, because CreateDataset,
 * GetDatasets, GetTables and AddRows read the shared token, and GetGroups reads the stored client
 * id. Requests are built by hand with HttpWebRequest. Outgoing JSON comes from Json.NET, and
 * responses are parsed with JavaScriptSerializer into small classes whose value property mirrors
 * the response's "value" array.
 */
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

public class PowerBiApi
{
    /// <summary>
    /// Stays empty until GetToken runs, so a request sent earlier carries a "Bearer " header with
    /// nothing after it.
    /// </summary>
    private static string token = String.Empty;
    private static string redirectUri = "https://login.live.com/oauth20_desktop.srf";
    private static string resourceUri = "https://analysis.windows.net/powerbi/api";
    private static string authorityUri = "https://login.windows.net/common/oauth2/authorize";
    /// <summary>
    /// Holds the same URL as the next field; GetDatasets issues a GET to this one, and
    /// CreateDataset issues a POST to the next.
    /// </summary>
    private static string powerBIApiUrl = "https://api.powerbi.com/v1.0/myorg/datasets";
    private static string powerBIDatasetsApiUrl = "https://api.powerbi.com/v1.0/myorg/datasets";
    /// <summary>
    /// Only GetToken sets this, so calling GetGroups before GetToken passes a null client id to the
    /// sign-in.
    /// </summary>
    private static string clientID;
    /// <summary>
    /// AcquireToken blocks until the user finishes the login window. Each call overwrites both
    /// token and clientID, and every later request uses the new token.
    /// </summary>
    public static void GetToken(string clientid)
    {
        clientID = clientid;
        var authenticationContext = new AuthenticationContext(authorityUri);
        // Trigger interactive Login window to enter user credentials
        var result = authenticationContext.AcquireToken(resourceUri, clientID, new Uri(redirectUri));
        token = result.AccessToken;
    }

    /// <summary>
    /// Data, table and column give the shape of a dataset definition; the ArrayList fields
    /// serialize as JSON arrays under their lowercase field names.
    /// </summary>
    public class Data
    {
        public string name;
        public ArrayList tables = new ArrayList();
    }

    /// <summary>
    /// Also used as the target type when GetTables parses the tables response.
    /// </summary>
    public class table
    {
        public string name;
        public ArrayList columns = new ArrayList();
    }

    public class column
    {
        public string name;
        public string dataType;
    }

    /// <summary>
    /// Serializes to
    /// {"name":"SalesMarketing","tables":[{"name":"Product","columns":[{"name":"ProductID","dataType":"Int64"}]}]},
    /// a string that can be passed to CreateDataset.
    /// </summary>
    public static string proba()
    {
        Data data = new Data() { name = "SalesMarketing" };
        table table = new table() { name = "Product" };
        column column1 = new column() { name = "ProductID", dataType = "Int64" };
        table.columns.Add(column1);
        data.tables.Add(table);
        return JsonConvert.SerializeObject(data);
    }

    public static void CreateDataset(string datasetJson)
    {
        HttpWebRequest httpWebRequest = WebRequest.Create(powerBIDatasetsApiUrl) as HttpWebRequest;
        httpWebRequest.KeepAlive = true;
        httpWebRequest.Method = "POST";
        httpWebRequest.ContentLength = 0;
        httpWebRequest.ContentType = "application/json";

        // Add token to the request header
        httpWebRequest.Headers.Add("Authorization", String.Format("Bearer {0}", token));

        Byte[] jsonArray = Encoding.UTF8.GetBytes(datasetJson);
        // The header needs the UTF-8 byte count, not the character count; "é" counts as one
        // character but two bytes. This replaces the zero set above.
        httpWebRequest.ContentLength = jsonArray.Length;

        using (Stream stream = httpWebRequest.GetRequestStream())
        {
            // Write the dataset from the datasetJson string
            stream.Write(jsonArray, 0, jsonArray.Length);

            // GetResponse throws WebException on an error status, and nothing here catches it, so
            // failures reach the caller. The response is read for nothing and closed at once to
            // free the connection.
            HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse;
            httpWebResponse.Close();
        }
    }

    public class Datasets
    {
        public dataset[] value { get; set; }
    }
    public class dataset
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
    public static dataset[] GetDatasets()
    {
        HttpWebRequest httpWebRequest = WebRequest.Create(powerBIApiUrl) as HttpWebRequest;
        httpWebRequest.KeepAlive = true;
        httpWebRequest.Method = "GET";
        httpWebRequest.ContentLength = 0;
        httpWebRequest.ContentType = "application/json";
        // Add token to the request header
        httpWebRequest.Headers.Add("Authorization", String.Format("Bearer {0}", token));

        // Without a catch, an error status throws out of this method. If the body has no "value"
        // member, the method returns null.
        Datasets resultat = null;
        using (HttpWebResponse httpResponse = httpWebRequest.GetResponse() as HttpWebResponse)
        {
            using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                string result = streamReader.ReadToEnd();
                var serializer = new JavaScriptSerializer();
                resultat = (Datasets)serializer.Deserialize(result, typeof(Datasets));
            }
        }
        return resultat.value;
    }

    public class Tables
    {
        public table[] value { get; set; }
    }

    public static table[] GetTables(string datasetId)
    {
        HttpWebRequest httpWebRequest = WebRequest.Create($"https://api.powerbi.com/v1.0/myorg/datasets/{datasetId}/tables") as HttpWebRequest;
        httpWebRequest.KeepAlive = true;
        httpWebRequest.Method = "GET";
        httpWebRequest.ContentLength = 0;
        httpWebRequest.ContentType = "application/json";
        // Add token to the request header
        httpWebRequest.Headers.Add("Authorization", String.Format("Bearer {0}", token));

        try
        {
            using (HttpWebResponse httpResponse = httpWebRequest.GetResponse() as HttpWebResponse)
            {
                using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    string result = streamReader.ReadToEnd();
                    var serializer = new JavaScriptSerializer();
                    Tables resultat = (Tables)serializer.Deserialize(result, typeof(Tables));
                    return resultat.value;
                }
            }

        }
        catch (WebException)
        {
            Console.WriteLine("NO api acces to table");
            Tables resultat = new Tables();
            return resultat.value;
        }
    }

    public class Groups
    {
        public group[] value { get; set; }
    }
    public class group
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
    /// <summary>
    /// Takes a fresh token with PromptBehavior.RefreshSession into a local that hides the static
    /// field, so the shared token used by the other calls is left unchanged.
    /// </summary>
    public static group[] GetGroups()
    {
        string redirectUri = "https://login.live.com/oauth20_desktop.srf";
        string resourceUri = "https://analysis.windows.net/powerbi/api";
        string authorityUri = "https://login.windows.net/common/oauth2/authorize";
        string powerBIApiUrl = "https://api.powerbi.com/v1.0/myorg/groups";

        string token;
        var authenticationContext = new AuthenticationContext(authorityUri);
        // Trigger interactive Login window to enter user credentials
        var result = authenticationContext.AcquireToken(resourceUri, clientID, new Uri(redirectUri), PromptBehavior.RefreshSession);
        token = result.AccessToken;

        HttpWebRequest httpWebRequest = WebRequest.Create(powerBIApiUrl) as HttpWebRequest;
        httpWebRequest.KeepAlive = true;
        httpWebRequest.Method = "GET";
        httpWebRequest.ContentLength = 0;
        httpWebRequest.ContentType = "application/json";
        // Add token to the request header
        httpWebRequest.Headers.Add("Authorization", String.Format("Bearer {0}", token));

        using (HttpWebResponse httpResponse = httpWebRequest.GetResponse() as HttpWebResponse)
        {
            using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                string result1 = streamReader.ReadToEnd();
                var serializer = new JavaScriptSerializer();
                Groups resultat = (Groups)serializer.Deserialize(result1, typeof(Groups));
                return resultat.value;
            }
        }
    }

    /// <summary>
    /// Scans every dataset with an exact, case-sensitive match and does not stop at the first hit.
    /// If datasets A→"1", B→"2" and A→"3" exist, asking for "A" returns "3". If nothing matches, it
    /// returns null.
    /// </summary>
    public static string GetDatasetId(string datasetName)
    {
        Datasets datasets = new Datasets();
        datasets.value = GetDatasets();
        string result = null;
        for (int i = 0; i < datasets.value.Length; i++)
        {
            if (datasets.value[i].Name == datasetName)
            {
                result = datasets.value[i].Id;
            }

        }
        return result;
    }

    /// <summary>
    /// Serializing an instance with Json.NET gives {"rows":[...]}, with the added items written in
    /// order.
    /// </summary>
    public class row
    {
        public ArrayList rows = new ArrayList();
    }

    /// <summary>
    /// The dataset id and table name are inserted into the URL path as they are. rowsJson is sent
    /// unchanged, with the same header, length and response handling as CreateDataset.
    /// </summary>
    public static void AddRows(string datasetId, string tableName, string rowsJson)
    {

        HttpWebRequest httpWebRequest = WebRequest.Create($"https://api.powerbi.com/v1.0/myorg/datasets/{datasetId}/tables/{tableName}/rows") as HttpWebRequest;
        httpWebRequest.KeepAlive = true;
        httpWebRequest.Method = "POST";
        httpWebRequest.ContentLength = 0;
        httpWebRequest.ContentType = "application/json";

        // Add token to the request header
        httpWebRequest.Headers.Add("Authorization", String.Format("Bearer {0}", token));

        Byte[] jsonArray = Encoding.UTF8.GetBytes(rowsJson);
        httpWebRequest.ContentLength = jsonArray.Length;

        using (Stream stream = httpWebRequest.GetRequestStream())
        {
            // Write the rows from the rowsJson string
            stream.Write(jsonArray, 0, jsonArray.Length);

            HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse;
            httpWebResponse.Close();
        }
    }
}
