/*
 * Picks a web map zoom level at which a longitude/latitude rectangle fits inside a control of a
 * given pixel size. GetZoom projects both rectangle corners with LatLongToPixelXY into the unit
 * square, then compares the projected span per control pixel on each axis to choose the tighter
 * axis.
 */
namespace WcfDataService.Code
{
	using IxbeDor.Insight.DataDefs;
    using IxbeDor.Insight.DataDefs.SpatialTypes;
    using System;

    public static class MapZoomHelper
	{
        /// <summary>
        /// Вычисление, На какой zoom-уровень (google maps zoom level) необходимо позиционировать карту, чтобы прямоугольник карты mapRect полностью вошел в контрол размером controlSize.
        /// Contoles Aspect = X / Y.
        /// </summary>
        public static Int32? GetZoom(GeometryPoint controlSize, GeometryRect mapRect)
        {
            if (controlSize.X <= 0 || controlSize.Y <= 0)
            {
                return null;
            }

            // A zero-size rectangle is widened by 2 degrees on each side, because a zero span
            // would make the ratio below divide by zero.
            var fixIfRectIsPoint = mapRect.Y1 == mapRect.Y2 && mapRect.X1 == mapRect.X2;

            var topLeft = LatLongToPixelXY(fixIfRectIsPoint ? mapRect.Y1 - 2 : mapRect.Y1, fixIfRectIsPoint ? mapRect.X1 - 2 : mapRect.X1);
            var bottonReight = LatLongToPixelXY(fixIfRectIsPoint ? mapRect.Y2 + 2 : mapRect.Y2, fixIfRectIsPoint ? mapRect.X2 + 2 : mapRect.X2);
              
            var X = Math.Abs(bottonReight.X - topLeft.X);
            var Y = Math.Abs(bottonReight.Y - topLeft.Y);

            var Ax = X / (controlSize.X);
            var Ay = Y / (controlSize.Y);

            var m = 256;

            int r;
            // The axis with the larger span per pixel limits the fit. Each doubling of zoom
            // doubles the 256-pixel world size, hence log2. For example, a rectangle covering all
            // longitudes in a 512-wide control gives log2(512 / 256 / 1) = 1.
            if (Ax > Ay)
            {
                r = (int)Math.Log(controlSize.X / m / X, 2);
            }
            else
            {
                r = (int)Math.Log(controlSize.Y / m / Y, 2);
            }

            // The cast truncates toward zero, and the result is then limited to levels 1 through
            // 20.
            return Math.Min(20, Math.Max(1, r));
        }

        public static GeometryPoint LatLongToPixelXY(Double latitude, Double longitude)
        {
            // Maps longitude -180..180 linearly to 0..1 and latitude through the Mercator formula,
            // so latitude 0 gives y = 0.5.
            double x = (longitude + 180) / 360;
            double sinLatitude = Math.Sin(latitude * Math.PI / 180);
            double y = 0.5 - Math.Log((1 + sinLatitude) / (1 - sinLatitude)) / (4 * Math.PI);
            // y is clamped to 0..1.
            return new GeometryPoint(x, Math.Min(1, Math.Max(0, y)));
        }
    }
}
