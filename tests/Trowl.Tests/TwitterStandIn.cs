using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Trowl.Tests
{
    /// <summary>
    /// Starts the Twitter stand-in (stubs/twitter/run.sh) with its example seed on a free port and
    /// sends this process's web requests through it, as http_proxy does for the program.
    /// </summary>
    public sealed class TwitterStandIn : IDisposable
    {
        public static readonly string Root = FindRoot();
        public readonly int Port;
        private readonly Process process;

        public TwitterStandIn()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            ProcessStartInfo start = new ProcessStartInfo("bash", "stubs/twitter/run.sh")
            {
                WorkingDirectory = Root,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["PORT"] = Port.ToString();
            process = Process.Start(start);
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("listening"))
            {
            }
            if (line == null)
                throw new InvalidOperationException("The Twitter stand-in did not start.");
            process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", Port);
        }

        /// <summary>
        /// A connection acting as a user of the example seed.
        /// </summary>
        public static TwitterConnection As(string user)
        {
            string seed = File.ReadAllText(Path.Combine(Root, "stubs/twitter/seed.json"));
            Match m = Regex.Match(seed, "\"screen_name\": \"" + user + "\".*?\"token\": \"([^\"]+)\", \"token_secret\": \"([^\"]+)\"", RegexOptions.Singleline);
            return new TwitterConnection { Token = m.Groups[1].Value, TokenSecret = m.Groups[2].Value };
        }

        public static TrowlTwitterAccount Account(string user, long id)
        {
            return new TrowlTwitterAccount(As(user), user, id, "http://pbs.twimg.com/profile_images/" + id + "/" + user + "_normal.png");
        }

        public void Dispose()
        {
            try { process.Kill(); } catch { }
        }

        private static string FindRoot()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Trowl.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }
    }
}
