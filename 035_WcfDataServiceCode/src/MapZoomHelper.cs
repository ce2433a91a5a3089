/*
 * Picks a map zoom level at which a latitude/longitude rectangle fits a control of a given pixel
 * size: GetZoom projects both corners with LatLongToPixelXY, which returns positions as fractions
 * of the whole map, and compares the span with the control size on each axis.
 */
using System;
using IxbeDor.Insight.DataDefs.SpatialTypes;

namespace WcfDataService.Code
{
    public static class MapZoomHelper
    {
        public static int? GetZoom(GeometryPoint controlSize,
          GeometryRect mapRect)
        {
            // A control with no positive width or height has no zoom, so null is returned.
            if (controlSize.X <= 0 || controlSize.Y <= 0)
            {
                return null;
            }

            // A rectangle of zero size would give a zero extent below, so it is widened
            // by 2 degrees on each side.
            bool zoomAsPoint = mapRect.Y1 == mapRect.Y2 && mapRect.X1 == mapRect.X2;
            var vertMin = LatLongToPixelXY(zoomAsPoint ? mapRect.Y1 - 2 : mapRect.Y1, zoomAsPoint ? mapRect.X1 - 2 : mapRect.X1);
            var vertMax = LatLongToPixelXY(zoomAsPoint ? mapRect.Y2 + 2 : mapRect.Y2, zoomAsPoint ? mapRect.X2 + 2 : mapRect.X2);

            double x = Math.Abs(vertMax.X - vertMin.X);
            double y = Math.Abs(vertMax.Y - vertMin.Y);
            double tilesRatioX = x / controlSize.X;
            double tilesRatioY = y / controlSize.Y;
            double tileSize = 256;
            int zoom;

            // The axis whose span fills more of the control decides: with a 512-pixel control and
            // a span of 0.125 of the map, log2(512 / 256 / 0.125) = 4, and the result is then
            // clamped to 1..20.
            if (tilesRatioX > tilesRatioY)
                zoom = (int)Math.Log(controlSize.X / tileSize / x, 2);
            else
                zoom = (int)Math.Log(controlSize.Y / tileSize / y, 2);

            return Math.Min(20, Math.Max(1, zoom));
        }

        public static GeometryPoint LatLongToPixelXY(double latitude, double longitude)
        {
            var x = (longitude + 180) / 360;

            var mapSin = Math.Sin(latitude * Math.PI / 180);
            // At latitude 90 the log is +infinity and at -90 it is -infinity, so the clamp below
            // turns these into 0 and 1.
            var y = (0.5 - Math.Log((1 + mapSin) / (1 - mapSin)) / (4 * Math.PI));
            // y is clamped to the range from 0 to 1.
            return new GeometryPoint(x, Math.Max(0, Math.Min(1, y)));
        }
    }
}
