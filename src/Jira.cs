/*
 * Files a bug report as a new issue on a REST issue tracker, then uploads the report's attachments
 * to that issue, using asynchronous HttpWebRequest callbacks. CreateIssue builds and serializes an
 * Issue, and RunQuery starts the POST. GetRequestStreamCallback writes the JSON body, and
 * GetResponseCallback hands the reply to Complete, which reads the new key and calls AttachFiles.
 * AttachFiles builds a multipart body whose upload runs through GetRequsetAfCallback and
 * GetResponseAfCallback to CompleteAttaching. The callbacks share progress through _status,
 * _postData, _content and _currentReport.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using UnityEngine;

public class Jira
{
    /// <summary>
    /// Receives the accumulated _status text once issue creation has been judged, which happens
    /// before the attachment upload finishes.
    /// </summary>
    public delegate void OnComplete(string status);

    const string Link = "https://bugtracker.example/";
    const string Username = "bugtracker";
    const string ProjectKey = "IB";

    /// <summary>
    /// Multipart body built by AttachFiles and read by GetRequsetAfCallback; each AttachFiles call
    /// replaces it.
    /// </summary>
    MemoryStream _content;
    ReportManager.Report _currentReport;
    OnComplete _onComplete;
    /// <summary>
    /// JSON body kept between RunQuery and GetRequestStreamCallback, because the callback only gets
    /// the request through AsyncState.
    /// </summary>
    string _postData;
    /// <summary>
    /// Every step appends to this, and nothing here clears it, so a second CreateIssue on the same
    /// instance extends the earlier text.
    /// </summary>
    string _status;        

    /// <summary>
    /// CreateIssue sets this to false. It becomes true in CompleteAttaching, on a reply without
    /// "key", or in a caught error, so polling it shows when the chain has stopped at one of those
    /// points.
    /// </summary>
    public bool IsProcessing
    {
        get;
        set;
    }

    /// <summary>
    /// Returns as soon as the POST is started, because the reply arrives on a callback thread.
    /// Results come back only through the callback and _status.
    /// </summary>
    public void CreateIssue(ReportManager.Report report, OnComplete callback)
    {
        _onComplete = callback;
        IsProcessing = false;
        _currentReport = report;
        _status += "Creating.";

        var newIssue = new Issue();
        // This callback is stored on the process-wide ServicePointManager, so it applies to every
        // later request in the process. It passes a certificate only when there are no policy
        // errors.
        ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback((sender,cert, chain,sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None);
        
        newIssue.fields.project.key = ProjectKey;
        newIssue.fields.issuetype.name = "Bug";
        newIssue.fields.summary = _currentReport.subject;

        // In .NET custom formats, '/' and ':' are the current culture's date and time separators.
        string time = "REPORT TIME:" + DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm:ss") + "\nBUILD : " + Svn.Revision + "\n";
        string platform = "PLATFORM : " + Application.platform + "\n";
        newIssue.fields.description = time + platform + "STEAM USER ID: " + SteamManager.UserID + "\nSTEAM NAME: " + SteamManager.UserName + "\n" + _currentReport.description;

        // Because the constructors create the nested objects, this serializes as
        // {"fields":{"project":{"key":"IB"},"issuetype":{"name":"Bug"},"summary":...,"description":...}}.
        var data = JsonConvert.SerializeObject(newIssue);

        var requset = WebRequest.Create(GetUrl()) as HttpWebRequest;
        if (requset != null)
        {
            requset.Headers.Add("Authorization", "Basic " + GetEncodedCredentials());
            requset.ContentType = "application/json";
            requset.UserAgent = "NavalAction";
            requset.Accept = "application/json, application/xml, text/json, text/x-json, text/javascript, text/xml";
            requset.Method = "POST";            

            // Nothing later in this method runs for the request; the callbacks carry on from here.
            RunQuery(requset, data);
        }
        else
        {
            _status += "Error #226";
            IsProcessing = true;
        }
        
    }

    /// <summary>
    /// Uploads all attachments in one multipart/form-data POST. The whole body is built in memory
    /// first so that ContentLength can be set before sending.
    /// </summary>
    void AttachFiles(string issueKey)
    {        
        // Produces "----------" followed by the Guid's 32 hex digits with no hyphens.
        var fileBoundary = string.Format("----------{0:N}", Guid.NewGuid());
        try
        {
            _content = new MemoryStream();
            var sw = new StreamWriter(_content);
            foreach (var att in _currentReport.attachments)
            {
                // Attachments with no stream are skipped, so an empty list gives a body holding
                // only the closing boundary.
                if (att.stream == null) continue;
                sw.WriteLine("--{0}", fileBoundary);
                sw.WriteLine("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"", "file", att.fileName);
                sw.WriteLine("Content-Type: {0}", att.contentType);
                sw.WriteLine();
                // The writer buffers text, so it must be flushed before raw bytes go straight into
                // _content, or the part headers would land after the file data.
                sw.Flush();
                att.stream.WriteTo(_content);
                sw.WriteLine();
            }
            
            // A boundary ending in "--" closes the multipart body. This flush also writes the last
            // part's trailing newline.
            sw.WriteLine("--" + fileBoundary + "--");
            sw.Flush();
            _content.Seek(0, SeekOrigin.Begin);


            // For the key "IB-12" this gives the base URL followed by
            // "rest/api/2/issue/IB-12/attachments".
            var requset = WebRequest.Create(GetUrl(issueKey + "/attachments")) as HttpWebRequest;
            if (requset != null)
            {
                requset.ContentType = String.Format("multipart/form-data; boundary={0}", fileBoundary);

                requset.KeepAlive = true;
                requset.Headers.Add("X-Atlassian-Token", "nocheck");
                requset.Headers.Add("Authorization", "Basic " + GetEncodedCredentials());
                requset.UserAgent = "NavalAction BugReporter V0.1";
                requset.Accept = "application/json, application/xml, text/json, text/x-json, text/javascript, text/xml";
                // This is the full buffer length, which matches what MemoryStream.WriteTo sends in
                // GetRequsetAfCallback.
                requset.ContentLength = _content.Length;
                requset.Method = "POST";

                requset.BeginGetRequestStream(GetRequsetAfCallback, requset);

                
            }
            
        }
        catch (Exception e)
        {
            Debug.Log(e.Message + " " + e.StackTrace);
            IsProcessing = true;
            _status += "Error #225";
        }
        
        
    }

    /// <summary>
    /// Does nothing when data is null, so a request without a body is never sent and no callback
    /// runs.
    /// </summary>
    void RunQuery(HttpWebRequest request, string data = null)
    {
        if (data == null) return;

        _postData = data;       

        request.BeginGetRequestStream(GetRequestStreamCallback, request);
    }

    /// <summary>
    /// Copies the prepared multipart buffer into the request stream and closes the buffer, then
    /// waits for the attachment reply.
    /// </summary>
    void GetRequsetAfCallback(IAsyncResult iar)
    {
        _status += "GetRequsetAFCallback";
        try
        {
            var request = (HttpWebRequest)iar.AsyncState;
            _content.WriteTo(request.EndGetRequestStream(iar));
            _content.Close();
            request.BeginGetResponse(GetResponseAfCallback, request);
        }
        catch
        {
            IsProcessing = true;
            _status += "Error #223";
            Debug.Log("<color=red> " + _status + "</color>");
            
        }
        
    }

    /// <summary>
    /// Passes the attachment reply text to CompleteAttaching. If the response has no stream,
    /// nothing updates IsProcessing.
    /// </summary>
    void GetResponseAfCallback(IAsyncResult iar)
    {
        _status += "GetResponseAFCallback";
        try
        {
            var request = (HttpWebRequest) iar.AsyncState;
            var response = (HttpWebResponse) request.EndGetResponse(iar);
            var stream = response.GetResponseStream();
            if (stream != null)
            {
                var reader = new StreamReader(stream);
                var responseString = reader.ReadToEnd();
                reader.Close();
                CompleteAttaching(responseString);
            }
        }
        catch
        {
            IsProcessing = true;
            _status += "Error #GetResponseAFCallback";
            Debug.Log("<color=red> " + _status + "</color>");                
        }
        
    }

    /// <summary>
    /// Closing the writer also closes the request stream, which has to happen before
    /// BeginGetResponse sends the request.
    /// </summary>
    void GetRequestStreamCallback(IAsyncResult iar)
    {
        _status += "GetRequestStreamCallback";
        try
        {
            var request = (HttpWebRequest) iar.AsyncState;
            var writer = new StreamWriter(request.EndGetRequestStream(iar));
            Debug.Log("<color=green> " + _postData + "</color>");

            writer.Write(_postData);
            writer.Close();
            request.BeginGetResponse(GetResponseCallback, request);
        }
        catch (Exception f)
        {
            IsProcessing = true;
            _status += "Error #224";
            Debug.Log("<color=red> " + f.Message + " " + f.StackTrace + "</color>");
        }

        
    }

    /// <summary>
    /// A non-success HTTP status makes EndGetResponse throw a WebException, which lands in the
    /// catch.
    /// </summary>
    void GetResponseCallback(IAsyncResult iar)
    {
        _status += "GetResponseCallback";
        Debug.Log("<color=green> " + _status + "</color>");
        try
        {
            var request = (HttpWebRequest)iar.AsyncState;
            var response = (HttpWebResponse)request.EndGetResponse(iar);
            var stream = response.GetResponseStream();

            Debug.Log("<color=green>1. " + _status + "</color>");

            if (stream != null)
            {
                var reader = new StreamReader(stream);            
                string responseString = reader.ReadToEnd();

                Debug.Log("<color=green>2. " + responseString + "</color>");

                reader.Close();

                Complete(responseString);
            }        
        }
        catch
        {
            IsProcessing = true;
            _status += "Error #GetResponseCallback";
            Debug.Log("<color=red> " + _status + "</color>");
        }
    }

    /// <summary>
    /// Any reply containing the substring "key" counts as a created issue and is deserialized for
    /// its Key. The callback fires in both cases, right after AttachFiles has only started its
    /// upload.
    /// </summary>
    void Complete(string r)
    {
        if (r.Contains("key"))
        {
            var newIssue = JsonConvert.DeserializeObject<CreatedIssue>(r);
            _status += "Created!";   
            AttachFiles(newIssue.Key);            
        }
        else
        {
            _status += "Doesn't created!";
            IsProcessing = true;
        }

        Debug.Log("<color=green>3. " + _status + "</color>");

        if (_onComplete != null)
        {
            _onComplete(_status);
        }
    }

    void CompleteAttaching(string r)
    {
        // Success is judged only by whether the reply text contains "filename".
        _status += r.Contains("filename") ? "Complete!" : "Can't attach.";
        IsProcessing = true;
    }

    /// <summary>
    /// Arguments are appended directly after the base, so BUGTRACKER_URL needs a trailing slash
    /// like the default. With no arguments, this is the issue-creation endpoint.
    /// </summary>
    string GetUrl(string arguments = "")
    {
        // BUGTRACKER_URL, if set, points the reports at another tracker (stubs/BugTracker on this machine).
        return (Environment.GetEnvironmentVariable("BUGTRACKER_URL") ?? Link) + "rest/api/2/issue/" + arguments;
    }

    /// <summary>
    /// Builds the Basic auth value by encoding "user:password" as UTF-8 and then Base64; for
    /// example, "a:b" becomes "YTpi".
    /// </summary>
    string GetEncodedCredentials()
    {
        // The tracker account comes from BUGTRACKER_USER (else Username) and BUGTRACKER_PASSWORD; no password is kept in the code.
        var mergedCredentials = string.Format("{0}:{1}", Environment.GetEnvironmentVariable("BUGTRACKER_USER") ?? Username, Environment.GetEnvironmentVariable("BUGTRACKER_PASSWORD"));
        byte[] byteCredentials = UTF8Encoding.UTF8.GetBytes(mergedCredentials);
        return Convert.ToBase64String(byteCredentials);
    }
}

/// <summary>
/// Request body for issue creation. The constructor creates Fields so that callers can set nested
/// values without null checks.
/// </summary>
public class Issue
{
    public Issue()
    {
        fields = new Fields();
    }

    public Fields fields { get; private set; }
}

/// <summary>
/// Json.NET writes these lower-case property names unchanged as the JSON field names.
/// </summary>
public class Fields
{
    public Fields()
    {
        project = new Project();
        issuetype = new IssueType();
    }

    public Project project { get; private set; }
    public IssueType issuetype { get; private set; }
    public string summary { get; set; }
    public string description { get; set; }
}

/// <summary>
/// Reply to issue creation, of which only Key is used, to address the attachment upload.
/// </summary>
public class CreatedIssue
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("key")]
    public string Key { get; set; }

    [JsonProperty("self")]      
    public string Self { get; set; }
}

public class Project
{
    public string key { get; set; }
}

public class IssueType
{
    public string name { get; set; }
}
