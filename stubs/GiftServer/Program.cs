// Stand-in for the game's gift server (friend codes and gifts between players): a tiny
// HTTP/1.1 server on 127.0.0.1 that TRGiftClient reaches through the http_proxy setting.
// Usage: GiftServer PORT [SECRET]. State is kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

public static class Program
{
    static string _secret = "YOUR_GIFT_SECRET";
    static HashSet<string> _codes = new HashSet<string>();
    static Dictionary<string, List<Dictionary<string, string>>> _gifts = new Dictionary<string, List<Dictionary<string, string>>>();
    static object _lock = new object();

    public static void Main(string[] args)
    {
        int port = int.Parse(args[0]);
        if (args.Length > 1) _secret = args[1];
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("GIFT SERVER listening on 127.0.0.1:" + port);
        while (true)
        {
            TcpClient c = listener.AcceptTcpClient();
            Task.Run(() => Serve(c));
        }
    }

    // One request per connection, in origin form (GET /path) or proxy form (GET http://host/path).
    static void Serve(TcpClient client)
    {
        using (client)
        {
            try
            {
                client.ReceiveTimeout = 10000;
                NetworkStream s = client.GetStream();
                StreamReader r = new StreamReader(s, Encoding.UTF8);
                string[] line = (r.ReadLine() ?? string.Empty).Split(' ');
                while (!string.IsNullOrEmpty(r.ReadLine()))
                {
                }
                string path = line.Length == 3 ? PathOf(line[1]) : string.Empty;
                object body = new { error = "bad request" };
                int code = 400;
                if (line.Length == 3)
                {
                    lock (_lock) code = Route(path, out body);
                }
                Console.WriteLine(line[0] + " " + path + " " + code);
                byte[] b = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body));
                string reason = code == 200 ? "OK" : code == 403 ? "Forbidden" : code == 404 ? "Not Found" : "Bad Request";
                s.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + code + " " + reason + "\r\nContent-Type: application/json\r\nContent-Length: "
                    + b.Length + "\r\nConnection: close\r\n\r\n"));
                s.Write(b);
            }
            catch (IOException)
            {
            }
        }
    }

    static string PathOf(string target)
    {
        if (target.StartsWith("http://") || target.StartsWith("https://"))
        {
            int i = target.IndexOf('/', target.IndexOf("//") + 2);
            target = i < 0 ? "/" : target.Substring(i);
        }
        int q = target.IndexOf('?');
        return q < 0 ? target : target.Substring(0, q);
    }

    static int Route(string path, out object body)
    {
        string[] p = path.Trim('/').Split('/');
        for (int i = 0; i < p.Length; i++)
        {
            p[i] = Uri.UnescapeDataString(p[i]);
        }
        body = new { error = "bad hash" };
        if (p.Length == 6 && p[0] == "player" && p[1] == "id")
        {
            if (Md5(p[2] + "/" + p[3] + "/" + p[4] + _secret) != p[5]) return 403;
            string code;
            do
            {
                code = RandomNumberGenerator.GetString("ABCDEFGHIJKLMNOPQRSTUVWXYZ23456789", 6);
            }
            while (!_codes.Add(code));
            body = new { player_id = code };
            return 200;
        }
        if (p.Length == 8 && p[0] == "gift" && p[1] == "send_gift" && p[4] == "part")
        {
            if (Md5(p[2] + "/" + p[3] + "/part/" + p[5] + "/" + p[6] + _secret) != p[7]) return 403;
            if (!_codes.Contains(p[3]))
            {
                body = new { error = "unknown friend code" };
                return 404;
            }
            Dictionary<string, string> g = new Dictionary<string, string>
            {
                { "from_id", p[2] }, { "from", p[2] }, { "type", "part" }, { "gift_string", p[5] }, { "quantity", "1" }
            };
            g["hash"] = Md5(g["from_id"] + g["from"] + g["type"] + g["gift_string"] + g["quantity"] + _secret);
            if (!_gifts.ContainsKey(p[3])) _gifts[p[3]] = new List<Dictionary<string, string>>();
            _gifts[p[3]].Add(g);
            body = new { response = "ok" };
            return 200;
        }
        if (p.Length == 5 && p[0] == "gift" && p[1] == "get_gifts")
        {
            if (Md5(p[2] + "/" + p[3] + _secret) != p[4]) return 403;
            List<Dictionary<string, string>> gifts;
            _gifts.Remove(p[2], out gifts);
            body = new { gifts = gifts ?? new List<Dictionary<string, string>>() };
            return 200;
        }
        body = new { error = "not found" };
        return 404;
    }

    static string Md5(string s)
    {
        return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();
    }
}
