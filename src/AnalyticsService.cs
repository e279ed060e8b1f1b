/*
 * Initializes MEF composition when the application service starts. It builds one catalog from
 * three assemblies, the running application's own and the two that define AnalyticsEvent and
 * TrackAction, so exported parts in any of them can be composed.
 */
using System.Windows;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using Microsoft.WebAnalytics;
using Microsoft.WebAnalytics.Behaviors;

namespace CameraShow
{
    public class AnalyticsService : IApplicationService
    {
        public void StartService(ApplicationServiceContext context)
        {
            CompositionHost.Initialize(
                new ComposablePartCatalog[] { 
                    new AssemblyCatalog(Application.Current.GetType().Assembly),
                    new AssemblyCatalog(typeof(AnalyticsEvent).Assembly),
                    new AssemblyCatalog(typeof(TrackAction).Assembly)
                });
        }

        public void StopService()
        {
        }
    }
}
