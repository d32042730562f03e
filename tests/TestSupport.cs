/*
 * What the tests share: a temporary game folder, an HTTP site serving a manifest and its files on
 * 127.0.0.1, a UI thread for the forms, and clicks sent through a form's own mouse handling.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MuLauncher.Tests
{
    static class TestSupport
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "mulauncher-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static string Hash(byte[] bytes)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Manifest.ToHex(sha.ComputeHash(bytes));
            }
        }

        /// <summary>
        /// Mono's WinForms takes no message loop on a new thread once one has ended, so every
        /// test's forms run on this one thread. It has no synchronization context, so the forms
        /// install WinForms' own, and it is a background thread, so a hung dialog cannot keep the
        /// run alive.
        /// </summary>
        static readonly BlockingCollection<Action> uiWork = new BlockingCollection<Action>();

        static TestSupport()
        {
            Thread thread = new Thread(() =>
            {
                foreach (Action work in uiWork.GetConsumingEnumerable()) work();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void RunUi(Action action)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                uiWork.Add(() =>
                {
                    try { action(); }
                    catch (Exception ex) { error = ex; }
                    done.Set();
                });
                Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "the form did not close in time");
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Presses and releases the left button at a logical point, as the mouse would.
        /// </summary>
        public static void Click(Control control, float scale, int x, int y)
        {
            MouseEventArgs args = new MouseEventArgs(MouseButtons.Left, 1, (int)(x * scale), (int)(y * scale), 0);
            foreach (string name in new[] { "OnMouseDown", "OnMouseUp" })
            {
                typeof(Control).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { args });
            }
        }
    }

    /// <summary>
    /// An update server on 127.0.0.1: manifest.json is the Manifest field as it stands, each added
    /// file is served under files/, and every request path is recorded.
    /// </summary>
    sealed class TestSite : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        public readonly Manifest Manifest = new Manifest { Version = "1.0", Files = new List<ManifestEntry>(), News = new List<NewsItem>() };
        public readonly List<string> Requests = new List<string>();
        public readonly string Url;

        public TestSite()
        {
            int port = TestSupport.FreePort();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Url = "http://127.0.0.1:" + port + "/manifest.json";
            Task.Run(Serve);
        }

        public ManifestEntry Add(string path, string text, bool onlyIfMissing = false)
        {
            return Add(path, Encoding.UTF8.GetBytes(text), onlyIfMissing);
        }

        public ManifestEntry Add(string path, byte[] bytes, bool onlyIfMissing = false)
        {
            files[path] = bytes;
            ManifestEntry entry = new ManifestEntry { Path = path, Size = bytes.Length, Sha256 = TestSupport.Hash(bytes), OnlyIfMissing = onlyIfMissing };
            Manifest.Files.Add(entry);
            return entry;
        }

        async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
                lock (Requests) Requests.Add(path);
                byte[] body;
                if (path == "manifest.json") body = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(Manifest));
                else if (!path.StartsWith("files/") || !files.TryGetValue(path.Substring(6), out body)) body = null;
                context.Response.StatusCode = body == null ? 404 : 200;
                if (body != null) context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
