// Stand-in for Microsoft.WebAnalytics.Behaviors: the app names TrackAction only to hand this
// assembly to its composition catalog.
namespace Microsoft.WebAnalytics.Behaviors
{
    public class TrackAction
    {
    }
}
