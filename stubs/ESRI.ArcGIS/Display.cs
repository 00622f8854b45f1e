// Stand-in for ArcObjects' display (ESRI.ArcGIS.Display): not ESRI's code, written from the
// add-in's calls. Plain: there is no screen, so nothing is drawn.
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Display
{
    public enum esriScreenCache
    {
        esriNoScreenCache = -1
    }

    public enum esriSimpleMarkerStyle
    {
        esriSMSCircle = 0
    }

    public interface IColor
    {
    }

    public interface IRgbColor : IColor
    {
        int Red { get; set; }

        int Green { get; set; }

        int Blue { get; set; }
    }

    public class RgbColorClass : IRgbColor
    {
        public int Red { get; set; }

        public int Green { get; set; }

        public int Blue { get; set; }
    }

    public interface ISymbol
    {
    }

    public interface ISimpleMarkerSymbol
    {
        esriSimpleMarkerStyle Style { get; set; }

        double Size { get; set; }

        IColor Color { get; set; }
    }

    public class SimpleMarkerSymbolClass : ISimpleMarkerSymbol, ISymbol
    {
        public esriSimpleMarkerStyle Style { get; set; }

        public double Size { get; set; }

        public IColor Color { get; set; }
    }

    public interface IScreenDisplay
    {
        int hDC { get; }

        void StartDrawing(int hDC, short cacheID);

        void SetSymbol(ISymbol sym);

        void DrawPoint(IGeometry point);

        void FinishDrawing();

        void UpdateWindow();
    }

    /// <summary>
    /// In this stub hDC is always 0 and every drawing call does nothing, whereas ArcObjects' screen
    /// display draws on its window.
    /// </summary>
    public class ScreenDisplayClass : IScreenDisplay
    {
        public int hDC => 0;

        public void StartDrawing(int hDC, short cacheID)
        {
        }

        public void SetSymbol(ISymbol sym)
        {
        }

        public void DrawPoint(IGeometry point)
        {
        }

        public void FinishDrawing()
        {
        }

        public void UpdateWindow()
        {
        }
    }
}
