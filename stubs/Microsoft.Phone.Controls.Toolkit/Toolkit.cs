// Stand-in for the Silverlight for Windows Phone Toolkit's TiltEffect and PerformanceProgressBar;
// called members only. Tilting is drawing, which the phone stand-in does not do.
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public static class TiltEffect
    {
        /// <summary>The element types that tilt when pressed.</summary>
        public static IList<Type> TiltableItems { get; } = new List<Type>();
    }

    public class PerformanceProgressBar : ProgressBar { }
}
