/*
 * These tests check how each dual weapon's meshes, material and icon are built from model files.
 * The host is run with supplied OBJ text and its reported vertex counts are checked. Registered
 * prefabs are inspected for their dropped/holstered mesh and their skinned in-hand mesh. A config
 * edit is shown to rescale the same mesh objects in place, and missing or unreadable files
 * exercise the fallback paths. The last two tests call AxeModel.FillHand and AxeModel.Realign
 * directly on small hand-made geometry, with no prefab involved.
 */
using System.IO;
using System.Linq;
using DualWeapons;
using Jotunn.Configs;
using UnityEngine;
using ValheimHost;
using Xunit;

namespace Tests
{
    public class ModelTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so Game.Start runs before each one; the
        /// prefabs read afterwards come from the shared World.Db.
        /// </summary>
        public ModelTests() { Game.Start(); }

        /// <summary>
        /// Looks the name up in the object database that the running game shares across all tests.
        /// </summary>
        static GameObject Prefab(string name) => World.Db.GetItemPrefab(name);

        [Fact]
        public void WeaponModelIsBuiltFromItsFileNextToThePlugin()
        {
            // A quad of one's own, gzipped, and a pentagon, plain, in place of two shipped models.
            string output = Game.RunHost("", ("FetidMyra.obj.gz", "v 0 0 0\nv 0.1 0 0\nv 0.1 1 0\nv 0 1 0\nf 1 2 3 4\n"),
                ("Floamolar.obj", "v 0 0 0\nv 0.1 0 0\nv 0.15 0.5 0\nv 0.1 1 0\nv 0 1 0\nf 1 2 3 4 5\n"));
            // The quad's 4 vertices pass through unchanged for the dropped mesh.
            Assert.Contains("dropped/holstered mesh SwampDualAxes_axe: 4 vertices", output);
            // The in-hand mesh holds one copy per hand, so 4 + 4 = 8 vertices, each weighted to a
            // hand bone.
            Assert.Contains("in-hand mesh SwampDualAxes_hands: 8 vertices, 8 weighted on a hand bone", output);
            // The pentagon file feeds SwampDualMaces, so the dropped mesh has its 5 vertices.
            Assert.Contains("dropped/holstered mesh SwampDualMaces_holster0: 5 vertices", output);
            // PlainsDualAxes gets no file in this run and reports 3 vertices, the count of the
            // placeholder triangle checked in the next test.
            Assert.Contains("dropped/holstered mesh PlainsDualAxes_axe: 3 vertices", output);
        }

        [Fact]
        public void ModelIsLaidAlongTheBaseMeshAndMirroredOntoTheHands()
        {
            GameObject item = Prefab("SwampDualMaces");
            // Dropped and holstered: the placeholder's triangle, laid along the base mesh's long axis.
            Mesh dropped = item.transform.Find("attach").GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal("SwampDualMaces_holster0", dropped.name);
            Assert.Equal(3, dropped.vertexCount);
            // Height greater than width shows that the triangle's longest extent was turned onto
            // y, the long axis of the base mesh.
            Assert.True(dropped.bounds.size.y > dropped.bounds.size.x);
            // In hand: two mirrored copies on the hand bones, the base mesh's bind poses kept.
            SkinnedMeshRenderer smr = item.GetComponentInChildren<SkinnedMeshRenderer>(true);
            Mesh baseMesh = Prefab("AxeEarly").GetComponentInChildren<SkinnedMeshRenderer>(true).sharedMesh;
            Assert.Equal("SwampDualMaces_hands", smr.sharedMesh.name);
            // 6 vertices means two copies of the 3-vertex triangle, one per hand.
            Assert.Equal(6, smr.sharedMesh.vertexCount);
            // Only the translation of each bind pose is compared, by mapping the origin through
            // it, so the bone positions must match AxeEarly's even if rotations were rounded.
            Assert.Equal(baseMesh.bindposes.Select(m => m.MultiplyPoint3x4(Vector3.zero)), smr.sharedMesh.bindposes.Select(m => m.MultiplyPoint3x4(Vector3.zero)));
            var weights = smr.sharedMesh.boneWeights;
            // Vertices 0 to 2 are the right-hand copy and 3 onward the left; only the first bone
            // slot of each weight is checked.
            Assert.All(weights.Take(3), w => Assert.Equal("RightHand", smr.bones[w.boneIndex0].name));
            Assert.All(weights.Skip(3), w => Assert.Equal("LeftHand", smr.bones[w.boneIndex0].name));
            Vector3[] v = smr.sharedMesh.vertices;
            // bones[1] and bones[3] are taken as the two hand bones, and the first vertex of each
            // copy is measured from its own hand.
            Vector3 right = v[0] - smr.bones[1].position, left = v[3] - smr.bones[3].position;
            // Mirroring flips x and keeps y, so the right offset's x is the negated left x, to 4
            // decimals.
            Assert.Equal(right.x, -left.x, 4);
            Assert.Equal(right.y, left.y, 4);
            // The texture is named after the model file, emission is switched on, and the single
            // icon is named after the prefab.
            Assert.Equal("DualWeapons_Floamolar", smr.sharedMaterial.mainTexture.name);
            Assert.True(smr.sharedMaterial.IsKeywordEnabled("_EMISSION"));
            Assert.Equal("SwampDualMaces_icon", item.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons.Single().name);
        }

        [Fact]
        public void ConfigEditIsReloadedIntoTheSameMeshes()
        {
            GameObject item = Prefab("SwampDualAxes");
            Mesh dropped = item.transform.Find("attach").GetComponent<MeshFilter>().sharedMesh;
            Mesh hand = item.GetComponentInChildren<SkinnedMeshRenderer>(true).sharedMesh;
            // Records the dropped mesh's z extent and the distance between the first two hand
            // vertices, to compare after the edit.
            float length = dropped.bounds.size.z, handLength = Vector3.Distance(hand.vertices[0], hand.vertices[1]);
            string text = File.ReadAllText(Game.ConfigPath);
            Assert.Contains("ModelScale = 0.48", text);
            // Doubling ModelScale from 0.48 to 0.96 should double every length measured above.
            File.WriteAllText(Game.ConfigPath, text.Replace("ModelScale = 0.48", "ModelScale = 0.96"));
            // Polls until the dropped mesh exceeds 1.5 times its old length, within the 10f limit.
            // The threshold sits below the expected 2 times, so the loop ends as soon as the
            // reload has happened.
            Assert.True(Game.RunUntil(() => dropped.bounds.size.z > length * 1.5f, 10f));
            Assert.Equal(length * 2f, dropped.bounds.size.z, 3);
            // Assert.Same shows that the reload refilled the existing hand mesh rather than giving
            // the renderer a new one, so references held elsewhere stay valid.
            Assert.Same(hand, item.GetComponentInChildren<SkinnedMeshRenderer>(true).sharedMesh);
            Assert.Equal(handLength * 2f, Vector3.Distance(hand.vertices[0], hand.vertices[1]), 4);
        }

        [Fact]
        public void MissingModelFallsBackOnlyWhereAllowed()
        {
            // UseBuiltInFallback is left at its default, and the named file does not exist.
            var fallback = new WeaponDef { Key = "RuleFallback", PrefabName = "RuleFallbackTwins", DisplayName = "RuleFallback", ModelFile = "Missing.obj", Requirements = new[] { new RequirementConfig("Wood", 1) } };
            GameObject built = Game.Register(fallback, out _, out _);
            Mesh builtIn = built.transform.Find("attach").GetComponent<MeshFilter>().sharedMesh;
            // Positions is a flat x, y, z float list, so the vertex count is a third of it; 300
            // floats would give 100 vertices.
            Assert.Equal(AxeMeshData.Positions.Length / 3, builtIn.vertexCount);
            // The built-in model brings SwampDualAxes' palette texture with it.
            Assert.Equal("SwampDualAxes_palette", built.GetComponentInChildren<SkinnedMeshRenderer>(true).sharedMaterial.mainTexture.name);

            // The same missing file, but with UseBuiltInFallback false, so no model is built.
            var keep = new WeaponDef { Key = "RuleKeepLook", PrefabName = "RuleKeepLookTwins", DisplayName = "RuleKeepLook", ModelFile = "Missing.obj", UseBuiltInFallback = false, Requirements = new[] { new RequirementConfig("Wood", 1) } };
            GameObject kept = Game.Register(keep, out _, out DualWeapon weapon);
            // The base item's mesh and icon stay on the new prefab.
            Assert.Equal("AxeEarly_mesh", kept.transform.Find("attach").GetComponent<MeshFilter>().sharedMesh.name);
            Assert.Equal("AxeEarly_icon", kept.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons.Single().name);
            // A reload of an item that never built a model leaves it as it is.
            weapon.OnConfigReloaded();
            Assert.Equal("AxeEarly_mesh", kept.transform.Find("attach").GetComponent<MeshFilter>().sharedMesh.name);
        }

        [Fact]
        public void UnreadableIconKeepsTheBaseIcon()
        {
            // The icon is written next to the plugin assembly, the folder the model files are read
            // from in the first test.
            string file = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "RuleIcon_icon.png");
            // Plain text is not a PNG, so decoding the icon fails.
            File.WriteAllText(file, "not an image");
            try
            {
                var def = new WeaponDef { Key = "RuleIcon", PrefabName = "RuleIconTwins", DisplayName = "RuleIcon", IconFile = "RuleIcon_icon.png", Requirements = new[] { new RequirementConfig("Wood", 1) } };
                ItemDrop.ItemData.SharedData s = null;
                // Game.Log captures the log during the call, and s receives the registered shared
                // data.
                string log = Game.Log(() => s = Game.Register(def, out _));
                Assert.Contains("could not set the inventory icon, keeping the vanilla one", log);
                Assert.Equal("AxeEarly_icon", s.m_icons.Single().name);
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void HandMeshBlendsAcrossTheWristBand()
        {
            // Three points along the hand's y: past the band toward the fingers, on the wrist, behind it.
            var g = new AxeGeometry
            {
                Vertices = new[] { new Vector3(-0.1f, 0f, 0f), new Vector3(0f, 0f, 0f), new Vector3(0.1f, 0f, 0f) },
                Uvs = new Vector2[3], Triangles = new[] { 0, 1, 2 }, Grip = Vector3.zero
            };
            // Four identity bind poses keep bone space equal to mesh space. Bones 0 and 1 are the
            // hands and 2 and 3 the forearms in the call below.
            var poses = new[] { Matrix4x4.identity, Matrix4x4.identity, Matrix4x4.identity, Matrix4x4.identity };
            var mesh = new Mesh();
            // The ends lie 0.1 from the wrist, outside the 0.04 band, so each goes wholly to one
            // bone. The middle point sits on the wrist and is split 0.5 and 0.5.
            AxeModel.FillHand(mesh, poses, 0, 1, g, 1f, Vector3.zero, Vector3.zero, 2, 3, 0.04f, 0.04f);
            BoneWeight[] w = mesh.boneWeights;
            Assert.Equal((0, 1f), (w[0].boneIndex0, w[0].weight0));
            // Half-way the forearm takes slot 0.
            Assert.Equal((2, 0.5f, 0, 0.5f), (w[1].boneIndex0, w[1].weight0, w[1].boneIndex1, w[1].weight1));
            Assert.Equal((2, 1f), (w[2].boneIndex0, w[2].weight0));
            // Index 3 starts the mirrored copy, so its weights use the left hand (1) and the left
            // forearm (3) in place of 0 and 2.
            Assert.Equal((1, 1f), (w[3].boneIndex0, w[3].weight0));
            Assert.Equal((3, 1f), (w[5].boneIndex0, w[5].weight0));
            // Without the forearms every vertex stays on its hand.
            AxeModel.FillHand(mesh, poses, 0, 1, g, 1f, Vector3.zero, Vector3.zero);
            Assert.All(mesh.boneWeights, x => Assert.True(x.boneIndex0 <= 1 && x.weight0 == 1f));
        }

        [Fact]
        public void RealignLaysTheLongAxisOnTheTarget()
        {
            var mesh = new Mesh();
            // The triangle is 2 long in x and 0.2 tall in y.
            mesh.vertices = new[] { new Vector3(0f, 0f, 0f), new Vector3(2f, 0f, 0f), new Vector3(2f, 0.2f, 0f) };
            mesh.triangles = new[] { 0, 1, 2 };
            mesh.RecalculateBounds();
            // The target bounds are long in y and centred at (0, 1, 0); the last argument is an
            // extra offset of (0, 0, 0.5).
            AxeModel.Realign(mesh, new Bounds(new Vector3(0f, 1f, 0f), new Vector3(0.1f, 1f, 0.1f)), Vector3.zero, new Vector3(0f, 0f, 0.5f));
            // The 2-unit x extent now lies on y and the 0.2 on x; the sizes are kept, not
            // stretched to the target's 1.
            Assert.Equal(2f, mesh.bounds.size.y, 4);
            Assert.Equal(0.2f, mesh.bounds.size.x, 4);
            // Unity's Vector3 == allows a small tolerance, so the centre must equal the target
            // centre plus the offset, (0, 1, 0.5).
            Assert.True(mesh.bounds.center == new Vector3(0f, 1f, 0.5f));
        }
    }
}
