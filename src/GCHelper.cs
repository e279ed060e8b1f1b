using System;

namespace CameraShow
{
    public static class GCHelper
    {
        /// <summary>
        /// Collects the generations that hold the given objects and waits for pending finalizers.
        /// </summary>
        public static void Collect(object[] objects)
        {
            int generation = 0;

            foreach (var obj in objects)
            {
                if (obj != null)
                    generation = Math.Max(generation, GC.GetGeneration(obj));
            }

            GC.Collect(generation);
            GC.WaitForPendingFinalizers();
        }
    }
}
