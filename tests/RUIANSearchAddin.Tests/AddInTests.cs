/*
 * Checks the add-in's startup object and toolbar button against the shared Host. The first
 * InitializeByHost with the application succeeds and becomes the hook that ArcMap and GetHook
 * return. A second startup object is refused, yet its editor hook is still registered. Shutdown
 * clears the instance and the application hook. A button click clears the current tool and shows
 * the dockable window.
 */
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Framework;
using RUIANSearchAddin.Internal;
using Xunit;

namespace RUIANSearchAddin.Tests
{
    /// <summary>Jobs 1 and 2: the add-in's load and its toolbar button.</summary>
    public class AddInTests
    {
        private class Editor : IEditor
        {
            public IApplication Parent => null;
        }

        private class Tool : ICommandItem
        {
        }

        [Fact]
        public void LoadRegistersTheHookAddsASecondOneAndShutdownForgetsThem()
        {
            // Shuts down any startup object an earlier test left behind, so the first
            // InitializeByHost below finds no registered instance.
            AddInStartupObject.GetThis()?.ShutdownByHost();
            var first = new AddInStartupObject();
            var editor = new Editor();

            Assert.True(first.InitializeByHost(Host.Application));
            Assert.False(new AddInStartupObject().InitializeByHost(editor));

            Assert.Same(Host.Application, ArcMap.Application);
            Assert.Same(Host.Application.Document, ArcMap.Document);
            Assert.Same(first, AddInStartupObject.GetThis());
            Assert.Same(Host.Application, AddInStartupObject.GetHook<IMxApplication>());
            Assert.Same(editor, AddInStartupObject.GetHook<IEditor>());

            first.ShutdownByHost();
            Assert.Null(AddInStartupObject.GetThis());
            Assert.Null(AddInStartupObject.GetHook<IMxApplication>());
        }

        [Fact]
        public void ButtonIsEnabledAndItsClickClearsTheToolAndShowsTheSearchPanel()
        {
            Host.Start();
            IDockableWindow window = Host.Application.AddDockableWindow(ThisAddIn.IDs.AddinDockWinView);
            // A tool is set first so that the click's clearing of CurrentTool can be seen.
            Host.Application.CurrentTool = new Tool();
            var button = new AddinButton();

            button.Update();
            button.Click();

            Assert.True(button.Enabled);
            Assert.Null(Host.Application.CurrentTool);
            Assert.True(window.IsVisible());
        }
    }
}
