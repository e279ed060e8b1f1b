/*
 * Sends analytics events through one lazily made instance. The first read of Instance creates it
 * and has CompositionInitializer fill its Log import from the composition. Each Track call then
 * wraps the category, name and optional label into an AnalyticsEvent and passes it to that Log
 * action.
 */
using System;
using System.ComponentModel.Composition;
using Microsoft.WebAnalytics;

namespace CameraShow
{
    /// <summary>
    /// Logs analytics events through the "Log" export of the composition that AnalyticsService
    /// sets up.
    /// </summary>
    public class AnalyticsHelper
    {
        private static AnalyticsHelper _instance;
        public static AnalyticsHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AnalyticsHelper();
                    CompositionInitializer.SatisfyImports(_instance);
                }
                return _instance;
            }
        }

        [Import("Log")]
        public Action<AnalyticsEvent> Log { get; set; }

        public void Track(string category, string name)
        {
            // A null label gives the event a null ObjectName.
            Track(category, name, null);
        }

        public void Track(string category, string name, string label)
        {
            Log(new AnalyticsEvent
            {
                Category = category,
                Name = name,
                ObjectName = label
            });
        }
    }
}
