/*
 * Drives a circular sculpt brush over the selection view. TryBegin starts a gesture on
 * pointer-down, Push turns each pointer position into a model point and a model-space radius for
 * the view model, and End closes the gesture. Coordinate conversion, reach testing and pointer
 * capture all go through the constructor's delegates, and m_active gates every step. For the Relax
 * tool, a 33 ms timer repeats the push at the last pointer position while the gesture lasts, so
 * holding still keeps acting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;
using Cocktail.ViewModel.LayoutEditor;

namespace Cocktail.View;

public sealed class SculptBrushController
{
    private readonly Ellipse m_brush;
    private readonly Func<ISculptManipulator> m_getVm;
    private readonly Func<Point, Point> m_toModel;
    /// <summary>
    /// Converts the selection-view brush radius at a given point into a model-space radius.
    /// </summary>
    private readonly Func<Point, double, double> m_modelRadius;
    /// <summary>
    /// Decides whether a press at a point, with the current radius, is close enough to start a
    /// gesture.
    /// </summary>
    private readonly Func<Point, double, bool> m_withinReach;
    private readonly Action m_capture;
    private readonly Action m_release;
    private readonly Action? m_afterStep;

    private readonly DispatcherTimer m_relaxTimer;
    private Point m_lastSelPoint;
    /// <summary>
    /// Brush radius in selection-view units, kept within 15..500 by AdjustRadius.
    /// </summary>
    private double m_brushRadius = 80;
    private bool m_active;

    public SculptBrushController(
        Ellipse brush,
        Func<ISculptManipulator> getVm,
        Func<Point, Point> toModel,
        Func<Point, double, double> modelRadius,
        Func<Point, double, bool> withinReach,
        Action capture,
        Action release,
        Action? afterStep = null)
    {
        m_brush = brush;
        m_getVm = getVm;
        m_toModel = toModel;
        m_modelRadius = modelRadius;
        m_withinReach = withinReach;
        m_capture = capture;
        m_release = release;
        m_afterStep = afterStep;
        m_relaxTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(33) };
        // Each tick re-pushes at the last pointer position and then runs the optional after-step
        // callback; ticks after End do nothing since m_active is false.
        m_relaxTimer.Tick += (_, _) =>
        {
            if (m_active)
            {
                Push(m_lastSelPoint);
                m_afterStep?.Invoke();
            }
        };
    }

    /// <summary>True while the pointer is held inside the gesture.</summary>
    public bool Active => m_active;

    /// <summary>
    /// False when the view-model getter returns null.
    /// </summary>
    public bool SculptMode => m_getVm()?.SculptMode == true;

    /// <summary>Pointer went down on the selection view: take the gesture only if sculpt mode is on
    /// and the pointer is within brush reach.</summary>
    public bool TryBegin(Point selPoint)
    {
        var vm = m_getVm();
        if (vm is null || !vm.SculptMode || !m_withinReach(selPoint, m_brushRadius))
        {
            return false;
        }
        // BeginPush runs before m_active is set, so the view model has its start point before any
        // Push can pass the active check.
        vm.BeginPush(m_toModel(selPoint));
        m_active = true;
        m_lastSelPoint = selPoint;
        ShowBrush(selPoint);
        m_capture();
        // The timer starts only for Relax; the other tools act only when Push is called.
        if (vm.SculptTool == SculptTool.Relax)
        {
            m_relaxTimer.Start();
        }
        return true;
    }

    /// <summary>Pointer moved during the gesture: apply one step toward it.</summary>
    public void Push(Point selPoint)
    {
        if (!m_active)
        {
            return;
        }
        m_lastSelPoint = selPoint;
        // The radius is converted at the pointer position, so the same brush can map to different
        // model radii across the view.
        m_getVm()?.PushTo(m_toModel(selPoint), m_modelRadius(selPoint, m_brushRadius));
        ShowBrush(selPoint);
    }

    /// <summary>Pointer hovered: track the brush circle (no gesture).</summary>
    public void Hover(Point selPoint)
    {
        if (SculptMode)
        {
            ShowBrush(selPoint);
        }
    }

    /// <summary>Pointer released: end the gesture. True if one was in progress.</summary>
    public bool End()
    {
        if (!m_active)
        {
            return false;
        }
        // Stopping the timer and clearing m_active before EndPush keeps any later tick from
        // pushing. Stop is harmless if the timer never started.
        m_relaxTimer.Stop();
        m_active = false;
        m_getVm()?.EndPush();
        m_release();
        return true;
    }

    /// <summary>Adjust the brush radius.</summary>
    public void AdjustRadius(int wheelDelta, Point selPoint)
    {
        // Only the sign of wheelDelta matters: each call moves the radius by 10, and zero counts
        // as a shrink. From 495 a positive delta gives 505, clamped to 500; from 20 a negative one
        // gives 10, clamped to 15.
        m_brushRadius = Math.Max(15, Math.Min(500, m_brushRadius + (wheelDelta > 0 ? 10 : -10)));
        ShowBrush(selPoint);
    }

    public void Hide()
    {
        m_brush.Visibility = Visibility.Collapsed;
    }

    private void ShowBrush(Point a)
    {
        // The diameter is twice the radius, and the offsets centre the ellipse on the point.
        // Canvas.SetLeft and SetTop take effect only when the ellipse sits in a Canvas.
        m_brush.Width = m_brush.Height = m_brushRadius * 2;
        Canvas.SetLeft(m_brush, a.X - m_brushRadius);
        Canvas.SetTop(m_brush, a.Y - m_brushRadius);
        m_brush.Visibility = Visibility.Visible;
    }
}
