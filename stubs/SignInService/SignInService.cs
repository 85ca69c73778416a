// Stand-in of the game's sign-in and point-card service (the NetworkHelper endpoints under
// sanguo2dream/), for running the game without its server. It hands out its own public key and
// product list, refuses every sign-in, answers every exchange unpaid and never hands out a session.
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

public sealed class SignInService : IDisposable
{
    public const string DefaultPrefix = "http://localhost:8888/api/";

    static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true };

    readonly HttpListener _listener = new HttpListener();
    readonly string _publicKey;
    readonly string _base;
    readonly GameProduct[] _products =
    {
        new GameProduct { ProductID = 1, FuncNameString = "1", Description = "Save games", NeedPoint = 10 },
        new GameProduct { ProductID = 2, FuncNameString = "110", Description = "Save games of scenario 10", NeedPoint = 5 },
    };

    SignInService(string prefix)
    {
        using (var rsa = RSA.Create(2048))
            _publicKey = rsa.ToXmlString(false);
        _base = new Uri(prefix).AbsolutePath + "sanguo2dream/";
        _listener.Prefixes.Add(prefix);
    }

    /// <summary>Starts listening on prefix (by default the address NetworkHelper.BASE gives in the editor).</summary>
    public static SignInService Start(string prefix = DefaultPrefix)
    {
        var service = new SignInService(prefix);
        service._listener.Start();
        Task.Run(service.Serve);
        return service;
    }

    public string PublicKey => _publicKey;

    public void Stop() => _listener.Close();

    public void Dispose() => Stop();

    async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            using (var response = context.Response)
            {
                var result = Answer(context.Request.Url.AbsolutePath);
                if (result == null)
                {
                    response.StatusCode = 404;
                    continue;
                }
                byte[] body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(result, Json));
                response.ContentType = "application/json; charset=utf-8";
                response.OutputStream.Write(body, 0, body.Length);
            }
        }
    }

    GameResult Answer(string path)
    {
        switch (path.StartsWith(_base) ? path.Substring(_base.Length) : null)
        {
            case "getpublickey":
                return Sealed(_publicKey);
            case "GetProducts":
                return Sealed(JsonSerializer.Serialize(_products, Json));
            case "devicelogin":
            case "SMSLogin":
                return Refused("This stand-in signs no one in.");
            case "SendLoginSMS":
                return Refused("This stand-in sends no SMS.");
            case "ExchangeProduct":
                return Refused("Unpaid: no points to exchange.");
            default:
                return null;
        }
    }

    /// <summary>Content sealed as the game opens it: AES under SecurityHelper.DLK, then Base64.</summary>
    static GameResult Sealed(string content) => new GameResult
    {
        Success = true,
        Content = Convert.ToBase64String(SecurityHelper.AESEncrypt(Encoding.UTF8.GetBytes(content), SecurityHelper.DLK)),
    };

    static GameResult Refused(string message) => new GameResult { Success = false, Message = message };
}
