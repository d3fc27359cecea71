/*
 * Runs a minimal SMTP server in the test process. A background thread accepts connections on a
 * loopback port that the system picks, and each connection gets its own thread that answers
 * commands and stores every message it receives. Messages go into one list guarded by a lock on
 * that list: Talk pulses the list when a message arrives and WaitFor waits on it, so a test can
 * block until sending has finished. Mail parses the raw text on demand. Dispose stops the
 * listener, which ends the accept loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Security.Tests.Reports
{
    /// <summary>
    /// An SMTP server on 127.0.0.1 (a free port) that speaks enough SMTP to take messages and
    /// keeps them; STARTTLS is refused.
    /// </summary>
    internal sealed class SmtpSink : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port; Port reads back the one it chose.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<Mail> mails = new List<Mail>();

        public sealed class Mail
        {
            public List<string> To = new List<string>();
            public string Raw;

            public string Subject
            {
                get { return DecodeWords(Header(Raw, "Subject")); }
            }

            /// <summary>The decoded text of every part (body and attachments).</summary>
            public List<string> Parts
            {
                get
                {
                    List<string> parts = new List<string>();
                    // Only the first boundary parameter is used; without one, the whole message
                    // becomes a single piece whose head is the message header.
                    string boundary = Regex.Match(Raw, "boundary=\"?([^\";\r\n]+)\"?").Groups[1].Value;
                    // The first piece holds the message header, whose multipart content type makes
                    // the loop skip it; the remainder after the closing delimiter is blank and is
                    // dropped.
                    string[] pieces = boundary.Length == 0 ? new[] { Raw } : Raw.Split(new[] { "--" + boundary }, StringSplitOptions.None);
                    foreach (string piece in pieces)
                    {
                        int split = piece.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                        if (split < 0)
                            continue;
                        string head = piece.Substring(0, split);
                        string body = piece.Substring(split + 4);
                        if (head.IndexOf("multipart/", StringComparison.OrdinalIgnoreCase) >= 0)
                            continue;
                        string cte = Header(head, "Content-Transfer-Encoding").Trim().ToLowerInvariant();
                        if (cte == "base64")
                            body = Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Replace(body, "\\s|--$", "")));
                        else if (cte == "quoted-printable")
                            body = QuotedPrintable(body);
                        // A byte order mark at the start is removed, and blank parts are not
                        // returned.
                        body = body.TrimStart('\uFEFF');
                        if (body.Trim().Length > 0)
                            parts.Add(body);
                    }
                    return parts;
                }
            }

            public string Body
            {
                get { return string.Join("\n", Parts.ToArray()); }
            }
        }

        private readonly System.Security.Cryptography.X509Certificates.X509Certificate2 certificate;

        /// <summary>A server that also offers STARTTLS with the given certificate.</summary>
        public SmtpSink(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
            : this()
        {
            this.certificate = certificate;
        }

        public SmtpSink()
        {
            listener.Start();
            Thread t = new Thread(Serve);
            t.IsBackground = true;
            t.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Returns a copy of all mails received so far, not only new ones, once count is reached or
        /// the deadline passes, so it may return fewer than count. Waiting in 100 ms slices
        /// rechecks the deadline even when no pulse comes.
        /// </summary>
        public List<Mail> WaitFor(int count, int milliseconds = 10000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            lock (mails)
            {
                while (mails.Count < count && DateTime.UtcNow < end)
                    Monitor.Wait(mails, 100);
                return new List<Mail>(mails);
            }
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    // AcceptTcpClient throws once Dispose stops the listener, and the catch then
                    // ends this thread.
                    TcpClient client = listener.AcceptTcpClient();
                    Thread t = new Thread(() => Talk(client));
                    t.IsBackground = true;
                    t.Start();
                }
            }
            catch (Exception)
            {
                // stopped
            }
        }

        private void Talk(TcpClient client)
        {
            using (client)
            {
                Stream stream = client.GetStream();
                StreamReader r = new StreamReader(stream, Encoding.ASCII);
                StreamWriter w = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                w.WriteLine("220 localhost ready");
                Mail mail = new Mail();
                string line;
                while ((line = r.ReadLine()) != null)
                {
                    // Commands are matched by their first four characters, so STARTTLS arrives as
                    // STAR; a shorter line is compared whole.
                    string cmd = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                    // STARTTLS is advertised only when a certificate was given and the stream has
                    // not yet been upgraded.
                    if (cmd == "EHLO" && certificate != null && !(stream is System.Net.Security.SslStream))
                    {
                        w.WriteLine("250-localhost");
                        w.WriteLine("250 STARTTLS");
                    }
                    else if (cmd == "EHLO" || cmd == "HELO")
                        w.WriteLine("250 localhost");
                    else if (cmd == "MAIL" || cmd == "RSET" || cmd == "NOOP")
                        w.WriteLine("250 OK");
                    else if (cmd == "RCPT")
                    {
                        mail.To.Add(Regex.Match(line, "<([^>]*)>").Groups[1].Value);
                        w.WriteLine("250 OK");
                    }
                    else if (cmd == "DATA")
                    {
                        w.WriteLine("354 go ahead");
                        StringBuilder sb = new StringBuilder();
                        while ((line = r.ReadLine()) != null && line != ".")
                            sb.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                        mail.Raw = sb.ToString();
                        lock (mails)
                        {
                            mails.Add(mail);
                            Monitor.PulseAll(mails);
                        }
                        // A fresh Mail after each message keeps one message's recipients from
                        // carrying over to the next message on the same connection.
                        mail = new Mail();
                        w.WriteLine("250 queued");
                    }
                    else if (cmd == "QUIT")
                    {
                        w.WriteLine("221 bye");
                        return;
                    }
                    else if (cmd == "STAR" && certificate != null)
                    {
                        w.WriteLine("220 go ahead");
                        // After the 220 reply, TLS is negotiated on the same connection, and the
                        // reader and writer are rebuilt on the encrypted stream for the commands
                        // that follow.
                        System.Net.Security.SslStream tls = new System.Net.Security.SslStream(stream);
                        try
                        {
                            tls.AuthenticateAsServer(certificate);
                        }
                        catch (Exception)
                        {
                            return; // the client refused the certificate
                        }
                        stream = tls;
                        r = new StreamReader(stream, Encoding.ASCII);
                        w = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                    }
                    else if (cmd == "STAR")
                        w.WriteLine("454 TLS not available");
                    else
                        w.WriteLine("502 not implemented");
                }
            }
        }

        private static string Header(string head, string name)
        {
            // Matches the header at the start of a line, together with its folded continuation
            // lines that begin with a space or tab, and joins the folds with one space. A missing
            // header gives an empty string, so a part with no transfer encoding keeps its body
            // unchanged.
            Match m = Regex.Match(head, "^" + name + ":[ \t]*([^\r\n]*(?:\r\n[ \t][^\r\n]*)*)", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            return m.Success ? Regex.Replace(m.Groups[1].Value, "\r\n[ \t]", " ") : string.Empty;
        }

        private static string DecodeWords(string text)
        {
            // Decodes encoded words of the form =?charset?B?text?= or with Q, and consumes the
            // whitespace after each word so adjacent words join; B text uses the named charset,
            // and Q text has its underscores turned into spaces.
            return Regex.Replace(text, @"=\?([^?]+)\?([BbQq])\?([^?]*)\?=\s*", m =>
            {
                Encoding enc = Encoding.GetEncoding(m.Groups[1].Value);
                if (m.Groups[2].Value.ToUpperInvariant() == "B")
                    return enc.GetString(Convert.FromBase64String(m.Groups[3].Value));
                return QuotedPrintable(m.Groups[3].Value.Replace('_', ' '));
            });
        }

        private static string QuotedPrintable(string text)
        {
            // Soft line breaks, an = at the end of a line, are removed first; then each =XX
            // becomes one byte and every other character its UTF-8 bytes, so a=3Db gives the bytes
            // of a, 0x3D and b, which read as a=b.
            text = text.Replace("=\r\n", "");
            List<byte> bytes = new List<byte>();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '=' && i + 2 < text.Length && Uri.IsHexDigit(text[i + 1]) && Uri.IsHexDigit(text[i + 2]))
                {
                    bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                    bytes.AddRange(Encoding.UTF8.GetBytes(text[i].ToString()));
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
