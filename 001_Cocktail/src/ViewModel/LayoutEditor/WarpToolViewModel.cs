/*
 * Lets the user drag out a rectangle and turns it into a warp layer whose control mesh starts as
 * the identity grid. Init creates the property collection that the Rows and Columns accessors
 * read, so those accessors only work after it. CreateLayer takes the rectangle from the base tool,
 * builds a normalized grid through WarpPresetMesh.Identity and copies each point, with its
 * smoothing flags, into the new layer.
 */
using Cocktail.Model;
using Cocktail.Model.Layers;
using Cocktail.Model.Tools;
using Velmetix;
using Velmetix.Core;
using Velmetix.Core.Undo;
using SharpVectors.Converters;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Printing;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Cocktail.ViewModel.LayoutEditor
{
	public class WarpToolViewModel : RectangleToolViewModel
    {
        private WarpTool _tool;

        public WarpToolViewModel(LayoutViewModel layout)
            : base(layout)
        {
        }

        /// <summary>
        /// Properties wraps the new WarpTool with UndoManager.NullContext rather than with the
        /// layout's undo context.
        /// </summary>
        protected override void Init()
        {
            ShortcutKey = new KeyGesture(Key.F8, ModifierKeys.Shift, "Ctrl+A");
            Name = "Warp";
            Description = "Apply a warp distortion to an image. Keyboard shortcut: " + ShortcutKey.DisplayString;
            Icon = Application.Current.Resources["ToolIconWarp"] as System.Windows.Media.Geometry;

            // Create the new tool
            _tool = new WarpTool();

            // Add properties
            Properties = new PropertyCollection(_tool, UndoManager.NullContext);
        }

        /// <summary>
        /// Both casts assume the stored property values are boxed ints, and they are read again on
        /// each access.
        /// </summary>
        protected int Rows => (int)Properties[WarpTool.WarpToolPropRows].Value;
        protected int Columns => (int)Properties[WarpTool.WarpToolPropColumns].Value;

        protected override BaseRectangleLayer CreateLayer()
        {
            // Rows and Columns count cells, so the mesh gets one more point than cells on each
            // axis. Clamping to 1 means Identity always receives at least two points per axis;
            // below that it returns unset points with no handles. For example, Columns 3 and Rows
            // 2 give a 4 x 3 grid of 12 points with X at 0, 1/3, 2/3 and 1, and horizontal handles
            // of 1/9.
            int cols = Math.Max(1, Columns);
            int rows = Math.Max(1, Rows);

            WarpLayer layer = new WarpLayer
            {
                // The layer rectangle
                Left = Left,
                Top = Top,
                Width = Width,
                Height = Height,
                NaturalWidth = Width,
                NaturalHeight = Height,

                // Mesh grid dimensions
                Rows = rows,
                Columns = cols
            };

            // Populate the regular grid (interior points smooth, colinear handles so the initial
            // warp is the identity) and carry the smoothing mask into the layer.
            WarpMeshPoint[] cps = WarpPresetMesh.Identity(cols + 1, rows + 1,
                out bool[] smoothHorizontal, out bool[] smoothVertical);
            // Identity fills the array row by row, so layer.Points keeps that order, which Bounds
            // and SampleCoons index as row * cols + column.
            for (int i = 0; i < cps.Length; i++)
            {
                WarpMeshPoint p = cps[i];
                layer.Points.Add(new WarpPoint
                {
                    X = p.X,
                    Y = p.Y,
                    InX = p.InX,
                    InY = p.InY,
                    OutX = p.OutX,
                    OutY = p.OutY,
                    UpX = p.UpX,
                    UpY = p.UpY,
                    DownX = p.DownX,
                    DownY = p.DownY,
                    SmoothHorizontal = smoothHorizontal[i],
                    SmoothVertical = smoothVertical[i]
                });
            }

            return layer;
        }
    }





}
