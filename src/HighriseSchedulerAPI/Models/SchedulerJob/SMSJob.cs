/*
 * Sends one SMS for a pending alert and reduces the gateway's reply to a BaseResponse. SendSMS
 * picks a path from Remark. When Remark contains "json", it pulls an API key from Parameters and
 * posts a JSON body through MakeWebRequestJSON. Otherwise it fills placeholders into Parameters
 * and posts to URL plus that query string through MakeWebRequest. Either way IsSent judges the
 * reply text, and a rejected reply or any exception becomes ClientMessage with IsSuccess false.
 * Log calls are started and not awaited.
 */
using HHighriseWinSchedulerAPI.Models.Response;
using HighriseWinSchedulerAPI.Models.Common;
using HighriseWinSchedulerAPI.Models.Entity;
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using Newtonsoft.Json;

namespace HighriseSchedulerAPI.Models.SchedulerJob
{
    public static class SMSJob
    {
        #region Function defination


        public static BaseResponse SendSMS(PendingAlert SMSetnity)
        {
            BaseResponse Responsedata = new BaseResponse();

            string getResponse = "";
            string urlQueryString = "";
            try
            {
                // Contains is case-sensitive, and "json" is tested first, so a Remark holding both
                // markers takes this path; a null Remark throws and ends in the catch.
                if (SMSetnity.Remark.Contains("json"))
                {
                    string[] stringSeparators = new string[] { "&" };
                    // Parameters needs at least two &-separated key=value pairs, e.g.
                    // "apikey=abc&sender=XYZ" gives ["apikey=abc", "sender=XYZ"]; with fewer pairs
                    // an IndexOutOfRangeException is thrown, which the catch reports.
                    string[] queryString = SMSetnity.Parameters.Split(stringSeparators, StringSplitOptions.None);

                    string[] stringSeparatorsApiKey = new string[] { "=" };
                    string[] queryStringApiKey = queryString[0].Split(stringSeparatorsApiKey, StringSplitOptions.None);

                    string[] stringSparatorssender = new string[] { "=" };
                    string[] queryStringsender = queryString[1].Split(stringSparatorssender, StringSplitOptions.None);


                    // Only the text between the first and second = is kept, trimmed: "apikey= abc"
                    // yields "abc", and "apikey=a=b" yields "a".
                    string APIKey = queryStringApiKey[1].Trim();
                    string sender = queryStringsender[1].Trim();

                    // Display_Name goes out as the sender id in the JSON body, and URL is used as
                    // the full endpoint with no query string added.
                    getResponse = MakeWebRequestJSON(SMSetnity.URL, APIKey, SMSetnity.Alert_To, SMSetnity.Message, SMSetnity.Display_Name);

                    LoggerAsync.GetInstance.LogAsync(LogType.Info, "------SendSMS json webResponse------- " + getResponse).ConfigureAwait(false);

                    if (IsSent(getResponse))
                    {
                        Responsedata.IsSuccess = true;
                    }
                    else
                    {
                        LoggerAsync.GetInstance.LogAsync(LogType.Info, "------SendSMS ClientMessage------- " + getResponse).ConfigureAwait(false);
                        Responsedata.IsSuccess = false;
                        Responsedata.ClientMessage = getResponse;
                    }
                }
                else if (SMSetnity.Remark.Contains("thridParty"))
                {
                    // Fills the placeholders into Parameters and writes the result back onto the
                    // alert, so a second call with the same object finds no placeholders left. The
                    // message is URL encoded, so its & # = characters stay in the message.
                    SMSetnity.Parameters = SMSetnity.Parameters.Replace("#to", SMSetnity.Alert_To.Trim()).Replace("#message", WebUtility.UrlEncode(SMSetnity.Message)).Replace("#GUID", SMSetnity.GUID.ToString()).Replace("#templateid", SMSetnity.SMSTemplate_Id.ToString());
                    // This branch and the default branch below take the same steps and differ only
                    // in log wording and order.
                    urlQueryString = SMSetnity.URL + "?" + SMSetnity.Parameters;
                    LoggerAsync.GetInstance.LogAsync(LogType.Info, "------SendSMS thridParty urlQueryString------- " + urlQueryString).ConfigureAwait(false);
                    getResponse = MakeWebRequest(urlQueryString);
                    LoggerAsync.GetInstance.LogAsync(LogType.Info, "------SendSMS thridParty webResponse------- " + getResponse).ConfigureAwait(false);
                    if (IsSent(getResponse))
                    {
                        Responsedata.IsSuccess = true;
                    }
                    else
                    {
                        Responsedata.IsSuccess = false;
                        Responsedata.ClientMessage = getResponse;
                        LoggerAsync.GetInstance.LogAsync(LogType.Info, "------SendSMS ClientMessage------- " + getResponse).ConfigureAwait(false);
                    }
                }
                else
                {
                    // For example, Parameters "to=#to&tid=#templateid" with Alert_To " 98765 " and
                    // SMSTemplate_Id 12 becomes "to=98765&tid=12".
                    SMSetnity.Parameters = SMSetnity.Parameters.Replace("#to", SMSetnity.Alert_To.Trim()).Replace("#message", WebUtility.UrlEncode(SMSetnity.Message)).Replace("#GUID", SMSetnity.GUID.ToString()).Replace("#templateid", SMSetnity.SMSTemplate_Id.ToString());
                    urlQueryString = SMSetnity.URL + "?" + SMSetnity.Parameters;
                    LoggerAsync.GetInstance.LogAsync(LogType.Info, "------SendSMS  urlQueryString------- " + urlQueryString).ConfigureAwait(false);
                    getResponse = MakeWebRequest(urlQueryString);
                    LoggerAsync.GetInstance.LogAsync(LogType.Info, "------SendSMS  webResponse------- " + getResponse).ConfigureAwait(false);
                    if (IsSent(getResponse))
                    {
                        Responsedata.IsSuccess = true;
                    }
                    else
                    {
                        LoggerAsync.GetInstance.LogAsync(LogType.Info, "------SendSMS ClientMessage------- " + getResponse).ConfigureAwait(false);
                        Responsedata.IsSuccess = false;
                        Responsedata.ClientMessage = getResponse;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any throw in the branches lands here, including a WebException from
                // MakeWebRequest on an error status or a network failure, and its message becomes
                // ClientMessage.
                LoggerAsync.GetInstance.LogAsync(LogType.Info, "------SendSMS Exception Message------- " + ex.Message).ConfigureAwait(false);
                Responsedata.IsSuccess = false;
                Responsedata.ClientMessage = ex.Message;
            }

            return Responsedata;
        }
        #endregion Function defination

        #region private method

        /// <summary>
        /// Success is a match on the gateway text: a reply containing one of these markers counts,
        /// "success" only at the start of a word, so "unsuccessful" doesn't.
        /// </summary>
        private static bool IsSent(string getResponse)
        {
            // A null reply, which MakeWebRequest returns for an empty body, throws here and is
            // reported by the catch in SendSMS.
            return getResponse.Contains("MessageSent") || Regex.IsMatch(getResponse, @"\bsuccess") || getResponse.Contains("SUBMIT_ACCEPTED");
        }

        /// <summary>
        /// Posts the JSON body and returns the reply text; an exception is caught and its message
        /// is returned instead, which then goes through IsSent like any reply.
        /// </summary>
        private static string MakeWebRequestJSON(string SMSGatewayURL, string APIKey, string to, string message, string display)
        {
            string result = "";
            try
            {
                // Each caller value passes through EscapeJson, so quotes, backslashes and line
                // breaks in them are escaped inside this hand-built JSON; unicode is fixed to yes,
                // and the schedule fields are left empty.
                var jsonValue = "{\r\n\"apikey\": \"" + EscapeJson(APIKey) + "\",\r\n\"senderid\": \"" + EscapeJson(display) + "\",\r\n\"unicode\": \"yes\",\r\n\"schedule\": \"\",\r\n\"sending-time\": \"\",\r\n\"message-type\": \"sms\",\r\n\"sms-list\": [\r\n{\r\n\"message\": \"" + EscapeJson(message) + "\",\r\n\"mobiles\": \"" + EscapeJson(to) + "\",\r\n\"client-sms-ids\": \"\"\r\n}\r\n]\r\n}";

                var url = SMSGatewayURL;
                using (var client = new WebClient())
                {
                    client.Headers["Content-type"] = "application/json";
                    client.Encoding = Encoding.UTF8;
                    result = client.UploadString(url, "POST", jsonValue);
                }
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }
           
            return result;
        }

        /// <summary>
        /// Returns the JSON string escape of value without its surrounding quotes, e.g. a"b becomes
        /// a\"b; null becomes empty.
        /// </summary>
        private static string EscapeJson(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            string quoted = JsonConvert.ToString(value);
            return quoted.Substring(1, quoted.Length - 2);
        }

        /// <summary>
        /// POSTs to the given URL with an empty form body, since all the data travels in the query
        /// string, and returns only the first line of the reply.
        /// </summary>
        public static string MakeWebRequest(string strURL)
        {
            string result = "";
            string Param = "";
            StreamWriter requestWriter = null;

            var url = strURL;
            var postData = Param;

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";                                          
            request.ContentType = "application/x-www-form-urlencoded";        
            requestWriter = new StreamWriter(request.GetRequestStream());
            requestWriter.Write(postData);
            requestWriter.Close();

            HttpWebResponse response = null;
            // GetResponse throws a WebException for error statuses and network failures; nothing
            // here catches it, so it reaches the caller.
            response = (HttpWebResponse)request.GetResponse();
            // Read response from server            
            StreamReader reader = new StreamReader(response.GetResponseStream());
            // Read the content.             
            result = reader.ReadLine();
            // ReadLine returns null when the body is empty, and anything after the first line is
            // dropped.
            reader.Close();

            return result;
        }
        #endregion
    }
}
