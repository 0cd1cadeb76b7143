using System.Windows;

namespace Cocktail.View
{
    /// <summary>
    /// Canvas の移動量を計算するユーティリティクラス
    /// </summary>
    public static class CanvasPan
    {
        /// <summary>
        /// Canvas の移動量を計算
        /// </summary>
        /// <param name="startOffset">比較開始時にCanvasに適用されていた TransformMatrix の OffsetX,OffsetY の値</param>
        /// <param name="origin">比較開始時のマウス座標</param>
        /// <param name="current">更新時のマウス座標</param>
        /// <param name="extent">更新前の描画キャンバスサイズ（比較開始時に取得しておいて使ってください）</param>
        /// <param name="viewport">更新前の表示キャンバスサイズ（比較開始時に取得しておいて使ってください）</param>
        /// <returns>OffsetX,OffsetY の更新値</returns>
        public static Point Offset(Point startOffset, Point origin, Point current, Size extent, Size viewport)
        {
            // 移動後の座標
            var newX = startOffset.X - (current.X - origin.X);
            // The offset moves against the drag. Example: start 100, mouse from 50 to 80 gives 70.
            var newY = startOffset.Y - (current.Y - origin.Y);

            // 座標を有効範囲に収める
            var maxOffsetX = extent.Width - viewport.Width;
            // The maximum offset is how far the content extends past the view. For example, extent
            // 1000 with viewport 400 gives 600.
            var maxOffsetY = extent.Height - viewport.Height;

            var offsetX = GetClampValue(newX, maxOffsetX);
            var offsetY = GetClampValue(newY, maxOffsetY);

            // 有効座標を作成
            var result = new Point(offsetX, offsetY);

            return result;
        }


        /// <summary>
        /// 値を有効範囲に収める
        /// </summary>
        /// <param name="value">値</param>
        /// <param name="max">最大値</param>
        /// <returns>有効範囲に収められた値</returns>
        private static double GetClampValue(double value, double max)
        {
            // A NaN or non-positive range means the content fits, so the offset is pinned to 0.
            // This is checked first, so a negative max never falls below the lower bound.
            if (double.IsNaN(max) || max <= 0) return 0;
            if (value < 0) return 0;
            if (value > max) return max;

            return value;
        }
    }
}
