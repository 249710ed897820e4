/*
 * Starts the game and checks the loaded art and sound where the game actually uses them: which rig
 * each squad member gets in battle, how a pose bends the skinned mesh, which portrait the locker
 * preview shows, and how the music plays. The checks read Unity components found in the running
 * scene, such as `SkinnedMeshRenderer`, `RawImage` and `AudioSource`.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SnowballSquad.Tests
{
    /// <summary>Rigs, skinning, portraits and music: the placeholder assets as the game loads and uses them.</summary>
    public sealed class RenderTests : Game
    {
        [Fact]
        public void ThirdMittenFieldsPipMossAndFernRigs()
        {
            Start();
            // Completing index 5 with three stars opens battle 07, which fields the
            // three-character squad.
            LocalProgress.Complete(5, 3);
            Press("PLAY CAMPAIGN    >");
            Press("07  \nThe third mitten");
            Press("START BATTLE   >");
            Frames(5);
            // Each ally in order gets its own skinned visual and its own rigged mesh.
            Assert.Equal(new[] { "Pip skin", "Moss skin", "Fern skin" }, Match.Allies.Select(a => a.GetComponentInChildren<SkinnedPipVisual>().name));
            Assert.Equal(new[] { "PipRigged", "MossRigged", "FernRigged" }, Match.Allies.Select(a => a.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh.name));
        }

        [Fact]
        public void ChargePoseBendsBakedMeshAroundTheHand()
        {
            Start();
            Press("SOLO PLAY");
            Press("DUEL  >");
            var visual = Match.Player.GetComponentInChildren<SkinnedPipVisual>();
            var skin = visual.GetComponentInChildren<SkinnedMeshRenderer>();
            int hand = System.Array.FindIndex(skin.bones, b => b.name == "Hand.R");
            // Hand vertices are the ones whose first bone weight belongs to "Hand.R".
            var handVertices = Enumerable.Range(0, skin.sharedMesh.vertexCount).Where(i => skin.sharedMesh.boneWeights[i].boneIndex0 == hand).ToArray();
            Vector3[] Bake(float charge)
            {
                visual.Pose(0, 0, charge, 0, 0, false);
                // `BakeMesh` writes the posed vertices in the renderer's local space; the bone
                // position is moved into that same space before distances are compared.
                var mesh = new Mesh(); skin.BakeMesh(mesh);
                var vertices = mesh.vertices;
                // The hand's part of the skin stays on the hand bone wherever the pose puts it.
                Vector3 bone = skin.transform.InverseTransformPoint(skin.bones[hand].position);
                Assert.All(handVertices, i => Assert.True(Vector3.Distance(vertices[i], bone) < .2f));
                return vertices;
            }
            Vector3[] rest = Bake(0), charged = Bake(1);
            // A full charge must move at least one hand vertex more than 0.4 units away from its
            // rest position.
            Assert.True(handVertices.Max(i => Vector3.Distance(rest[i], charged[i])) > .4f);
            // The feet must not move at all while only the charge value changes.
            Assert.True(Enumerable.Range(0, rest.Length).Where(i => skin.bones[skin.sharedMesh.boneWeights[i].boneIndex0].name.StartsWith("Foot")).All(i => rest[i] == charged[i]));
        }

        [Fact]
        public void LockerPreviewGetsFrontAndRearPortraits()
        {
            Start();
            Press("LOCKER");
            // The preview is found by its object name and its parent's name, so other character
            // artwork in the scene is ignored.
            Texture Preview() => UnityEngine.Object.FindObjectsByType<RawImage>().Single(r => r.name == "Character artwork" && r.transform.parent.name == "Equipped character").texture;
            var front = Preview();
            Assert.True(front && front.width == 512 && front.height == 640);
            Press("REAR VIEW");
            var rear = Preview();
            Assert.True(rear && rear != front);
            Press("MOSS");
            // Selecting Moss switches the preview to the squad member's portrait texture.
            Assert.Equal("Squad portrait 1", Preview().name);
        }

        [Fact]
        public void MusicPlaysLoadedClipAtSettingsVolume()
        {
            Start();
            Press("SETTINGS");
            Press("+");
            // 120 frames give the music time to start after the volume change.
            Frames(120);
            var music = UnityEngine.Object.FindObjectsByType<AudioSource>().Single(s => s.clip && s.clip.name == "WinterCourtyard");
            Assert.True(music.isPlaying && music.loop && music.clip.length > 40);
            // One press of "+" brings the music volume to 0.45, compared to three decimal places.
            Assert.Equal(.45f, music.volume, 3);
        }
    }
}
