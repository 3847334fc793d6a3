// Stand-in for the update server that the launcher's ActualVersion.Get asks
// (http://updates.example/app-versions.html). A small HTTP server on 127.0.0.1 that answers every
// request, on any path and whatever its Host header, with the versions file that it is given: a
// JSON object keyed by application name, each value "major;minor;note". A run reaches it through
// http_proxy=http://127.0.0.1:PORT, so the address in the code stays as it is.
//   mono UpdateServer.exe VERSIONS_FILE [PORT]     (PORT 0 or none: any free port, printed)
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace UpdateServer
{
    class Program
    {
        static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, args.Length > 1 ? int.Parse(args[1]) : 0);
            listener.Start();
            Console.WriteLine("serving " + args[0] + " on http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    string request = reader.ReadLine();
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    byte[] body = File.ReadAllBytes(args[0]);
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                    Console.WriteLine(request);
                }
            }
        }
    }
}
