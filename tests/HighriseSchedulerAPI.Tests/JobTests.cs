/*
 * Drives SMSJob.SendSMS and FCMJob.SendFCMNotification against a local Gateway. Each test checks
 * what reached the gateway and which BaseResponse came back, and some also check, through Logged,
 * what was written to the day's log file.
 */
using HHighriseWinSchedulerAPI.Models.Response;
using HighriseSchedulerAPI.Models.SchedulerJob;
using HighriseWinSchedulerAPI.Models.Entity;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using Xunit;

namespace HighriseSchedulerAPI.Tests
{
    public class JobTests
    {
        private static bool Logged(string text)
        {
            // Reads the same Logs/yyyy-MM-dd.log file that LoggerAsync appends to; the check can
            // run right after a send because LogAsync finishes its write before returning.
            return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Logs", DateTime.Now.ToString("yyyy-MM-dd") + ".log")).Contains(text);
        }

        [Fact]
        public void JsonGatewayGetsEscapedBodyAndReplyIsLogged()
        {
            // A fresh Guid makes this reply, and so the logged line, unique to this run even when
            // the day's file already holds lines from earlier runs.
            string reply = "{\"status\":\"success\",\"id\":\"" + Guid.NewGuid() + "\"}";
            using var gateway = new Gateway { Reply = reply };
            // The apikey value comes from Parameters, while senderid comes from Display_Name
            // ("Shop") rather than from sender=S; an unescaped quote in Message would break
            // JObject.Parse below.
            var alert = new PendingAlert { Remark = "json", URL = gateway.Url + "sms/json", Parameters = "apikey=KEY1&sender=S", Display_Name = "Shop", Message = "Say \"hi\"\n", Alert_To = "9800" };

            BaseResponse response = SMSJob.SendSMS(alert);

            Assert.True(response.IsSuccess);
            JObject body = JObject.Parse(gateway.Body);
            Assert.Equal("KEY1", (string)body["apikey"]);
            Assert.Equal("Shop", (string)body["senderid"]);
            Assert.Equal("Say \"hi\"\n", (string)body["sms-list"][0]["message"]);
            Assert.Equal("9800", (string)body["sms-list"][0]["mobiles"]);
            Assert.True(Logged("[Info] ------SendSMS json webResponse------- " + reply));
        }

        [Theory]
        [InlineData("thridParty", "------SendSMS thridParty urlQueryString------- ")]
        [InlineData("other", "------SendSMS  urlQueryString------- ")]
        public void QueryStringGatewayGetsPlaceholdersFilledIn(string remark, string logText)
        {
            using var gateway = new Gateway { Reply = "MessageSent 42\nsecond line" };
            // Each #name is replaced: #to by the trimmed Alert_To (" 9800 " gives 9800), #message
            // by the encoded Message, #GUID by GUID and #templateid by SMSTemplate_Id.
            var alert = new PendingAlert { Remark = remark, URL = gateway.Url + "sms", Parameters = "to=#to&message=#message&id=#GUID&t=#templateid", Alert_To = " 9800 ", Message = "Hi & #1=x", GUID = Guid.NewGuid(), SMSTemplate_Id = "7" };

            BaseResponse response = SMSJob.SendSMS(alert);

            Assert.True(response.IsSuccess);
            Assert.Equal("POST", gateway.Request.HttpMethod);
            // "Hi & #1=x" becomes Hi+%26+%231%3Dx: the space becomes +, & becomes %26, # becomes
            // %23 and = becomes %3D, so none of them splits or cuts off the query.
            Assert.Equal("?to=9800&message=Hi+%26+%231%3Dx&id=" + alert.GUID + "&t=7", gateway.Request.Url.Query);
            Assert.Equal("Hi & #1=x", gateway.Request.QueryString["message"]);
            // The tag between SendSMS and urlQueryString reads thridParty for that remark and is
            // empty for any other remark.
            Assert.True(Logged(logText + gateway.Url + "sms" + gateway.Request.Url.Query));
        }

        [Fact]
        public void SmsFailuresGiveTheReasonAsClientMessage()
        {
            using var gateway = new Gateway { Reply = "ERR unsuccessful, invalid number\nsecond line" };
            var queryAlert = new PendingAlert { Remark = "thridParty", URL = gateway.Url, Parameters = "to=#to", Alert_To = "1", SMSTemplate_Id = "7" };
            var jsonAlert = new PendingAlert { Remark = "json", URL = gateway.Url, Parameters = "apikey=K&sender=S", Alert_To = "1", Message = "m" };

            BaseResponse noMarker = SMSJob.SendSMS(queryAlert);
            Assert.False(noMarker.IsSuccess);
            // Only the first line of the failing reply becomes ClientMessage.
            Assert.Equal("ERR unsuccessful, invalid number", noMarker.ClientMessage);

            // Both the query-string path and the JSON path then return the HTTP error instead of
            // throwing it.
            gateway.Status = 500;
            foreach (PendingAlert alert in new[] { queryAlert, jsonAlert })
            {
                BaseResponse httpError = SMSJob.SendSMS(alert);
                Assert.False(httpError.IsSuccess);
                Assert.Contains("(500)", httpError.ClientMessage);
            }

            // "apikey=K" has no second &-separated part; the failure is caught and its message is
            // returned as ClientMessage.
            BaseResponse onePart = SMSJob.SendSMS(new PendingAlert { Remark = "json", URL = gateway.Url, Parameters = "apikey=K" });
            Assert.False(onePart.IsSuccess);
            Assert.Equal(new IndexOutOfRangeException().Message, onePart.ClientMessage);
        }

        [Fact]
        public void FcmGetsNotificationAndSucceedsOnOneSuccess()
        {
            using var fcm = new Gateway { Reply = "{\"success\":1,\"failure\":0,\"results\":[{\"message_id\":\"m1\"}]}" };
            // The variable applies to the whole process, so each FCM test points it at its own
            // gateway before sending.
            Environment.SetEnvironmentVariable("FCM_SEND_URL", fcm.Url + "fcm/send");

            BaseResponse response = FCMJob.SendFCMNotification(new PendingAlert { Alert_To = "token-1", Message = "Door open" });

            Assert.True(response.IsSuccess);
            Assert.Equal("/fcm/send", fcm.Request.Url.AbsolutePath);
            Assert.Equal("Bearer YOUR_FCM_SERVER_KEY", fcm.Request.Headers["Authorization"]);
            JObject body = JObject.Parse(fcm.Body);
            Assert.Equal("token-1", (string)body["to"]);
            Assert.Equal("Door open", (string)body["notification"]["title"]);
            // Message fills both the title and the body of the notification.
            Assert.Equal("Door open", (string)body["notification"]["body"]);
        }

        [Fact]
        public void FcmFailuresGiveTheFirstErrorOrNothing()
        {
            using var fcm = new Gateway { Reply = "{\"success\":0,\"failure\":1,\"results\":[{\"error\":\"InvalidRegistration\"},{\"error\":\"Other\"}]}" };
            Environment.SetEnvironmentVariable("FCM_SEND_URL", fcm.Url + "fcm/send");
            var alert = new PendingAlert { Alert_To = "bad", Message = "m" };

            BaseResponse rejected = FCMJob.SendFCMNotification(alert);
            Assert.False(rejected.IsSuccess);
            // Only the first result's error is reported; the second result's "Other" is ignored.
            Assert.Equal("InvalidRegistration", rejected.ClientMessage);

            fcm.Status = 500;
            BaseResponse httpError = FCMJob.SendFCMNotification(alert);
            Assert.False(httpError.IsSuccess);
            // Unlike the SMS path, an HTTP 500 here gives an empty ClientMessage.
            Assert.Equal("", httpError.ClientMessage);
        }
    }
}
