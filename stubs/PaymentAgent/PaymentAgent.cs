// Platzhalter (stand-in) fuer den Zahlungsagenten dorsalor-pos-agent und das ZVT-Terminal dahinter:
// ein Geraet, das hier nicht nachgebaut wird. Er spricht dasselbe HTTP mit JSON wie der echte Agent
// (POST /pay, POST /abort, GET /status) auf 127.0.0.1 und dem Port aus kasse-agent.config.json neben
// der exe (sonst 9413). Eine Zahlung dauert etwa zwei Sekunden, wie ein Kunde am Terminal; kommt
// dazwischen /abort, endet sie "aborted", sonst "success" mit einem Beleg aus der Anfrage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

static class PaymentAgent
{
    static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
    static int _trace;
    static volatile bool _aborted;

    static void Main()
    {
        var port = 9413;
        var config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "kasse-agent.config.json");
        if (File.Exists(config) && Json.Deserialize<Dictionary<string, object>>(File.ReadAllText(config)).TryGetValue("port", out var p))
            port = Convert.ToInt32(p);

        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Console.WriteLine($"Zahlungsagent (Platzhalter) auf http://127.0.0.1:{port}/");
        while (true)
        {
            var context = listener.GetContext();
            Task.Run(() => Handle(context));
        }
    }

    static void Handle(HttpListenerContext context)
    {
        var request = context.Request;
        var body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
        Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery} {body}");
        object answer;
        switch (request.Url.AbsolutePath)
        {
            case "/pay":
                var pay = Json.Deserialize<Dictionary<string, object>>(body);
                var amount = Convert.ToInt64(pay["amountCents"]);
                _aborted = false;
                Thread.Sleep(2000);
                if (_aborted)
                {
                    answer = new { status = "aborted", amountCents = amount };
                    break;
                }
                var trace = Interlocked.Increment(ref _trace).ToString("D6");
                answer = new
                {
                    status = "success",
                    amountCents = amount,
                    receipt = new
                    {
                        cardBrand = "Testkarte",
                        pan = "************0019",
                        traceNumber = trace,
                        terminalId = (string)pay["transport"],
                        authCode = "T" + trace,
                        aid = "A0000000000000",
                        receiptText = $"TESTZAHLUNG\nBetrag EUR {amount / 100}.{amount % 100:D2}\nTrace {trace}\nZahlung erfolgt",
                        amountCents = amount,
                    },
                };
                break;
            case "/abort":
                _aborted = true;
                answer = new { ok = true };
                break;
            case "/status":
                answer = new { terminal = "ready", transport = request.QueryString["transport"] };
                break;
            default:
                context.Response.StatusCode = 404;
                answer = new { error = "unbekannt: " + request.Url.AbsolutePath };
                break;
        }
        var bytes = Encoding.UTF8.GetBytes(Json.Serialize(answer));
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }
}
