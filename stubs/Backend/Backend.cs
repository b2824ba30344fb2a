// Stand-in for the match backend (a game's server, not rebuilt): answers the balance lookups of the
// game-over screen and the match PATCHes of the game server, and prints each request it answers.
// Usage: Backend PORT SECRET [USERID=RC ...]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

public static class Backend
{
    public static void Main(string[] args)
    {
        Dictionary<int, float> balances = new Dictionary<int, float>();
        for (int i = 2; i < args.Length; i++)
        {
            string[] pair = args[i].Split('=');
            balances[int.Parse(pair[0])] = float.Parse(pair[1], CultureInfo.InvariantCulture);
        }
        Start(int.Parse(args[0]), args[1], balances);
        Console.WriteLine($"Backend: listening on http://localhost:{args[0]}/");
        Thread.Sleep(Timeout.Infinite);
    }

    // Listens on the loopback port and answers on a background thread until the listener is stopped.
    public static HttpListener Start(int port, string secret, Dictionary<int, float> balances)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add($"http://localhost:{port}/");
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                try
                {
                    Answer(context, secret, balances);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Backend: " + e.Message);
                }
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    static void Answer(HttpListenerContext context, string secret, Dictionary<int, float> balances)
    {
        HttpListenerRequest request = context.Request;
        string body = new StreamReader(request.InputStream).ReadToEnd();
        string path = request.Url.AbsolutePath;
        int status = 200;
        string answer = "{\"ok\":true}";
        Match player = Regex.Match(path, @"^/players/(\d+)/rc$");
        if (request.HttpMethod == "GET" && player.Success)
        {
            int id = int.Parse(player.Groups[1].Value);
            if (balances.TryGetValue(id, out float rc))
                answer = $"{{\"ok\":true,\"player_id\":{id},\"rc\":{rc.ToString(CultureInfo.InvariantCulture)}}}";
            else
                (status, answer) = (404, "{\"ok\":false,\"error\":\"unknown player\"}");
        }
        else if (request.HttpMethod == "PATCH" && Regex.IsMatch(path, @"^/internal/match/\d+(/winner)?$"))
        {
            if (request.Headers["X-Dedicated-Server-Secret"] != secret)
                (status, answer) = (401, "{\"ok\":false,\"error\":\"wrong secret\"}");
        }
        else
            (status, answer) = (404, "{\"ok\":false,\"error\":\"not found\"}");
        byte[] bytes = Encoding.UTF8.GetBytes(answer);
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
        Console.WriteLine($"Backend: {request.HttpMethod} {path} {body} -> {status} {answer}");
    }
}
