// Stand-in for Microsoft.WebAnalytics: the event type and the "Log" export, which writes each event
// as a line to analytics.log in the phone's storage and to standard output.
using System;
using System.ComponentModel.Composition;
using System.IO;
using Microsoft.Phone;

namespace Microsoft.WebAnalytics
{
    public class AnalyticsEvent
    {
        public string Category { get; set; }
        public string Name { get; set; }
        public string ObjectName { get; set; }
    }

    public class AnalyticsLog
    {
        private static readonly object Lock = new object();

        [Export("Log")]
        public void Log(AnalyticsEvent logEvent)
        {
            var line = string.Format("{0:o}\t{1}\t{2}\t{3}", DateTime.Now, logEvent.Category, logEvent.Name, logEvent.ObjectName);
            lock (Lock)
                File.AppendAllText(Path.Combine(PhoneHost.StorageDirectory, "analytics.log"), line + Environment.NewLine);
            Console.WriteLine("analytics: " + line);
        }
    }
}
