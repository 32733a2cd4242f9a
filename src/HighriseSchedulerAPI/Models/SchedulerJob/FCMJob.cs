/*
 * Sends one push notification for a pending alert. The alert's message becomes both the title and
 * the body, Alert_To becomes the target, and the entity is posted as JSON. The reply is parsed
 * into FCMResponse and reduced to a BaseResponse, whose IsSuccess is true only when the service
 * reports exactly one success.
 */
using HHighriseWinSchedulerAPI.Models.Response;
using HighriseWinSchedulerAPI.Models.Entity;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;


namespace HighriseSchedulerAPI.Models.SchedulerJob
{
    public static class FCMJob
    {
        #region Function defination

        public static BaseResponse SendFCMNotification(PendingAlert _PendingAlert)
        {
            BaseResponse ResponseData = new BaseResponse();

            using HttpClient client = new HttpClient();
            client.Timeout = TimeSpan.FromMinutes(10);
            client.DefaultRequestHeaders.Accept.Clear();

            FCMEntity fcmEntity = new FCMEntity();
            Notification notification = new Notification();
            notification.title = _PendingAlert.Message;
            notification.body = _PendingAlert.Message;

            fcmEntity.notification = notification;
            fcmEntity.to = _PendingAlert.Alert_To;
            client.DefaultRequestHeaders.Add("Authorization", "Bearer YOUR_FCM_SERVER_KEY");
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));           

            string param = JsonConvert.SerializeObject(fcmEntity);
            var content = new StringContent(param, Encoding.UTF8, "application/json");
            // Blocks on the async call with .Result, so an HTTP or timeout failure surfaces here
            // as an AggregateException thrown to the caller.
            // FCM_SEND_URL, when set, replaces the address.
            using var response =  client.PostAsync(Environment.GetEnvironmentVariable("FCM_SEND_URL") ?? "https://fcm.googleapis.com/fcm/send", content).Result;
            // A non-success HTTP status skips this block, so the result comes back with IsSuccess
            // false and an empty ClientMessage.
            if (response.IsSuccessStatusCode)
            {
                string strres = (response.Content.ReadAsStringAsync()).Result;
                FCMResponse fcmResponse = new FCMResponse();
                fcmResponse = JsonConvert.DeserializeObject<FCMResponse>(strres);
                // This compares with exactly 1 because one target is sent per call; a reply of
                // success 0 and failure 1 takes the else branch.
                if (fcmResponse.success == 1)
                {
                    ResponseData.IsSuccess = true;
                }
                else
                {
                    ResponseData.IsSuccess = false;
                    // Takes the error from the first result entry, which is the entry for the
                    // single target.
                    ResponseData.ClientMessage = fcmResponse.results[0].error;
                }
            }

            return ResponseData;
        }

        #endregion Function defination
    }
}
