// Stand-in for the web servers the Launcher and the Toolkit call (accounts, store and licences, content, news, logs, analytics):
// one small HTTP server on this machine that answers a request for http://127.0.0.1:PORT/HOST/PATH as HOST would answer PATH.
// Sign-in keeps the accounts registered through it; every licence, key, trial or product check refuses; files come from its folder.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace Servers
{
    public class Program
    {
        /// <summary>Usage: Servers.exe PORT [DATA_FOLDER [FTP_PORT]]. The folder holds accounts.txt, store-packs.txt, files/HOST/PATH, what is posted (posted/) and what is uploaded by FTP (uploads/ftp/).</summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            string data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerData");
            HttpListener listener = Serve(port, data);
            Console.WriteLine("Serving " + data + " on http://127.0.0.1:" + port + "/ (set ARKEN_WEB_BASE to this address)");
            if (args.Length > 2)
            {
                Ftp.Serve(int.Parse(args[2]), data);
                Console.WriteLine("FTP on ftp://127.0.0.1:" + args[2] + " (set ARKEN_FTP_BASE to this address)");
            }
            while (listener.IsListening) System.Threading.Thread.Sleep(500);
        }

        /// <summary>Answers on http://127.0.0.1:PORT/ from a background thread until the listener is stopped (tests start it so).</summary>
        public static HttpListener Serve(int port, string data)
        {
            var server = new Program(data);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var thread = new System.Threading.Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    try { server.Handle(context); }
                    catch (Exception e) { Console.WriteLine("Error: " + e.Message); context.Response.StatusCode = 500; context.Response.Close(); }
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        readonly string data;
        readonly object fileLock = new object();
        /// <summary>The secrets handed out at sign-in, by user (lower-cased); product checks send the secret as userpass.</summary>
        readonly Dictionary<string, string> secrets = new Dictionary<string, string>();

        public Program(string data)
        {
            this.data = data;
            Directory.CreateDirectory(data);
        }

        void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string[] parts = request.Url.AbsolutePath.TrimStart('/').Split(new[] { '/' }, 2);
            string host = parts[0].ToLowerInvariant();
            string path = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
            byte[] body;
            using (var ms = new MemoryStream()) { request.InputStream.CopyTo(ms); body = ms.ToArray(); }
            NameValueCollection form = ReadForm(request.ContentType, body);
            Console.WriteLine(request.HttpMethod + " " + host + "/" + path);

            int status = 200;
            byte[] reply = Answer(host, path, request.HttpMethod, form, body, ref status, request.Headers["Range"], request.QueryString);
            context.Response.StatusCode = status;
            if (reply != null)
            {
                // A HEAD answer tells the length of what GET would send (the downloader sizes files so).
                context.Response.ContentLength64 = reply.Length;
                if (request.HttpMethod != "HEAD") context.Response.OutputStream.Write(reply, 0, reply.Length);
            }
            context.Response.Close();
        }

        /// <summary>What HOST answers for PATH; status is set for files that are missing.</summary>
        public byte[] Answer(string host, string path, string method, NameValueCollection form, byte[] body, ref int status, string range = null, NameValueCollection query = null)
        {
            if (host == "www.syrinscape.com" && path.StartsWith("online/frontend-api/"))
                return Syrinscape(path.Substring("online/frontend-api/".Length).Trim('/').Split('/'), method, query ?? new NameValueCollection(), form, ref status);
            string file = path.Split('/').Last();
            switch (file)
            {
                case "software-auth.php": return Text(SignIn(form["username"], form["userpass"]));
                case "RegisterUser.php": return Text(Register(form["username"], form["userpass"], form["useremail"]));
                case "ProductCheckSecure.php":
                    // Nothing is owned and no trial starts: a known user gets an empty product list, anyone else NO USER.
                    if (form["mode"] == "starttrial" || !Known(form["username"], form["userpass"])) return Text("NO USER");
                    return Text("");
                case "GetStoreContentPacks.php": return Text(ReadData("store-packs.txt"));
                case "RegisterKey.php":
                    Keep("keys.log", form);
                    return Text(Known(form["username"], null) ? "E2" : "E1");
                case "key-manager.php":
                    Keep("keys.log", form);
                    return Text("NO KEY");
                case "ProductCheck.php": Keep("licensing.log", form); return Text("");
                case "feedback.php": Keep("feedback.log", form); return Text("");
                case "analytics.php": Keep("analytics.log", form); return Text("1");
                case "UploadErrroLog.php":
                    Keep("logs.log", form);
                    return Text("1");
            }
            if (method == "POST") { Keep(host + ".log", form); return Text(""); }
            string local = Path.Combine(data, "files", host, path.Replace('/', Path.DirectorySeparatorChar));
            if (host == "google.com" || host == "www.google.com") return Text("online");
            if (!File.Exists(local)) { status = 404; return Text("Not found"); }
            byte[] content = File.ReadAllBytes(local);
            if (range != null && range.StartsWith("bytes="))
            {
                long from = long.Parse(range.Substring(6).Split('-')[0]);
                status = 206;
                return content.Skip((int)Math.Min(from, content.Length)).ToArray();
            }
            return content;
        }

        /// <summary>The sound service's player state (global volume, stopped), as PATCHes left it.</summary>
        readonly Dictionary<string, string> syrinscapeState = new Dictionary<string, string> { { "volume", "1" }, { "stopped", "false" } };

        /// <summary>
        /// The sound service: only a token listed in syrinscape-tokens.txt is let in (others get 401). Lists are JSON files:
        /// syrinscape/soundsets.json, syrinscape/global-elements.json, and per soundset syrinscape/moods/UUID.json and
        /// syrinscape/elements/UUID.json. The global state answers what PATCHes set; play, stop and volume requests are kept
        /// in posted/syrinscape.log.
        /// </summary>
        byte[] Syrinscape(string[] api, string method, NameValueCollection query, NameValueCollection form, ref int status)
        {
            string token = query["auth_token"];
            if (string.IsNullOrEmpty(token) || !ReadData("syrinscape-tokens.txt").Split('\n').Contains(token))
            {
                status = 401;
                return Text("{\"detail\":\"Invalid token.\"}");
            }
            if (api[0] == "state")
            {
                lock (fileLock)
                {
                    if (method == "PATCH")
                        foreach (string key in form.AllKeys) syrinscapeState[key] = form[key];
                    return Text("{" + string.Join(",", syrinscapeState.Select(kv => "\"" + kv.Key + "\":" + kv.Value)) + "}");
                }
            }
            string action = api.Last();
            if (action == "play" || action == "stop" || action == "set_current_volume")
            {
                var kept = new NameValueCollection(form) { { "request", method + " " + string.Join("/", api) } };
                Keep("syrinscape.log", kept);
                return Text("{}");
            }
            string list = api.Length == 1 && query["soundset__uuid"] != null ? api[0] + "/" + query["soundset__uuid"] : string.Join("/", api);
            string file = Path.Combine(data, "syrinscape", list.Replace('/', Path.DirectorySeparatorChar) + ".json");
            if (list.Contains("..") || !File.Exists(file)) { status = 404; return Text("{\"detail\":\"Not found.\"}"); }
            return File.ReadAllBytes(file);
        }

        static byte[] Text(string s) { return Encoding.UTF8.GetBytes(s ?? ""); }

        string ReadData(string name)
        {
            string p = Path.Combine(data, name);
            return File.Exists(p) ? File.ReadAllText(p).Replace("\r\n", "\n").TrimEnd('\n') : "";
        }

        /// <summary>Accounts are kept one a line: user|password|email.</summary>
        List<string[]> Accounts()
        {
            return ReadData("accounts.txt").Split('\n').Where(l => l.Length > 0).Select(l => l.Split('|')).ToList();
        }

        internal bool Known(string user, string password)
        {
            string secret;
            lock (fileLock) secrets.TryGetValue((user ?? "").ToLowerInvariant(), out secret);
            return Accounts().Any(a => string.Equals(a[0], user, StringComparison.OrdinalIgnoreCase) && (password == null || a[1] == password || (secret != null && secret == password)));
        }

        string Secret(string user)
        {
            string secret = Guid.NewGuid().ToString("N");
            lock (fileLock) secrets[user.ToLowerInvariant()] = secret;
            return secret;
        }

        string SignIn(string user, string password)
        {
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password)) return "-1";
            string[] account = Accounts().FirstOrDefault(a => string.Equals(a[0], user, StringComparison.OrdinalIgnoreCase));
            if (account == null || account[1] != password) return "-2";
            return account[0] + "|" + Secret(account[0]);
        }

        string Register(string user, string password, string email)
        {
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(email) || user.Contains("|") || password.Contains("|")) return "0";
            lock (fileLock)
            {
                List<string[]> accounts = Accounts();
                if (accounts.Any(a => string.Equals(a[0], user, StringComparison.OrdinalIgnoreCase))) return "Sorry, that username already exists!";
                if (accounts.Any(a => a.Length > 2 && string.Equals(a[2], email, StringComparison.OrdinalIgnoreCase))) return "Sorry, that email address is already used!";
                File.AppendAllText(Path.Combine(data, "accounts.txt"), user + "|" + password + "|" + email + "\n");
            }
            return user + "|" + Secret(user);
        }

        /// <summary>Keeps what was posted, one form a line, in posted/NAME.</summary>
        void Keep(string name, NameValueCollection form)
        {
            string folder = Path.Combine(data, "posted");
            Directory.CreateDirectory(folder);
            string line = string.Join("&", form.AllKeys.Select(k => k + "=" + Uri.EscapeDataString(form[k] ?? "")));
            lock (fileLock) File.AppendAllText(Path.Combine(folder, name), DateTime.UtcNow.ToString("o") + " " + line + "\n");
        }

        /// <summary>Reads an urlencoded or multipart form; a multipart file part is kept as its text.</summary>
        public static NameValueCollection ReadForm(string contentType, byte[] body)
        {
            var form = new NameValueCollection();
            if (contentType == null || body.Length == 0) return form;
            if (contentType.StartsWith("application/x-www-form-urlencoded"))
                return HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
            int b = contentType.IndexOf("boundary=");
            if (!contentType.StartsWith("multipart/form-data") || b < 0) return form;
            string boundary = "--" + contentType.Substring(b + 9).Trim('"');
            string text = Encoding.UTF8.GetString(body);
            foreach (string section in text.Split(new[] { boundary }, StringSplitOptions.None))
            {
                int split = section.IndexOf("\r\n\r\n");
                if (split < 0) continue;
                string head = section.Substring(0, split);
                int n = head.IndexOf("name=\"");
                if (n < 0) continue;
                string name = head.Substring(n + 6, head.IndexOf('"', n + 6) - n - 6);
                string value = section.Substring(split + 4);
                if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
                form[name] = value;
            }
            return form;
        }
    }
}
