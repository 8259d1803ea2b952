/*
 * Builds Unity meshes and materials for axe models from AxeGeometry data. FillStatic bakes a
 * scaled, rotated copy into a plain mesh, and Realign can then turn and move that mesh so its
 * longest bounds axis and center match a target box. FillHand writes a right copy and an
 * X-mirrored left copy into one mesh, each skinned to a single bone. BuildMaterial clones a
 * template and ApplyTextures sets the main and emission textures, falling back to a palette
 * texture that is built once and cached.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace DualWeapons;

internal static class AxeModel
{
    /// <summary>
    /// Built lazily by Palette on first use, then shared by every geometry that has no texture.
    /// </summary>
    private static Texture2D _palette;

    internal const float BoneScale = 95f;

    internal static void FillStatic(Mesh mesh, AxeGeometry g, float scale, Vector3 euler)
    {
        var q = Quaternion.Euler(euler);
        int n = g.Vertices.Length;
        var v = new Vector3[n];
        for (int i = 0; i < n; i++) v[i] = q * (g.Vertices[i] * scale);

        mesh.Clear();
        // 16-bit indices cannot address this many vertices, so the format must switch before
        // vertices are assigned.
        if (n > 65000) mesh.indexFormat = IndexFormat.UInt32;
        mesh.vertices  = v;
        mesh.uv        = g.Uvs;
        mesh.triangles = g.Triangles;
        if (g.Normals != null)
        {
            var nrm = new Vector3[n];
            // Only a rotation is applied, so rotated normals stay unit length.
            for (int i = 0; i < n; i++) nrm[i] = q * g.Normals[i];
            mesh.normals = nrm;
        }
        else mesh.RecalculateNormals();
        mesh.RecalculateTangents();
        mesh.RecalculateBounds();
    }

    internal static void Realign(Mesh mesh, Bounds target, Vector3 euler, Vector3 offset)
    {
        var d = mesh.bounds;
        // Example: a source size of (1,3,1) has Y as its long axis and a target of (2,1,1) has X,
        // so the rotation maps Y onto X before euler is applied.
        var q = Quaternion.Euler(euler) * Quaternion.FromToRotation(LongAxis(d.size), LongAxis(target.size));
        var c = d.center;
        var t = target.center + offset;
        var v = mesh.vertices;
        var n = mesh.normals;
        // Each vertex is centered on the old bounds center, rotated, then placed at the target
        // center plus offset.
        for (int i = 0; i < v.Length; i++) v[i] = q * (v[i] - c) + t;
        for (int i = 0; i < n.Length; i++) n[i] = q * n[i];
        mesh.vertices = v;
        // Rotated normals are written back only when the mesh had one per vertex.
        if (n.Length == v.Length) mesh.normals = n;
        mesh.RecalculateTangents();
        mesh.RecalculateBounds();
    }

    private static Vector3 LongAxis(Vector3 size)
    {
        // Ties favor X, then Y, so a cube yields right.
        return size.x >= size.y && size.x >= size.z ? Vector3.right
            : (size.y >= size.z ? Vector3.up : Vector3.forward);
    }

    /// <summary>
    /// Bone-weighted twin of FillStatic. Two copies live in one mesh, each on its own single
    /// bone: the right axe on rightBone, the left axe (mirrored in X) on leftBone.
    /// </summary>
    internal static void FillHand(Mesh mesh, Matrix4x4[] bindposes, int rightBone, int leftBone,
        AxeGeometry g, float scale, Vector3 euler, Vector3 offset)
    {
        var q = Quaternion.Euler(euler);
        var binvR = bindposes[rightBone].inverse;
        var binvL = bindposes[leftBone].inverse;
        int n = g.Vertices.Length;
        int[] tris = g.Triangles;
        int m = tris.Length;
        bool hasNormals = g.Normals != null;

        var v = new Vector3[n * 2];
        var uv = new Vector2[n * 2];
        var bw = new BoneWeight[n * 2];
        var nrm = hasNormals ? new Vector3[n * 2] : null;
        var t = new int[m * 2];

        for (int i = 0; i < n; i++)
        {
            var p = (g.Vertices[i] - g.Grip) * scale;
            // With the grip at the origin, axes are swizzled so (x,y,z) becomes (-z,-x,y), then
            // euler and offset are applied.
            var vr = q * new Vector3(-p.z, -p.x, p.y) + offset;
            // The mirror comes after the offset, so the left copy's X offset is negated too.
            var vl = new Vector3(-vr.x, vr.y, vr.z);
            // Dividing by BoneScale and applying the inverse bindpose puts the vertex in that
            // bone's bind space, so skinning carries it to the bone.
            v[i] = binvR.MultiplyPoint3x4(vr / BoneScale);
            v[n + i] = binvL.MultiplyPoint3x4(vl / BoneScale);
            uv[i] = g.Uvs[i];
            uv[n + i] = g.Uvs[i];
            bw[i] = new BoneWeight { boneIndex0 = rightBone, weight0 = 1f };
            bw[n + i] = new BoneWeight { boneIndex0 = leftBone, weight0 = 1f };
            if (hasNormals)
            {
                var vn = g.Normals[i];
                var nr = q * new Vector3(-vn.z, -vn.x, vn.y);
                var nl = new Vector3(-nr.x, nr.y, nr.z);
                // MultiplyVector ignores translation, and renormalizing undoes any bindpose scale.
                nrm[i] = binvR.MultiplyVector(nr).normalized;
                nrm[n + i] = binvL.MultiplyVector(nl).normalized;
            }
        }
        for (int i = 0; i < m; i += 3)
        {
            t[i]     = tris[i];     t[i + 1] = tris[i + 1];     t[i + 2] = tris[i + 2];
            // Mirroring flips winding, so swapping the last two indices keeps the left faces
            // front-facing. The +n points them at the second copy.
            t[m + i] = tris[i] + n; t[m + i + 1] = tris[i + 2] + n; t[m + i + 2] = tris[i + 1] + n;
        }

        mesh.Clear();
        if (n * 2 > 65000) mesh.indexFormat = IndexFormat.UInt32;
        mesh.vertices = v;
        mesh.uv = uv;
        mesh.triangles = t;
        mesh.boneWeights = bw;
        // The caller's bindposes are kept so rightBone and leftBone index the same skeleton.
        mesh.bindposes = bindposes;
        if (hasNormals) mesh.normals = nrm;
        else mesh.RecalculateNormals();
        mesh.RecalculateTangents();
        mesh.RecalculateBounds();
    }

    internal static Texture2D TextureFor(AxeGeometry g)
    {
        return g.Texture != null ? g.Texture : Palette();
    }

    private static Texture2D Palette()
    {
        if (_palette != null) return _palette;
        // One swatch per RGB triple; any leftover values are ignored.
        int swatches = AxeMeshData.Palette.Length / 3;
        var tex = new Texture2D(swatches, 1, TextureFormat.RGBA32, false);
        var pixels = new Color[swatches];
        for (int i = 0; i < swatches; i++)
        {
            pixels[i] = new Color(
                AxeMeshData.Palette[i * 3],
                AxeMeshData.Palette[i * 3 + 1],
                AxeMeshData.Palette[i * 3 + 2], 1f);
        }
        tex.SetPixels(pixels);
        // Point filtering and clamping make each UV sample one swatch color without blending.
        tex.filterMode = FilterMode.Point;
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.name = "SwampDualAxes_palette";
        tex.Apply();
        _palette = tex;
        return tex;
    }

    internal static Material BuildMaterial(Material template, AxeGeometry g, string name,
        float emissionIntensity)
    {
        var mat = new Material(template);
        mat.name = name;
        // Texture maps inherited from the template are cleared.
        var disable = new[] { "_BumpMap", "_MetallicGlossMap" };
        foreach (var p in disable)
            if (mat.HasProperty(p)) mat.SetTexture(p, null);
        if (mat.HasProperty("_Metallic")) mat.SetFloat("_Metallic", 0.3f);
        if (mat.HasProperty("_Glossiness")) mat.SetFloat("_Glossiness", 0.2f);
        ApplyTextures(mat, g, emissionIntensity);
        return mat;
    }

    internal static void ApplyTextures(Material mat, AxeGeometry g, float emissionIntensity)
    {
        mat.mainTexture = TextureFor(g);
        if (mat.HasProperty("_EmissionMap")) mat.SetTexture("_EmissionMap", g.Emission);
        if (mat.HasProperty("_EmissionColor"))
        {
            // Without an emission map the emission color is black, and the keyword below is
            // switched to match.
            float k = g.Emission != null ? emissionIntensity : 0f;
            mat.SetColor("_EmissionColor", new Color(k, k, k, 1f));
        }
        if (g.Emission != null) mat.EnableKeyword("_EMISSION"); else mat.DisableKeyword("_EMISSION");
    }
}
