/*
 * Listens on a loopback port chosen by the OS and serves one SMTP client at a time on a background
 * thread, recording each completed message in Messages for the tests to read. A session answers
 * line by line, upgrades its stream in place on STARTTLS, and starts a new Message after every
 * DATA so that one connection can carry several mails. Dispose stops the listener, which ends the
 * accept loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// A small SMTP receiver on loopback for the tests: it keeps each message with its envelope, and
    /// offers STARTTLS when it has a certificate.
    /// </summary>
    sealed class SmtpReceiver : IDisposable
    {
        public class Message
        {
            public string From;
            /// <summary>
            /// Envelope addresses from RCPT TO in the order the client sent them, Bcc included.
            /// </summary>
            public List<string> Recipients = new List<string>();
            public string Data;
            public bool Secured;
        }

        /// <summary>
        /// Port 0 lets the OS pick a free port, which Port reads back once the listener has
        /// started.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly X509Certificate2 certificate;
        public readonly List<Message> Messages = new List<Message>();

        public SmtpReceiver(X509Certificate2 certificate = null)
        {
            this.certificate = certificate;
            listener.Start();
            // The thread runs in the background, so a receiver that is never disposed does not
            // keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                using (client)
                {
                    try { Session(client.GetStream()); }
                    catch (IOException) { }
                }
            }
        }

        void Session(Stream stream)
        {
            var reader = new StreamReader(stream, Encoding.ASCII);
            Action<string> reply = text => { var bytes = Encoding.ASCII.GetBytes(text + "\r\n"); stream.Write(bytes, 0, bytes.Length); };
            var message = new Message();
            reply("220 receiver");
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string command = line.ToUpperInvariant();
                if (command.StartsWith("EHLO"))
                    reply(certificate != null && !message.Secured ? "250-receiver\r\n250 STARTTLS" : "250 receiver");
                else if (command.StartsWith("STARTTLS") && certificate != null)
                {
                    reply("220 ready");
                    var ssl = new SslStream(stream);
                    ssl.AuthenticateAsServer(certificate);
                    // Both the write stream and the reader are replaced, so every later reply and
                    // command goes through TLS and the plain reader is dropped.
                    stream = ssl;
                    reader = new StreamReader(ssl, Encoding.ASCII);
                    message.Secured = true;
                }
                else if (command.StartsWith("MAIL FROM:"))
                {
                    // The original line, not the uppercased copy, is cut after the 10-character
                    // command, so the address keeps its case.
                    message.From = line.Substring(10).Trim(' ', '<', '>');
                    reply("250 OK");
                }
                else if (command.StartsWith("RCPT TO:"))
                {
                    message.Recipients.Add(line.Substring(8).Trim(' ', '<', '>'));
                    reply("250 OK");
                }
                else if (command == "DATA")
                {
                    reply("354 end with .");
                    var data = new StringBuilder();
                    while ((line = reader.ReadLine()) != "." && line != null)
                        data.AppendLine(line.StartsWith(".") ? line.Substring(1) : line);
                    message.Data = data.ToString();
                    // Locked because the tests read Messages from another thread.
                    lock (Messages) Messages.Add(message);
                    // The new message keeps Secured because the TLS state belongs to the
                    // connection, not to the message.
                    message = new Message { Secured = message.Secured };
                    reply("250 OK");
                }
                else if (command == "QUIT")
                {
                    reply("221 bye");
                    return;
                }
                else if (command.StartsWith("HELO") || command == "RSET" || command == "NOOP")
                    reply("250 OK");
                else
                    reply("502 not implemented");
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
