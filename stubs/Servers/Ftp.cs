// Stand-in for the FTP server the Toolkit's community map upload sends to: a small FTP server on 127.0.0.1 that lets in the
// accounts of accounts.txt and keeps what is stored (STOR) under uploads/ftp/PATH of its data folder, PATH being HOST/… as
// ARKEN_FTP_BASE sends it. Passive data connections (PASV or EPSV) on loopback only.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Servers
{
    public class Ftp
    {
        /// <summary>Answers FTP on 127.0.0.1:PORT from a background thread until the listener is stopped (tests start it so).</summary>
        public static TcpListener Serve(int port, string data)
        {
            var accounts = new Program(data);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            var thread = new System.Threading.Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    var session = new System.Threading.Thread(() => new Ftp(accounts, data).Session(client));
                    session.IsBackground = true;
                    session.Start();
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        readonly Program accounts;
        readonly string data;
        string user, cwd = "/";
        bool loggedIn;
        TcpListener passive;

        Ftp(Program accounts, string data)
        {
            this.accounts = accounts;
            this.data = data;
        }

        void Session(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.UTF8);
                var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
                writer.WriteLine("220 Servers stand-in FTP");
                string line;
                try
                {
                    while ((line = reader.ReadLine()) != null)
                    {
                        int space = line.IndexOf(' ');
                        string command = (space < 0 ? line : line.Substring(0, space)).ToUpperInvariant();
                        string argument = space < 0 ? "" : line.Substring(space + 1);
                        Console.WriteLine("FTP " + (command == "PASS" ? "PASS ***" : line));
                        if (command == "QUIT") { writer.WriteLine("221 Bye"); break; }
                        writer.WriteLine(Answer(command, argument, writer));
                    }
                }
                catch (IOException) { }
                finally { passive?.Stop(); }
            }
        }

        string Answer(string command, string argument, StreamWriter writer)
        {
            switch (command)
            {
                case "USER": user = argument; loggedIn = false; return "331 Password required";
                case "PASS":
                    // Only an account of accounts.txt with its password; an empty user or password is refused.
                    loggedIn = !string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(argument) && accounts.Known(user, argument);
                    return loggedIn ? "230 Logged in" : "530 Login incorrect";
                case "OPTS": return "200 OK";
                case "SYST": return "215 UNIX Type: L8";
                case "NOOP": return "200 OK";
            }
            if (!loggedIn) return "530 Not logged in";
            switch (command)
            {
                case "PWD": return "257 \"" + cwd + "\" is the current directory";
                case "CWD":
                    // Any path without ".." is accepted, even one with no folder behind it,
                    // whereas an FTP server normally answers 550 for a missing directory.
                    string folder = Resolve(argument);
                    if (folder == null) return "550 Not allowed";
                    cwd = folder;
                    return "250 OK";
                // TYPE is acknowledged but ignored: every upload is copied byte for byte, whereas
                // FTP's ASCII type (RFC 959) converts line endings.
                case "TYPE": return "200 OK";
                case "PASV":
                case "EPSV":
                    passive?.Stop();
                    passive = new TcpListener(IPAddress.Loopback, 0);
                    passive.Start();
                    int port = ((IPEndPoint)passive.LocalEndpoint).Port;
                    return command == "EPSV" ? "229 Entering Extended Passive Mode (|||" + port + "|)" : "227 Entering Passive Mode (127,0,0,1," + (port >> 8) + "," + (port & 255) + ")";
                case "STOR":
                    string path = Resolve(argument);
                    if (path == null || passive == null) return "553 Not allowed";
                    writer.WriteLine("150 Opening data connection");
                    string file = Path.Combine(data, "uploads", "ftp", path.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    using (TcpClient connection = passive.AcceptTcpClient())
                    using (FileStream output = File.Create(file + ".part"))
                        connection.GetStream().CopyTo(output);
                    passive.Stop();
                    passive = null;
                    File.Delete(file);
                    File.Move(file + ".part", file);
                    return "226 Transfer complete";
            }
            // Every other command answers 502, including PORT, LIST, RETR, DELE and MKD, so there
            // is no active mode, listing, download or deletion.
            return "502 Command not implemented";
        }

        /// <summary>The absolute path of a name given relative to the current directory; null if it climbs out.</summary>
        string Resolve(string name)
        {
            string path = name.StartsWith("/") ? name : cwd.TrimEnd('/') + "/" + name;
            return path.Contains("..") ? null : path;
        }
    }
}
