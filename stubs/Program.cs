// Stand-in for the HTTP SMS gateways and FCM's send endpoint, which can't be had here. It delivers
// nothing: it prints each message it accepts and answers, from the request alone, in the forms that
// SMSJob and FCMJob read. Usage: dotnet run --project stubs [prefix], by default
// http://127.0.0.1:5080/ (POST /sms/json, POST /sms?to=...&message=..., POST /fcm/send).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace GatewayStub
{
    public static class Program
    {
        private static int accepted;

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Stand-in SMS gateway and FCM listening on " + prefix);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerRequest request = context.Request;
                int status = 200;
                string reply;
                try
                {
                    string body = new StreamReader(request.InputStream).ReadToEnd();
                    switch (request.Url.AbsolutePath)
                    {
                        case "/sms/json":
                            reply = SmsJson(JsonNode.Parse(body));
                            break;
                        case "/sms":
                            reply = SmsQuery(request.QueryString["to"], request.QueryString["message"]);
                            break;
                        // Only the presence of an Authorization header is checked here, so any
                        // value passes; the FCM legacy send endpoint also answers 401 when the key
                        // in that header is not valid.
                        case "/fcm/send" when request.Headers["Authorization"] == null:
                            status = 401;
                            reply = "Authorization header missing";
                            break;
                        case "/fcm/send":
                            reply = Fcm(JsonNode.Parse(body));
                            break;
                        default:
                            status = 404;
                            reply = "No such endpoint";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    status = 400;
                    reply = "Bad request: " + ex.Message;
                }
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(reply));
                context.Response.Close();
            }
        }

        private static string SmsJson(JsonNode json)
        {
            var missing = new List<string>();
            foreach (string name in new[] { "apikey", "senderid" })
            {
                if (string.IsNullOrEmpty((string)json[name])) missing.Add(name);
            }
            JsonArray list = json["sms-list"]?.AsArray() ?? new JsonArray();
            if (list.Count == 0) missing.Add("sms-list");
            foreach (JsonNode sms in list)
            {
                foreach (string name in new[] { "message", "mobiles" })
                {
                    if (string.IsNullOrEmpty((string)sms[name])) missing.Add(name);
                }
            }
            if (missing.Count > 0)
            {
                return "{\"status\": \"error\", \"error\": \"missing " + string.Join(", ", missing) + "\"}";
            }
            foreach (JsonNode sms in list)
            {
                Console.WriteLine("SMS from " + json["senderid"] + " to " + sms["mobiles"] + ": " + sms["message"]);
            }
            return "{\"status\": \"success\", \"count\": " + list.Count + ", \"id\": " + ++accepted + "}";
        }

        private static string SmsQuery(string to, string message)
        {
            if (string.IsNullOrEmpty(to) || string.IsNullOrEmpty(message))
            {
                return "ERROR missing " + (string.IsNullOrEmpty(to) ? "to" : "message");
            }
            Console.WriteLine("SMS to " + to + ": " + message);
            return "MessageSent " + ++accepted;
        }

        private static string Fcm(JsonNode json)
        {
            string to = (string)json["to"];
            int id = ++accepted;
            if (string.IsNullOrEmpty(to))
            {
                return "{\"multicast_id\": " + id + ", \"success\": 0, \"failure\": 1, \"canonical_ids\": 0, \"results\": [{\"error\": \"MissingRegistration\"}]}";
            }
            Console.WriteLine("FCM push to " + to + ": " + json["notification"]?["title"] + " / " + json["notification"]?["body"]);
            return "{\"multicast_id\": " + id + ", \"success\": 1, \"failure\": 0, \"canonical_ids\": 0, \"results\": [{\"message_id\": \"0:" + id + "\"}]}";
        }
    }
}
