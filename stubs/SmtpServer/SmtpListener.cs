// Stand-in for the outside mail server that SysConfig's EMAIL server names (VisualApplet.SendErrorMessage sends
// the error reports there through System.Web.Mail). It answers SMTP on 127.0.0.1 and keeps each message it
// receives, as sent, in a file <time>-<n>.eml of its mail folder. (netDumbster was tried first: on Mono it
// never answers the end of a message that carries an attachment.)
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Welririx.Stubs.SmtpServer
{
    public sealed class SmtpListener : IDisposable
    {
        /// <summary>Where the start's listener keeps its mail.</summary>
        public static readonly string DefaultFolder = Path.Combine(Path.GetTempPath(), "welririx-mail");

        private readonly TcpListener m_Listener;
        private int m_Count;

        public string Folder { get; private set; }

        public SmtpListener(int port, string folder)
        {
            Folder = folder;
            Directory.CreateDirectory(folder);
            m_Listener = new TcpListener(IPAddress.Loopback, port);
            m_Listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>Usage: SmtpServer.exe [port [folder]]; serves until it is stopped.</summary>
        public static void Main(string[] args)
        {
            var listener = new SmtpListener(args.Length > 0 ? int.Parse(args[0]) : 25, args.Length > 1 ? args[1] : DefaultFolder);
            Console.WriteLine("SMTP on 127.0.0.1, mail kept in " + listener.Folder);
            Thread.Sleep(Timeout.Infinite);
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = m_Listener.AcceptTcpClient(); } catch (Exception) { return; }
                new Thread(() => Converse(client)) { IsBackground = true }.Start();
            }
        }

        private void Converse(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                var message = new StringBuilder();
                string envelope = "", line;
                writer.WriteLine("220 127.0.0.1 SMTP stand-in");
                while ((line = reader.ReadLine()) != null)
                {
                    string verb = line.Length < 4 ? line.ToUpperInvariant() : line.Substring(0, 4).ToUpperInvariant();
                    if (verb == "DATA")
                    {
                        writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                        while ((line = reader.ReadLine()) != null && line != ".")
                            message.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                        string name = string.Format("{0:yyyyMMddHHmmssfff}-{1}.eml", DateTime.Now, Interlocked.Increment(ref m_Count));
                        File.WriteAllText(Path.Combine(Folder, name), envelope + message);
                        message.Clear();
                        envelope = "";
                        writer.WriteLine("250 OK");
                    }
                    else if (verb == "QUIT")
                    {
                        writer.WriteLine("221 Bye");
                        break;
                    }
                    else
                    {
                        // The envelope's sender and recipients are kept as X- headers ahead of the message.
                        if (verb == "MAIL" || verb == "RCPT")
                            envelope += (verb == "MAIL" ? "X-Envelope-From: " : "X-Envelope-To: ") + line.Substring(line.IndexOf(':') + 1).Trim() + "\r\n";
                        else if (verb == "RSET")
                            envelope = "";
                        writer.WriteLine("250 OK");
                    }
                }
            }
        }

        public void Dispose()
        {
            m_Listener.Stop();
        }
    }
}
