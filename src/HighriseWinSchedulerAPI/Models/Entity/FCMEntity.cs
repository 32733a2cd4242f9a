namespace HighriseWinSchedulerAPI.Models.Entity
{
    /// <summary>
    /// Body of the FCM send request; the member names are the JSON names.
    /// </summary>
    public class FCMEntity
    {
        public string to { get; set; }
        public Notification notification { get; set; }
    }
    public class Notification
    {
        public string title { get; set; }
        public string body { get; set; }
    }
}
