/*
 * Builds the snowball arenas from Unity primitives, plus a few meshes and textures generated in
 * code. Initialize must run first. It fills the shared static materials, builds the bevelled cube
 * and scalloped cone meshes, creates the contact-shadow and line materials, and then calls
 * PlayerEconomy.ApplyLook. BuildArena picks one of three layouts from the arena theme. Each layout
 * sends most pieces through Shape, which decides whether a piece keeps its collider, while
 * Boundary adds invisible walls and Cover adds solid obstacles. Each layout ends by statically
 * batching everything placed under the root.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SnowballSquad
{
    public static class WorldArt
    {
        /// <summary>
        /// Shared materials, all created in Initialize and null until it runs. Pieces that share
        /// one of these share its Material object, so changing a property on one recolours every
        /// piece built with it.
        /// </summary>
        public static Material Snow, Ice, Navy, Wood, Teal, Coral, Yellow, Skin, White, Trail, Shadow, Evergreen, Cream, TealShade, CoralShade, Leather;
        /// <summary>
        /// Generated once in Initialize. Shape swaps roundedCube in only while it exists, so cubes
        /// built before Initialize keep the stock box mesh.
        /// </summary>
        static Mesh roundedCube, pineMesh;
        /// <summary>
        /// PlayerCoat and PlayerSeams are separate copies of Teal and TealShade, so they can be
        /// changed without recolouring the scenery.
        /// </summary>
        public static Material Blush, Glass, PlayerCoat, PlayerSeams;
        /// <summary>
        /// Alpha-blended material with a radial fade texture, shared by every GroundShade quad.
        /// </summary>
        static Material contact;


        /// <summary>
        /// Layout for themes from FrostlineCrossing onward. It has a common frame of walls, freight
        /// covers, landmarks, lamps and trees, and then either a harbour set (LilacHarbor) or a
        /// railway set. Every size is derived from map.HalfSize, so the same code fits arenas of
        /// different extents.
        /// </summary>
        static void BuildAdventureArena(Transform root, ArenaDefinition map)
        {
            // HalfSize is a Vector2; its y component is the half extent along world Z.
            float halfX = map.HalfSize.x, halfZ = map.HalfSize.y;
            bool harbor = map.Theme == ArenaDefinition.Design.LilacHarbor;
            // The visible shelf is 2 units wider than the field and sits below it. It has no
            // collider, because Shape strips colliders from non-solid pieces.
            Shape("Sculpted ice shelf", PrimitiveType.Cube, root, new Vector3(0f, -1f, 0f), new Vector3(halfX * 2f + 2f, 1.8f, halfZ * 2f + 2f), Ice);
            // The only walkable floor. It is solid, so it keeps its box collider, and its top face
            // lands at y 0 (centre -0.16, height 0.32). Everything else is placed relative to that
            // surface.
            Shape("Packed winter ground", PrimitiveType.Cube, root, new Vector3(0f, -0.16f, 0f), new Vector3(halfX * 2f + 0.5f, 0.32f, halfZ * 2f + 0.5f), Snow, true);

            // Four invisible walls on the field edges, each 2 high and 0.3 thick, running the full
            // length of its side.
            Boundary(root, new Vector3(-halfX, 1f, 0f), new Vector3(0.3f, 2f, halfZ * 2f));
            Boundary(root, new Vector3(halfX, 1f, 0f), new Vector3(0.3f, 2f, halfZ * 2f));
            Boundary(root, new Vector3(0f, 1f, halfZ), new Vector3(halfX * 2f, 2f, 0.3f));
            Boundary(root, new Vector3(0f, 1f, -halfZ), new Vector3(halfX * 2f, 2f, 0.3f));
            // Posts every 3 units along the north and south edges, starting exactly on the west
            // corner. With halfX 15 this gives x = -15, -12 … 15, so 11 posts per edge.
            for (float x = -halfX; x <= halfX; x += 3f) { Post(root, new Vector3(x, 0f, halfZ)); Post(root, new Vector3(x, 0f, -halfZ)); }
            // The side rows start 3 in and stop short of +halfZ, so the corner posts from the
            // north and south rows are not placed twice.
            for (float z = -halfZ + 3f; z < halfZ; z += 3f) { Post(root, new Vector3(-halfX, 0f, z)); Post(root, new Vector3(halfX, 0f, z)); }

            // Two pairs of positions, each a mirror of the other through the centre, so both
            // halves of the field get matching cover.
            Vector3[] freightPositions = { new Vector3(-9f, 0f, 1f), new Vector3(9f, 0f, -1f), new Vector3(-17f, 0f, -9f), new Vector3(17f, 0f, 9f) };
            foreach (Vector3 p in freightPositions)
            {
                Cover(root, p, new Vector3(3.2f, 1.1f, 1.25f), harbor ? "Dock cargo cover" : "Freight cover", Wood);
                // Three parcels at x offsets -1, 0 and +1, in Teal, Coral, Teal. They rest at y
                // 1.2, just under the top of the cover's powder cap, so they sit on the crate.
                for (int cargo = 0; cargo < 3; cargo++) Parcel(root, p + new Vector3(cargo - 1f, 1.2f, 0f), cargo % 2 == 0 ? Teal : Coral);
                // Lifted 0.013 above the floor surface so the shadow quad does not z-fight with
                // the ground top at y 0.
                GroundShade(root, p + Vector3.up * 0.013f, 4.8f);
            }
            foreach (int side in new[] { -1, 1 })
            {
                // side -1 gives (-15, 0, 6) and side +1 gives (15, 0, -6), so the two landmarks
                // sit in opposite corners.
                Vector3 landmark = new Vector3(side * 15f, 0f, -side * 6f);
                // At scale 0.72 the cottage body of 5.2 × 3.3 × 3.0 becomes about 3.74 × 2.38 ×
                // 2.16. The collision block that follows matches that size.
                House(root, landmark, harbor ? Teal : Coral, 0.72f);
                // The cottage has no colliders of its own, so this block, sized to sit inside the
                // cottage body, gives the landmark its collision.
                Cover(root, landmark, new Vector3(3.75f, 2.35f, 2.15f), "Landmark solid footprint", Wood);
                for (int lamp = 0; lamp < 3; lamp++)
                {
                    // lamp 0 sits 4 in from the south edge, lamp 1 at z 0, and lamp 2 at halfZ -
                    // 4. All three lamps are 2 units in from the side wall.
                    Vector3 p = new Vector3(side * (halfX - 2f), 0f, -halfZ + 4f + lamp * (halfZ - 4f));
                    Lamp(root, p);
                    // A flattened white sphere at the lamp foot; it is purely visual.
                    Shape("Lamp drift", PrimitiveType.Sphere, root, p + new Vector3(0f, 0.12f, 0f), new Vector3(1.8f, 0.3f, 1.3f), White);
                }
                // The spacing of 0.48*halfZ puts tree 4 at -halfZ+2+1.92*halfZ, just past +halfZ
                // in these arenas. Sizes cycle 0.75, 0.95, 1.15, 0.75, 0.95.
                for (int tree = 0; tree < 5; tree++) Tree(root, new Vector3(side * (halfX + 2.2f), 0f, -halfZ + 2f + tree * halfZ * 0.48f), 0.75f + (tree % 3) * 0.2f);
                // Benches at (-6, 0, -11) and (6, 0, 11). Their height of 0.85 is under 1, so
                // Cover adds iron feet and a backrest but no battens.
                Cover(root, new Vector3(side * 6f, 0f, side * 11f), new Vector3(4f, 0.85f, 1.1f), "Outer route bench", Teal);
            }
            // Harbour extras. Any that lie outside the walls are scenery only.
            if (harbor)
            {
                // A glossy sheet 24 deep centred 12 past the north edge, so it spans halfZ to
                // halfZ+24 and extends 11 units past each side of the field.
                Shape("Frozen harbour beyond quay", PrimitiveType.Cube, root, new Vector3(0f, -0.55f, halfZ + 12f), new Vector3(halfX * 2f + 22f, 0.3f, 24f), Glass);
                for (int ice = -4; ice <= 4; ice++)
                {
                    // C# remainder keeps the sign of the dividend, so the z offset (ice % 3) * 3
                    // ranges over -6 … 6. For example, ice = -4 gives z = halfZ+4 and ice = 4
                    // gives z = halfZ+10, which breaks up the row.
                    Shape("Broken sea ice", PrimitiveType.Cylinder, root, new Vector3(ice * 7f, -0.3f, halfZ + 7f + (ice % 3) * 3f), new Vector3(4f, 0.08f, 2.6f), Ice);
                    // Planks 5.9 wide on a 6-unit spacing from x -24 to 24 leave thin gaps. They
                    // lie 1.5 inside the north edge.
                    Shape("Quay plank", PrimitiveType.Cube, root, new Vector3(ice * 6f, 0.05f, halfZ - 1.5f), new Vector3(5.9f, 0.14f, 2f), Wood);
                }
                // Every lighthouse part is non-solid, so it has no collision of its own.
                Lighthouse(root, new Vector3(-9f, 0f, 10f));
                // A cylinder at y scale 2.8 is 5.6 tall, so centring it at 2.8 fills from the
                // ground up, and its 1.25 radius matches the widest painted course. The renderer
                // is turned off and the collider stays, giving an invisible solid column.
                Shape("Beacon solid base", PrimitiveType.Cylinder, root, new Vector3(-9f, 2.8f, 10f), new Vector3(2.5f, 2.8f, 2.5f), Cream, true).GetComponent<Renderer>().enabled = false;
                // The boat sits 7 past the north edge, outside the play walls, so it is scenery.
                FishingBoat(root, new Vector3(8f, 0f, halfZ + 7f));
                // 16 thin planks spaced 0.55 apart cover x from 8 to about 16.25 at z 12.
                for (int plank = 0; plank < 16; plank++) Shape("Weathered boardwalk plank", PrimitiveType.Cube, root, new Vector3(8f + plank * 0.55f, 0.015f, 12f), new Vector3(0.5f, 0.03f, 5f), Wood);
                for (int barrel = 0; barrel < 4; barrel++)
                {
                    Vector3 p = new Vector3(3f + barrel * 1.1f, 0f, 13f);
                    // The solid barrel is 1.16 tall, so it stands on the ground. Its hoops at 0.2
                    // and 0.95 and its lid at 1.19 sit on that body.
                    Shape("Dock barrel", PrimitiveType.Cylinder, root, p + Vector3.up * 0.58f, new Vector3(0.85f, 0.58f, 0.85f), Wood, true);
                    foreach (float hoop in new[] { .2f, .95f }) Shape("Barrel iron hoop", PrimitiveType.Cylinder, root, p + Vector3.up * hoop, new Vector3(.9f,.05f,.9f), Navy);
                    Shape("Barrel snow lid", PrimitiveType.Sphere, root, p + Vector3.up * 1.19f, new Vector3(.88f,.14f,.88f), Snow);
                }
                for (int moor = 0; moor < 4; moor++)
                {
                    // Four bollards at x -20, -7, 6 and 19, placed 3 in from the south edge.
                    Vector3 p = new Vector3(-20f + moor * 13f, 0f, -halfZ + 3f);
                    Shape("Mooring bollard", PrimitiveType.Cylinder, root, p + Vector3.up * 0.45f, new Vector3(.55f,.45f,.55f), Navy);
                    // A 20-point LineRenderer loop of radius 0.7 lying on the ground around each
                    // bollard.
                    Ring("Coiled mooring rope", root, p + Vector3.up * 0.08f, .7f, new Color(.63f,.45f,.26f), .1f, 20);
                }
            }
            else
            {
                // Railway variant. The large cottage sits just outside the north wall at scale 1.5
                // and has no collider.
                House(root, new Vector3(-8f, 0f, halfZ + 2f), Wood, 1.5f);
                ClockTower(root, new Vector3(0f, 0f, 7f));
                // Mirrors the lighthouse pattern: an invisible solid box matching the 2.7 × 6 ×
                // 2.7 tower body gives the tower its collision.
                Shape("Station clock solid footprint", PrimitiveType.Cube, root, new Vector3(0f, 3f, 7f), new Vector3(2.7f, 6f, 2.7f), Wood, true).GetComponent<Renderer>().enabled = false;
                // 23 sleepers from x -19.25 to 19.25 under a track at z 10, with rails 43 long at
                // z 9 and z 11.
                for (int sleeper = -11; sleeper <= 11; sleeper++) Shape("Railway sleeper", PrimitiveType.Cube, root, new Vector3(sleeper * 1.75f, 0.012f, 10f), new Vector3(.5f,.035f,3f), Wood);
                foreach (float side in new[] { -1f, 1f }) Shape("Polished railway rail", PrimitiveType.Cube, root, new Vector3(0f, 0.04f, 10f + side), new Vector3(43f,.07f,.1f), Navy);
                // Wagons at x -13 (Teal) and x 13 (Coral). Their bodies are solid through Cover.
                for (int wagon = 0; wagon < 2; wagon++) FreightCar(root, new Vector3(-13f + wagon * 26f, 0f, 10f), wagon == 0 ? Teal : Coral);
                // Five solid parcels at x -4, -2, 0, 2, 4, placed 2 in from the south edge.
                for (int parcel = -2; parcel <= 2; parcel++) Parcel(root, new Vector3(parcel * 2f, 0f, -halfZ + 2f), Yellow);
            }
            for (int freckle = 0; freckle < 42; freckle++)
            {
                // Deterministic scatter without a random generator: a fixed step taken modulo the
                // span keeps each mark within [-halfX+1, halfX-1). With halfX 20 the span is 38,
                // so mark 5 lands at 43.55 mod 38 = 5.55, giving x -13.45.
                float x = -halfX + 1f + (freckle * 8.71f) % (halfX * 2f - 2f), z = -halfZ + 1f + (freckle * 6.37f) % (halfZ * 2f - 2f);
                Shape("Wind carved snow", PrimitiveType.Sphere, root, new Vector3(x, .018f, z), new Vector3(2.7f,.045f,.4f), White);
            }
            for (int bank = 0; bank < 30; bank++)
            {
                // 30 banks evenly spaced over 29 gaps from -halfX+2 to halfX-2, all on the south
                // edge.
                float x = -halfX + 2f + bank * (halfX * 2f - 4f) / 29f;
                Shape("Boundary snowbank", PrimitiveType.Sphere, root, new Vector3(x, .12f, -halfZ + .55f), new Vector3(2.4f,.32f,1.1f), White);
            }
            foreach (int side in new[] { -1, 1 })
            {
                for (int tree = 0; tree < 3; tree++)
                {
                    // For side -1 the z values are 2, -1, -4, and for side +1 they are -2, 1, 4,
                    // so the two groves mirror each other through the centre.
                    Vector3 p = new Vector3(side * (halfX - 6f), 0f, side * (-2 + tree * 3));
                    Tree(root, p, 0.62f + tree * 0.12f);
                    // Tree adds no colliders, so this visible 1.5-tall solid cylinder at the foot
                    // gives each tree its collision.
                    Shape("Pine trunk collision", PrimitiveType.Cylinder, root, p + Vector3.up * 0.75f, new Vector3(.48f,.75f,.48f), Wood, true);
                    GroundShade(root, p + Vector3.up * 0.014f, 2.7f);
                }
            }
            // Runs after every piece is placed, so the batch covers all of them. Statically
            // batched pieces should not be moved afterwards.
            StaticBatchingUtility.Combine(root.gameObject);
        }

        /// <summary>
        /// Only the main box is solid, and it keeps the plain box mesh. The strap and the powder
        /// top are visual only.
        /// </summary>
        static void Parcel(Transform root, Vector3 p, Material colour)
        {
            Shape("Canvas parcel", PrimitiveType.Cube, root, p + Vector3.up * 0.37f, new Vector3(.74f,.74f,.78f), colour, true);
            Shape("Parcel strap", PrimitiveType.Cube, root, p + Vector3.up * 0.38f, new Vector3(.11f,.77f,.81f), Cream);
            Shape("Parcel powder", PrimitiveType.Sphere, root, p + Vector3.up * 0.75f, new Vector3(.77f,.12f,.8f), White);
        }

        /// <summary>
        /// Parts are parented to a child transform at p, so their offsets are local to the tower.
        /// None is solid; the caller adds the footprint collider.
        /// </summary>
        static void ClockTower(Transform root, Vector3 p)
        {
            Transform tower = new GameObject("Frostline station clock").transform; tower.SetParent(root, false); tower.localPosition = p;
            Shape("Clock tower cedar", PrimitiveType.Cube, tower, new Vector3(0f, 3f, 0f), new Vector3(2.7f, 6f, 2.7f), Wood);
            // Eight timber strips on the front face, 0.7 apart, just outside the body face at z
            // -1.35.
            for (int course = 0; course < 8; course++) Shape("Tower timber course", PrimitiveType.Cube, tower, new Vector3(0f, .4f + course * .7f, -1.37f), new Vector3(2.8f,.1f,.09f), Cream);
            // Each part sits a little further towards -Z than the one behind it (face, then hour
            // hand, then minute hand), so the front parts draw over the face without z-fighting.
            Shape("Clock face", PrimitiveType.Sphere, tower, new Vector3(0f, 4.8f, -1.43f), new Vector3(1.9f,1.9f,.13f), Cream);
            Shape("Hour hand", PrimitiveType.Cube, tower, new Vector3(.22f, 4.8f, -1.53f), new Vector3(.58f,.1f,.08f), Navy);
            Shape("Minute hand", PrimitiveType.Cube, tower, new Vector3(0f, 5.08f, -1.54f), new Vector3(.1f,.68f,.08f), Navy);
            Shape("Tower snowy eaves", PrimitiveType.Cube, tower, new Vector3(0f, 6.15f, 0f), new Vector3(3.2f,.4f,3.2f), White);
            Shape("Tower roof", PrimitiveType.Sphere, tower, new Vector3(0f, 6.4f, 0f), new Vector3(3f,1f,3f), Navy);
        }

        /// <summary>
        /// Cover gives the wagon its solid 6 × 1.65 × 2.5 body. Because the wagon is wider than 2
        /// and taller than 1, Cover also adds its three battens.
        /// </summary>
        static void FreightCar(Transform root, Vector3 p, Material colour)
        {
            Cover(root, p, new Vector3(6f,1.65f,2.5f), "Snowbound freight wagon", colour);
            for (int lath = -2; lath <= 2; lath++) Shape("Wagon plank seam", PrimitiveType.Cube, root, p + new Vector3(lath * 1.1f, .85f, -1.28f), new Vector3(.07f,1.5f,.06f), Navy);
            foreach (int end in new[] { -1, 1 }) foreach (int side in new[] { -1, 1 })
            {
                // side sets the x offset (±2) and end sets the z offset (±1.3), giving four wheels
                // on the long faces.
                GameObject wheel = Shape("Iron freight wheel", PrimitiveType.Cylinder, root, p + new Vector3(side * 2f, .3f, end * 1.3f), new Vector3(.64f,.1f,.64f), Navy);
                // A cylinder's axis is Y. Turning it 90° about X lays the axis along Z, so each
                // wheel faces out from the wagon side.
                wheel.transform.localRotation = Quaternion.Euler(90,0,0);
            }
        }

        static void Lighthouse(Transform root, Vector3 p)
        {
            // Each course is 1.1 tall (y scale 0.55) and centred 1.1 above the last, so the
            // courses stack flush. The width shrinks by 0.17 each time, from 2.5 to 1.82, and the
            // colours alternate Cream and Coral.
            for (int course = 0; course < 5; course++)
                Shape("Lighthouse painted course", PrimitiveType.Cylinder, root, p + Vector3.up * (.6f + course * 1.1f), new Vector3(2.5f - course*.17f,.55f,2.5f - course*.17f), course % 2 == 0 ? Cream : Coral);
            Shape("Lantern room", PrimitiveType.Cylinder, root, p + Vector3.up * 6f, new Vector3(2.1f,.5f,2.1f), Glass);
            Shape("Beacon glow", PrimitiveType.Sphere, root, p + new Vector3(0,6,-1), new Vector3(.7f,.8f,.3f), Cream);
            Shape("Lighthouse cap", PrimitiveType.Sphere, root, p + Vector3.up * 6.7f, new Vector3(2.6f,.65f,2.6f), White);
        }

        /// <summary>
        /// Purely decorative hull built from overlapping primitives. Nothing here keeps a collider.
        /// </summary>
        static void FishingBoat(Transform root, Vector3 p)
        {
            Shape("Fishing boat hull", PrimitiveType.Sphere, root, p + Vector3.up * .1f, new Vector3(9f,2.4f,3.5f), Navy);
            Shape("Snow covered deck", PrimitiveType.Cube, root, p + Vector3.up * .85f, new Vector3(6.8f,.25f,2.9f), White);
            Shape("Wheelhouse", PrimitiveType.Cube, root, p + new Vector3(-1,1.9f,0), new Vector3(2.7f,2.1f,2.2f), Teal);
            Shape("Wheelhouse windows", PrimitiveType.Cube, root, p + new Vector3(-1,2.2f,-1.12f), new Vector3(2.2f,.8f,.1f), Cream);
            Shape("Wheelhouse roof", PrimitiveType.Cube, root, p + new Vector3(-1,3.05f,0), new Vector3(3f,.3f,2.5f), White);
            Shape("Fishing mast", PrimitiveType.Cylinder, root, p + new Vector3(2,2.8f,0), new Vector3(.16f,2.8f,.16f), Wood);
        }

        /// <summary>
        /// Layout for themes that are neither Classic nor at or after FrostlineCrossing. A shared
        /// ring of walls, posts and six covers is followed by either a market set (AuroraCitadel)
        /// or an alpine set.
        /// </summary>
        static void BuildExpandedArena(Transform root, ArenaDefinition map)
        {
            float halfX = map.HalfSize.x, halfZ = map.HalfSize.y;
            bool citadel = map.Theme == ArenaDefinition.Design.AuroraCitadel;
            Shape("Glacial bedrock", PrimitiveType.Cube, root, new Vector3(0, -.9f, 0), new Vector3(halfX * 2f + 2f, 1.5f, halfZ * 2f + 2f), Ice);
            Shape("Deep powder field", PrimitiveType.Cube, root, new Vector3(0, -.16f, 0), new Vector3(halfX * 2f + .5f, .32f, halfZ * 2f + .5f), Snow, true);
            Boundary(root, new Vector3(-halfX, 1f, 0), new Vector3(.3f, 2f, halfZ * 2f));
            Boundary(root, new Vector3(halfX, 1f, 0), new Vector3(.3f, 2f, halfZ * 2f));
            Boundary(root, new Vector3(0, 1f, -halfZ), new Vector3(halfX * 2f, 2f, .3f));
            Boundary(root, new Vector3(0, 1f, halfZ), new Vector3(halfX * 2f, 2f, .3f));
            // Posts every 2 units along the north and south edges, with a banked drift only inside
            // the north edge.
            for (float x = -halfX; x <= halfX; x += 2f) { Post(root, new Vector3(x, 0, halfZ)); Post(root, new Vector3(x, 0, -halfZ)); Shape("Banked powder", PrimitiveType.Sphere, root, new Vector3(x, 0.08f, halfZ - .45f), new Vector3(2.4f, .35f, .8f), White); }
            for (float z = -halfZ + 2f; z < halfZ; z += 2f) { Post(root, new Vector3(-halfX, 0, z)); Post(root, new Vector3(halfX, 0, z)); }
            // The two central barricades are the same block with x and z sizes swapped. The cedar
            // one is wider than 2 and taller than 1, so it gets battens; the ice one gets Cover's
            // brick seams instead.
            Cover(root, new Vector3(-4f, 0, 1), new Vector3(3.2f, 1.45f, .8f), "Central cedar barricade", Wood);
            Cover(root, new Vector3(4f, 0, -1), new Vector3(.8f, 1.45f, 3.2f), "Central ice barricade", Ice);
            // Height 0.8 is under 1, so Cover turns both flank blocks into benches.
            Cover(root, new Vector3(-10, 0, -4), new Vector3(2.8f, .8f, 1.1f), "West flank cover", citadel ? Teal : Wood);
            Cover(root, new Vector3(10, 0, 4), new Vector3(2.8f, .8f, 1.1f), "East flank cover", citadel ? Coral : Wood);
            Cover(root, new Vector3(-9, 0, 6), new Vector3(1, 1.6f, 3), "Northwest cover", Ice);
            Cover(root, new Vector3(9, 0, -6), new Vector3(1, 1.6f, 3), "Southeast cover", Ice);
            for (int i = 0; i < 4; i++)
            {
                // i = 0 to 3 gives the corners (-,-), (+,-), (-,+) and (+,+), each inset 1.3 from
                // the side walls and 1.4 from the end walls.
                float x = (i % 2 == 0 ? -1 : 1) * (halfX - 1.3f), z = (i < 2 ? -1 : 1) * (halfZ - 1.4f);
                Lamp(root, new Vector3(x, 0, z));
            }
            if (citadel)
            {
                Stall(root, new Vector3(-12, 0, 8), Teal); Stall(root, new Vector3(12, 0, -8), Coral);
                // Three stalls just past the north wall at halfZ + 1.8. Stall creates no
                // colliders.
                Stall(root, new Vector3(-10, 0, halfZ + 1.8f), Teal); Stall(root, new Vector3(0, 0, halfZ + 1.8f), Coral); Stall(root, new Vector3(10, 0, halfZ + 1.8f), Yellow);
                House(root, new Vector3(-9, 0, halfZ + 7), Teal, 1.15f); House(root, new Vector3(8, 0, halfZ + 7), Coral, 1.2f);
                for (int i = 0; i < 15; i++)
                {
                    // x runs from -14 to 14 in steps of 2. The sine sags the cable from 3.9 at
                    // both ends (i 0 and 14) to 3.25 in the middle (i 7).
                    float x = -14 + i * 2f, y = 3.9f - 0.65f * Mathf.Sin(i * Mathf.PI / 14f);
                    Shape("Festival cable", PrimitiveType.Sphere, root, new Vector3(x, y, halfZ + .6f), new Vector3(2.1f,.045f,.045f), Navy);
                    Shape("Warm festival lantern", PrimitiveType.Sphere, root, new Vector3(x, y - .25f, halfZ + .6f), new Vector3(.27f,.38f,.27f), Cream);
                }
            }
            else
            {
                // At scale 0.65 the cottage body is about 3.38 × 2.15 × 1.95. The covers that
                // follow are slightly larger, so they enclose it.
                House(root, new Vector3(-14, 0, 7), Wood, .65f); House(root, new Vector3(14, 0, -7), Teal, .65f);
                Cover(root, new Vector3(-14, 0, 7), new Vector3(3.5f, 2.3f, 2f), "West lodge collision", Wood);
                Cover(root, new Vector3(14, 0, -7), new Vector3(3.5f, 2.3f, 2f), "East lodge collision", Wood);
                House(root, new Vector3(0, 0, halfZ + 3), Wood, 1.4f);
                for (int k = 0; k < 7; k++)
                {
                    float x = -21 + k * 7;
                    // Seven ridges from x -21 to 21. Their heights cycle 6, 8, 10 and they tilt
                    // ±18° about Z in turn, so neighbours lean opposite ways.
                    GameObject ridge = Shape("Alpine ridge", PrimitiveType.Sphere, root, new Vector3(x,2.2f,halfZ+8), new Vector3(8,6 + k % 3 * 2,5), Ice);
                    ridge.transform.localRotation = Quaternion.Euler(0, 0, (k % 2 == 0 ? 1f : -1f) * 18f);
                    Shape("Ridge snow shelf", PrimitiveType.Sphere, root, new Vector3(x, 4.7f, halfZ + 7.7f), new Vector3(7, .85f, 4.5f), Snow);
                }
                for (int side = -1; side <= 1; side += 2)
                {
                    // Trees stand 1.8 outside each side wall at z -7, 0 and 7, with sizes 1.1,
                    // 1.32 and 1.54.
                    for (int i = 0; i < 3; i++) Tree(root, new Vector3(side * (halfX + 1.8f), 0f, -7 + i * 7f), 1.1f + i * .22f);
                    for (int log = 0; log < 3; log++)
                    {
                        // Rotating 90° about X lays each 3.2-long log along Z. The logs have no
                        // horizontal offset, so they stack straight up at y 0.35, 0.67 and 0.99.
                        GameObject cedar = Shape("Stacked cedar timber", PrimitiveType.Cylinder, root, new Vector3(side * 12f, .35f + log * .32f, 0), new Vector3(.55f, 1.6f, .55f), Wood);
                        cedar.transform.localRotation = Quaternion.Euler(90,0,0);
                    }
                }
            }
            for (int i = 0; i < 10; i++)
            {
                // Ten trees evenly spaced across the width behind the north wall. The z offset
                // alternates between +5 and +7 so the row is staggered.
                float x = -halfX + 1f + i * (halfX * 2f - 2f) / 9f;
                Tree(root, new Vector3(x, 0, halfZ + 5f + (i % 2) * 2f), .65f + (i % 3) * .18f);
            }
            for (int i = 0; i < 18; i++)
            {
                // The same modular scatter as the adventure layout, with different step sizes.
                float x = -halfX + 1f + (i * 7.13f) % (halfX * 2f - 2f), z = -halfZ + 1f + (i * 5.37f) % (halfZ * 2f - 2f);
                Shape("Wind-shaped snow ribbon", PrimitiveType.Sphere, root, new Vector3(x, .02f, z), new Vector3(2.6f, .055f, .34f), White);
            }
            StaticBatchingUtility.Combine(root.gameObject);
        }

        /// <summary>
        /// Parts are local to a kiosk transform at the given position. None is solid.
        /// </summary>
        static void Stall(Transform root, Vector3 position, Material colour)
        {
            Transform stall = new GameObject("Winter market kiosk").transform;
            stall.SetParent(root, false); stall.localPosition = position;
            Shape("Timber counter", PrimitiveType.Cube, stall, new Vector3(0, .7f, 0), new Vector3(4f, 1.4f, 1.8f), Wood);
            for (int side = -1; side <= 1; side += 2) Shape("Canopy post", PrimitiveType.Cube, stall, new Vector3(side * 1.85f, 1.9f, 0), new Vector3(.16f, 3.8f, .16f), Wood);
            for (int band = 0; band < 8; band++)
            {
                // Eight stripes, each 0.53 wide on a 0.525 pitch, overlap slightly from x -1.84 to
                // 1.835. They are tilted 12° about X, and every even stripe takes the stall
                // colour.
                GameObject stripe = Shape("Striped canvas canopy", PrimitiveType.Cube, stall, new Vector3(-1.84f + band * .525f, 3.35f, 0), new Vector3(.53f,.16f,2.7f), band % 2 == 0 ? colour : Cream);
                stripe.transform.localRotation = Quaternion.Euler(-12,0,0);
            }
            Shape("Soft canopy snowfall", PrimitiveType.Sphere, stall, new Vector3(0, 3.57f, .55f), new Vector3(4.3f,.22f,1.6f), Snow);
            for (int gift = 0; gift < 5; gift++) Shape("Counter gift parcel", PrimitiveType.Cube, stall, new Vector3(-1.4f + gift * .7f, 1.6f, 0), new Vector3(.45f,.4f,.5f), gift%2==0?colour:Cream);
        }


        /// <summary>
        /// Must run before any Build or Ring call, because those read the fields set here. The
        /// order matters: the fabrics get their textures before PlayerCoat is copied from Teal, so
        /// the copy inherits them. ApplyLook is called last, once PlayerCoat and PlayerSeams exist.
        /// </summary>
        public static void Initialize()
        {
            Snow = Material("Powder", new Color(.94f,.98f,1)); Ice = Material("Blue ice", new Color(.32f,.56f,.72f));
            Navy = Material("Midnight", new Color(.075f,.16f,.23f)); Wood = Material("Cedar", new Color(.43f,.24f,.2f));
            Teal = Material("Glacier teal", new Color(.06f,.61f,.6f)); Coral = Material("Persimmon", new Color(.97f,.32f,.21f));
            Yellow = Material("Marigold", new Color(1f,.7f,.18f)); Skin = Material("Warm skin", new Color(.76f,.45f,.29f));
            White = Material("Fresh snow", Color.white); Shadow = Material("Soft contact shade", new Color(.39f,.55f,.65f));
            Evergreen = Material("Blue spruce", new Color(.13f,.34f,.34f));
            Cream = Material("Cream knit", new Color(.96f,.83f,.62f));
            TealShade = Material("Deep glacier cloth", new Color(.045f,.35f,.38f)); CoralShade = Material("Rust cloth", new Color(.56f,.18f,.12f));
            Leather = Material("Warm boot leather", new Color(.28f,.19f,.16f));
            Blush = Material("Winter rosy cheeks", new Color(.83f,.34f,.29f));
            // Property names used by the Standard shader: higher smoothness and some metallic for
            // a shinier finish.
            Glass = Material("Glacier goggles", new Color(.12f,.48f,.62f)); Glass.SetFloat("_Glossiness", .8f); Glass.SetFloat("_Metallic", .32f);
            // Each fabric gets its own generated texture instance, tiled 4 × 4, with smoothness
            // raised from the 0.12 set in Material().
            foreach (Material fabric in new[] { Teal, Coral, Navy, Cream, TealShade, CoralShade }) { fabric.mainTexture = WeaveTexture(); fabric.mainTextureScale = new Vector2(4,4); fabric.SetFloat("_Glossiness",.22f); }
            // A 1 × 8 tiling stretches the weave's horizontal rows into narrow grain-like stripes.
            Wood.mainTexture = WeaveTexture(); Wood.mainTextureScale = new Vector2(1,8);
            // Unity's copy constructor copies the source's shader and properties into a new
            // Material, so changes to these two do not reach Teal or TealShade.
            PlayerCoat = new Material(Teal) { name = "Equipped squad parka" }; PlayerSeams = new Material(TealShade) { name = "Equipped parka stitching" };
            contact = new Material(Shader.Find("Sprites/Default"));
            {
                Texture2D tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
                Color[] pixels = new Color[4096];
                for (int y = 0; y < 64; y++)
                    for (int x = 0; x < 64; x++)
                    {
                        // r is the distance from the texture centre, scaled so that it reaches 1
                        // at the middle of each edge. Alpha is (1 − r)^1.7 × 0.48: about 0.48 at
                        // the centre, about 0.15 at r 0.5, and 0 at r 1 and beyond (the corners),
                        // which gives a soft round shadow.
                        float r = new Vector2((x - 31.5f) / 32f, (y - 31.5f) / 32f).magnitude;
                        pixels[y * 64 + x] = new Color(0.08f, 0.17f, 0.23f, Mathf.Pow(Mathf.Clamp01(1 - r), 1.7f) * 0.48f);
                    }
                tex.SetPixels(pixels); tex.Apply();
                contact.mainTexture = tex;
            }
            // Shared by every LineRenderer that Ring creates.
            Trail = new Material(Shader.Find("Sprites/Default")) { name = "Snow trail" };
            roundedCube = RoundedCubeMesh(); pineMesh = ConeMesh();
            // Snow is textured last, tiled 5 × 4, with grain from SnowTexture.
            Snow.mainTexture = SnowTexture(); Snow.mainTextureScale = new Vector2(5,4);
            PlayerEconomy.ApplyLook();
        }


        /// <summary>
        /// Every scenery material uses the Standard shader, low smoothness and GPU instancing, and
        /// takes its colour from the given value.
        /// </summary>
        public static Material Material(string name, Color color) { Material m = new Material(Shader.Find("Standard")) { name = name, color = color }; m.SetFloat("_Glossiness", .12f); m.enableInstancing = true; return m; }

        /// <summary>
        /// Builds a fresh 1 × 1 quad mesh per call, scaled to width in X and Z, and hands the mesh
        /// to GeneratedMeshLifetime together with its object. It casts and receives no shadows and
        /// has no collider.
        /// </summary>
        public static void GroundShade(Transform parent, Vector3 position, float width)
        {
            GameObject quad = new GameObject("Soft ground contact"); quad.transform.SetParent(parent, false); quad.transform.localPosition = position; quad.transform.localScale = new Vector3(width, 1, width);
            Mesh mesh = new Mesh { name = "Contact shadow plane" };
            mesh.vertices = new[] { new Vector3(-.5f,0,-.5f), new Vector3(-.5f,0,.5f), new Vector3(.5f,0,.5f), new Vector3(.5f,0,-.5f) };
            mesh.uv = new[] { new Vector2(0,0), new Vector2(0,1), new Vector2(1,1), new Vector2(1,0) };
            // With Unity's cross product this winding gives a +Y normal, so the quad faces upward.
            mesh.triangles = new[] { 0,1,2, 0,2,3 };
            mesh.RecalculateNormals(); mesh.RecalculateBounds();
            quad.AddComponent<MeshFilter>().sharedMesh = mesh;
            GeneratedMeshLifetime.Own(quad, mesh);
            MeshRenderer renderer = quad.AddComponent<MeshRenderer>(); renderer.sharedMaterial = contact;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; renderer.receiveShadows = false;
        }

        /// <summary>
        /// A near-white greyscale map (about 0.94 to 0.99) that multiplies the material colour for
        /// a subtle cloth texture. It repeats with mipmaps.
        /// </summary>
        static Texture2D WeaveTexture()
        {
            Texture2D tex = new Texture2D(128,128,TextureFormat.RGB24,true) { name = "Original woven surface", wrapMode = TextureWrapMode.Repeat };
            Color[] pixels = new Color[128*128];
            for (int y = 0; y < 128; y++) for (int x = 0; x < 128; x++)
            {
                // Knitted mirror-weave and corduroy rows; generated from sine weaves rather than scanned material.
                float weave = 0.965f + 0.018f * Mathf.Sin((x + (y % 8 < 4 ? 2 : 0)) * Mathf.PI / 4f) + 0.007f * Mathf.Cos(y * Mathf.PI / 2f);
                pixels[y*128+x] = new Color(weave,weave,weave);
            }
            tex.SetPixels(pixels); tex.Apply(); return tex;
        }

        /// <summary>
        /// Central builder for most scenery. With solid false, the primitive's collider is removed
        /// and the object moves to layer 2, the built-in Ignore Raycast layer. With solid true the
        /// collider stays.
        /// </summary>
        public static GameObject Shape(string name, PrimitiveType type, Transform parent, Vector3 position, Vector3 scale, Material material, bool solid = false)
        {
            GameObject shape = GameObject.CreatePrimitive(type); shape.name = name; shape.transform.SetParent(parent, false);
            shape.transform.localPosition = position; shape.transform.localScale = scale; shape.GetComponent<Renderer>().sharedMaterial = material;
            // The Unity bool test on roundedCube skips the swap before Initialize. Solid cubes
            // keep the plain box mesh here, though Cover swaps it afterwards.
            if (type == PrimitiveType.Cube && !solid && roundedCube) shape.GetComponent<MeshFilter>().sharedMesh = roundedCube;
            // Destroy only takes effect at the end of the frame, so the collider is disabled first
            // to stop it acting meanwhile.
            Collider c = shape.GetComponent<Collider>(); if (!solid) { c.enabled=false; Object.Destroy(c); shape.layer = 2; }
            return shape;
        }

        /// <summary>
        /// Dispatch depends on the enum's order. A null definition or Classic builds the fixed
        /// layout below, themes from FrostlineCrossing onward go to the adventure builder, and any
        /// other theme goes to the expanded builder.
        /// </summary>
        public static void BuildArena(Transform root, ArenaDefinition definition = null)
        {
            if (definition != null && definition.Theme >= ArenaDefinition.Design.FrostlineCrossing) { BuildAdventureArena(root, definition); return; }
            if (definition != null && definition.Theme != ArenaDefinition.Design.Classic) { BuildExpandedArena(root, definition); return; }
            // Fixed Classic field: the snow top is at y 0 over 25 × 19, and the walls sit at x
            // ±12.15 and z ±9.15.
            Shape("Floating snow foundation", PrimitiveType.Cube, root, new Vector3(0f, -0.87f, 0f), new Vector3(27f, 1.30f, 21f), Ice);
            Shape("Arena snow", PrimitiveType.Cube, root, new Vector3(0f, -0.16f, 0f), new Vector3(25f, 0.32f, 19f), Snow, true);
            Cover(root, new Vector3(-4.6f, 0f, 0.7f), new Vector3(3.0f, 1.7f, 0.7f), "Cedar snow fence", Wood);
            Cover(root, new Vector3(4.6f, 0f, -1.2f), new Vector3(0.8f, 1.7f, 3.0f), "Blue ice wall", Ice);
            Cover(root, new Vector3(-7.6f, 0f, 4.5f), new Vector3(2.2f, 0.85f, 1.2f), "Low snow bench", Teal);
            Cover(root, new Vector3(7.5f, 0f, -4.7f), new Vector3(2.2f, 0.85f, 1.2f), "Low snow bench", Coral);
            Snowman(root, new Vector3(2.5f, 0f, 5.5f)); Snowman(root, new Vector3(-2.5f, 0f, -5.5f));
            Boundary(root, new Vector3(-12.15f, 1f, 0f), new Vector3(.30f, 2f, 19f));
            Boundary(root, new Vector3(12.15f, 1f, 0f), new Vector3(.30f, 2f, 19f));
            Boundary(root, new Vector3(0f, 1f, 9.15f), new Vector3(24f, 2f, .30f));
            Boundary(root, new Vector3(0f, 1f, -9.15f), new Vector3(24f, 2f, .30f));
            // 13 posts on each end edge from x -12 to 12. The side rows run only from z -7 to 7,
            // so the corners are not doubled.
            for (int x = -12; x <= 12; x += 2) { Post(root, new Vector3(x, 0f, 9f)); Post(root, new Vector3(x, 0f, -9f)); }
            for (int z = -7; z <= 7; z += 2) { Post(root, new Vector3(-12f, 0f, z)); Post(root, new Vector3(12f, 0f, z)); }
            // Fence rails run along the north, west and east edges.
            Shape("North fence rail", PrimitiveType.Cube, root, new Vector3(0f, .37f, 9.06f), new Vector3(24f, .08f, .09f), Wood);
            Shape("West fence rail", PrimitiveType.Cube, root, new Vector3(-12.06f, .37f, 0f), new Vector3(.09f, .08f, 18f), Wood);
            Shape("East fence rail", PrimitiveType.Cube, root, new Vector3(12.06f, .37f, 0f), new Vector3(.09f, .08f, 18f), Wood);
            House(root, new Vector3(-8.4f, 0f, 12f), Teal, 1.0f); House(root, new Vector3(0f, 0f, 12.5f), Coral, 0.85f); House(root, new Vector3(8.7f, 0f, 12f), Yellow, 0.95f);
            Tree(root, new Vector3(-14f, 0f, 5f), 1.2f); Tree(root, new Vector3(14f, 0f, 5f), 1.0f); Tree(root, new Vector3(-14f, 0f, -5f), .9f); Tree(root, new Vector3(14f, 0f, -5f), 1.3f);
            Lamp(root, new Vector3(-11.2f, 0f, 8.5f)); Lamp(root, new Vector3(11.2f, 0f, 8.5f));
            // 22 drifts from x -11.1 to about 10.95, alternating between the north edge (even i)
            // and the south edge (odd i).
            for (int i = 0; i < 22; i++) { float x = -11.1f + i * 1.05f; Shape("Edge snow drift", PrimitiveType.Sphere, root, new Vector3(x, 0.035f, i % 2 == 0 ? 8.6f : -8.7f), new Vector3(1.2f, 0.13f, 0.65f), White); }
            // A fixed seed gives the same pebble layout on every build. Each pebble draws three
            // numbers in order, so changing the count or the order of draws changes every later
            // pebble.
            System.Random layout = new System.Random(2418);
            for (int i = 0; i < 24; i++)
            {
                Vector3 p = new Vector3((float)layout.NextDouble() * 22f - 11f, 0.012f, (float)layout.NextDouble() * 16f - 8f);
                Shape("Powder pebble", PrimitiveType.Sphere, root, p, new Vector3(0.10f + (float)layout.NextDouble() * 0.10f, 0.035f, 0.12f), White);
            }
            for (int i = 0; i < 7; i++) { float x = -9 + i * 3f; Shape("Wind-swept powder", PrimitiveType.Sphere, root, new Vector3(x, .009f, i % 2 == 0 ? 2.7f : -3.1f), new Vector3(1.8f, .035f, .36f), White); }
            // A 64-point translucent loop of radius 2.3 at the field centre, lifted 0.015 above
            // the snow.
            Ring("Centre circle", root, Vector3.up * 0.015f, 2.3f, new Color(.53f,.77f,.83f,.42f), .045f, 64);
            StaticBatchingUtility.Combine(root.gameObject);
        }

        /// <summary>
        /// A collider only, with nothing rendered. SetParent keeps world position here and then
        /// sets position in world space, so the given coordinates are world coordinates, unlike
        /// Shape's local ones.
        /// </summary>
        static void Boundary(Transform root, Vector3 position, Vector3 size)
        {
            GameObject boundary = new GameObject("Arena boundary"); boundary.transform.SetParent(root); boundary.transform.position = position;
            boundary.AddComponent<BoxCollider>().size = size;
        }

        /// <summary>
        /// Solid obstacle whose base rests on the ground: it is lifted by half its height and keeps
        /// the primitive's box collider at the full size. The rounded mesh is applied directly
        /// because Shape skips the swap for solid cubes. Extras depend on shape: battens if wider
        /// than 2 and taller than 1, bench parts if lower than 1, and brick seams if the material
        /// is Ice.
        /// </summary>
        static void Cover(Transform root, Vector3 position, Vector3 size, string name, Material material)
        {
            GameObject cover = Shape(name, PrimitiveType.Cube, root, position + Vector3.up * (size.y * .5f), size, material, true);
            cover.GetComponent<MeshFilter>().sharedMesh = roundedCube;
            // The cap overhangs 0.065 on each side and sits just above the top face.
            Shape("Powder cap", PrimitiveType.Cube, root, position + Vector3.up * (size.y + .05f), new Vector3(size.x + .13f, .17f, size.z + .13f), White);
            // The three battens sit at fixed x -1.05, 0, 1.05 and z -0.39 with a fixed height of
            // 1.9, whatever the cover size.
            if (size.x > 2f && size.y > 1f) for (int i = -1; i <= 1; i++) Shape("Fence batten", PrimitiveType.Cube, root, position + new Vector3(i * 1.05f, .85f, -.39f), new Vector3(.12f, 1.9f, .13f), Navy);
            if (size.y < 1f)
            {
                for (int i = -1; i <= 1; i += 2) Shape("Bench iron foot", PrimitiveType.Cube, root, position + new Vector3(i * .75f, .2f, 0), new Vector3(.14f, .4f, 1.3f), Navy);
                Shape("Bench back", PrimitiveType.Cube, root, position + new Vector3(0, 1.18f, .47f), new Vector3(2.1f, .4f, .12f), Wood);
                Shape("Bench back powder", PrimitiveType.Cube, root, position + new Vector3(0, 1.4f, .47f), new Vector3(2.18f,.12f,.22f), White);
            }
            // The test compares against the shared Ice instance, so only covers built with that
            // exact material get seams, on the -X face.
            if (material == Ice) for (int row = 0; row < 3; row++) Shape("Ice brick seam", PrimitiveType.Cube, root, position + new Vector3(-size.x * .505f, .38f + row * .48f, 0), new Vector3(.01f,.027f,size.z*.94f), Snow);
        }

        /// <summary>
        /// A 0.7-tall teal post with a snow cap. Neither part has a collider.
        /// </summary>
        static void Post(Transform root, Vector3 position)
        {
            Shape("Boundary post", PrimitiveType.Cube, root, position + Vector3.up * 0.35f, new Vector3(0.18f, 0.7f, 0.18f), Teal);
            Shape("Post snow", PrimitiveType.Sphere, root, position + Vector3.up * 0.72f, new Vector3(0.29f, .16f, .29f), White);
        }

        /// <summary>
        /// The body and head keep their sphere colliders. The hat, scarf, nose and eyes are visual
        /// only.
        /// </summary>
        static void Snowman(Transform root, Vector3 position)
        {
            Shape("Snowman cover base", PrimitiveType.Sphere, root, position + Vector3.up * 0.55f, Vector3.one * 1.2f, White, true);
            Shape("Snowman head", PrimitiveType.Sphere, root, position + Vector3.up * 1.4f, Vector3.one * 0.75f, White, true);
            Shape("Snowman beanie", PrimitiveType.Sphere, root, position + Vector3.up * 1.71f, new Vector3(.78f,.3f,.78f), Yellow);
            Shape("Snowman scarf", PrimitiveType.Cylinder, root, position + Vector3.up * 1.1f, new Vector3(.65f,.08f,.65f), Coral);
            Shape("Snowman nose", PrimitiveType.Cube, root, position + new Vector3(0,1.4f,-.43f), new Vector3(.14f,.14f,.25f), Coral);
            for (int i=-1;i<=1;i+=2) Shape("Coal eye", PrimitiveType.Sphere, root, position + new Vector3(i*.15f,1.51f,-.34f), Vector3.one*.08f, Navy);
        }

        static void House(Transform root, Vector3 position, Material material, float size)
        {
            // Children are placed in a transform scaled by size, so every offset and dimension
            // below scales with it. No part is solid, so callers add collision with Cover where
            // needed.
            Transform house = new GameObject("Neighbourhood cottage").transform; house.SetParent(root); house.position = position; house.localScale = Vector3.one * size;
            Shape("Clapboard", PrimitiveType.Cube, house, new Vector3(0f, 1.65f, 0f), new Vector3(5.2f, 3.3f, 3.0f), material);
            for (int course = 0; course < 8; course++) Shape("Clapboard shadow groove", PrimitiveType.Cube, house, new Vector3(0, .3f + course * .39f, -1.508f), new Vector3(5.15f,.025f,.02f), Wood);
            Shape("Stone porch step", PrimitiveType.Cube, house, new Vector3(0f, 0.1f, -1.85f), new Vector3(1.5f, 0.2f, 0.65f), Ice);
            Shape("Door lintel", PrimitiveType.Cube, house, new Vector3(0, 2.1f, -1.58f), new Vector3(1.2f,.14f,.16f), Cream);
            // This roof first takes its size from the creation call. The next two lines reshape it
            // to 4.0 × 0.35 × 3.5, tilt it 45° and move it to x -1.4, mirroring roofB.
            GameObject roofA = Shape("Snow roof", PrimitiveType.Cube, house, new Vector3(0f, 3.65f, 0f), new Vector3(4.1f, 4.1f, 3.5f), White);
            roofA.transform.localRotation = Quaternion.Euler(0, 0, 45); roofA.transform.localScale = new Vector3(4.0f, .35f, 3.5f);
            GameObject roofB = Shape("Opposite roof", PrimitiveType.Cube, house, new Vector3(1.4f, 3.65f, 0), new Vector3(4.0f,.35f,3.5f), White);
            roofA.transform.localPosition = new Vector3(-1.4f,3.65f,0); roofB.transform.localRotation = Quaternion.Euler(0,0,-45);
            Shape("Door", PrimitiveType.Cube, house, new Vector3(0f, 1.0f, -1.52f), new Vector3(0.9f, 2.0f, 0.06f), Navy);
            for (int side = -1; side <= 1; side += 2)
            {
                Shape("Window trim", PrimitiveType.Cube, house, new Vector3(side * 1.65f, 1.85f, -1.53f), new Vector3(1.15f, 1.15f, .08f), White);
                Shape("Golden window", PrimitiveType.Cube, house, new Vector3(side * 1.65f, 1.85f, -1.59f), new Vector3(.89f,.89f,.06f), Yellow);
                Shape("Window mullion", PrimitiveType.Cube, house, new Vector3(side * 1.65f, 1.85f, -1.64f), new Vector3(.07f,.95f,.03f), White);
                Shape("Cross window muntin", PrimitiveType.Cube, house, new Vector3(side * 1.65f, 1.85f, -1.65f), new Vector3(.95f,.07f,.03f), White);
                Shape("Deep snowy windowsill", PrimitiveType.Cube, house, new Vector3(side * 1.65f, 1.22f, -1.66f), new Vector3(1.33f,.16f,.31f), Snow);
            }
            Shape("Chimney", PrimitiveType.Cube, house, new Vector3(1.5f, 4.5f, 0.4f), new Vector3(0.7f, 1.5f, 0.7f), Wood);
            Shape("Chimney snow lip", PrimitiveType.Cube, house, new Vector3(1.5f,5.26f,.4f), new Vector3(.86f,.17f,.86f), Snow);
        }

        static void Tree(Transform root, Vector3 position, float size)
        {
            // The trunk cylinder is 2 × size tall, centred at size, so it rises from the ground.
            Shape("Pine trunk", PrimitiveType.Cylinder, root, position + Vector3.up * size, new Vector3(0.35f, size, 0.35f), Wood);
            for (int tier = 0; tier < 3; tier++)
            {
                // Tier widths are 2.8, 2.1 and 1.4 times size. Because the cone mesh's base is at
                // its pivot, each tier starts at its stated height and rises 1.8 × size.
                float width = (2.8f - tier * 0.7f) * size;
                GameObject branch = Shape("Sculpted blue spruce", PrimitiveType.Sphere, root, position + Vector3.up * ((.75f + tier*.88f) * size), new Vector3(width, 1.8f * size, width), Evergreen);
                branch.GetComponent<MeshFilter>().sharedMesh = pineMesh;
                // The snow mantle starts 0.19 × size higher than its branches and is 6% narrower,
                // so green shows below it.
                GameObject cap = Shape("Evergreen snow mantle", PrimitiveType.Sphere, root, position + Vector3.up * ((.94f+tier*.88f) * size), new Vector3(width*.94f,1.62f*size,width*.94f), White);
                cap.GetComponent<MeshFilter>().sharedMesh = pineMesh;
            }
        }

        static void Lamp(Transform root, Vector3 position)
        {
            Shape("Park lantern post", PrimitiveType.Cylinder, root, position + Vector3.up * 1.15f, new Vector3(0.12f, 1.15f, 0.12f), Navy);
            // The glass is wider (0.44) but shorter (0.39) than the frame, so it shows as a band
            // through the frame sides.
            Shape("Lantern frame", PrimitiveType.Cube, root, position + Vector3.up * 2.30f, new Vector3(0.42f, 0.6f, 0.42f), Navy);
            Shape("Warm lantern glass", PrimitiveType.Cube, root, position + Vector3.up * 2.30f, new Vector3(0.44f, 0.39f, 0.44f), Yellow);
            Shape("Lantern snow cap", PrimitiveType.Sphere, root, position + Vector3.up * 2.66f, new Vector3(.66f,.16f,.66f), White);
        }

        static Texture2D SnowTexture()
        {
            Texture2D tex = new Texture2D(128, 128, TextureFormat.RGB24, true) { name = "Original snow grain", wrapMode = TextureWrapMode.Repeat };
            Color[] pixels = new Color[128 * 128];
            for (int y = 0; y < 128; y++) for (int x = 0; x < 128; x++)
            {
                // Two Perlin layers, a broad one (period about 21 px) and a fine one. Brightness
                // stays within 0.88 to 1.0.
                float large = Mathf.PerlinNoise(x / 21f, y / 21f), fine = Mathf.PerlinNoise(x * 0.7f, y * 0.7f);
                float value = 0.88f + large * 0.08f + fine * 0.04f;
                // Red and green are scaled down slightly, which gives the grain a faint blue tint.
                pixels[y * 128 + x] = new Color(value * 0.97f, value * 0.99f, value);
            }
            tex.SetPixels(pixels); tex.Apply(); return tex;
        }

        /// <summary>
        /// Each of the 6 faces is a 9 × 9 vertex grid (n = 8), for 486 vertices and 768 triangles.
        /// Face points are clamped into an inner cube of half size 0.39 and then pushed 0.11
        /// outward along the clamp direction, so the outer half extent stays 0.5 like Unity's cube
        /// while edges round off.
        /// </summary>
        static Mesh RoundedCubeMesh()
        {
            List<Vector3> verts = new List<Vector3>(), normals = new List<Vector3>(); List<int> tris = new List<int>();
            List<Vector2> uvs = new List<Vector2>(); int n = 8;
            Vector3[] axes = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            foreach (Vector3 normal in axes)
            {
                // For the ±Y faces the helper axis is Z, so the cross product is never zero.
                Vector3 u = Vector3.Cross(normal, Mathf.Abs(normal.y) > .5f ? Vector3.forward : Vector3.up).normalized, v = Vector3.Cross(normal, u);
                int offset = verts.Count;
                for (int y = 0; y <= n; y++) for (int x = 0; x <= n; x++)
                {
                    Vector3 face = normal * .5f + u * (x / (float)n - .5f) + v * (y / (float)n - .5f);
                    Vector3 hard = new Vector3(Mathf.Clamp(face.x,-.39f,.39f),Mathf.Clamp(face.y,-.39f,.39f),Mathf.Clamp(face.z,-.39f,.39f));
                    // Face centre example: (0.5, 0, 0) clamps to (0.39, 0, 0), giving outward (1,
                    // 0, 0) and a vertex back at 0.5. A corner (0.5, 0.5, 0.5) ends at about
                    // 0.4535 on each axis, which rounds it.
                    Vector3 outward = (face-hard).normalized;
                    // Normals come straight from the outward direction and are not recalculated,
                    // so shading stays smooth across the duplicated vertices at face borders.
                    verts.Add(hard + outward*.11f); normals.Add(outward); uvs.Add(new Vector2(x/(float)n,y/(float)n));
                }
                for (int y = 0; y < n; y++) for (int x = 0; x < n; x++)
                {
                    // Two triangles per grid cell, using row stride n + 1.
                    int a = offset+y*(n+1)+x; tris.Add(a); tris.Add(a+1); tris.Add(a+n+2); tris.Add(a); tris.Add(a+n+2); tris.Add(a+n+1);
                }
            }
            Mesh mesh = new Mesh { name = "Original softly bevelled block" };
            mesh.SetVertices(verts); mesh.SetNormals(normals); mesh.SetUVs(0,uvs); mesh.SetTriangles(tris,0); mesh.RecalculateBounds(); return mesh;
        }

        static Mesh ConeMesh()
        {
            // 9 rings of 32 vertices. Ring 0 is the base, radius 0.5 at y 0, and ring 8 collapses
            // to a point at y 1. The base is left open.
            int rings = 8, seg = 32; Vector3[] v = new Vector3[(rings+1)*seg]; List<int> t = new List<int>();
            for (int ring = 0; ring <= rings; ring++)
                for (int i = 0; i < seg; i++)
                {
                    float r=ring/(float)rings, a=i*Mathf.PI*2f/seg;
                    // Radius is (1 − r)^1.4 × 0.5, with 8 scallops of 8.5% that fade out towards
                    // the tip. For example, r 0.5 gives a mean radius of about 0.19.
                    float radius=Mathf.Pow(1-r,1.4f)*.5f*(1+.085f*Mathf.Sin(a*8)*(1-r));
                    v[ring*seg+i]=new Vector3(Mathf.Cos(a)*radius,r+.035f*Mathf.Sin(a*8)*(1-r),Mathf.Sin(a)*radius);
                    // The top ring only supplies vertices. (i + 1) % seg wraps the last column
                    // back to the first so the surface closes around.
                    if(ring==rings)continue; int j=ring*seg+i, k=ring*seg+(i+1)%seg;
                    t.Add(j);t.Add(j+seg);t.Add(k+seg);t.Add(j);t.Add(k+seg);t.Add(k);
                }
            Mesh m=new Mesh{name="Sculpted scalloped evergreen"};m.vertices=v;m.SetTriangles(t,0);m.RecalculateNormals();m.RecalculateBounds();return m;
        }

        /// <summary>
        /// Spins a 2D profile (x = radius, y = height) around Y in 40 steps, scaling Z by depth to
        /// give an oval cross-section. It returns an uncollidable object on layer 2 with a new
        /// mesh.
        /// </summary>
        public static GameObject Tailored(string name, Transform parent, Vector3 position, Vector2[] profile, float depth, Material material)
        {
            // Catmull-Rom smoothing of longer profiles: two points are added between each pair,
            // and the given points are kept.
            if(profile.Length>5){List<Vector2> smooth=new List<Vector2>();for(int i=0;i<profile.Length-1;i++)for(int j=0;j<3;j++){float t=j/3f;Vector2 p0=profile[Mathf.Max(0,i-1)],p1=profile[i],p2=profile[i+1],p3=profile[Mathf.Min(profile.Length-1,i+2)];Vector2 point=.5f*(2*p1+(-p0+p2)*t+(2*p0-5*p1+4*p2-p3)*t*t+(-p0+3*p1-3*p2+p3)*t*t*t);point.x=Mathf.Max(0,point.x);smooth.Add(point);}smooth.Add(profile[profile.Length-1]);profile=smooth.ToArray();}
            Vector3[] verts=new Vector3[profile.Length*40]; Vector2[] uv=new Vector2[verts.Length]; List<int> tris=new List<int>();
            for(int row=0;row<profile.Length;row++) for(int loop=0;loop<40;loop++)
            {
                float angle=loop*Mathf.PI*2/40; int i=row*40+loop;
                verts[i]=new Vector3(Mathf.Cos(angle)*profile[row].x,profile[row].y,Mathf.Sin(angle)*profile[row].x*depth);
                // The texture coordinate runs 0 to 1 around the ring, and v uses the profile
                // height directly.
                uv[i]=new Vector2(loop/40f,profile[row].y);
                // The last row only supplies vertices. The ends stay open unless the profile
                // reaches radius 0 there.
                if(row==profile.Length-1)continue; int next=row*40+(loop+1)%40;
                tris.Add(i);tris.Add(i+40);tris.Add(next+40);tris.Add(i);tris.Add(next+40);tris.Add(next);
            }
            Mesh mesh=new Mesh{name=name+" / original tailored mesh"};mesh.vertices=verts;mesh.uv=uv;mesh.SetTriangles(tris,0);mesh.RecalculateNormals();mesh.RecalculateBounds();
            GameObject shape=new GameObject(name,typeof(MeshFilter),typeof(MeshRenderer)){layer=2};
            shape.transform.SetParent(parent,false);shape.transform.localPosition=position;shape.GetComponent<MeshFilter>().sharedMesh=mesh;shape.GetComponent<MeshRenderer>().sharedMaterial=material;
            return shape;
        }

        /// <summary>
        /// Merges only the direct children of root, one new mesh per shared material. Children
        /// lacking a filter, renderer or readable mesh are skipped. Merged originals keep existing
        /// but stop rendering.
        /// </summary>
        public static void CombineDirectMeshes(Transform root)
        {
            var groups=new Dictionary<Material,List<CombineInstance>>();
            foreach(Transform child in root)
            {
                MeshFilter filter=child.GetComponent<MeshFilter>();MeshRenderer renderer=child.GetComponent<MeshRenderer>();
                if(!filter||!renderer||!filter.sharedMesh||!filter.sharedMesh.isReadable)continue;
                Material material=renderer.sharedMaterial;
                if(!groups.TryGetValue(material,out var instances))groups.Add(material,instances=new List<CombineInstance>());
                // This matrix product maps each child's mesh into root's local space, so the batch
                // lines up when parented to root with no offset.
                instances.Add(new CombineInstance{mesh=filter.sharedMesh,transform=root.worldToLocalMatrix*child.localToWorldMatrix});
                renderer.enabled=false;
            }
            foreach(var group in groups)
            {
                // By default CombineMeshes merges all instances into one submesh, drawn with the
                // group's material.
                Mesh mesh=new Mesh{name="Batched "+group.Key.name};mesh.CombineMeshes(group.Value.ToArray());
                GameObject batch=new GameObject(mesh.name,typeof(MeshFilter),typeof(MeshRenderer)){layer=2};
                batch.transform.SetParent(root,false);batch.GetComponent<MeshFilter>().sharedMesh=mesh;batch.GetComponent<MeshRenderer>().sharedMaterial=group.Key;
                GeneratedMeshLifetime.Own(batch,mesh);
            }
        }

        /// <summary>
        /// Builds a closed loop of segment points on the local XZ plane at the given radius, in
        /// local space, so it moves with its parent. With segments 4 the points fall at 0°, 90°,
        /// 180° and 270°, which draws a square.
        /// </summary>
        public static LineRenderer Ring(string name, Transform parent, Vector3 position, float radius, Color color, float width, int segments = 40)
        {
            GameObject ring = new GameObject(name); ring.transform.SetParent(parent, false); ring.transform.localPosition = position;
            LineRenderer line = ring.AddComponent<LineRenderer>();
            // Every ring shares the Trail material, so per-ring colour comes from the line's own
            // start and end colours, not the material.
            line.useWorldSpace = false; line.loop = true; line.positionCount = segments; line.sharedMaterial = Trail;
            line.startColor = line.endColor = color; line.startWidth = line.endWidth = width; line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            for (int i = 0; i < segments; i++) { float a=i*Mathf.PI*2f/segments; line.SetPosition(i,new Vector3(Mathf.Cos(a),0,Mathf.Sin(a))*radius); }
            return line;
        }
    }

}
