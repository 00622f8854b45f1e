using System.Windows.Controls;
using ESRI.ArcGIS.Framework;
using RUIANSearchAddin;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.esriSystem;

namespace RUIANSearchAddin
{
	/// <summary>
	/// Implementace vlastního nástroje do panelu nástrojů ArcGIS desktop. V metodě OnClick je implementována akce po kliknutí na tlačítko.
	/// </summary>
	public class AddinButton: ESRI.ArcGIS.Desktop.AddIns.Button
	{
		public AddinButton()
		{
		}


		protected override void OnClick()
		{
			// deaktivace nástroje
			ArcMap.Application.CurrentTool = null;
			// zobrazím dockovatelné okno
			UID dockWindowId = new UIDClass();
			// The id must match the dockable window declared in the add-in configuration or the
			// lookup finds nothing.
			dockWindowId.Value = ThisAddIn.IDs.AddinDockWinView;
			IDockableWindow window = ArcMap.DockableWindowManager.GetDockableWindow(dockWindowId);
			window.Show(true);
		}
		protected override void OnUpdate()
		{
			// tlačítko je povolené pouze je-li k dispozici aplikace
			Enabled = ArcMap.Application != null;
		}
	}
}
