// Stand-in for the plug service: answers GET /?game=TAG with data/TAG.json, GET / with
// data/default.json, any other path with that file under data/, and 404 where there is none.
using System.Net;

public static class PlugServer
{
    static void Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0]) : 8080;
        Start(port);
        Console.WriteLine("Plug service stand-in on http://127.0.0.1:{0}/", port);
        Thread.Sleep(Timeout.Infinite);
    }

    public static void Start(int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                Answer(await listener.GetContextAsync());
            }
        });
    }

    static void Answer(HttpListenerContext context)
    {
        var path = context.Request.Url.AbsolutePath.TrimStart('/');
        if (path.Length == 0)
        {
            path = (context.Request.QueryString["game"] ?? "default") + ".json";
        }
        var file = Path.Combine(AppContext.BaseDirectory, "data", path);
        if (File.Exists(file))
        {
            var body = File.ReadAllBytes(file);
            context.Response.OutputStream.Write(body);
        }
        else
        {
            context.Response.StatusCode = 404;
        }
        context.Response.Close();
    }
}
