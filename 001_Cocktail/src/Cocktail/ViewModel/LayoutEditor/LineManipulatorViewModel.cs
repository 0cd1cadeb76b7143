/*
 * Drags a line layer's endpoints in the layout editor. LeftButtonDown records the grabbed handle,
 * caches both endpoints in m_x1 to m_y2 and opens an atomic undo operation. MouseMove then moves
 * the first point, the second point or the whole line by the mouse delta, snapping the result and
 * writing the DesignValue entries of the four bound properties. LeftButtonUp closes the undo
 * operation. The four X1 to Y2 properties must be set before the first press, since each handler
 * dereferences them.
 */
using Cocktail.Model.Layers;

using Velmetix.Core;

using System.Windows;

namespace Cocktail.ViewModel.LayoutEditor
{
    public class LineManipulatorViewModel : ManipulatorViewModel
    {
        Property y1Property;
        Property x1Property;
        Property x2Property;
        Property y2Property;
        #region Constructor
        public LineManipulatorViewModel(LayerViewModel layer, LayoutViewModel parentLayout)
            : base(layer, parentLayout)
        {
        }
        #endregion

        #region Properties

        public Property Y1Property { get => y1Property; set => y1Property = value; }

        public Property X1Property { get => x1Property; set => x1Property = value; }

        public Property X2Property { get => x2Property; set => x2Property = value; }

        public Property Y2Property { get => y2Property; set => y2Property = value; }
        #endregion

        /// <summary>
        /// Cached endpoint coordinates. The Center case takes the line's width and height from
        /// them, so every move case keeps them equal to the values it writes.
        /// </summary>
        protected double m_x1;
        protected double m_x2;
        protected double m_y1;
        protected double m_y2;

        #region LeftButtonDown
        public override void LeftButtonDown(ManipulatorHandle controlPoint, Point point, Rect parentRect)
        {
            DraggingHandle = controlPoint;
            // Groups the property writes made during the drag into one atomic operation, which
            // LeftButtonUp closes.
            Layout.UndoContext.StartAtomicOperation();
            m_x1 = (double)X1Property["DesignValue"].Value;
            m_y1 = (double)Y1Property["DesignValue"].Value;
            m_x2 = (double)X2Property["DesignValue"].Value;
            m_y2 = (double)Y2Property["DesignValue"].Value;
            lastPoint = point;
        }  //  LeftButtonDown
        #endregion

        #region LeftButtonUp
        public override void LeftButtonUp(Point point, Rect parentRect)
        {
            // Ends the undo operation only while a drag is in progress, pairing it with the one
            // opened on press.
            if (DraggingHandle != ManipulatorHandle.None)
            {
                DraggingHandle = ManipulatorHandle.None;
                Layout.UndoContext.EndAtomicOperation();
            }
        }  //  LeftButtonUp
        #endregion

        #region MouseMove
        /// <summary>
        /// Reference for the next delta: the press point at first, then the snapped endpoint for
        /// end handles, or a point shifted along with the line for Center.
        /// </summary>
        private Point lastPoint;

        public override void MouseMove(Point point, Rect parentRect)
        {
            Vector delta = point - lastPoint;

            if (DraggingHandle == ManipulatorHandle.None)
                return;

            switch (DraggingHandle)
            {
                // The rotation handle has no effect on a line.
                case ManipulatorHandle.Rotation:
                    break;
                case ManipulatorHandle.FirstPoint:

                    {
                        double x1 = (double)X1Property["DesignValue"].Value + delta.X;
                        double y1 = (double)Y1Property["DesignValue"].Value + delta.Y;
                        Point newPoint = SnapPoint(new Point(x1, y1));
                        // Skips the write when the snapped endpoint equals lastPoint. Because
                        // lastPoint then becomes that endpoint, the next delta is measured from
                        // the endpoint itself.
                        if (newPoint == lastPoint)
                        {
                            break;
                        }
                        x1 = newPoint.X;
                        y1 = newPoint.Y;
                        lastPoint = newPoint;
                        X1Property["DesignValue"].Value = x1;
                        Y1Property["DesignValue"].Value = y1;
                        m_x1 = x1;
                        m_y1 = y1;
                    }
                    break;
                case ManipulatorHandle.SecondPoint:
                    {
                        // Same steps as the first handle, applied to the second endpoint.
                        double x2 = (double)X2Property["DesignValue"].Value + delta.X;
                        double y2 = (double)Y2Property["DesignValue"].Value + delta.Y;
                        Point newPoint = SnapPoint(new Point(x2, y2));
                        if (newPoint == lastPoint)
                        {
                            break;
                        }
                        x2 = newPoint.X;
                        y2 = newPoint.Y;
                        lastPoint = newPoint;
                        X2Property["DesignValue"].Value = x2;
                        Y2Property["DesignValue"].Value = y2;
                        m_x2 = x2;
                        m_y2 = y2;
                    }
                    break;
                case ManipulatorHandle.Center:
                    {
                        // Moves both ends by the snapped shift of the first. Example: line
                        // (10,10)-(50,30), lastPoint (12,11), mouse at (17,14): delta is (5,3) and
                        // the first end goes to (15,13). The second end goes to (55,33) using the
                        // cached width 40 and height 20, and lastPoint shifts by (5,3) to (17,14).
                        double x1 = (double)X1Property["DesignValue"].Value + delta.X;
                        double y1 = (double)Y1Property["DesignValue"].Value + delta.Y;
                        double width = m_x2 - m_x1;
                        double height = m_y2 - m_y1;
                        Point newPoint = SnapPoint(new Point(x1, y1));
                        Point originalPoint = new Point(m_x1, m_y1);
                        // Compares with the cached first endpoint, so a move that snaps back onto
                        // it changes nothing.
                        if (newPoint != originalPoint)
                        {
                            x1 = newPoint.X;
                            y1 = newPoint.Y;
                            double x2 = newPoint.X + width;
                            double y2 = newPoint.Y + height;
                            lastPoint.X += newPoint.X - m_x1;
                            lastPoint.Y += newPoint.Y - m_y1;
                            X1Property["DesignValue"].Value = x1;
                            Y1Property["DesignValue"].Value = y1;
                            X2Property["DesignValue"].Value = x2;
                            Y2Property["DesignValue"].Value = y2;
                            m_x1 = x1;
                            m_x2 = x2;
                            m_y1 = y1;
                            m_y2 = y2;
                        }
                    }
                    break;
            }
        }  //  MouseMove
        #endregion
    }
}
