using System.Windows.Controls;

using RUIANSearchAddin.Internal;

using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Desktop.AddIns;

namespace RUIANSearchAddin
{
    internal static class ArcMap
    {
        static IApplication s_app = null;
        static IDocumentEvents_Event s_docEvent;

        public static IApplication Application
        {
            get
            {
                // The application is resolved once and cached; a null result is not cached, so
                // later calls retry the lookup.
                if (s_app == null)
                {
                    // First see if the root object is IMxApplication
                    s_app = AddInStartupObject.GetHook<IMxApplication>() as IApplication;
                    // When ArcMap is not the root hook, the editor extension's Parent leads back
                    // to the application.
                    if (s_app == null)                                // There is no IMxApplication, 
                    {                                                 // so see if IEditor is the root object
                        IEditor editor = AddInStartupObject.GetHook<IEditor>();
                        if (editor != null)
                            s_app = editor.Parent;                    // The IEditor is the root object
                    }
                }
                return s_app;
            }
        }

        public static IMxDocument Document
        {
            // Returns null instead of throwing when no application hook is available yet.
            get { return Application != null ? Application.Document as IMxDocument : null; }
        }

        public static IMxApplication ThisApplication
        {
            get { return Application as IMxApplication; }
        }

        public static IDockableWindowManager DockableWindowManager
        {
            get { return Application as IDockableWindowManager; }
        }

        /// <summary>
        /// Standard ArcMap events as defined by the IDocumentEvent interface.
        /// Do note that only the AfterNewDocument, BeforeCloseDocument, 
        /// and BeforeSaveDocument events are Async. All other events are Sync.
        /// </summary>
        /// 
        public static IDocumentEvents_Event Events
        {
            // Re-read on every access and stored in a static field, so the event source stays
            // referenced while handlers are attached.
            get
            {
                s_docEvent = Document as IDocumentEvents_Event;
                return s_docEvent;
            }
        }

        public static IEditor Editor // For ArcMap editing
        {
            get
            {
                // Unlike the other properties, this does not check Application for null and will
                // throw when no hook exists.
                UID editor = new UIDClass();
                editor.Value = "esriEditor.Editor";                 // Gets the editor extension
                return Application.FindExtensionByCLSID(editor) as IEditor;
            }
        }
    }
}
