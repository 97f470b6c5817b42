/*
 * Tests the quavaRen Updater and Log directly. A local WebServer serves manifests built by
 * Manifest, and the non-public HasUpdate is called through reflection to see how versions and
 * locale URLs are read. CheckUpdates is tested for its day rule and its force flag, and Log for
 * the UDP datagrams it sends.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using quavaRen;
using Xunit;

namespace zalmeTro.Tests
{
    public class QuavaRenTests
    {
        public QuavaRenTests()
        {
            // Log is process-wide, so each test starts with it pointed at the shared sink.
            LogSink.Use();
        }

        /// <summary>
        /// Builds a manifest with default and sv-SE update URLs, the given version, and a default
        /// file URL.
        /// </summary>
        static byte[] Manifest(int version, string svUrl, string defaultUrl)
        {
            return Encoding.UTF8.GetBytes("<ManifestData><LU><LN>default</LN><U>" + defaultUrl + "</U></LU>"
                + "<LU><LN>sv-SE</LN><U>" + svUrl + "</U></LU><AV>" + version + "</AV>"
                + "<FU><LN>default</LN><U>http://example.invalid/setup.exe</U></FU></ManifestData>");
        }

        static bool HasUpdate(Updater updater)
        {
            // HasUpdate is non-public, so it is found by name through reflection; renaming it
            // breaks these tests only at run time.
            return (bool)typeof(Updater).GetMethod("HasUpdate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(updater, null);
        }

        [Fact]
        public void ManifestChoosesLocaleUrlAndComparesVersions()
        {
            using (var web = new WebServer())
            {
                web.Files["/m.xml"] = Manifest(0, web.Url + "sv.xml", web.Url + "all.xml");
                string newUrl = null;
                // The address is given without .xml, yet the sv-SE URL is still reported, so the
                // Updater must have requested m.xml. Any other path gets a 404.
                var swedish = new Updater(web.Url + "m", DateTime.Today, "sv-SE");
                swedish.NewManifestUrl += url => newUrl = url;
                Assert.False(HasUpdate(swedish));
                Assert.Equal(web.Url + "sv.xml", newUrl);

                var english = new Updater(web.Url + "m.xml", DateTime.Today, "en-US");
                english.NewManifestUrl += url => newUrl = url;
                Assert.False(HasUpdate(english));
                Assert.Equal(web.Url + "all.xml", newUrl);

                // Version int.MaxValue makes the manifest newer than any build. When HasUpdate is
                // true, no new manifest URL is reported.
                web.Files["/m.xml"] = Manifest(int.MaxValue, web.Url + "m.xml", web.Url + "m.xml");
                newUrl = null;
                var newer = new Updater(web.Url + "m.xml", DateTime.Today, "sv-SE");
                newer.NewManifestUrl += url => newUrl = url;
                Assert.True(HasUpdate(newer));
                Assert.Null(newUrl);

                // A manifest holding only a version still reports an update, while a truncated
                // document gives false instead of throwing.
                web.Files["/m.xml"] = Encoding.UTF8.GetBytes("<ManifestData><AV>" + int.MaxValue + "</AV></ManifestData>");
                Assert.True(HasUpdate(new Updater(web.Url + "m.xml", DateTime.Today, "sv-SE")));

                web.Files["/m.xml"] = Encoding.UTF8.GetBytes("<ManifestData><AV>");
                Assert.False(HasUpdate(new Updater(web.Url + "m.xml", DateTime.Today, "sv-SE")));
            }
        }

        [Fact]
        public void CheckUpdatesRunsOnlyEightDaysAfterTheLastCheckUnlessForced()
        {
            using (var web = new WebServer())
            {
                web.Files["/m.xml"] = Manifest(0, web.Url + "next.xml", web.Url + "next.xml");
                // Eight days after the last check is not yet due, so no request reaches the server
                // within half a second. Nine days, or force, does fire NewManifestUrl.
                var recent = new Updater(web.Url + "m.xml", DateTime.Today.AddDays(-8), "sv-SE");
                recent.CheckUpdates(false);
                Thread.Sleep(500);
                Assert.Equal(0, web.Requests);

                foreach (bool force in new[] { false, true })
                {
                    var checkedAt = new ManualResetEvent(false);
                    var updater = new Updater(web.Url + "m.xml", force ? DateTime.Today : DateTime.Today.AddDays(-9), "sv-SE");
                    updater.NewManifestUrl += url => checkedAt.Set();
                    updater.CheckUpdates(force);
                    Assert.True(checkedAt.WaitOne(10000));
                }
            }
        }

        [Fact]
        public void LogSendsEachLineToTheSetPort()
        {
            using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                receiver.Client.ReceiveTimeout = 5000;
                Log.setStaticPort(((IPEndPoint)receiver.Client.LocalEndPoint).Port);
                Log.Msg("first");
                Log.Msg("second");
                IPEndPoint from = null;
                // Each line is prefixed with the sending thread's managed id and a space, and
                // arrives as UTF-16.
                string id = Thread.CurrentThread.ManagedThreadId + " ";
                Assert.Equal(id + "first", Encoding.Unicode.GetString(receiver.Receive(ref from)));
                Assert.Equal(id + "second", Encoding.Unicode.GetString(receiver.Receive(ref from)));
                // Log is pointed back at the shared sink before this receiver closes.
                LogSink.Use();
            }
        }
    }
}
