// Stand-in for the ArcMap add-in framework (ESRI.ArcGIS.Desktop.AddIns): not ESRI's code, written
// from the add-in's calls. The host (ArcMap; here the example or a test) reaches the protected
// members through the internal methods.
using System;

namespace ESRI.ArcGIS.Desktop.AddIns
{
    /// <summary>Marks the class the host initializes when the add-in loads.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
    }

    public abstract class AddInEntryPoint
    {
        protected virtual bool Initialize(object hook)
        {
            return true;
        }

        protected virtual void Shutdown()
        {
        }

        internal bool InitializeByHost(object hook) => Initialize(hook);

        internal void ShutdownByHost() => Shutdown();
    }

    public abstract class Button
    {
        public bool Enabled { get; protected set; }

        protected virtual void OnClick()
        {
        }

        protected virtual void OnUpdate()
        {
        }

        internal void Click() => OnClick();

        internal void Update() => OnUpdate();
    }

    public abstract class DockableWindow : IDisposable
    {
        protected virtual IntPtr OnCreateChild()
        {
            return IntPtr.Zero;
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
