// Stand-in for the profile API and the credential web service, which can't be had here.
// It serves a journal of profile changes from a file, in pages, and keeps user codes and
// credentials in memory. Run: mono ProfileServer.exe [prefix] [journal file] [page size]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace Normero.Stubs
{
    public class ProfileServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<XmlElement> journal;
        private readonly int pageSize;
        private readonly Dictionary<string, string> userCodes = new Dictionary<string, string>();
        private readonly HashSet<string> credentials = new HashSet<string>();

        public ProfileServer(string prefix, string journalFile, int pageSize)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(journalFile);
            this.journal = doc.DocumentElement.ChildNodes.OfType<XmlElement>().ToList();
            this.pageSize = pageSize;
            listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:18123/";
            string journalFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "journal.xml");
            int pageSize = args.Length > 2 ? int.Parse(args[2]) : 2;
            ProfileServer server = new ProfileServer(prefix, journalFile, pageSize);
            server.Start();
            Console.WriteLine("Serving {0} from {1}, {2} entries a page.", prefix, journalFile, pageSize);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                NameValueCollection query = context.Request.QueryString;
                string answer;
                if (context.Request.Url.AbsolutePath == "/profile")
                    answer = Page(query);
                else
                    answer = Credential(context.Request.Url.AbsolutePath.Trim('/'), query["uuid"], query["usercode"],
                        context.Request.Headers["X-Ds-Signature"]);
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.KeepAlive = false;
                context.Response.ContentType = "text/xml";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        // The journal entries after start (or next) of the asked kind, at most max and a page.
        private string Page(NameValueCollection query)
        {
            long after = long.Parse(query["next"] ?? query["start"] ?? "0");
            int max = Math.Min(int.Parse(query["max"] ?? "0"), pageSize);
            string kind = query["personal"] == "1" ? "personal" : query["dsnet"] == "1" ? "dsnet" : null;
            List<XmlElement> entries = journal.Where(e => long.Parse(e.GetAttribute("id")) > after
                && (kind == null ? e.GetAttribute("personal") != "1" && e.GetAttribute("dsnet") != "1" : e.GetAttribute(kind) == "1")).ToList();
            List<XmlElement> sent = entries.Take(max).ToList();
            string id = sent.Count > 0 ? sent.Last().GetAttribute("id") : after.ToString();

            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("profile");
            root.SetAttribute("id", id);
            root.SetAttribute("count", sent.Count.ToString());
            root.SetAttribute("total", entries.Count.ToString());
            root.SetAttribute("next", entries.Count > sent.Count ? id : "");
            foreach (XmlElement entry in sent)
                root.AppendChild(doc.ImportNode(entry, true));
            doc.AppendChild(root);
            return doc.OuterXml;
        }

        private string Credential(string name, string uuid, string userCode, string signature)
        {
            lock (userCodes)
            {
                string error = "";
                string found = "";
                string known;
                if (string.IsNullOrEmpty(uuid) || string.IsNullOrEmpty(signature))
                    error = "uuid and signature are required";
                else if (name == "usercode")
                {
                    if (!userCodes.TryGetValue(uuid, out known))
                        userCodes[uuid] = known = new Random().Next(10000000, 99999999).ToString();
                    userCode = known;
                }
                else if (name == "checkcredential")
                    found = credentials.Contains(uuid + "/" + userCode) ? "1" : "0";
                else if (name == "createcredential" && userCodes.TryGetValue(uuid, out known) && known == userCode)
                    credentials.Add(uuid + "/" + userCode);
                else
                    error = name == "createcredential" ? "user code is not the UUID's" : "unknown call: " + name;

                XmlDocument doc = new XmlDocument();
                XmlElement response = doc.CreateElement("response");
                response.SetAttribute("status", error.Length == 0 ? "0" : "1");
                response.SetAttribute("error", error);
                response.SetAttribute("usercode", error.Length == 0 ? userCode ?? "" : "");
                response.SetAttribute("found", found);
                doc.AppendChild(response);
                return doc.OuterXml;
            }
        }
    }
}
