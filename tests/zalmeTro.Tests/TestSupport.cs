/*
 * Shared support for the tests. AppFolderTest gives each test a new temporary data folder, resets
 * the process-wide Settings and MediaItemManager around it, and writes RSS fixtures. User drives
 * Windows Forms from Application.Idle, answering each newly shown window with the next queued
 * action. WebServer serves byte arrays over HTTP on a loopback port. LogSink keeps Log sending to
 * a live local port, and Rows gives typed enumeration over FeedsDS tables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using quavaRen;
using zalmeTro.Core;

// Settings, Log and the forms are process-wide, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace zalmeTro.Tests
{
    /// <summary>Receives (and drops) the log lines, so that Log.Msg keeps working under Mono.</summary>
    static class LogSink
    {
        /// <summary>
        /// Bound to port 0 on loopback so the OS picks a free port; the socket is never read and
        /// lives as long as the process.
        /// </summary>
        static readonly UdpClient Receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

        public static void Use()
        {
            Log.setStaticPort(((IPEndPoint)Receiver.Client.LocalEndPoint).Port);
        }
    }

    static class Rows
    {
        public static IEnumerable<FeedsDS.FeedsDTRow> FeedRows(this FeedsDS feeds)
        {
            // Cast turns the untyped row collections into typed rows for LINQ.
            return feeds.FeedsDT.Rows.Cast<FeedsDS.FeedsDTRow>();
        }

        public static IEnumerable<FeedsDS.MediaItemDTRow> MediaItemRows(this FeedsDS feeds)
        {
            return feeds.MediaItemDT.Rows.Cast<FeedsDS.MediaItemDTRow>();
        }
    }

    /// <summary>A fresh data folder for each test, read by a fresh Settings.</summary>
    public abstract class AppFolderTest : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps each test's folder unique in the temp directory.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "zalmeTroTest" + Guid.NewGuid().ToString("N"));

        protected AppFolderTest()
        {
            LogSink.Use();
            Directory.CreateDirectory(Folder);
            // SessionAppFolder is set before Instance is cleared, so the next Settings reads and
            // writes in this folder.
            Settings.SessionAppFolder = Folder;
            Settings.Instance = null;
            MediaItemManager.Instance = null;
        }

        /// <summary>An RSS file in the data folder with the given items.</summary>
        protected string RssFile(string name, params string[] items)
        {
            string path = Path.Combine(Folder, name + ".xml");
            // The media namespace is declared so that Item can emit media:content elements.
            File.WriteAllText(path, "<rss version=\"2.0\" xmlns:media=\"http://search.yahoo.com/mrss/\"><channel><title>" + name
                + "</title>" + string.Join("", items) + "</channel></rss>");
            return path;
        }

        protected static string Item(string title, DateTime published, string url, bool enclosure = true)
        {
            string media = enclosure
                ? "<enclosure url=\"" + url + "\" type=\"audio/mpeg\" length=\"1000\" />"
                : "<media:content url=\"" + url + "\" type=\"audio/mpeg\" fileSize=\"1000\" />";
            // pubDate is written in UTC with the "r" (RFC 1123) format.
            return "<item><title>" + title + "</title><description>About " + title + "</description><link>http://example.invalid/"
                + title + "</link><pubDate>" + published.ToUniversalTime().ToString("r") + "</pubDate>" + media + "</item>";
        }

        public virtual void Dispose()
        {
            // Any pending Answers handler is removed first. Clearing the singletons then keeps
            // this test's state from reaching the next one.
            User.Stop();
            Settings.Instance = null;
            MediaItemManager.Instance = null;
            Settings.SessionAppFolder = null;
            // The folder may already be gone, as after the uninstall test.
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// Answers the windows that open, as a user would: each step acts on the next window that shows.
    /// </summary>
    static class User
    {
        /// <summary>
        /// The Idle handler currently installed, kept so Stop removes exactly that one.
        /// </summary>
        static EventHandler _idle;

        /// <summary>Windows already showing are left alone; a window is answered again only after another one.</summary>
        public static void Answers(params Action<Form>[] steps)
        {
            // Only one Answers sequence is live at a time; a new call replaces the previous
            // handler.
            Stop();
            var queue = new Queue<Action<Form>>(steps);
            // Windows visible now are recorded and never answered, so a window already open
            // doesn't take the next step.
            var showing = Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList();
            Form answered = null;
            _idle = (sender, e) =>
            {
                // Picks the last visible open form that is neither the one just answered nor in
                // the recorded list. The same form can be answered again once a different one has
                // been answered.
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f != answered && !showing.Contains(f));
                if (form == null) return;
                answered = form;
                Action<Form> step = queue.Dequeue();
                // The handler is removed before the last step runs. Idle still fires inside any
                // modal loop the step starts, and must not dequeue from an empty queue.
                if (queue.Count == 0) Stop();
                step(form);
            };
            Application.Idle += _idle;
        }

        public static void Stop()
        {
            Application.Idle -= _idle;
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches nested controls too and takes the first match; a missing name throws
            // IndexOutOfRangeException.
            return (T)parent.Controls.Find(name, true)[0];
        }

        /// <summary>Clicks the button with this name, or this text (a message box's).</summary>
        public static Action<Form> Click(string button)
        {
            return form => Press(form, button);
        }

        public static void Press(Form form, string button)
        {
            Control[] named = form.Controls.Find(button, true);
            // The fallback matches by text only among the form's direct child buttons, as with a
            // message box; First throws if none matches.
            Button found = named.Length > 0 ? (Button)named[0] : form.Controls.OfType<Button>().First(b => b.Text == button);
            found.PerformClick();
        }
    }

    /// <summary>Serves the given paths on 127.0.0.1 and counts the requests.</summary>
    sealed class WebServer : IDisposable
    {
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public int Requests;
        public readonly string Url;
        readonly HttpListener _listener = new HttpListener();

        public WebServer()
        {
            // Port 0 lets the OS pick a free port; the probe is stopped so the HttpListener prefix
            // can use that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once the listener is closed, which ends this thread.
                try { context = _listener.GetContext(); } catch { return; }
                Interlocked.Increment(ref Requests);
                byte[] body;
                // A path not found in Files gets a 404 with an empty body.
                lock (Files) { Files.TryGetValue(context.Request.Url.AbsolutePath, out body); }
                context.Response.StatusCode = body == null ? 404 : 200;
                if (body != null) context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
