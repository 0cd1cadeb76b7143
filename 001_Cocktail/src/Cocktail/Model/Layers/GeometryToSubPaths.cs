/*
 * Converts any WPF geometry into shape-layer sub-paths. One sub-path is built per figure and one
 * point per segment end. Points pass through an optional transform as they are added. Curve
 * control points become in/out handles stored as offsets from their point, and quadratic curves
 * are raised to cubics first. A `last` point is threaded through the segment loop so that each
 * curve can set the out-handle of the point before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Cocktail.Model.Layers
{
    /// <summary>
    /// Turns a WPF geometry into shape-layer sub-paths: one sub-path per figure, one point per
    /// segment end, curves kept as in/out handles (offsets from their point). Arcs are flattened.
    /// </summary>
    public static class GeometryToSubPaths
    {
        /// <summary>
        /// A null transform keeps source coordinates. An empty geometry gives an empty list.
        /// </summary>
        public static List<ShapeSubPath> Convert(Geometry geometry, GeneralTransform transform)
        {
            var result = new List<ShapeSubPath>();
            // Normalises any geometry kind (rectangle, ellipse, stream) into figures of segments,
            // so that only segment types need handling below.
            PathGeometry path = PathGeometry.CreateFromGeometry(geometry);

            foreach (PathFigure sourceFigure in path.Figures)
            {
                PathFigure figure = sourceFigure;
                // Flattening turns the whole figure into line points, so any Bezier segments in
                // the same figure also lose their handles.
                if (figure.Segments.Any(a => a is ArcSegment))
                    figure = new PathGeometry(new[] { figure }).GetFlattenedPathGeometry().Figures.FirstOrDefault();
                if (figure == null)
                    continue;

                var subPath = new ShapeSubPath { IsClosed = figure.IsClosed };
                // The start point has no handles until a following curve sets its out-handle.
                ShapePoint last = AddPoint(subPath, figure.StartPoint, transform);

                foreach (PathSegment segment in figure.Segments)
                {
                    switch (segment)
                    {
                        case LineSegment line:
                            last = AddPoint(subPath, line.Point, transform);
                            break;
                        case PolyLineSegment polyLine:
                            foreach (Point point in polyLine.Points)
                                last = AddPoint(subPath, point, transform);
                            break;
                        case BezierSegment bezier:
                            last = AddCurve(subPath, last, bezier.Point1, bezier.Point2, bezier.Point3, transform);
                            break;
                        case PolyBezierSegment polyBezier:
                            // Points come in triples (control 1, control 2, end). With 7 points,
                            // two curves are added and the seventh point is not used.
                            for (int i = 0; i + 2 < polyBezier.Points.Count; i += 3)
                                last = AddCurve(subPath, last, polyBezier.Points[i], polyBezier.Points[i + 1], polyBezier.Points[i + 2], transform);
                            break;
                        case QuadraticBezierSegment quadratic:
                            last = AddQuadratic(subPath, last, quadratic.Point1, quadratic.Point2, transform);
                            break;
                        case PolyQuadraticBezierSegment polyQuadratic:
                            // Points come in pairs (control, end). A trailing odd point is not
                            // used.
                            for (int i = 0; i + 1 < polyQuadratic.Points.Count; i += 2)
                                last = AddQuadratic(subPath, last, polyQuadratic.Points[i], polyQuadratic.Points[i + 1], transform);
                            break;
                    }
                }

                // A closed figure that ends on its start point: the start point takes the last one's in-handle.
                var points = subPath.Points;
                // The end must match the start within 1e-6 in both axes. The sub-path is then
                // marked closed even if the figure was not flagged closed, and the duplicate end
                // point is dropped.
                if (points.Count > 1 && Math.Abs(points[0].X - last.X) < 1e-6 && Math.Abs(points[0].Y - last.Y) < 1e-6)
                {
                    points[0].InX = last.InX;
                    points[0].InY = last.InY;
                    points.RemoveAt(points.Count - 1);
                    subPath.IsClosed = true;
                }

                if (points.Count > 0)
                    result.Add(subPath);
            }

            return result;
        }

        private static ShapePoint AddPoint(ShapeSubPath subPath, Point point, GeneralTransform transform)
        {
            Point p = transform != null ? transform.Transform(point) : point;
            var shapePoint = new ShapePoint { X = p.X, Y = p.Y };
            subPath.Points.Add(shapePoint);
            return shapePoint;
        }

        private static ShapePoint AddCurve(ShapeSubPath subPath, ShapePoint previous, Point control1, Point control2, Point end, GeneralTransform transform)
        {
            Point c1 = transform != null ? transform.Transform(control1) : control1;
            Point c2 = transform != null ? transform.Transform(control2) : control2;
            // Handles are offsets in transformed space. For example, a previous point at (10,10)
            // with control 1 at (20,10) gets an out-handle of (10,0).
            previous.OutX = c1.X - previous.X;
            previous.OutY = c1.Y - previous.Y;
            ShapePoint point = AddPoint(subPath, end, transform);
            // The in-handle is likewise control 2 minus the end point, both transformed.
            point.InX = c2.X - point.X;
            point.InY = c2.Y - point.Y;
            return point;
        }

        private static ShapePoint AddQuadratic(ShapeSubPath subPath, ShapePoint previous, Point control, Point end, GeneralTransform transform)
        {
            // The start of the segment in source coordinates, for the exact cubic equivalent.
            Point start = transform != null && transform.Inverse != null
                ? transform.Inverse.Transform(new Point(previous.X, previous.Y))
                : new Point(previous.X, previous.Y);
            // The previous point holds transformed coordinates, so its source position is
            // recovered through the inverse. Without an inverse, the transformed values are used
            // as-is. Example: start (0,0), control (3,3), end (6,0) gives c1 (2,2) and c2 (4,2).
            Point c1 = start + (control - start) * 2.0 / 3.0;
            Point c2 = end + (control - end) * 2.0 / 3.0;
            return AddCurve(subPath, previous, c1, c2, end, transform);
        }
    }
}
