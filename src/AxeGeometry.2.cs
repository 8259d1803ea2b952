/*
 * Builds axe mesh data, either from the built-in tables in AxeMeshData or by parsing a Wavefront
 * .obj stream, and loads image streams into textures. FromObj reads lines lazily through ReadLines
 * and parses numbers with F and Idx. It then merges identical corners into Unity vertices, remaps
 * the axes, centres the bounding box and derives a grip point. LoadTexture reads the whole stream
 * with ReadAll and decodes it through DecodeImage. DecodeImage finds Unity's LoadImage by
 * reflection on first use and keeps it in the static _loadImage for every later call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace DualWeapons
{
    /// <summary>
    /// Geometry (and, optionally, a texture) of an axe.
    /// The built-in geometry is always available as a fallback.
    /// </summary>
    sealed class AxeGeometry
    {
        /// <summary>
        /// Vertices, Normals and Uvs are parallel per-vertex arrays, and each three consecutive
        /// entries of Triangles index one triangle into them.
        /// </summary>
        internal Vector3[] Vertices;
        internal Vector3[] Normals;    // null: recalculated
        internal Vector2[] Uvs;
        internal int[] Triangles;

        /// <summary>
        /// Where the hand holds this axe, in the model's own coordinates.
        /// </summary>
        internal Vector3 Grip;

        internal Texture2D Texture;
        internal Texture2D Emission;
        internal string Description = "built-in model";

        /// <summary>
        /// Looked up once by DecodeImage and shared by every later texture load.
        /// </summary>
        static MethodInfo _loadImage;

        // ---- the built-in axe ---------------------------------------------------

        /// <summary>The built-in axe: one vertex per triangle corner, coloured from a palette by each triangle's material.</summary>
        internal static AxeGeometry BuiltIn()
        {
            // Each three floats of Positions become one vertex, so triangleCount here is really
            // the vertex count, and every three consecutive vertices form one triangle.
            var pos = AxeMeshData.Positions;
            int triangleCount = pos.Length / 3;

            var n = new Vector3[triangleCount];
            var uv = new Vector2[triangleCount];
            var tri = new int[triangleCount];
            int paletteRows = AxeMeshData.Palette.Length / 3;
           
            var grip = new Vector3(0f, 0f, -0.1546f);
            for (int i = 0; i < triangleCount; i++)
            {
                n[i] = new Vector3(pos[i * 3], pos[i * 3 + 1], pos[i * 3 + 2]);
                // Centres the u coordinate in the material's palette row, with the row count taken
                // as Palette.Length / 3. For example, material 2 with 4 rows gives u = 2.5 / 4 =
                // 0.625.
                uv[i] = new Vector2((AxeMeshData.TriMaterial[i / 3] + 0.5f) / paletteRows, 0.5f);
                tri[i] = i;
            }

            return new AxeGeometry
            {
                Vertices = n,
                Normals = null,
                Uvs = uv,
                Triangles = tri,
                Grip = grip,
                Emission = null
            };
        }

        // ---- a Wavefront .obj ---------------------------------------------------

        /// <summary>
        /// Reads the v, vt, vn and f lines of an ASCII Wavefront .obj;
        /// a face with more than three corners is fanned into triangles.
        /// </summary>
        internal static AxeGeometry FromObj(Stream objStream, string name, float scale, float gripHeight)
        {
            var position = new List<Vector3>();
            var uvs = new List<Vector2>();
            var normals = new List<Vector3>();
            var faces = new List<int[]>();   // corner by corner { vertex, texture, normal }, -1 where missing

            foreach (string raw in ReadLines(objStream))
            {
                // Lines shorter than three characters are skipped, since none can hold a keyword
                // and a value.
                if (raw.Length < 3) continue;
                if (raw[0] == 'v')
                {
                    string[] t = raw.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // A line with too few tokens throws an index exception, and a malformed number
                    // makes float.Parse throw, so the whole read fails.
                    if (raw[1] == ' ') position.Add(new Vector3(F(t[1]), F(t[2]), F(t[3])));
                    else if (raw[1] == 't') uvs.Add(new Vector2(F(t[1]), F(t[2])));
                    else if (raw[1] == 'n') normals.Add(new Vector3(F(t[1]), F(t[2]), F(t[3])));
                }
                else if (raw[0] == 'f' && raw[1] == ' ')
                {
                    string[] t = raw.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    var corners = new List<int[]>();
                    for (int i = 1; i < t.Length; i++)
                    {
                        string[] r = t[i].Split('/');
                        // Every corner needs a position index, while the texture and normal parts
                        // become -1 when they are absent or empty, as in "3//5".
                        int p = Idx(r[0], position.Count);
                        int u = r.Length > 1 && r[1].Length > 0 ? Idx(r[1], uvs.Count) : -1;
                        int m = r.Length > 2 && r[2].Length > 0 ? Idx(r[2], normals.Count) : -1;
                        corners.Add(new[] { p, u, m });
                    }
                    // Fans a polygon around its first corner, so corners a, b, c, d give the
                    // triangles (a, b, c) and (a, c, d). A face with fewer than three corners adds
                    // nothing.
                    for (int i = 2; i < corners.Count; i++)
                    {
                        faces.Add(corners[0]);
                        faces.Add(corners[i - 1]);
                        faces.Add(corners[i]);
                    }
                }
            }
            // Also catches a file whose faces all had fewer than three corners.
            if (position.Count == 0 || faces.Count == 0)
                throw new InvalidDataException("the .obj file has no triangles");

            // one Unity vertex per unique combination (position, texture vertex and normal)
            var map = new Dictionary<long, int>();
            var vertices = new List<Vector3>();
            var outUv = new List<Vector2>();
            var outNormal = new List<Vector3>();
            var triangles = new int[faces.Count];
            bool hasNormals = normals.Count > 0;

            for (int i = 0; i < faces.Count; i++)
            {
                int[] c = faces[i];
                // Adding 1 turns the missing marker -1 into 0, and each index takes a 21-bit
                // field. Keys stay distinct only while each index + 1 is below 2^21.
                long key = ((long)(c[0] + 1) << 42) | ((long)(c[1] + 1) << 21) | (long)(c[2] + 1);
                if (!map.TryGetValue(key, out int v))
                {
                    v = vertices.Count;
                    map[key] = v;
                    Vector3 p = position[c[0]];
                    // Remaps the .obj axes as (x, y, z) -> (x, -z, y) and applies scale to
                    // positions only.
                    vertices.Add(new Vector3(p.x, -p.z, p.y) * scale);
                    outUv.Add(c[1] >= 0 ? uvs[c[1]] : Vector2.zero);
                    if (hasNormals)
                    {
                        // Once the file has any normals, a corner without one gets Vector3.up,
                        // which this remap turns into (0, 0, 1).
                        Vector3 mn = c[2] >= 0 ? normals[c[2]] : Vector3.up;
                        outNormal.Add(new Vector3(mn.x, -mn.z, mn.y).normalized);
                    }
                }
                triangles[i] = v;
            }

            var g = new AxeGeometry
            {
                Vertices = vertices.ToArray(),
                Uvs = outUv.ToArray(),
                Triangles = triangles,
                Normals = hasNormals ? outNormal.ToArray() : null
            };

            // centre the model's bounding box on a fixed point, whatever the model's own origin is
            Vector3 min = g.Vertices[0], max = g.Vertices[0];
            foreach (Vector3 v in g.Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            // Moves the centre of the bounding box to (-0.06, 0, 0.015). The min and max are
            // shifted as well, so the grip step below works in the moved coordinates.
            Vector3 shift = new Vector3(-0.06f, 0f, 0.015f) - (min + max) * 0.5f;
            for (int i = 0; i < g.Vertices.Length; i++) g.Vertices[i] += shift;
            min += shift; max += shift;

            // grip: the middle in X and Y of the vertices near gripHeight of the length from the lower end
            float gripZ = min.z + Mathf.Clamp01(gripHeight) * (max.z - min.z);
            // The band is 4 % of the length but at least 0.01, so a length of 0.8 gives a band of
            // 0.032.
            float band = Mathf.Max(0.01f, (max.z - min.z) * 0.04f);
            var lowest = new Vector3(float.MaxValue, float.MaxValue, 0f);
            var highest = new Vector3(float.MinValue, float.MinValue, 0f);
            int near = 0;
            foreach (Vector3 v in g.Vertices)
            {
                if (Mathf.Abs(v.z - gripZ) > band) continue;
                lowest.x = Mathf.Min(lowest.x, v.x); highest.x = Mathf.Max(highest.x, v.x);
                lowest.y = Mathf.Min(lowest.y, v.y); highest.y = Mathf.Max(highest.y, v.y);
                near++;
            }
            // With no vertex inside the band, the grip falls back to the model's X/Y centre line
            // at gripZ.
            g.Grip = near > 0
                ? new Vector3((lowest.x + highest.x) * 0.5f, (lowest.y + highest.y) * 0.5f, gripZ)
                : new Vector3(0f, 0f, gripZ);

            // The length in the text is the Z extent, written with two decimals in the invariant
            // culture.
            g.Description = "model " + Path.GetFileName(name) +
                            " (" + g.Vertices.Length + " vertices, " + (triangles.Length / 3) + " triangles, " +
                            (max.z - min.z).ToString("F2", CultureInfo.InvariantCulture) + " m long)";
            return g;
        }

        // ---- images ---------------------------------------------------------------

        static IEnumerable<string> ReadLines(Stream s)
        {
            // Disposing the reader also closes the stream. This happens only when enumeration
            // finishes or is abandoned, since the method runs lazily.
            using (var r = new StreamReader(s))
            {
                string line;
                while ((line = r.ReadLine()) != null) yield return line;
            }
        }

        internal static byte[] ReadAll(Stream s)
        {
            // Takes ownership of the stream and disposes it after copying.
            using (s)
            using (var ms = new MemoryStream())
            {
                s.CopyTo(ms);
                return ms.ToArray();
            }
        }

        internal static Texture2D LoadTexture(Stream imageStream, string name)
        {
            byte[] bytes = ReadAll(imageStream);

            // The 2x2 size is a starting size, because LoadImage resizes the texture to the image.
            // The last argument asks for mipmaps.
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, true);
            if (!DecodeImage(tex, bytes))
            {
                // Destroys the unused texture before throwing, so a failed load leaves no object
                // behind.
                UnityEngine.Object.Destroy(tex);
                throw new InvalidDataException("could not read the image " + name);
            }
            tex.name = "SwampDualAxes_" + Path.GetFileNameWithoutExtension(name);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            tex.anisoLevel = 4;
            return tex;
        }

        /// <summary>Using the reflection because the version of the UnityEngine references is unknown.</summary>
        static bool DecodeImage(Texture2D tex, byte[] bytes)
        {
            if (_loadImage == null)
            {
                // Tries the separate image conversion module first, then the UnityEngine assembly
                // itself.
                Type conversion = Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule")
                                  ?? Type.GetType("UnityEngine.ImageConversion, UnityEngine");
                if (conversion == null) throw new InvalidOperationException("Unity's image conversion module was not found");
                _loadImage = conversion.GetMethod("LoadImage", new[] { typeof(Texture2D), typeof(byte[]) });
                if (_loadImage == null) throw new InvalidOperationException("ImageConversion.LoadImage was not found");
            }
            // LoadImage is static, so the call has no target object.
            return (bool)_loadImage.Invoke(null, new object[] { tex, bytes });
        }

        static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
        static int Idx(string s, int count)
        {
            int i = int.Parse(s, CultureInfo.InvariantCulture);
            // Positive .obj indices are 1-based, and negative ones count back from the entries
            // read so far. For example, -1 with 5 entries gives 4, and 3 gives 2.
            return i < 0 ? count + i : i - 1;   // negative numbers count from the end of the list
        }
    }
}
