using System.IO;
using System.Text;
using DualWeapons;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class GeometryTests
    {
        static AxeGeometry Parse(string obj, float scale = 1f, float grip = 0.5f) =>
            AxeGeometry.FromObj(new MemoryStream(Encoding.ASCII.GetBytes(obj)), "t.obj", scale, grip);

        [Fact]
        public void ObjFacesAreFannedAndIndexedFromEitherEnd()
        {
            // A quad with uv and normals, then a triangle by negative indices without uv.
            var g = Parse("v 0 0 0\nv 1 0 0\nv 1 2 0\nv 0 2 0\nvt 0 0\nvt 1 0\nvt 1 1\nvt 0 1\nvn 0 0 1\n" +
                          "f 1/1/1 2/2/1 3/3/1 4/4/1\nf -4//1 -3//1 -1//1\n");
            Assert.Equal(9, g.Triangles.Length);
            // (a, b, c) and (a, c, d): the second triangle starts at the first corner again.
            Assert.Equal(g.Triangles[0], g.Triangles[3]);
            Assert.Equal(g.Triangles[2], g.Triangles[4]);
            // Corners without uv are vertices of their own.
            Assert.Equal(4 + 3, g.Vertices.Length);
            Assert.NotNull(g.Normals);
        }

        [Fact]
        public void ObjModelIsCentredAndGrippedAtItsHeight()
        {
            // 2 units tall along the file's Y, which becomes Z here; no normals.
            var g = Parse("v 0 10 0\nv 1 10 0\nv 0 12 0\nf 1 2 3\n", 0.5f, 0.25f);
            Assert.Null(g.Normals);
            float lo = float.MaxValue, hi = float.MinValue;
            foreach (var v in g.Vertices) { lo = Mathf.Min(lo, v.z); hi = Mathf.Max(hi, v.z); }
            Assert.Equal(0.015f, (lo + hi) / 2f, 4);
            Assert.Equal(1f, hi - lo, 4);
            Assert.Equal(lo + 0.25f, g.Grip.z, 4);
            // A point from the file lands where its vertex landed.
            Assert.Equal(g.Vertices[0], g.FromObjPoint(new Vector3(0f, 10f, 0f)));
        }

        [Fact]
        public void ObjWithoutFacesIsRefused()
        {
            Assert.Throws<InvalidDataException>(() => Parse("v 0 0 0\nv 1 0 0\n"));
        }
    }
}
