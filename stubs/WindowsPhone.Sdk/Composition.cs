// Stand-in for Silverlight's CompositionHost and CompositionInitializer (the parts of MEF that
// Silverlight adds); the composition itself is the real System.ComponentModel.Composition.
using System;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;

namespace System.ComponentModel.Composition.Hosting
{
    public static class CompositionHost
    {
        internal static CompositionContainer Container;

        /// <summary>May be called once per application; a second call throws.</summary>
        public static void Initialize(params ComposablePartCatalog[] catalogs)
        {
            if (Container != null) throw new InvalidOperationException("The container has already been initialized.");
            Container = new CompositionContainer(new AggregateCatalog(catalogs));
        }
    }
}

namespace System.ComponentModel.Composition
{
    public static class CompositionInitializer
    {
        /// <summary>Fills the imports of part from the container that CompositionHost set up.</summary>
        public static void SatisfyImports(object part)
        {
            if (CompositionHost.Container == null) throw new InvalidOperationException("CompositionHost.Initialize has not been called.");
            CompositionHost.Container.SatisfyImportsOnce(part);
        }
    }
}
