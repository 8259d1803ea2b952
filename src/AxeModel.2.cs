using UnityEngine;

namespace DualWeapons
{
    internal static class AxeModel
    {
        private static Texture2D _palette;

        /// <summary>
        /// Built once and cached. Each RGB triple in AxeMeshData.Palette becomes one pixel of a
        /// one-row texture, so 12 floats give a 4x1 texture. A trailing partial triple is dropped
        /// by the integer division.
        /// </summary>
        private static Texture2D PaletteTexture()
        {
            if (_palette != null) return _palette;
            int colors = AxeMeshData.Palette.Length / 3;
            var tex = new Texture2D(colors, 1, TextureFormat.RGBA32, false);
            var pixels = new Color[colors];
            for (int i = 0; i < colors; i++)
                pixels[i] = new Color(AxeMeshData.Palette[i * 3], AxeMeshData.Palette[i * 3 + 1], AxeMeshData.Palette[i * 3 + 2], 1f);
            tex.SetPixels(pixels);
            // Point filtering and clamping keep each UV on exactly one palette colour, with no
            // bleeding into its neighbours.
            tex.filterMode = FilterMode.Point;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.name = "SwampDualAxes_palette";
            tex.Apply();
            _palette = tex;
            return tex;
        }

        /// <summary>Units per metre of hand space; positions are divided by it before going into bone space.</summary>
        internal const float BoneScale = 95f;

        /// <summary>Static mesh for the equipment itself.</summary>
        internal static void FillStatic(Mesh mesh, AxeGeometry g, float scale, Vector3 euler)
        {
            Quaternion rot = Quaternion.Euler(euler);
            int n = g.Vertices.Length;
            var verts = new Vector3[n];
            for (int i = 0; i < n; i++)
                verts[i] = rot * (g.Vertices[i] * scale);
            mesh.Clear();
            // The default 16-bit index buffer cannot address more vertices than this, so the
            // format is switched before the triangles are assigned.
            if (n > 65000) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.vertices = verts;
            mesh.uv = g.Uvs;
            mesh.triangles = g.Triangles;
            // Normals only turn with the rotation. Uniform scaling leaves their directions
            // unchanged.
            if (g.Normals != null)
            {
                var normals = new Vector3[n];
                for (int i = 0; i < n; i++)
                    normals[i] = rot * g.Normals[i];
                mesh.normals = normals;
            }
            else
            {
                mesh.RecalculateNormals();
            }
            // Tangents are built from the normals and UVs, so they must come after both are set.
            mesh.RecalculateTangents();
            mesh.RecalculateBounds();
        }

        /// <summary>
        /// Re-fits a mesh into the target bounds: the mesh's longest axis is turned onto
        /// the target's, the extra rotation is applied, and the mesh's centre is moved to
        /// the target's centre plus the offset.
        /// </summary>
        internal static void Realign(Mesh mesh, Bounds target, Vector3 euler, Vector3 offset)
        {
            // This works from the mesh's current bounds, so the mesh must already be filled and
            // its bounds up to date.
            Bounds src = mesh.bounds;
            // The long-axis turn is applied first and the extra rotation on top of it. Example: a
            // source of size (0.1,1,0.2) has its long axis on y; a target of size (2,0.5,0.5) has
            // it on x; so the mesh's up is turned onto right.
            Quaternion rot = Quaternion.Euler(euler)
                * Quaternion.FromToRotation(LongAxis(src.size), LongAxis(target.size));
            Vector3 srcCenter = src.center, dstCenter = target.center + offset;
            var verts = mesh.vertices;
            var normals = mesh.normals;
            for (int i = 0; i < verts.Length; i++)
                verts[i] = rot * (verts[i] - srcCenter) + dstCenter;
            for (int i = 0; i < normals.Length; i++)
                normals[i] = rot * normals[i];
            mesh.vertices = verts;
            // Normals are written back only when the mesh has one per vertex. A mesh with no
            // normals returns an empty array.
            if (normals.Length == verts.Length) mesh.normals = normals;
            mesh.RecalculateTangents();
            mesh.RecalculateBounds();
        }

        private static Vector3 LongAxis(Vector3 size)
        {
            // Ties go to x, then y, so a cube counts as long along x.
            if (size.x >= size.y && size.x >= size.z) return Vector3.right;
            return size.y >= size.z ? Vector3.up : Vector3.forward;
        }

        /// <summary>
        /// Two-bone skinned copy: one copy bound fully to the right hand bone and a
        /// mirrored copy (x negated) bound fully to the left hand bone. Positions are
        /// divided by BoneScale before being taken into each bone's space.
        /// </summary>
        internal static void FillHand(Mesh mesh, Matrix4x4[] bindposes, int rightBone, int leftBone,
            AxeGeometry g, float scale, Vector3 euler, Vector3 offset)
        {
            Quaternion rot = Quaternion.Euler(euler);
            // world -> bone-local
            Matrix4x4 toRight = bindposes[rightBone].inverse;
            Matrix4x4 toLeft = bindposes[leftBone].inverse;
            // The output holds 2n vertices. Indices 0..n-1 are the right copy and n..2n-1 the left
            // copy, and the left triangles are offset by n.
            int n = g.Vertices.Length;
            int[] tris = g.Triangles;
            int m = tris.Length;
            bool hasNormals = g.Normals != null;
            var verts = new Vector3[n * 2];
            var uvs = new Vector2[n * 2];
            var bws = new BoneWeight[n * 2];
            var normals = hasNormals ? new Vector3[n * 2] : null;
            var tris2 = new int[m * 2];
            for (int i = 0; i < n; i++)
            {
                // grip at the hand bone, axes swapped into the rig's orientation
                Vector3 c = ((g.Vertices[i] - g.Grip) * scale);
                // The axes are remapped as (x,y,z) -> (-z,-x,y) before the euler rotation and
                // offset. Example: a vertex 1 unit along model +x from the grip, at scale 1,
                // becomes (0,-1,0) before rotation.
                Vector3 right = rot * new Vector3(-c.z, -c.x, c.y) + offset;
                // The mirror comes after the offset, so the offset's x is mirrored for the left
                // hand too.
                Vector3 left = new Vector3(-right.x, right.y, right.z);
                // Positions are in hand units here. For example, (95,0,0) becomes (1,0,0) after
                // dividing by BoneScale, and the inverse bindpose then places that point relative
                // to the bone.
                verts[i] = toRight.MultiplyPoint3x4(right / BoneScale);
                verts[n + i] = toLeft.MultiplyPoint3x4(left / BoneScale);
                uvs[i] = g.Uvs[i];
                uvs[n + i] = g.Uvs[i];
                // A single bone at full weight makes each copy follow its hand rigidly.
                bws[i] = new BoneWeight { boneIndex0 = rightBone, weight0 = 1f };
                bws[n + i] = new BoneWeight { boneIndex0 = leftBone, weight0 = 1f };
                if (hasNormals)
                {
                    Vector3 nm = g.Normals[i];
                    Vector3 rn = rot * new Vector3(-nm.z, -nm.x, nm.y);
                    Vector3 ln = new Vector3(-rn.x, rn.y, rn.z);
                    normals[i] = toRight.MultiplyVector(rn).normalized;
                    // MultiplyVector ignores translation. Normalising removes any scale the
                    // bindpose carries.
                    normals[n + i] = toLeft.MultiplyVector(ln).normalized;
                }
            }
            for (int t = 0; t < m; t += 3)
            {
                tris2[t] = tris[t]; tris2[t + 1] = tris[t + 1]; tris2[t + 2] = tris[t + 2];
                // mirror winding so the left side faces outward
                tris2[m + t] = tris[t] + n;
                tris2[m + t + 1] = tris[t + 2] + n;
                tris2[m + t + 2] = tris[t + 1] + n;
            }
            mesh.Clear();
            // The check uses the doubled vertex count, since both copies share one index buffer.
            if (n * 2 > 65000) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.vertices = verts;
            mesh.uv = uvs;
            mesh.triangles = tris2;
            mesh.boneWeights = bws;
            // rightBone and leftBone must be valid indices into this array, and it must match the
            // renderer's bones array in order.
            mesh.bindposes = bindposes;
            if (hasNormals) mesh.normals = normals; else mesh.RecalculateNormals();
            mesh.RecalculateTangents();
            mesh.RecalculateBounds();
        }

        /// <summary>Texture for a geometry (its own, else the palette).</summary>
        internal static Texture2D TextureFor(AxeGeometry g) =>
            g.Texture != null ? g.Texture : PaletteTexture();

        /// <summary>Equipment material: copy of the template with a flat metal look.</summary>
        internal static Material BuildMaterial(Material template, AxeGeometry g, string name,
            float emissionIntensity)
        {
            // The template itself is left untouched; only the copy is modified.
            var mat = new Material(template);
            mat.name = name;
            // flat, slightly shiny metal: no normal or metallic-gloss maps
            string[] killed = { "_BumpMap", "_MetallicGlossMap" };
            foreach (string p in killed)
            {
                if (mat.HasProperty(p)) mat.SetTexture(p, null);
            }
            // HasProperty guards keep shaders without these properties from throwing and leave
            // them as they are.
            if (mat.HasProperty("_Metallic")) mat.SetFloat("_Metallic", 0.3f);
            if (mat.HasProperty("_Glossiness")) mat.SetFloat("_Glossiness", 0.2f);
            ApplyTextures(mat, g, emissionIntensity);
            return mat;
        }

        /// <summary>Refreshes base and emission from a geometry: its texture if it has
        /// one, else the palette; emission only when the geometry has an emission map.</summary>
        internal static void ApplyTextures(Material mat, AxeGeometry g, float emissionIntensity)
        {
            mat.mainTexture = TextureFor(g);
            if (mat.HasProperty("_EmissionMap")) mat.SetTexture("_EmissionMap", g.Emission);
            if (mat.HasProperty("_EmissionColor"))
            {
                // Without an emission map the emission colour is set to black and the keyword is
                // turned off. This stops emission inherited from the template from glowing.
                float k = g.Emission != null ? emissionIntensity : 0f;
                mat.SetColor("_EmissionColor", new Color(k, k, k, 1f));
            }
            if (g.Emission != null) mat.EnableKeyword("_EMISSION"); else mat.DisableKeyword("_EMISSION");
        }
    }
}
