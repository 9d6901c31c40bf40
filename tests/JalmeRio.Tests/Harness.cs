using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Text.Json.Nodes;
using System.Threading;

namespace JalmeRio.Tests
{
    /// <summary>The stand-in server and phone, started as the processes they are.</summary>
    public static class Harness
    {
        static readonly string Root = FindRoot();
        static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;

        public static string Data(string file) => Path.Combine(AppContext.BaseDirectory, "data", file);

        static string FindRoot()
        {
            var folder = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "JalmeRio.sln"))) folder = folder.Parent;
            return folder.FullName;
        }

        internal static string Dll(string project) => Path.Combine(Root, "stubs", project, "bin", Configuration, "net10.0", project + ".dll");

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string NewAppData()
        {
            var folder = Path.Combine(Path.GetTempPath(), "jalmerio-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Runs the phone with these steps and gives the screen after each command (index 0 is
        /// the screen at start). A step is a command line, or an action run once the phone has done
        /// every command before it (such as stopping the server).</summary>
        public static Screens RunPhone(string appData, string server, params object[] steps)
        {
            var start = new ProcessStartInfo("dotnet", "\"" + Dll("Phone") + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            start.Environment["APP_DATA"] = appData;
            start.Environment["JALMERIO_SERVER"] = server;
            using var phone = Process.Start(start);
            var output = new StringBuilder();
            phone.OutputDataReceived += (s, e) => { lock (output) output.Append(e.Data).Append('\n'); };
            phone.ErrorDataReceived += (s, e) => { };
            phone.BeginOutputReadLine();
            phone.BeginErrorReadLine();
            var marks = 0;
            foreach (var step in steps)
            {
                if (step is Action action)
                {
                    // The phone does its commands in turn: once it echoes this one, all before it are done.
                    marks++;
                    phone.StandardInput.WriteLine("screen");
                    while (true)
                    {
                        lock (output) if (Regex.Matches(output.ToString(), "\n> screen\n").Count >= marks) break;
                        Thread.Sleep(50);
                    }
                    action();
                }
                else phone.StandardInput.WriteLine((string)step);
            }
            phone.StandardInput.WriteLine("quit");
            if (!phone.WaitForExit(180000)) phone.Kill(true);
            phone.WaitForExit();
            var text = output.ToString();
            var screens = new Screens();
            screens.Add(text.Split("\n> ")[0].Trim());
            foreach (var part in ("\n" + text).Split("\n> ").Skip(1))
            {
                screens.Commands.Add(part.Substring(0, part.IndexOf('\n')).Trim());
                screens.Add(part.Substring(part.IndexOf('\n') + 1).Trim());
            }
            return screens;
        }
    }

    /// <summary>The screens the phone showed: at start, then after each command.</summary>
    public class Screens : List<string>
    {
        public List<string> Commands { get; } = new List<string>();

        /// <summary>The screen after the nth time (from 1) this command was given.</summary>
        public string After(string command, int nth = 1)
        {
            var index = Commands.Select((c, i) => (c, i)).Where(x => x.c == command).Skip(nth - 1).First().i;
            return this[index + 1];
        }
    }

    /// <summary>The inspection server stand-in on a free port of this machine.</summary>
    public sealed class Server : IDisposable
    {
        readonly string dataFile;
        Process process;

        public Server(string dataFile = null)
        {
            this.dataFile = dataFile;
            Port = Harness.FreePort();
            Start();
        }

        /// <summary>Starts the server (again) on its port, with the data it started with.</summary>
        public void Start()
        {
            var start = new ProcessStartInfo("dotnet", "\"" + Harness.Dll("Server") + "\" " + Port + (dataFile == null ? "" : " \"" + dataFile + "\""))
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            process = Process.Start(start);
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            using var client = new HttpClient();
            for (var i = 0; i < 100; i++)
            {
                try { if (client.GetAsync(Address + "/").Result.IsSuccessStatusCode) return; }
                catch (AggregateException) { }
                Thread.Sleep(100);
            }
            throw new InvalidOperationException("The server did not start");
        }

        public void Stop()
        {
            try { process.Kill(true); process.WaitForExit(); } catch (InvalidOperationException) { }
            process.Dispose();
        }

        public int Port { get; }

        public string Address => "http://127.0.0.1:" + Port;

        /// <summary>A token from logging in.</summary>
        public string Token(string username = "inspecteur", string password = "geheim")
        {
            using var client = new HttpClient();
            var login = client.PostAsync(Address + "/service_app.php/AppInno/login", new MultipartFormDataContent { { new StringContent(username), "username" }, { new StringContent(password), "password" } }).Result;
            return JsonNode.Parse(login.Content.ReadAsStringAsync().Result)["AuthenticationToken"].ToString();
        }

        /// <summary>What the server holds under this path, as the app would read it after logging in.</summary>
        public JsonNode Get(string path)
        {
            using var client = new HttpClient { BaseAddress = new Uri(Address + "/service_app.php/AppInno/") };
            client.DefaultRequestHeaders.Add("token", Token());
            return JsonNode.Parse(client.GetStringAsync(path).Result);
        }

        public void Dispose() => Stop();
    }
}
