// Stand-in for ArcMap's application and document (ESRI.ArcGIS.Framework, ArcMapUI, Editor): not
// ESRI's code, written from the add-in's calls. Plain: it holds what the add-in sets and asks for.
using System.Collections.Generic;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Framework
{
    public interface IDocument
    {
    }

    public interface ICommandItem
    {
    }

    public interface IApplication
    {
        IDocument Document { get; }

        ICommandItem CurrentTool { get; set; }

        object FindExtensionByCLSID(UID extensionCLSID);
    }

    public interface IDockableWindow
    {
        void Show(bool Show);

        bool IsVisible();
    }

    public interface IDockableWindowManager
    {
        IDockableWindow GetDockableWindow(UID guid);
    }

    /// <summary>A dockable window the application knows by its id; showing it only marks it visible.</summary>
    public class DockableWindowClass : IDockableWindow
    {
        private bool _visible;

        public void Show(bool Show)
        {
            _visible = Show;
        }

        public bool IsVisible() => _visible;
    }
}

namespace ESRI.ArcGIS.ArcMapUI
{
    using ESRI.ArcGIS.Framework;

    public interface IMxApplication
    {
    }

    public interface IMxDocument : IDocument
    {
        IMap FocusMap { get; }

        IActiveView ActiveView { get; }
    }

    public interface IDocumentEvents_Event
    {
    }

    /// <summary>The ArcMap application: its document, current tool, extensions and dockable windows.</summary>
    public class MxApplicationClass : IApplication, IMxApplication, IDockableWindowManager
    {
        private readonly Dictionary<string, IDockableWindow> _dockableWindows = new Dictionary<string, IDockableWindow>();

        public MxApplicationClass(IDocument document)
        {
            Document = document;
        }

        public IDocument Document { get; }

        public ICommandItem CurrentTool { get; set; }

        /// <summary>Extensions by their CLSID or ProgID.</summary>
        public Dictionary<string, object> Extensions { get; } = new Dictionary<string, object>();

        public object FindExtensionByCLSID(UID extensionCLSID)
        {
            Extensions.TryGetValue(extensionCLSID.Value.ToString(), out object extension);
            return extension;
        }

        /// <summary>Registers the dockable window that an add-in declares under this id.</summary>
        public IDockableWindow AddDockableWindow(string id)
        {
            return _dockableWindows[id] = new DockableWindowClass();
        }

        public IDockableWindow GetDockableWindow(UID guid)
        {
            _dockableWindows.TryGetValue(guid.Value.ToString(), out IDockableWindow window);
            return window;
        }
    }

    /// <summary>A document whose focus map is also its active view.</summary>
    public class MxDocumentClass : IMxDocument, IDocumentEvents_Event
    {
        public MxDocumentClass(MapClass map)
        {
            FocusMap = map;
            ActiveView = map;
        }

        public IMap FocusMap { get; }

        public IActiveView ActiveView { get; }
    }
}

namespace ESRI.ArcGIS.Editor
{
    using ESRI.ArcGIS.Framework;

    public interface IEditor
    {
        IApplication Parent { get; }
    }
}
