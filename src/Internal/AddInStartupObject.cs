namespace RUIANSearchAddin.Internal
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using ESRI.ArcGIS.Desktop.AddIns;
    
    /// <summary>
    /// Provides a place to do work on the ArcMap application startup and shutdown. In order to perform these tasks the Initialize and Shutdown methods must be overriden and the class needs a StartupObjectAttribute to integrate with ArcMap. 
    /// </summary>
    [StartupObject()]
    [DebuggerNonUserCode]
    public sealed class AddInStartupObject : AddInEntryPoint
    {
        static AddInStartupObject _sAddInHostManager;

        List<object> m_addinHooks = null;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public AddInStartupObject()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode()]
        protected override bool Initialize(object hook)
        {
            // Only the first instance becomes the host manager; later Initialize calls merely add
            // their hook to its list, ignoring duplicates.
            bool bInitialHook = _sAddInHostManager == null;

            if (bInitialHook)
            {
                // The hook list lives on the host manager, so GetHook always reads the first
                // instance's list.
                _sAddInHostManager = this;
                m_addinHooks = new List<object>();
                m_addinHooks.Add(hook);
            }
            else if (!_sAddInHostManager.m_addinHooks.Contains(hook))
                _sAddInHostManager.m_addinHooks.Add(hook);

            // return true if the entry point object is successfully initialized.
            return bInitialHook;
        }

        [DebuggerNonUserCode()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void Shutdown()
        {
            // Clearing the static lets a later Initialize start over with a fresh hook list.
            _sAddInHostManager = null;
            m_addinHooks = null;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode()]
        internal static T GetHook<T>() where T : class
        {
            // Returns the first hook assignable to T, in the order the hooks were registered; null
            // before Initialize or after Shutdown.
            if (_sAddInHostManager != null)
            {
                foreach (var hook in _sAddInHostManager.m_addinHooks)
                    if (hook is T)
                        return hook as T;
            }
            return null;
        }

        /// <summary>
        /// Returns the singleton instance of the ADF add-in application
        /// </summary>
        public static AddInStartupObject GetThis()
        {
            return _sAddInHostManager;
        }
    }
}
