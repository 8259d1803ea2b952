/*
 * Turns imported axe geometry into Unity meshes and materials. FillStatic bakes one rotated,
 * scaled copy for a dropped item, and Realign can then move a mesh onto another object's bounds
 * and long axis. FillHand builds a skinned mesh with one copy per hand. It uses the same
 * grip-relative axis swap as HandPoint, so a point from HandPoint lines up with the skinned
 * vertices. BuildMaterial copies a template material and leaves texture setup to ApplyTextures,
 * which can run again on the same material later. Both fall back to a palette texture that is
 * built once and cached in _palette.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace DualWeapons
{
    internal static class AxeModel
    {
        // Hand-mesh positions are divided by this to go from the axe's model space into the armature's bind space.
        internal const float BoneScale = 95f;

        /// <summary>
        /// Built on first use by Palette and then shared by every material whose geometry has no
        /// texture of its own.
        /// </summary>
        private static Texture2D _palette;

        // Static mesh (world drop / corpse)
        internal static void FillStatic(Mesh mesh, AxeGeometry g, float scale, Vector3 euler)
        {
            // FillStatic scales before it rotates and keeps the file's own origin; unlike FillHand
            // it applies no grip offset and no axis swap.
            var rot = Quaternion.Euler(euler);
            int vc = g.Vertices.Length;
            var verts = new Vector3[vc];
            for (int i = 0; i < vc; i++)
                verts[i] = rot * (g.Vertices[i] * scale);

            mesh.Clear();
            // The default 16-bit index buffer tops out at 65535, so past 65000 vertices 32-bit
            // indices are switched on; this is set after Clear and before the triangles are
            // assigned.
            if (vc > 65000) mesh.indexFormat = IndexFormat.UInt32;
            mesh.vertices = verts;
            mesh.uv = g.Uvs;
            mesh.triangles = g.Triangles;
            // Normals come from the file when it has them; otherwise they are recomputed.
            if (g.Normals != null)
            {
                // Normals take only the rotation, because a uniform scale does not change their
                // direction.
                var normals = new Vector3[vc];
                for (int i = 0; i < vc; i++)
                    normals[i] = rot * g.Normals[i];
                mesh.normals = normals;
            }
            else mesh.RecalculateNormals();
            // Tangents are rebuilt after the normals are set, since tangents are derived from the
            // normals and UVs.
            mesh.RecalculateTangents();
            mesh.RecalculateBounds();
        }

        // Put a mesh on a target's volume and long axis: re-centre it on the target's centre (plus
        // an offset) and turn its own long axis onto the target's.
        internal static void Realign(Mesh mesh, Bounds target, Vector3 euler, Vector3 offset)
        {
            Bounds source = mesh.bounds;
            // FromToRotation is applied first, so the mesh's longest axis is laid along the
            // target's longest axis; the extra euler rotation then turns it further in the
            // target's frame.
            var rot = Quaternion.Euler(euler) * Quaternion.FromToRotation(LongAxis(source.size), LongAxis(target.size));
            Vector3 from = source.center;
            Vector3 to = target.center + offset;
            var verts = mesh.vertices;
            var normals = mesh.normals;
            for (int i = 0; i < verts.Length; i++)
                verts[i] = rot * (verts[i] - from) + to;
            for (int i = 0; i < normals.Length; i++)
                normals[i] = rot * normals[i];
            mesh.vertices = verts;
            // A mesh without normals gives an empty array here, so normals are written back only
            // when there is one per vertex.
            if (normals.Length == verts.Length) mesh.normals = normals;
            mesh.RecalculateTangents();
            mesh.RecalculateBounds();
        }

        private static Vector3 LongAxis(Vector3 size)
        {
            // Ties go to x first, then y over z: a size of (1, 3, 3) returns up, and a cube
            // returns right.
            if (size.x >= size.y && size.x >= size.z) return Vector3.right;
            return size.y >= size.z ? Vector3.up : Vector3.forward;
        }

        // A point on the axe in the same space the hand mesh's vertices are placed in
        internal static Vector3 HandPoint(AxeGeometry g, Vector3 axePoint, float scale, Vector3 euler, Vector3 offset)
        {
            // Uses the same steps as FillHand's vertices: grip-relative, scaled, axes swapped from
            // (x, y, z) to (-z, -x, y), rotated, offset, then divided by BoneScale. With scale 1
            // and no rotation, a grip-relative (0, 0, 1) becomes (-1, 0, 0) before the offset.
            // This gives the right-hand point, and no bindpose is applied.
            Vector3 local = (axePoint - g.Grip) * scale;
            return (Quaternion.Euler(euler) * new Vector3(-local.z, -local.x, local.y) + offset) / BoneScale;
        }

        // Bone-weighted mesh for the arm-bone render path. Two copies (right hand, left hand); each
        // vertex goes to the hand bone wholly above the wrist and to the arm bone wholly below it, so
        // the mesh follows the arm through the animation. Between the bands a vertex blends its
        // weight between the hand bone and the arm bone, so no triangle is stretched by a hard step.
        internal static void FillHand(Mesh mesh, Matrix4x4[] bindposes, int rightBone, int leftBone,
            AxeGeometry g, float scale, Vector3 euler, Vector3 offset, int rightArm = -1, int leftArm = -1,
            float wristFront = 0.04f, float wristBack = 0.04f)
        {
            int vc = g.Vertices.Length;
            int[] tris = g.Triangles;
            int ti = tris.Length;
            // Arm blending needs both arm bone indices to exist in bindposes; otherwise every
            // vertex stays wholly on its hand bone.
            bool bendWithWrist = rightArm >= 0 && leftArm >= 0 && rightArm < bindposes.Length && leftArm < bindposes.Length;
            bool hasNormals = g.Normals != null;
            var rot = Quaternion.Euler(euler);
            // Each vertex is worked out in its hand bone's own space and carried into the mesh's
            // bind space by the inverse bindpose, so at bind pose it sits on that bone.
            Matrix4x4 invR = bindposes[rightBone].inverse, invL = bindposes[leftBone].inverse;

            // The right-hand copy fills indices 0 to vc-1 and the left-hand copy fills vc to
            // 2vc-1, in the same vertex order.
            var verts = new Vector3[vc * 2];
            var uvs = new Vector2[vc * 2];
            var weights = new BoneWeight[vc * 2];
            Vector3[] norms = hasNormals ? new Vector3[vc * 2] : null;
            int[] tris2 = new int[ti * 2];

            for (int i = 0; i < vc; i++)
            {
                Vector3 local = (g.Vertices[i] - g.Grip) * scale;
                Vector3 world = rot * new Vector3(-local.z, -local.x, local.y) + offset;
                // The left-hand copy is the right one reflected across the x plane of hand-bone
                // space.
                Vector3 mirrored = new Vector3(-world.x, world.y, world.z);

                verts[i] = invR.MultiplyPoint3x4(world / BoneScale);
                verts[vc + i] = invL.MultiplyPoint3x4(mirrored / BoneScale);
                uvs[i] = g.Uvs[i];
                uvs[vc + i] = g.Uvs[i];

                float arm = 0f;
                if (bendWithWrist)
                {
                    // world.y is still in model units here, before the division by BoneScale. t is
                    // 0 at wristFront and 1 at -wristBack. With the defaults, y = 0.02 gives t =
                    // 0.25 and an arm weight of 0.15625 after smoothstep, and y = 0 gives 0.5. The
                    // 0.001 floors stop the band from shrinking to zero width.
                    float t = Mathf.InverseLerp(Mathf.Max(0.001f, wristFront), -Mathf.Max(0.001f, wristBack), world.y);
                    arm = t * t * (3f - 2f * t);   // smoothstep
                }
                // Weights within 0.001 of either end snap to a single bone.
                if (arm <= 0.001f)
                {
                    weights[i] = new BoneWeight { boneIndex0 = rightBone, weight0 = 1f };
                    weights[vc + i] = new BoneWeight { boneIndex0 = leftBone, weight0 = 1f };
                }
                else if (arm >= 0.999f)
                {
                    weights[i] = new BoneWeight { boneIndex0 = rightArm, weight0 = 1f };
                    weights[vc + i] = new BoneWeight { boneIndex0 = leftArm, weight0 = 1f };
                }
                else
                {
                    // Both branches put the heavier bone in slot 0, so the slot weights stay in
                    // descending order.
                    bool handHeavier = arm < 0.5f;
                    weights[i] = handHeavier
                        ? new BoneWeight { boneIndex0 = rightBone, weight0 = 1f - arm, boneIndex1 = rightArm, weight1 = arm }
                        : new BoneWeight { boneIndex0 = rightArm, weight0 = arm, boneIndex1 = rightBone, weight1 = 1f - arm };
                    weights[vc + i] = handHeavier
                        ? new BoneWeight { boneIndex0 = leftBone, weight0 = 1f - arm, boneIndex1 = leftArm, weight1 = arm }
                        : new BoneWeight { boneIndex0 = leftArm, weight0 = arm, boneIndex1 = leftBone, weight1 = 1f - arm };
                }

                if (hasNormals)
                {
                    Vector3 n = g.Normals[i];
                    // Normals get the same axis swap and rotation as positions but no scale or
                    // offset, and MultiplyVector ignores the bindpose's translation.
                    Vector3 worldN = rot * new Vector3(-n.z, -n.x, n.y);
                    // Reflected the same way as the left-hand positions.
                    Vector3 worldM = new Vector3(-worldN.x, worldN.y, worldN.z);
                    norms[i] = invR.MultiplyVector(worldN).normalized;
                    norms[vc + i] = invL.MultiplyVector(worldM).normalized;
                }
            }

            // Steps one triangle at a time, so the index list is taken to be a multiple of three
            // long.
            for (int i = 0; i < ti; i += 3)
            {
                tris2[i] = tris[i];
                tris2[i + 1] = tris[i + 1];
                tris2[i + 2] = tris[i + 2];
                // reversed winding on the mirrored copy so its faces keep facing outward
                tris2[ti + i] = tris[i] + vc;
                tris2[ti + i + 1] = tris[i + 2] + vc;
                tris2[ti + i + 2] = tris[i + 1] + vc;
            }

            mesh.Clear();
            // It is the doubled count that must fit, so an axe of more than 32500 vertices already
            // needs 32-bit indices here.
            if (vc * 2 > 65000) mesh.indexFormat = IndexFormat.UInt32;
            mesh.vertices = verts;
            mesh.uv = uvs;
            mesh.triangles = tris2;
            mesh.boneWeights = weights;
            // The caller's array becomes the mesh's bindposes, so its order must match the bone
            // indices written above and the renderer's bone list.
            mesh.bindposes = bindposes;
            if (hasNormals) mesh.normals = norms;
            else mesh.RecalculateNormals();
            mesh.RecalculateTangents();
            mesh.RecalculateBounds();
        }

        // Palette swatches while a model has no texture of its own, the model's own image afterwards
        internal static Texture2D TextureFor(AxeGeometry g) => g.Texture != null ? g.Texture : Palette();

        internal static Material BuildMaterial(Material template, AxeGeometry g, string name, float emissionIntensity)
        {
            // Instance the game's own weapon material so its shader and settings apply
            var mat = new Material(template) { name = name };
            // The template's normal and metallic maps are cleared so they don't sample the axe's
            // UVs; properties the shader lacks are skipped.
            foreach (var p in new[] { "_BumpMap", "_MetallicGlossMap" })
                if (mat.HasProperty(p)) mat.SetTexture(p, null);
            // Fixed metallic and smoothness values take the place of the cleared metallic map.
            if (mat.HasProperty("_Metallic")) mat.SetFloat("_Metallic", 0.3f);
            if (mat.HasProperty("_Glossiness")) mat.SetFloat("_Glossiness", 0.2f);
            ApplyTextures(mat, g, emissionIntensity);
            return mat;
        }

        // Separate from the build so the textures can be swapped on a material that is already live
        internal static void ApplyTextures(Material mat, AxeGeometry g, float emissionIntensity)
        {
            // With no texture imported we fall back to the palette
            mat.mainTexture = TextureFor(g);
            // A null emission map is written too, which clears any map left over from the template
            // or an earlier call.
            if (mat.HasProperty("_EmissionMap")) mat.SetTexture("_EmissionMap", g.Emission);
            if (mat.HasProperty("_EmissionColor"))
            {
                // With no emission map the colour is black, so the material gives off no light.
                float e = g.Emission != null ? emissionIntensity : 0f;
                mat.SetColor("_EmissionColor", new Color(e, e, e, 1f));
            }
            // The keyword selects the shader's emission variant, so the map and colour above only
            // show while it is enabled.
            if (g.Emission != null) mat.EnableKeyword("_EMISSION");
            else mat.DisableKeyword("_EMISSION");
        }

        private static Texture2D Palette()
        {
            if (_palette != null) return _palette;
            // Palette stores three floats per texel, red, green and blue; any leftover values past
            // a whole texel are dropped.
            int texels = AxeMeshData.Palette.Length / 3;
            var tex = new Texture2D(texels, 1, TextureFormat.RGBA32, false);
            var colors = new Color[texels];
            for (int i = 0; i < texels; i++)
                colors[i] = new Color(AxeMeshData.Palette[i * 3], AxeMeshData.Palette[i * 3 + 1], AxeMeshData.Palette[i * 3 + 2], 1f);
            tex.SetPixels(colors);
            // Point filtering and clamping keep each texel a flat swatch, with no blending into
            // its neighbours or across the edges.
            tex.filterMode = FilterMode.Point;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.name = "SwampDualAxes_palette";
            // Apply uploads the pixels to the GPU; until then the texture shows none of them.
            tex.Apply();
            _palette = tex;
            return tex;
        }
    }
}
