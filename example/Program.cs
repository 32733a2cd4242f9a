using HHighriseWinSchedulerAPI.Models.Response;
using HighriseSchedulerAPI.Models.SchedulerJob;
using HighriseWinSchedulerAPI.Models.Entity;
using Newtonsoft.Json;
using System;
using System.IO;

namespace HighriseSchedulerAPI.Example
{
    /// <summary>
    /// A caller's part: reads one PendingAlert as JSON from a file, sends it as an SMS or an FCM
    /// push, and prints the BaseResponse.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || (args[0] != "sms" && args[0] != "fcm"))
            {
                Console.WriteLine("usage: Example sms|fcm alert.json");
                return 2;
            }
            PendingAlert alert = JsonConvert.DeserializeObject<PendingAlert>(File.ReadAllText(args[1]));
            BaseResponse response = args[0] == "sms" ? SMSJob.SendSMS(alert) : FCMJob.SendFCMNotification(alert);
            Console.WriteLine(JsonConvert.SerializeObject(response));
            return 0;
        }
    }
}
