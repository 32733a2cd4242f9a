/*
 * Carries send outcomes: BaseResponse holds a success flag and a message for the caller, and
 * FCMResponse adds the counts and per-message results parsed from the push service's JSON reply.
 */
using System.Collections.Generic;

namespace HHighriseWinSchedulerAPI.Models.Response
{
   public class BaseResponse
    {
        public bool IsSuccess { get; set; }
        public string ClientMessage { get; set; } = string.Empty;
    }
    public class Result
    {
        public string message_id { get; set; }
        public string error { get; set; }
    }
    public class FCMResponse : BaseResponse
    {
        public long multicast_id { get; set; }
        public int success  { get; set; }
        public int failure { get; set; }
        public int canonical_ids { get; set; }
        public List<Result> results { get; set; }
    }

}
