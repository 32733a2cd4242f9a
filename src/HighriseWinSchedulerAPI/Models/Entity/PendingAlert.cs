using System;

namespace HighriseWinSchedulerAPI.Models.Entity
{
    /// <summary>
    /// One alert waiting to be sent, as the scheduler hands it to SMSJob or FCMJob.
    /// </summary>
    public class PendingAlert
    {
        public string Message { get; set; }
        public string Alert_To { get; set; }
        public string Remark { get; set; }
        public string Parameters { get; set; }
        public string URL { get; set; }
        public string Display_Name { get; set; }
        public Guid GUID { get; set; }
        public string SMSTemplate_Id { get; set; }
    }
}
