/*
 * Poses a skinned character prefab from code. Create instantiates it under a new root, records
 * each bone by name with its rest rotation, and builds a hidden held snowball. Each Pose call
 * first restores every recorded bone to rest, then applies absolute rotations for walking,
 * charging, throwing, hit recoil and elimination, so nothing accumulates between frames. Pose also
 * pushes the coat tint through a MaterialPropertyBlock and keeps the optional back pack built and
 * following the spine. Once set, online tint and pack values take precedence over local ones.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SnowballSquad
{
    public sealed class SkinnedPipVisual : MonoBehaviour
    {
        /// <summary>
        /// Bones are keyed by transform name, so if the rig repeats a name only the last one
        /// visited is kept.
        /// </summary>
        private readonly Dictionary<string, Transform> bones = new();
        private readonly Dictionary<string, Quaternion> rest = new();
        private Transform model;
        private Material coat;
        private SkinnedMeshRenderer[] skins;
        private MaterialPropertyBlock properties;
        private Color? onlineTint;
        private Transform pack;
        /// <summary>
        /// The value -1 makes the first UpdatePack call treat any style, including 0, as a change.
        /// </summary>
        private int packStyle = -1;
        private int? onlinePack;
        /// <summary>
        /// Stores the spine's rotation relative to the root at creation, so the pack can follow how
        /// far the spine has turned since then.
        /// </summary>
        private Quaternion spineRest;

        public void SetOnlineTint(Color value) { onlineTint = value; }

        public void SetOnlinePack(int value) { onlinePack = Mathf.Clamp(value, 0, 2); }

        private void UpdatePack(int value)
        {
            if (value != packStyle)
            {
                // The old pack is hidden before Destroy because Destroy only completes at the end
                // of the frame. Otherwise it would show alongside the new one.
                if (pack) { pack.gameObject.SetActive(false); Destroy(pack.gameObject); }
                packStyle = value; pack = null;
                // Style 0 means no pack. Styles 1 and 2 build padded packs in different colors,
                // and style 2 adds a badge.
                if (value > 0)
                {
                    pack = new GameObject("Equipped " + Wearables.Packs[value]).transform;
                    pack.SetParent(transform, false);
                    Material padding = value == 1 ? WorldArt.Navy : WorldArt.Cream, accent = value == 1 ? WorldArt.Teal : WorldArt.Coral;
                    WorldArt.Shape("Padded pack", PrimitiveType.Cube, pack, Vector3.zero, new Vector3(.57f, .65f, .30f), padding, false);
                    WorldArt.Shape("Top flap", PrimitiveType.Cube, pack, new Vector3(0, .20f, -.17f), new Vector3(.57f, .24f, .08f), accent, false);
                    WorldArt.Shape("Front pocket", PrimitiveType.Cube, pack, new Vector3(0, -.12f, -.19f), new Vector3(.41f, .24f, .10f), accent, false);
                    for (int side = -1; side <= 1; side += 2)
                    {
                        WorldArt.Shape("Leather webbing", PrimitiveType.Cube, pack, new Vector3(side * .19f, 0, -.22f), new Vector3(.035f, .52f, .025f), WorldArt.Leather, false);
                        WorldArt.Shape("Brass buckle", PrimitiveType.Cube, pack, new Vector3(side * .19f, .06f, -.24f), new Vector3(.075f, .06f, .025f), WorldArt.Yellow, false);
                    }
                    if (value == 2) WorldArt.Shape("Rescue badge", PrimitiveType.Sphere, pack, new Vector3(0, -.1f, -.26f), new Vector3(.11f, .11f, .025f), WorldArt.Cream, false);
                }
            }
            // This placement runs on every call. When the spine is at its rest pose, the pack
            // takes the root's rotation and sits .34 behind the spine.
            if (pack) { pack.position = Bone("Spine").position - transform.forward * .34f; pack.rotation = Bone("Spine").rotation * Quaternion.Inverse(spineRest); }
        }
        public Transform HeldBall { get; private set; }

        public static SkinnedPipVisual Create(Transform parent, Material coat, string resource = "Pip/PipRigged")
        {
            GameObject prefab = Resources.Load<GameObject>(resource);
            // A missing resource returns null. A prefab lacking a Hand.R bone or a skinned
            // renderer throws instead.
            if (!prefab) return null;
            var root = new GameObject(resource.Split('/')[0] + " skin");
            root.transform.SetParent(parent, false);
            SkinnedPipVisual visual = root.AddComponent<SkinnedPipVisual>(); visual.coat = coat;
            visual.model = Instantiate(prefab, root.transform, false).transform;
            foreach (Transform bone in visual.model.GetComponentsInChildren<Transform>()) { visual.bones[bone.name] = bone; visual.rest[bone.name] = bone.localRotation; }
            visual.skins = visual.model.GetComponentsInChildren<SkinnedMeshRenderer>();
            visual.spineRest = Quaternion.Inverse(root.transform.rotation) * visual.Bone("Spine").rotation;
            visual.properties = new MaterialPropertyBlock();

            Transform hand = visual.Bone("Hand.R");
            if (!hand || visual.skins.Length == 0) throw new System.InvalidOperationException("Pip skin has no hand or skinned renderer");
            GameObject ball = GameObject.CreatePrimitive(PrimitiveType.Sphere); ball.name = "Charging snowball";
            Destroy(ball.GetComponent<Collider>());
            // The ball is parented to the root rather than the hand, so bone scale does not affect
            // it. Pose places it each frame.
            visual.HeldBall = ball.transform; visual.HeldBall.SetParent(root.transform, false);
            ball.GetComponent<MeshRenderer>().sharedMaterial = WorldArt.White; ball.SetActive(false);
            return visual;
        }

        private Transform Bone(string name) { bones.TryGetValue(name, out var bone); return bone; }

        private void Rotate(string name, Vector3 axis, float degrees)
        {
            Transform bone = Bone(name); if (!bone) return;
            // The axis is given in the character's local space and converted into the bone
            // parent's space, so the bend follows the character's axes whatever the rig's bone
            // orientation. The result replaces any earlier rotation, measured from rest.
            Vector3 parentAxis = bone.parent.InverseTransformDirection(transform.TransformDirection(axis));
            bone.localRotation = Quaternion.AngleAxis(degrees, parentAxis) * rest[name];
        }

        private void CounterStep(string name, Vector3 stepAxis, float thigh, float knee)
        {
            Transform bone = Bone(name); if (!bone) return;
            Vector3 parentAxis = bone.parent.InverseTransformDirection(transform.TransformDirection(stepAxis));
            Vector3 kneeAxis = bone.parent.InverseTransformDirection(transform.right);
            // The foot counter-rotates by the thigh and knee angles, so it stays roughly level
            // while the leg swings.
            bone.localRotation = Quaternion.AngleAxis(-knee, kneeAxis) * Quaternion.AngleAxis(-thigh, parentAxis) * rest[name];
        }

        public void Pose(float gait, float speed, float charge, float throwTime, float hitTime, bool eliminated, Vector3 localMotion = default)
        {
            foreach (var bone in bones) bone.Value.localRotation = rest[bone.Key];
            // Swing scales linearly with speed and peaks at 19 degrees from speed 5. For example,
            // speed 2.5 at the sine peak gives 9.5.
            float swing = Mathf.Sin(gait) * Mathf.Clamp01(speed / 5f) * 19f;
            // Dividing by speed gives the motion direction. Below .01 both parts are zero to avoid
            // dividing by almost nothing.
            float forward = speed > .01f ? localMotion.z / speed : 0, side = speed > .01f ? localMotion.x / speed : 0;
            // The bob height is capped at .018, and speed * .004 reaches that cap at speed 4.5.
            model.localPosition = Vector3.up * (Mathf.Abs(Mathf.Sin(gait)) * Mathf.Min(speed * .004f, .018f));
            // Hit recoil overrides both the charge lean and the throw follow-through.
            Rotate("Spine", Vector3.right, hitTime > 0 ? -12 : -charge * 9 + throwTime * 32);
            Rotate("UpperArm.R", Vector3.right, -charge * 95 + throwTime * 220 - swing * .45f);
            Rotate("Forearm.R", Vector3.right, -charge * 35);
            Rotate("UpperArm.L", Vector3.right, swing * .55f - charge * 15);
            // Legs swing about an axis perpendicular to the horizontal motion, so strafing swings
            // them sideways. When idle, the near-zero axis falls back to right.
            Vector3 stepAxis = new Vector3(forward, 0, -side); if (stepAxis.sqrMagnitude < .01f) stepAxis = Vector3.right;
            Rotate("Thigh.L", stepAxis, swing); Rotate("Thigh.R", stepAxis, -swing);
            // Only the leg that is swinging back bends its knee, by 60% of the swing angle.
            float leftKnee = Mathf.Max(0, -swing) * .6f, rightKnee = Mathf.Max(0, swing) * .6f;
            Rotate("Shin.L", Vector3.right, leftKnee); Rotate("Shin.R", Vector3.right, rightKnee);
            CounterStep("Foot.L", stepAxis, swing, leftKnee);
            CounterStep("Foot.R", stepAxis, -swing, rightKnee);
            // Rotate replaces rather than adds, so elimination drops the earlier spine lean and
            // tilts the spine 30 degrees sideways.
            if (eliminated) Rotate("Spine", Vector3.forward, 30);
            HeldBall.position = Bone("Hand.R").position + transform.forward * .1f;
            // For example, a charge of .5 gives a scale of .37.
            HeldBall.localScale = Vector3.one * Mathf.Lerp(.24f, .5f, charge);
            Color rigColor = skins[0].sharedMaterial.GetColor("_CoatReference");
            // The tint order is the online tint first. Next, the player's coat with equipped item
            // 0 uses the rig's reference color. Otherwise the coat material's color is used.
            properties.SetColor("_CoatTint", onlineTint ?? (coat == WorldArt.PlayerCoat && PlayerEconomy.Equipped == 0 ? rigColor : coat.color));
            foreach (SkinnedMeshRenderer skin in skins) skin.SetPropertyBlock(properties);
            // An online pack style wins. Otherwise only the player's coat wears the equipped pack,
            // and every other coat gets style 0.
            UpdatePack(onlinePack ?? (coat == WorldArt.PlayerCoat ? Wearables.Pack : 0));
        }
    }
}
