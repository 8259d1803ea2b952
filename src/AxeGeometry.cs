/*
 * Turns either the packaged axe arrays or a Wavefront .obj stream into flat vertex, UV, normal and
 * triangle arrays, plus image textures for the model. For an .obj model, the parser triangulates
 * the faces and merges repeated position/UV/normal corners. It then moves the box centre to a
 * fixed point and finds a grip point at a chosen height. The Shift and ObjScale fields are set at
 * the same time as the vertices, so FromObjPoint can map further points from that file into the
 * same space.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace DualWeapons
{
    internal sealed class AxeGeometry
    {
        internal string Description = "built-in model";

        /// <summary>
        /// Vertex positions after any scaling and centring; Triangles indexes into this array.
        /// </summary>
        internal Vector3[] Vertices;

        /// <summary>
        /// Stays null when the .obj model has no normals, and BuiltIn never sets it.
        /// </summary>
        internal Vector3[] Normals;

        internal Vector2[] Uvs;

        /// <summary>
        /// Every three entries form one triangle.
        /// </summary>
        internal int[] Triangles;

        /// <summary>
        /// The point where the hand holds the axe, in the same space as Vertices.
        /// </summary>
        internal Vector3 Grip;

        internal Texture2D Texture;

        internal Texture2D Emission;

        /// <summary>
        /// The offset that FromObj added to every scaled vertex to centre the model; it is zero for
        /// the built-in model.
        /// </summary>
        internal Vector3 Shift;

        internal float ObjScale = 1f;

        /// <summary>
        /// Uses the same axis swap as FromObj, so (x, y, z) becomes (x, -z, y); the .obj Y axis
        /// becomes Z here. For example, (1, 2, 3) with ObjScale 2 gives (2, -6, 4) plus Shift.
        /// </summary>
        internal Vector3 FromObjPoint(Vector3 p)
        {
            return new Vector3(p.x, -p.z, p.y) * ObjScale + Shift;
        }

        /// <summary>
        /// Positions are flat xyz triples, and each triple of vertices is its own triangle, so no
        /// vertex is shared. Each triangle's material picks the centre of a palette column in U.
        /// For example, with 4 colours, material 2 gives u = 2.5 / 4 = 0.625.
        /// </summary>
        internal static AxeGeometry BuiltIn()
        {
            var p = AxeMeshData.Positions;
            var n = p.Length / 3;
            var palette = AxeMeshData.Palette.Length / 3;
            var g = new AxeGeometry
            {
                Vertices = new Vector3[n],
                Uvs = new Vector2[n],
                Triangles = new int[n],
                Grip = new Vector3(0f, 0f, -0.1546f),
            };
            for (var i = 0; i < n; i++)
            {
                g.Vertices[i] = new Vector3(p[i * 3], p[i * 3 + 1], p[i * 3 + 2]);
                g.Uvs[i] = new Vector2((AxeMeshData.TriMaterial[i / 3] + 0.5f) / palette, 0.5f);
                g.Triangles[i] = i;
            }
            return g;
        }

        internal static AxeGeometry FromObj(Stream objStream, string name, float scale, float gripHeight)
        {
            var rawPos = new List<Vector3>();
            var rawUv = new List<Vector2>();
            var rawNorm = new List<Vector3>();
            var rawFaces = new List<int[]>();
            foreach (var line in ReadLines(objStream))
            {
                // Lines this short cannot hold a tag plus data, and skipping them keeps line[1] in
                // range.
                if (line.Length < 3) continue;
                if (line[0] == 'v')
                {
                    var t = line.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                    if (line[1] == ' ') rawPos.Add(new Vector3(F(t[1]), F(t[2]), F(t[3])));
                    else if (line[1] == 't') rawUv.Add(new Vector2(F(t[1]), F(t[2])));
                    else if (line[1] == 'n') rawNorm.Add(new Vector3(F(t[1]), F(t[2]), F(t[3])));
                }
                else if (line[0] == 'f' && line[1] == ' ')
                {
                    var t = line.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                    var corners = new List<int[]>();
                    for (var i = 1; i < t.Length; i++)
                    {
                        var parts = t[i].Split('/');
                        // An index of 0 or more becomes zero-based, and a negative one counts back
                        // from the current list end.
                        var vi = Idx(parts[0], rawPos.Count);
                        var ti = parts.Length > 1 && parts[1].Length > 0 ? Idx(parts[1], rawUv.Count) : -1;
                        var ni = parts.Length > 2 && parts[2].Length > 0 ? Idx(parts[2], rawNorm.Count) : -1;
                        corners.Add(new[] { vi, ti, ni });
                    }
                    // Fan triangulation: a quad with corners a, b, c, d becomes (a, b, c) and (a,
                    // c, d).
                    for (var i = 2; i < corners.Count; i++)
                    {
                        rawFaces.Add(corners[0]);
                        rawFaces.Add(corners[i - 1]);
                        rawFaces.Add(corners[i]);
                    }
                }
            }
            if (rawPos.Count == 0 || rawFaces.Count == 0) throw new InvalidDataException("the .obj file has no triangles");
            var map = new Dictionary<long, int>();
            var vertices = new List<Vector3>();
            var uvs = new List<Vector2>();
            var normals = new List<Vector3>();
            var tris = new int[rawFaces.Count];
            var hasNormals = rawNorm.Count > 0;
            for (var i = 0; i < rawFaces.Count; i++)
            {
                var r = rawFaces[i];
                // Each index plus one fills its own 21-bit field, so a missing UV or normal (-1)
                // packs as 0. Identical corners then share one vertex.
                var key = ((long)(r[0] + 1) << 42) | ((long)(r[1] + 1) << 21) | (long)(r[2] + 1);
                int index;
                if (!map.TryGetValue(key, out index))
                {
                    index = vertices.Count;
                    map[key] = index;
                    var p = rawPos[r[0]];
                    vertices.Add(new Vector3(p.x, -p.z, p.y) * scale);
                    uvs.Add(r[1] >= 0 ? rawUv[r[1]] : Vector2.zero);
                    if (hasNormals)
                    {
                        // A corner without a normal points up while other corners keep theirs.
                        var n = r[2] >= 0 ? rawNorm[r[2]] : Vector3.up;
                        normals.Add(new Vector3(n.x, -n.z, n.y).normalized);
                    }
                }
                tris[i] = index;
            }
            var geo = new AxeGeometry
            {
                Vertices = vertices.ToArray(),
                Uvs = uvs.ToArray(),
                Triangles = tris,
                Normals = hasNormals ? normals.ToArray() : null,
            };
            var lo = geo.Vertices[0];
            var hi = geo.Vertices[0];
            foreach (var v in geo.Vertices)
            {
                lo = Vector3.Min(lo, v);
                hi = Vector3.Max(hi, v);
            }
            // Moves the centre of the bounding box to (-0.06, 0, 0.015), so where the model sat in
            // its file does not matter.
            var shift = new Vector3(-0.06f, 0f, 0.015f) - (lo + hi) * 0.5f;
            for (var i = 0; i < geo.Vertices.Length; i++) geo.Vertices[i] += shift;
            geo.Shift = shift;
            geo.ObjScale = scale;
            lo += shift;
            hi += shift;
            // The grip lies at a fraction of the length along Z. For example, with lo.z = -0.5,
            // hi.z = 0.5 and gripHeight 0.2, gz = -0.3 and tol = max(0.01, 0.04) = 0.04.
            var gz = lo.z + Mathf.Clamp01(gripHeight) * (hi.z - lo.z);
            var tol = Mathf.Max(0.01f, (hi.z - lo.z) * 0.04f);
            var gLo = new Vector3(float.MaxValue, float.MaxValue, 0f);
            var gHi = new Vector3(float.MinValue, float.MinValue, 0f);
            var picked = 0;
            foreach (var v in geo.Vertices)
            {
                // Only vertices in a thin slice around the grip height count toward the handle's
                // cross-section.
                if (Mathf.Abs(v.z - gz) > tol) continue;
                gLo.x = Mathf.Min(gLo.x, v.x);
                gHi.x = Mathf.Max(gHi.x, v.x);
                gLo.y = Mathf.Min(gLo.y, v.y);
                gHi.y = Mathf.Max(gHi.y, v.y);
                picked++;
            }
            // The grip is the centre of the slice's X/Y box. When no vertex lies in the slice, it
            // falls back to the axis at x = 0, y = 0.
            geo.Grip = picked > 0 ? new Vector3((gLo.x + gHi.x) * 0.5f, (gLo.y + gHi.y) * 0.5f, gz) : new Vector3(0f, 0f, gz);
            geo.Description = "model " + Path.GetFileName(name) + " (" + geo.Vertices.Length + " vertices, " + tris.Length / 3 + " triangles, " + (hi.z - lo.z).ToString("F2", CultureInfo.InvariantCulture) + " m long)";
            return geo;
        }

        /// <summary>
        /// Disposing the reader also closes the stream, which happens once the enumeration ends.
        /// </summary>
        private static IEnumerable<string> ReadLines(Stream s)
        {
            using (var r = new StreamReader(s))
            {
                string line;
                while ((line = r.ReadLine()) != null) yield return line;
            }
        }

        /// <summary>
        /// Takes ownership of the stream and always disposes it, even when copying fails.
        /// </summary>
        internal static byte[] ReadAll(Stream s)
        {
            using (s)
            using (var ms = new MemoryStream())
            {
                s.CopyTo(ms);
                return ms.ToArray();
            }
        }

        internal static Texture2D LoadTexture(Stream imageStream, string name)
        {
            var bytes = ReadAll(imageStream);
            // The 2x2 size is only a start, because decoding resizes the texture to the image.
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, true);
            if (!DecodeImage(tex, bytes))
            {
                Object.Destroy(tex);
                throw new InvalidDataException("could not read the image " + name);
            }
            // Block compression works on 4x4 pixel blocks, so other sizes stay uncompressed. Once
            // compressed, the texture is no longer readable, which frees its CPU-side copy.
            if (tex.width % 4 == 0 && tex.height % 4 == 0)
            {
                tex.Compress(true);
                tex.Apply(updateMipmaps: false, makeNoLongerReadable: true);
            }
            tex.name = "DualWeapons_" + Path.GetFileNameWithoutExtension(name);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            tex.anisoLevel = 4;
            return tex;
        }

        private static MethodInfo _loadImage;

        /// <summary>
        /// Finds ImageConversion.LoadImage by reflection, trying the separate module assembly first
        /// and then UnityEngine itself. The method is cached after the first lookup.
        /// </summary>
        private static bool DecodeImage(Texture2D tex, byte[] bytes)
        {
            if (_loadImage == null)
            {
                var ty = System.Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule") ?? System.Type.GetType("UnityEngine.ImageConversion, UnityEngine");
                if (ty == null) throw new System.InvalidOperationException("Unity's image conversion module was not found");
                _loadImage = ty.GetMethod("LoadImage", new[] { typeof(Texture2D), typeof(byte[]) });
                if (_loadImage == null) throw new System.InvalidOperationException("ImageConversion.LoadImage was not found");
            }
            return (bool)_loadImage.Invoke(null, new object[] { tex, bytes });
        }

        private static float F(string s)
        {
            // The invariant culture keeps '.' as the decimal point whatever the system locale.
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        private static int Idx(string s, int count)
        {
            var i = int.Parse(s, CultureInfo.InvariantCulture);
            return i >= 0 ? i - 1 : count + i;
        }
    }
}
