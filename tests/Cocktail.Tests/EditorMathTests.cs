/*
 * Pins the numbers behind the layout editor's sculpt falloff and warp mesh helpers. The tests
 * cover falloff by distance, the identity mesh, normalising a mesh by its size, and mapping values
 * between normalised and local coordinates.
 */
using Cocktail.ViewModel.LayoutEditor;
using Xunit;

namespace Cocktail.Tests
{
    public class SculptMathTests
    {
        [Fact]
        public void Falloff_IsFullAtTheCursorHalfWayAtHalfTheRadiusAndNoneFromTheRimOut()
        {
            // A negative distance clamps to full weight, and anything from 1 up gives none. A
            // distance of 0.5 gives 0.5 to 12 decimals.
            Assert.Equal(1, SculptMath.Falloff(0));
            Assert.Equal(1, SculptMath.Falloff(-0.5));
            Assert.Equal(0.5, SculptMath.Falloff(0.5), 12);
            Assert.Equal(0, SculptMath.Falloff(1));
            Assert.Equal(0, SculptMath.Falloff(3));
        }
    }

    public class WarpMeshTests
    {
        [Fact]
        public void Identity_IsTheRegularGridWithHandlesAThirdOfACellAndSmoothOnlyInside()
        {
            // Three columns by two rows gives six points in row order, so mesh[1] is the middle of
            // the top row.
            WarpMeshPoint[] mesh = WarpPresetMesh.Identity(3, 2, out bool[] smoothH, out bool[] smoothV);

            Assert.Equal(6, mesh.Length);
            WarpMeshPoint middleTop = mesh[1];
            Assert.Equal(0.5, middleTop.X);
            Assert.Equal(0, middleTop.Y);
            // Cells are 0.5 wide, so the horizontal handles are ±1/6. The single row of cells has
            // height 1, so DownY is 1/3.
            Assert.Equal(-1.0 / 6, middleTop.InX, 12);
            Assert.Equal(1.0 / 6, middleTop.OutX, 12);
            Assert.Equal(0, middleTop.UpY);
            Assert.Equal(1.0 / 3, middleTop.DownY, 12);
            // Handles that would point out of the mesh stay zero: the first point's In and the
            // last point's Out.
            Assert.Equal(0, mesh[0].InX);
            Assert.Equal(0, mesh[5].OutX);
            // Only the middle-column points are smooth horizontally. With two rows no point lies
            // inside vertically, so none is smooth there.
            Assert.Equal(new[] { false, true, false, false, true, false }, smoothH);
            Assert.All(smoothV, Assert.False);
        }

        [Fact]
        public void Normalize_DividesPointsAndHandlesBySize_AndLeavesAZeroSizeMeshAlone()
        {
            WarpMeshPoint[] mesh = { new WarpMeshPoint { X = 50, Y = 20, OutX = 10, DownY = 4 } };

            // Positions and handles are divided by the width 100 and height 40: 50/100, 20/40,
            // 10/100 and 4/40.
            WarpMeshPoint p = WarpPresetMesh.Normalize(mesh, 100, 40)[0];

            Assert.Equal(0.5, p.X);
            Assert.Equal(0.5, p.Y);
            Assert.Equal(0.1, p.OutX, 12);
            Assert.Equal(0.1, p.DownY, 12);
            // A zero width returns the very same array, unchanged.
            Assert.Same(mesh, WarpPresetMesh.Normalize(mesh, 0, 40));
        }

        [Fact]
        public void MeshSpace_OffsetsPositionsButScalesHandlesOnly()
        {
            // Offset (10, 20) with size 100×50. X 0.5 maps to 10 + 50 = 60 and Y 0.5 to 20 + 25 =
            // 45, while handles are only scaled, so OutX 0.5 maps to 50.
            var space = new WarpMeshSpace(10, 20, 100, 50);

            Assert.Equal(60, space.ToLocal("X", 0.5));
            Assert.Equal(45, space.ToLocal("Y", 0.5));
            Assert.Equal(50, space.ToLocal("OutX", 0.5));
            Assert.Equal(25, space.ToLocal("DownY", 0.5));
            // ToNormalized inverts the mapping: (60 − 10) / 100 = 0.5 for a position, and 25 / 50
            // = 0.5 for a handle.
            Assert.Equal(0.5, space.ToNormalized("X", 60));
            Assert.Equal(0.5, space.ToNormalized("UpY", 25));
        }
    }
}
