// Stand-in for ArcObjects (esriSystem, ADF): not ESRI's code, written from the add-in's calls.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ESRI.ArcGIS.esriSystem
{
    /// <summary>An identifier, such as a dockable window's id.</summary>
    public interface UID
    {
        object Value { get; set; }
    }

    public class UIDClass : UID
    {
        public object Value { get; set; }
    }

    /// <summary>A name that opens the object it names.</summary>
    public interface IName
    {
        object Open();
    }
}

namespace ESRI.ArcGIS.ADF
{
    /// <summary>Releases the COM objects it manages when disposed; other objects are left to the garbage collector.</summary>
    public class ComReleaser : IDisposable
    {
        private readonly List<object> _objects = new List<object>();

        public void ManageLifetime(object o)
        {
            _objects.Add(o);
        }

        public void Dispose()
        {
            foreach (object o in _objects)
                if (o != null && Marshal.IsComObject(o)) Marshal.FinalReleaseComObject(o);
            _objects.Clear();
        }
    }
}
