/*
 * Helpers for sculpting points along cubic Bezier segments: a smooth falloff weight, curve
 * evaluation and distance, plain plan and handle records, and a blend that eases a point property
 * toward a target.
 */
using System.Collections.Generic;
using System.Windows;

namespace Cocktail.ViewModel.LayoutEditor;

public static class SculptMath
{
    public const string XProp = "X";
    public const string YProp = "Y";

    /// <summary>
    /// Inverted smoothstep: 1 at t = 0, 0.5 at t = 0.5, and 0 from t = 1 up; negative t is clamped
    /// to 0.
    /// </summary>
    public static double Falloff(double t)
    {
        if (t >= 1) return 0;
        if (t < 0) t = 0;
        return 1 - (3 * t * t - 2 * t * t * t);
    }

    public static Point CubicBezier(Point p0, Point p1, Point p2, Point p3, double t)
    {
        double u = 1 - t;
        double b0 = u * u * u;
        double b1 = 3 * u * u * t;
        double b2 = 3 * u * t * t;
        double b3 = t * t * t;
        return new Point(
            b0 * p0.X + b1 * p1.X + b2 * p2.X + b3 * p3.X,
            b0 * p0.Y + b1 * p1.Y + b2 * p2.Y + b3 * p3.Y);
    }

    public static double SurfaceDist(Point a, Point aHandleEnd, Point bHandleEnd, Point b, double t, Point start)
    {
        return (CubicBezier(a, aHandleEnd, bHandleEnd, b, t) - start).Length;
    }
}

public sealed class SculptPointPlan
{
    public Point Anchor;
    public double AnchorDist;
    public List<SculptHandle> Handles;
}

public sealed class SculptHandle
{
    public string OffsetXProp;
    public string OffsetYProp;
    public Point Endpoint;
    public double Dist;
}

public static class SculptRelax
{
    public const double HandleStrength = 0.08;
    public const double AnchorStrength = 0.02;
    public const long StepIntervalMs = 33; // ~30fps

    /// <summary>
    /// Moves the value a fraction f of the way to target: cur 0, target 10 and f 0.08 give 0.8.
    /// </summary>
    public static void Blend(PointViewModel pt, string prop, double target, double f)
    {
        double cur = (double)pt.Properties[prop].Value;
        pt.Properties[prop].Value = cur + (target - cur) * f;
    }
}
