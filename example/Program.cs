// Does ArcMap's part for the add-in, and no more: reads its manifest, initializes its startup
// object with an application, creates its button, updates and clicks it, and tells which dockable
// window the click showed. The window's WPF content is not created: WPF does not run here.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Desktop.AddIns;

namespace Example
{
    internal static class Program
    {
        /// <summary>Takes the add-in's build output folder (the one holding Config.esriaddinx).</summary>
        private static void Main(string[] args)
        {
            string addInFolder = args.Length > 0 ? args[0] : ".";
            XElement manifest = XDocument.Load(Path.Combine(addInFolder, "Config.esriaddinx")).Root;
            XNamespace ns = manifest.Name.Namespace;
            XElement addIn = manifest.Element(ns + "AddIn");
            Assembly library = Assembly.LoadFrom(Path.Combine(addInFolder, (string)addIn.Attribute("library")));
            Console.WriteLine("{0} {1}", (string)manifest.Element(ns + "Name"), (string)manifest.Element(ns + "Version"));

            var application = new MxApplicationClass(new MxDocumentClass(new MapClass()));
            var windows = addIn.Descendants(ns + "DockableWindow")
                .ToDictionary(w => (string)w.Attribute("id"), w => application.AddDockableWindow((string)w.Attribute("id")));

            var startupObject = (AddInEntryPoint)Activator.CreateInstance(LoadableTypes(library).Single(t => t.IsDefined(typeof(StartupObjectAttribute), false)));
            startupObject.InitializeByHost(application);

            foreach (XElement declared in addIn.Descendants(ns + "Button"))
            {
                var button = (Button)Activator.CreateInstance(library.GetType(addIn.Attribute("namespace").Value + "." + declared.Attribute("class").Value, true));
                button.Update();
                Console.WriteLine("{0}: {1}", declared.Attribute("id").Value, button.Enabled ? "enabled" : "disabled");
                button.Click();
            }
            foreach (var window in windows.Where(w => w.Value.IsVisible()))
                Console.WriteLine("shown: {0}", window.Key);

            startupObject.ShutdownByHost();
        }

        /// <summary>The library's types that load here: those built on WPF do not.</summary>
        private static Type[] LoadableTypes(Assembly library)
        {
            try
            {
                return library.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }
    }
}
