using System;
using System.Collections.Generic;
using System.Windows;
using Velmetix.Core;


namespace Cocktail.ViewModel.LayoutEditor;

// Sculpt brush gesture: records the plans at mouse-down, then pushes contour points and their
// control-point offsets toward the cursor with a falloff based on their distance.
// Anchor-based: every move is computed from the mouse-down state, so nothing accumulates.
public sealed class SculptSession
{
    private readonly Velmetix.Core.SyncedCollection<PointViewModel> points;
    private readonly Func<Point, List<SculptPointPlan>> buildPlans;
    private readonly Action beginUndo;
    private readonly Action endUndo;
    // Result write-back for one spline point. Defaults to a direct property value assignment.
    private readonly Action<PointViewModel, string, double> write;

    private Point startModelPoint;
    private List<SculptPointPlan> plans;

    public SculptSession(
        Velmetix.Core.SyncedCollection<PointViewModel> points,
        Func<Point, List<SculptPointPlan>> buildPlans,
        Action beginUndo,
        Action endUndo,
        Action<PointViewModel, string, double> write = null )
    {
        this.points = points;
        this.buildPlans = buildPlans;
        this.beginUndo = beginUndo;
        this.endUndo = endUndo;
        this.write = write ?? ( ( p, propName, v ) => p.Properties[ propName ].Value = v );
    }

    public bool Active { get; private set; }

    // Start a gesture: build the point plans at mouse-down.
    public void Begin( Point modelPoint )
    {
        // With no points the session stays inactive, so PushTo and End do nothing and no undo
        // group is opened.
        if( points == null || points.Count == 0 ) { return; }

        startModelPoint = modelPoint;
        plans = buildPlans( modelPoint );
        Active = true;
        beginUndo();
    }

    // Move within the gesture: move the planned points from their anchors by the falloff of
    // their distance from the cursor.
    public void PushTo( Point modelPoint, double radiusModel )
    {
        // A near-zero radius would blow up the distance/radius ratio passed to the falloff, so the
        // push is skipped.
        if( !Active || plans == null || radiusModel <= 1e-06 ) { return; }

        // Always measured from the mouse-down point and applied to the stored anchors, so repeated
        // calls at the same cursor give the same result.
        Vector delta = modelPoint - startModelPoint;
        // Plans are matched to points by index; both counts bound the loop in case the point list
        // changed since Begin.
        for( int i = 0; i < plans.Count && i < points.Count; i++ )
        {
            SculptPointPlan plan = plans[ i ];

            double anchorStrength = SculptMath.Falloff( plan.AnchorDist / radiusModel );
            bool hasWork = anchorStrength > 0d;

            // An anchor outside the falloff can still have a handle inside the radius, and that
            // handle's offset must still be written.
            if( !hasWork && plan.Handles != null )
            {
                foreach( SculptHandle handle in plan.Handles )
                {
                    if( handle.Dist < radiusModel ) { hasWork = true; break; }
                }
            }
            if( !hasWork ) { continue; }

            // For example, a delta of (10,0) at strength 0.5 moves the anchor by (5,0).
            Point newAnchor = plan.Anchor + delta * anchorStrength;
            PointViewModel point = points[ i ];

            write( point, SculptMath.XProp, newAnchor.X );
            write( point, SculptMath.YProp, newAnchor.Y );

            if( plan.Handles != null )
            {
                foreach( SculptHandle handle in plan.Handles )
                {
                    double strength = SculptMath.Falloff( handle.Dist / radiusModel );
                    Point newEndpoint = handle.Endpoint + delta * strength;

                    // Offsets are relative to anchor; they move with the anchor move, plus this handle's own share.
                    write( point, handle.OffsetXProp, newEndpoint.X - newAnchor.X );
                    write( point, handle.OffsetYProp, newEndpoint.Y - newAnchor.Y );
                }
            }
        }
    }

    public void End()
    {
        if( !Active ) { return; }

        Active = false;
        plans = null;
        // Reached only after a Begin that called beginUndo, so undo begin and end stay paired.
        endUndo();
    }
}
