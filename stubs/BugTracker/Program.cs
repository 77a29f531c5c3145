// Stands in for the bug tracker's server: the part of its issue API that src/Jira.cs calls, served by a small program
// on this machine, which keeps each issue and its attachments in a folder of its own.
//   dotnet run --project stubs/BugTracker -- FOLDER [PORT]   (no port: a free one) prints the address to give the game
//   as BUGTRACKER_URL.
// POST rest/api/2/issue/ (Basic credentials; JSON "fields": project key, issue type, summary, description) makes the
// issue PROJECT-N, kept as FOLDER/PROJECT-N/issue.json, and answers 201 with its id, key and address ("self").
// POST rest/api/2/issue/PROJECT-N/attachments (multipart form data, X-Atlassian-Token: nocheck) keeps each file part
// as FOLDER/PROJECT-N/<its file name> and answers with the list of them (file name and size).
// Refused: no credentials (401), no summary or project (400), attachments without the token (403) or to an issue
// that isn't kept (404), any other request (404).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

static class Program
{
    const string IssuePath = "/rest/api/2/issue/";
    static string folder;

    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: BugTracker FOLDER [PORT]");
            return 2;
        }
        folder = Path.GetFullPath(args[0]);
        Directory.CreateDirectory(folder);
        HttpListener listener = Listen(args.Length > 1 ? int.Parse(args[1]) : 0);
        Console.WriteLine("tracker: listening on " + listener.Prefixes.First() + ", issues kept in " + folder);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            int status;
            string answer;
            try { status = Handle(context.Request, out answer); }
            catch (Exception e) { status = 500; answer = Error(e.Message); }
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
            Console.WriteLine("tracker: " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + status + " " + answer);
        }
    }

    // The given port, or the first free one from a random start.
    static HttpListener Listen(int port)
    {
        for (int tried = 0, at = port != 0 ? port : new Random().Next(20000, 60000); ; tried++, at++)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + at + "/");
            try
            {
                listener.Start();
                return listener;
            }
            catch (HttpListenerException)
            {
                if (port != 0 || tried > 100) throw;
            }
        }
    }

    static int Handle(HttpListenerRequest request, out string answer)
    {
        string path = request.Url.AbsolutePath;
        answer = Error("no such resource");
        if (request.HttpMethod != "POST" || !path.StartsWith(IssuePath)) return 404;
        string user = User(request.Headers["Authorization"]);
        if (user == null)
        {
            answer = Error("not signed in: Basic credentials needed");
            return 401;
        }
        byte[] body;
        using (MemoryStream copy = new MemoryStream())
        {
            request.InputStream.CopyTo(copy);
            body = copy.ToArray();
        }
        string[] rest = path.Substring(IssuePath.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        if (rest.Length == 0) return Create(request, body, user, out answer);
        if (rest.Length == 2 && rest[1] == "attachments") return Attach(request, body, rest[0], out answer);
        return 404;
    }

    // The user name of Basic credentials, or null.
    static string User(string authorization)
    {
        if (authorization == null || !authorization.StartsWith("Basic ")) return null;
        try
        {
            string pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
            return pair.Contains(':') ? pair.Substring(0, pair.IndexOf(':')) : null;
        }
        catch (FormatException)
        {
            return null;
        }
    }

    static int Create(HttpListenerRequest request, byte[] body, string user, out string answer)
    {
        JsonNode fields = JsonNode.Parse(body)?["fields"];
        string project = (string)fields?["project"]?["key"];
        string summary = (string)fields?["summary"];
        if (string.IsNullOrEmpty(project) || string.IsNullOrEmpty(summary))
        {
            answer = Error("an issue needs fields.project.key and fields.summary");
            return 400;
        }
        int id = Directory.GetDirectories(folder).Length + 1;
        string key = project + "-" + id;
        Directory.CreateDirectory(Path.Combine(folder, key));
        JsonObject issue = new JsonObject { ["id"] = id.ToString(), ["key"] = key, ["reporter"] = user, ["created"] = DateTime.UtcNow.ToString("o"), ["fields"] = fields.DeepClone() };
        File.WriteAllText(Path.Combine(folder, key, "issue.json"), issue.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        answer = new JsonObject { ["id"] = id.ToString(), ["key"] = key, ["self"] = BaseUrl(request) + IssuePath.TrimStart('/') + id }.ToJsonString();
        return 201;
    }

    static int Attach(HttpListenerRequest request, byte[] body, string key, out string answer)
    {
        string dir = Path.Combine(folder, Path.GetFileName(key));
        answer = Error("no issue " + key);
        if (!Directory.Exists(dir)) return 404;
        if (request.Headers["X-Atlassian-Token"] != "nocheck")
        {
            answer = Error("attachments need the header X-Atlassian-Token: nocheck");
            return 403;
        }
        string type = request.ContentType ?? "";
        int at = type.IndexOf("boundary=", StringComparison.Ordinal);
        if (!type.StartsWith("multipart/form-data") || at < 0)
        {
            answer = Error("attachments come as multipart/form-data");
            return 400;
        }
        JsonArray kept = new JsonArray();
        foreach (KeyValuePair<string, byte[]> file in Files(body, type.Substring(at + 9).Trim('"')))
        {
            File.WriteAllBytes(Path.Combine(dir, file.Key), file.Value);
            kept.Add(new JsonObject { ["filename"] = file.Key, ["size"] = file.Value.Length });
        }
        answer = kept.ToJsonString();
        return 200;
    }

    // The file parts of multipart form data: their file names and contents. Lines may end in CRLF or LF.
    static List<KeyValuePair<string, byte[]>> Files(byte[] body, string boundary)
    {
        List<KeyValuePair<string, byte[]>> files = new List<KeyValuePair<string, byte[]>>();
        byte[] mark = Encoding.ASCII.GetBytes("--" + boundary);
        for (int at = IndexOf(body, mark, 0); at >= 0;)
        {
            int next = IndexOf(body, mark, at + mark.Length);
            if (next < 0) break;
            int pos = LineEnd(body, at) + 1;
            string name = null;
            for (string line; pos < next && (line = Encoding.UTF8.GetString(body, pos, LineEnd(body, pos) - pos).TrimEnd('\r')) != ""; pos = LineEnd(body, pos) + 1)
            {
                int f = line.IndexOf("filename=\"", StringComparison.OrdinalIgnoreCase);
                if (line.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase) && f >= 0)
                    name = Path.GetFileName(line.Substring(f + 10, line.IndexOf('"', f + 10) - f - 10));
            }
            int start = LineEnd(body, pos) + 1, end = next;
            if (end > start && body[end - 1] == '\n') end--;
            if (end > start && body[end - 1] == '\r') end--;
            if (!string.IsNullOrEmpty(name) && start <= end) files.Add(new KeyValuePair<string, byte[]>(name, body.Skip(start).Take(end - start).ToArray()));
            at = next;
        }
        return files;
    }

    static int LineEnd(byte[] data, int from)
    {
        int at = Array.IndexOf(data, (byte)'\n', from);
        return at < 0 ? data.Length : at;
    }

    static int IndexOf(byte[] data, byte[] what, int from)
    {
        for (int i = from; i <= data.Length - what.Length; i++)
        {
            int j = 0;
            while (j < what.Length && data[i + j] == what[j]) j++;
            if (j == what.Length) return i;
        }
        return -1;
    }

    static string BaseUrl(HttpListenerRequest request)
    {
        return request.Url.GetLeftPart(UriPartial.Authority) + "/";
    }

    static string Error(string message)
    {
        return new JsonObject { ["errorMessages"] = new JsonArray(message) }.ToJsonString();
    }
}
