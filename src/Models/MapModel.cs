/*
 * Carries out map actions in the ArcMap document for a chosen search result: finding the layer
 * that shows a dataset, selecting the result feature in it, flashing a geometry, and panning or
 * zooming to it. SelectFeatureInMapResultsLayer uses TryFindDatasetInMxd to locate the layer, and
 * PanZoomFlashToFeature calls FlashFeature after moving the view. Both geometry actions first
 * project the geometry to the focus map's spatial reference. Problems the user can act on are
 * reported as UserMessage through the MVVM Light messenger rather than thrown.
 */
using System;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Editor;
using GalaSoft.MvvmLight.Messaging;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;
using RUIANSearchAddin.Messages;
using System.Threading;

namespace RUIANSearchAddin.Models
{
    public class MapModel
    {
        private IMxDocument _mxd;

        public IMxDocument Mxd
        {
            get { return _mxd; }
            set { _mxd = value; }
        }

        public MapModel()
        {
            // The document is captured once here, whereas TryFindDatasetInMxd reads the current
            // document on each call.
            this.Mxd = ArcMap.Application.Document as IMxDocument;
        }

        public ILayer TryFindDatasetInMxd(IDataset dataset)
        {
            if (dataset == null) { throw new ArgumentNullException("dataset"); }

            ILayer hitLayer = null;
            IMxDocument mxDocument = ArcMap.Application.Document as IMxDocument;
            IMap map = mxDocument.FocusMap;
            IEnumLayer enumLayer = map.get_Layers(null, true);
            ILayer tmpLayer = null;
            // The enumeration is recursive, so layers inside group layers are visited too.
            // Matching is a case-insensitive substring test on BrowseName: a layer whose name
            // merely contains the dataset name also matches, and the last match in enumeration
            // order is returned.
            while ((tmpLayer = enumLayer.Next()) != null)
            {
                IDataset tmpDataset = tmpLayer as IDataset;
                if (tmpDataset != null && tmpDataset.BrowseName.ToLower().Contains(dataset.BrowseName.ToLower()))
                {
                    // A matching layer with a broken data source throws at once instead of being
                    // skipped.
                    if (!tmpLayer.Valid)
                    {
                        throw new Exception(String.Format("V MXD byla nalezena vrstva {0}, není však validní, opravte datový zdroj.", dataset.BrowseName));
                    }
                    hitLayer = tmpLayer;
                }
            }
            return hitLayer;
        }

        public void SelectFeatureInMapResultsLayer(FtsResultModel ftsResult)
        {
            if (ftsResult == null) { throw new ArgumentNullException("ftsResult");}

            ILayer hitLayerResult = TryFindDatasetInMxd(ftsResult.MapResultsDataset);

            if (hitLayerResult != null)
            {
                IFeatureLayer featLayerResult = hitLayerResult as IFeatureLayer;
                //aktivni pohled
                IActiveView activeView = this.Mxd.ActiveView;

                //sql query
                string whereClause = String.Empty;
                //nacist int
                int resFieldVal;
                // Integer-looking values are written unquoted to suit numeric fields; anything
                // else, and any value of a text field, is quoted, with embedded apostrophes
                // doubled. For O'Neil the clause becomes NAME = 'O''Neil'.
                IFields resultFields = featLayerResult.FeatureClass.Fields;
                // For example, with a numeric key field OBJECTID, the value "42" gives the clause
                // OBJECTID = 42, while the value "A42" gives OBJECTID = 'A42'.
                if (resultFields.get_Field(resultFields.FindField(ftsResult.MapResultIdFieldName)).Type != esriFieldType.esriFieldTypeString && Int32.TryParse(ftsResult.MapResultIdFieldValue, out resFieldVal))
                {
                    whereClause = String.Format("{0} = {1}", ftsResult.MapResultIdFieldName, resFieldVal);
                }
                else //string
                {
                    whereClause = String.Format("{0} = '{1}'", ftsResult.MapResultIdFieldName, (ftsResult.MapResultIdFieldValue ?? String.Empty).Replace("'", "''"));
                }

                IFeatureSelection featSelectionResult = featLayerResult as IFeatureSelection;
                IQueryFilter queryFilter = new QueryFilterClass();
                queryFilter.WhereClause = whereClause;
                // The new selection replaces any existing selection on the layer, and every
                // matching feature is selected, not just the first.
                featSelectionResult.SelectFeatures(queryFilter, esriSelectionResultEnum.esriSelectionResultNew, false);
                activeView.Refresh();
            }
            else
            {
                Messenger.Default.Send(new UserMessage(String.Format("V MXD se nepodařilo nalézt vrstvu pro dataset {0}, nelze vybrat prvek.", ftsResult.MapResultsDataset.BrowseName), "", UserMessageType.Info));
            }
        }

        public void FlashFeature(IGeometry geometry)
        {
            if (geometry == null || geometry.IsEmpty)
            { 
                Messenger.Default.Send(new UserMessage("Prvek nemá geometrii, nelze provést akci.", "", UserMessageType.Info));
            }
            else
            {
                //aktivni pohled
                IActiveView activeView = Mxd.ActiveView;
                //projection fix
                IMap map = Mxd.FocusMap;
                // Project changes the passed geometry in place, so the caller's object ends up in
                // the map's coordinate system.
                if (map.SpatialReference != null && geometry.SpatialReference.FactoryCode != map.SpatialReference.FactoryCode) { geometry.Project(map.SpatialReference); }
                //flash
                activeView.ScreenDisplay.StartDrawing(activeView.ScreenDisplay.hDC, (short)ESRI.ArcGIS.Display.esriScreenCache.esriNoScreenCache);
                ISimpleMarkerSymbol symbol = new SimpleMarkerSymbolClass();
                IRgbColor color = new RgbColorClass();
                color.Blue = 255;
                color.Green = 255;
                color.Red = 0;
                symbol.Style = esriSimpleMarkerStyle.esriSMSCircle;
                symbol.Size = 10;
                symbol.Color = color;
                ISymbol markerSym = symbol as ISymbol;
                activeView.ScreenDisplay.SetSymbol(markerSym);
                activeView.ScreenDisplay.DrawPoint(geometry);
                // The point is drawn, held for one second on the calling thread, and drawn again.
                // The view is then refreshed to redraw the map.
                System.Threading.Thread.Sleep(1000);
                activeView.ScreenDisplay.DrawPoint(geometry);
                activeView.ScreenDisplay.FinishDrawing();
                activeView.Refresh();
                activeView.ScreenDisplay.UpdateWindow();
            }
        }

        public void PanZoomFlashToFeature(IGeometry geometry, bool flash, int zoomScale)
        {
            if (geometry == null || geometry.IsEmpty)
            {
                Messenger.Default.Send(new UserMessage("Prvek nemá geometrii, nelze provést akci.", "", UserMessageType.Info));
            }

            else
            {
                //aktivni pohled
                IActiveView activeView = Mxd.ActiveView.FocusMap as IActiveView;
                //projection fix
                IMap map = Mxd.FocusMap;
                //mozne rozsireni
                IEnvelope env = activeView.Extent.Envelope;
                //projection fix
                if (map.SpatialReference != null && geometry.SpatialReference.FactoryCode != map.SpatialReference.FactoryCode) { geometry.Project(map.SpatialReference); }
                //pan&zoom
                IPoint point = geometry as IPoint;
                IPolyline polyline = geometry as IPolyline;
                IPolygon polygon = geometry as IPolygon;
                // A point recenters the current extent. Lines and polygons are zoomed to their
                // envelope and ignore zoomScale. Any other geometry type leaves the extent
                // unchanged.
                if (point != null)
                {
                    env.CenterAt(point);
                    activeView.Extent = env;
                    // A zoomScale of -1 or less keeps the current scale and only recenters. Any
                    // other value sets that map scale; for example, 5000 gives 1:5000.
                    if (zoomScale > -1) { map.MapScale = zoomScale; }
                }
                else if (polyline != null) { activeView.Extent = polyline.Envelope; }
                else if (polygon != null) { activeView.Extent = polygon.Envelope; }

                activeView.Refresh();
                activeView.ScreenDisplay.UpdateWindow();


                //bliknuti bodem - pouze v pripade point
                if (point != null && flash)
                {
                    // Only points are flashed, and only when flash is true. The geometry is
                    // already projected by this point, so the projection check in FlashFeature
                    // finds matching codes.
                    FlashFeature(geometry);
                }
            }
        }
    }
}
