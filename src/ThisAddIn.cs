namespace RUIANSearchAddin
{
    using System;

    /// <summary>
    /// Holds the static Name, Version, Description, Date, and Author of the add-in.
    /// </summary>
    internal static class ThisAddIn
    {
        internal static string Name => "Vyhledávání RÚIAN";

        internal static string AddInID => "{91f9b16d-d1ef-4210-a35e-90497e8fec4f}";

        internal static string Company => "JALNOVEX";

        internal static string Version => "10.2.21";

        internal static string Description => "Vyhledávání RÚIAN";

        internal static string Author => "JALNOVEX";

        internal static string Date => "6.1.2017";

        /// <summary>
        /// Extension method that wraps an identifier string such as AddInID in a UIDClass for
        /// ArcObjects calls that expect a UID.
        /// </summary>
        internal static ESRI.ArcGIS.esriSystem.UID ToUID(this string id)
        {
            var uid = new ESRI.ArcGIS.esriSystem.UIDClass();
            uid.Value = id;

            return uid;
        }

        /// <summary>
        /// Identifiers of 
        /// 1. References (controls) used by add-in code
        /// 2. Custom components (toolbars and menus) and their items defined in this add-in
        /// </summary>
        internal class IDs
        {
            internal static string AddinButton => "ARCDATA_PRAHA_RUIANSearchAddin_AddinButton";
            internal static string AddinDockWinView => "ARCDATA_PRAHA_RUIANSearchAddin_AddinDockWinView";
        }

    }


}
