// The table of strings the obfuscator moved out of the warp and text layer view models.
namespace Cocktail.Core
{
    /// <summary>
    /// Every member is a compile-time string constant, so its value is copied into each place that
    /// uses it when that code is built, and changing a value takes effect everywhere on the next
    /// build; the class is internal, so only its own assembly can reach it.
    /// </summary>
    internal static class Resources
    {
        public const string _n = "Top";
        public const string _o = "Left";
        public const string _p = "Width";
        public const string _q = "Height";
        public const string _s = "Rotation";
        public const string bd = "DesignValue";
        public const string ai = "Rows";
        public const string ay = "Columns";
        public const string be = "MeshLeft";
        public const string bf = "MeshTop";
        public const string bg = "MeshWidth";
        public const string bh = "MeshHeight";
        public const string ba = "Preset";
        public const string _t = "PresetType";
        public const string bb = "SmoothHorizontal";
        public const string bc = "SmoothVertical";
        /// <summary>
        /// From here down to DownY the values come in X and Y pairs, but the member names do not
        /// follow the values in any order, so look a constant up by its value and not by its
        /// letters.
        /// </summary>
        public const string _f = "X";
        public const string _g = "Y";
        public const string _l = "InX";
        public const string _k = "InY";
        public const string _i = "OutX";
        public const string _h = "OutY";
        public const string _d = "UpX";
        public const string _c = "UpY";
        public const string _a = "DownX";
        public const string _b = "DownY";
        public const string bo = "SuspendWarp";
        public const string bl = "ControlPoints";
        public const string bm = "WarpBoundsLeft";
        public const string bn = "WarpBoundsTop";
        public const string bk = "WarpBoundsWidth";
        public const string bj = "WarpBoundsHeight";
        public const string bq = "WarpRows";
        public const string br = "WarpCols";
        public const string az = "Twist";
        public const string am = "F1";
        public const string av = "Text";
        public const string aw = "Creates a text layer.  Keyboard Shortcut: ";
        public const string ax = "TextToolPath";
    }
}
