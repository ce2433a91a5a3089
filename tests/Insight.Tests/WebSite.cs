/*
 * Runs a site folder behind nginx and fastcgi-mono-server4, each listening on a loopback port
 * chosen by FreePort, and keeps the nginx configuration and both logs in a new temp folder. The
 * constructor writes the configuration, starts both servers through /bin/sh with their output sent
 * to log files, and then blocks until each port accepts a TCP connection. The started processes
 * are kept in one list that WaitFor, Stop and Dispose share. If a server exits or a port stays
 * closed, the servers are stopped and the collected logs are put in the exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Insight.Tests
{
    /// <summary>
    /// Serves a site folder (Web.config, .svc, .aspx, bin/) as production is served here: nginx in
    /// front of Mono's ASP.NET host fastcgi-mono-server4, both on 127.0.0.1 on free ports, their
    /// configuration and logs in a temp folder. Disposing stops both.
    /// </summary>
    public sealed class WebSite : IDisposable
    {
        private readonly List<Process> _processes = new List<Process>();

        /// <param name="siteFolder">the application's folder</param>
        /// <param name="virtualPath">where it is served, e.g. "/" or "/MyApp"</param>
        /// <param name="environment">extra environment variables of the application's process</param>
        public WebSite(string siteFolder, string virtualPath = "/", IDictionary<string, string> environment = null)
        {
            Folder = Path.Combine(Path.GetTempPath(), "website-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // Worked values: "MyApp" becomes "/MyApp/", and "/" trims to "", which gives "//" and
            // then "/".
            var path = ("/" + virtualPath.Trim('/') + "/").Replace("//", "/");
            // Both ports have to be known before either process starts, because they go into
            // nginx.conf and the mono command line.
            int fastCgiPort = FreePort(), httpPort = FreePort();
            Url = "http://127.0.0.1:" + httpPort + path;
            // With -p Folder, the relative pid, log and tmp paths here resolve inside Folder. The
            // alias maps the virtual path onto the site folder, and nginx sends the file it
            // resolved as SCRIPT_FILENAME.
            File.WriteAllText(Path.Combine(Folder, "nginx.conf"), @"daemon off; master_process off; pid nginx.pid; error_log error.log;
events { worker_connections 64; }
http {
  access_log off; client_body_temp_path tmp; fastcgi_temp_path tmp; proxy_temp_path tmp; uwsgi_temp_path tmp; scgi_temp_path tmp;
  server {
    listen 127.0.0.1:" + httpPort + @";
    location " + path + @" {
      alias " + Path.GetFullPath(siteFolder).TrimEnd('/') + @"/;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME $request_filename;
      fastcgi_param PATH_INFO """";
      fastcgi_pass 127.0.0.1:" + fastCgiPort + @";
    }
  }
}
");
            // Mono gets the same virtual path and physical folder as the nginx location, so both
            // servers agree on where each file lives.
            Start("fastcgi-mono-server4 --applications=" + path + ":" + Path.GetFullPath(siteFolder) + " --socket=tcp:127.0.0.1:" + fastCgiPort + " --printlog", "fastcgi.log", environment);
            Start("nginx -p " + Folder + "/ -c nginx.conf -e error.log", "nginx.log", null);
            WaitFor(fastCgiPort);
            WaitFor(httpPort);
        }

        /// <summary>The site's address, ending with "/".</summary>
        public string Url { get; }

        /// <summary>The temp folder of the configuration and the logs.</summary>
        public string Folder { get; }

        /// <summary>What the two servers logged.</summary>
        public string Log => Read("fastcgi.log") + Read("nginx.log") + Read("error.log");

        private string Read(string log) => File.Exists(Path.Combine(Folder, log)) ? File.ReadAllText(Path.Combine(Folder, log)) : "";

        private void Start(string command, string log, IDictionary<string, string> environment)
        {
            // exec makes the shell become the server, so the stored Process is the server itself
            // and Kill stops it. Output goes to a log file in the working directory, Folder.
            var start = new ProcessStartInfo("/bin/sh", "-c \"exec " + command + " > " + log + " 2>&1\"") { UseShellExecute = false, WorkingDirectory = Folder };
            foreach (var variable in environment ?? new Dictionary<string, string>())
                start.EnvironmentVariables[variable.Key] = variable.Value;
            _processes.Add(Process.Start(start));
        }

        private void WaitFor(int port)
        {
            // Polls every 200 ms for up to 60 seconds.
            for (var deadline = DateTime.Now.AddSeconds(60); ; Thread.Sleep(200))
            {
                // A refused connection is retried until the deadline passes or a started process
                // has exited. Either of those ends in the second catch.
                try
                {
                    using (var client = new TcpClient())
                    {
                        client.Connect(IPAddress.Loopback, port);
                        return;
                    }
                }
                catch (SocketException) when (DateTime.Now < deadline && !_processes.Exists(p => p.HasExited))
                {
                }
                catch (SocketException)
                {
                    // If the constructor throws, the caller never gets an instance to dispose, so
                    // the servers are stopped here.
                    Stop();
                    throw new InvalidOperationException("The web site did not start:\n" + Log);
                }
            }
        }

        private static int FreePort()
        {
            // Port 0 asks the system for a free port, which can be read from LocalEndpoint once
            // the listener has started.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Stop();
            // Runs after Stop because the servers write their logs into Folder.
            Directory.Delete(Folder, true);
        }

        private void Stop()
        {
            foreach (var process in _processes)
            {
                if (!process.HasExited)
                    process.Kill();
                process.WaitForExit();
            }
            // Clearing the list makes any later Stop call do nothing.
            _processes.Clear();
        }
    }
}
