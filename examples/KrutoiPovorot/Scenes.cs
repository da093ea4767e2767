/*
 * Registers a shared UI theme and one scene builder for the main menu and for each level. Each
 * builder creates inactive objects, wires them to a RaceGame and then activates them. A level is
 * laid out by walking its route string, keeping a position and an index into Headings. Each letter
 * places a tile, with a turn gate before each turn, a finish trigger on the last tile, and
 * pickups, a barrier and cameras at fixed tile indices. Level 2 also gets one road mesh built from
 * the corners of every tile.
 */
using System.Collections.Generic;
using UnityEngine;

namespace KrutoiPovorot.Example
{
    /// <summary>
    /// The scenes that RaceGame loads by name, built in code as their scene files hold them:
    /// roots inactive, fields set, then activated. Art is blank placeholders.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// The edge length of a road tile; each letter advances the position by one Tile.
        /// </summary>
        public const float Tile = 4f;

        /// <summary>Each level's road, a tile a letter: S straight, R turn right, L turn left (5, 7 and 12 turns).</summary>
        public static readonly string[] Routes =
        {
            "SSSRSSLSSLSSRSSRSSSS",
            "SSSRSSLSSLSSRSSLSSRSSRSSS",
            "SSSRSSLSSRSSLSSLSSRSSRSSLSSLSSRSSRSSLSSS"
        };

        /// <summary>
        /// Clockwise seen from above: index h+1 is to the right of h, and a yaw of 90*h turns
        /// forward into Headings[h].
        /// </summary>
        static readonly Vector3[] Headings = { Vector3.forward, Vector3.right, Vector3.back, Vector3.left };
        /// <summary>
        /// Cycled by (i / 3) % 3 over the pickup tiles.
        /// </summary>
        static readonly int[] PickupValues = { 1, 3, 5 };

        public static void Register()
        {
            var theme = ScriptableObject.CreateInstance<UITheme>();
            theme.name = "KP_UITheme";
            theme.wheelDefault = Blank("wheel");
            theme.wheel50 = Blank("wheel_50");
            theme.wheel150 = Blank("wheel_150");
            theme.pumpkin = Blank("pumpkin");
            // Stored under the same name as the asset.
            TextHost.RegisterResource("KP_UITheme", theme);
            TextHost.RegisterScene(RaceGame.MainMenuSceneName, BuildMenu);
            for (int i = 0; i < RaceGame.SceneNames.Length; i++)
            {
                // A copy per iteration: the lambda would otherwise capture the shared loop
                // variable and see its final value, RaceGame.SceneNames.Length, which is past the
                // end of Routes.
                int level = i;
                TextHost.RegisterScene(RaceGame.SceneNames[i], () => BuildLevel(level));
            }
        }

        static void BuildMenu()
        {
            var car = Car(Vector3.zero);
            // The menu scene builds no road for the car to stay on.
            car.GetComponent<AutoDriveCar>().preventLeavingRoad = false;

            var rig = new GameObject("Camera rig");
            rig.SetActive(false);
            rig.AddComponent<RoadCameraSwitcher>();
            Camera first = null;
            for (int i = 0; i < 3; i++)
            {
                // Three cameras at yaw 40, 160 and 280, each 3 units out and 1.2 up, all aimed at
                // (0, 0.2, 0).
                var cam = NewCamera($"Showcase camera {i + 1}", rig.transform, Quaternion.Euler(0, 40 + i * 120, 0) * new Vector3(0, 1.2f, -3f), Vector3.up * 0.2f);
                cam.gameObject.AddComponent<RoadCameraView>();
                // The first camera becomes the menu's fixed camera.
                if (first == null) first = cam;
            }

            var menu = new GameObject("Krutoi Povorot");
            menu.SetActive(false);
            var game = menu.AddComponent<RaceGame>();
            game.isMenuScene = true;
            game.car = car.GetComponent<AutoDriveCar>();
            game.fixedMenuCamera = first;
            menu.AddComponent<RaceUI>().game = game;

            car.SetActive(true);
            rig.SetActive(true);
            menu.SetActive(true);
        }

        static void BuildLevel(int level)
        {
            string route = Routes[level];
            var root = new GameObject("Krutoi Povorot");
            root.SetActive(false);
            var game = root.AddComponent<RaceGame>();
            game.currentLevelIndex = level;
            // Turn windows are checked only in level scenes; the menu leaves this unset.
            game.checkTurnWindows = true;
            root.AddComponent<RaceUI>().game = game;
            root.AddComponent<RaceSpeedFeedback>().game = game;

            var track = new GameObject("Race Track");
            track.transform.SetParent(root.transform, false);
            var surface = new List<Vector3>();
            Vector3 pos = Vector3.zero;
            int h = 0;
            for (int i = 0; i < route.Length; i++)
            {
                char kind = route[i];
                // The direction 90 degrees clockwise from the current heading.
                Vector3 right = Headings[(h + 1) % 4];
                // Names combine the 1-based index and the kind. For example, route 0 at i = 3
                // ('R') gives "04_turn_right".
                var tile = Part($"{i + 1:00}_{(kind == 'S' ? "straight" : kind == 'R' ? "turn_right" : "turn_left")}",
                    track.transform, pos, Quaternion.Euler(0, 90 * h, 0), Quad(Tile, Tile));
                var ground = tile.AddComponent<BoxCollider>();
                ground.center = new Vector3(0, -0.05f, 0);
                ground.size = new Vector3(Tile, 0.1f, Tile);
                // The four corners are back-left, front-left, front-right and back-right, in the
                // same order as Quad. With h = 0 at the origin they are (-2,0,-2), (-2,0,2),
                // (2,0,2) and (2,0,-2). A turn tile still uses its incoming heading, because h
                // changes later.
                surface.AddRange(new[] { pos + (-right - Headings[h]) * Tile / 2, pos + (-right + Headings[h]) * Tile / 2, pos + (right + Headings[h]) * Tile / 2, pos + (right - Headings[h]) * Tile / 2 });

                // Checked first, so the last tile never gets a gate or a pickup.
                if (i == route.Length - 1)
                    Trigger("Finish", track.transform, pos + Vector3.up * 0.5f, h, new Vector3(Tile, 1, 0.5f)).AddComponent<RaceFinish>().game = game;
                else if (kind != 'S')
                {
                    // The gate stands 0.4 back from the tile centre along the incoming heading.
                    var gate = Trigger($"Turn gate {i + 1:00}", track.transform, pos - Headings[h] * 0.4f + Vector3.up * 0.5f, h, new Vector3(Tile, 1, 0.5f)).AddComponent<RaceTurnGate>();
                    gate.game = game;
                    gate.turnLeft = kind == 'L';
                    // R adds 1 and L adds 3, which is -1 mod 4. Because pos is advanced after
                    // this, the next tile already follows the new heading: at i = 3 with h = 0, h
                    // becomes 1 and the next tile lands 4 units along +x.
                    h = (h + (kind == 'R' ? 1 : 3)) % 4;
                }
                else if (i % 3 == 1)
                {
                    var pickup = Trigger($"Pumpkin {i + 1:00}", track.transform, pos + Vector3.up * 0.3f, h, Vector3.one * 0.6f).AddComponent<RacePickup>();
                    pickup.game = game;
                    pickup.value = PickupValues[(i / 3) % 3];
                    pickup.variant = pickup.value == 1 ? "Small" : pickup.value == 3 ? "Medium" : "Big";
                }
                if (i == 2)
                {
                    // On tile 3 only, 1.4 to the right of centre, inside the tile's half-width of
                    // 2.
                    var barrier = Part("Barrier", track.transform, pos + right * 1.4f + Vector3.up * 0.3f, Quaternion.Euler(0, 90 * h, 0), Box(1f, 0.6f, 0.6f));
                    barrier.AddComponent<BoxCollider>().size = new Vector3(1f, 0.6f, 0.6f);
                    barrier.AddComponent<RaceBarrier>();
                }
                if (i % 4 == 0)
                {
                    // A camera on every fourth tile, 6 to the right, 2 back and 3.5 up, aimed at
                    // the tile centre and tagged with that tile's index.
                    var cam = NewCamera($"Camera {i / 4 + 1:00}", root.transform, pos + right * 6f - Headings[h] * 2f + Vector3.up * 3.5f, pos);
                    cam.gameObject.AddComponent<RoadCameraView>().routeTileIndex = i;
                }
                pos += Headings[h] * Tile;
            }

            if (level == 2)
            {
                var road = new GameObject("Road surface");
                road.transform.SetParent(track.transform, false);
                var tris = new List<int>();
                // Each group of four corners becomes two triangles, (q, q+1, q+2) and (q, q+2,
                // q+3). Level 2's 40 tiles give 160 vertices and 240 indices.
                for (int q = 0; q < surface.Count; q += 4) tris.AddRange(new[] { q, q + 1, q + 2, q, q + 2, q + 3 });
                road.AddComponent<ContinuousRoadSurface>().roadWidth = Tile;
                // The MeshCollider is looked up rather than added, so it must already be on the
                // object once ContinuousRoadSurface is added.
                road.GetComponent<MeshCollider>().sharedMesh = new Mesh { name = "Road surface", vertices = surface.ToArray(), triangles = tris.ToArray() };
            }

            // The car starts 0.02 above the road surface.
            var car = Car(Vector3.up * 0.02f);
            game.car = car.GetComponent<AutoDriveCar>();
            root.SetActive(true);
            car.SetActive(true);
        }

        /// <summary>The car «тачка»: body, box collider, the four wheels CarAssist spins and a particle child.</summary>
        static GameObject Car(Vector3 position)
        {
            var car = new GameObject("тачка");
            // The car stays inactive until the caller activates it after wiring RaceGame.
            car.SetActive(false);
            car.transform.position = position;
            car.AddComponent<AutoDriveCar>();
            // The BoxCollider is looked up rather than added, so it must already be on the car
            // once AutoDriveCar is added.
            var box = car.GetComponent<BoxCollider>();
            box.center = new Vector3(0, 0.15f, 0);
            box.size = new Vector3(0.5f, 0.3f, 0.9f);
            Part("body", car.transform, new Vector3(0, 0.15f, 0), Quaternion.identity, Box(0.5f, 0.3f, 0.9f));
            // The wheels sit at x ±0.25 and z ±0.3, 0.06 up, which is half their 0.12 height, so
            // each rests on the ground.
            foreach (var (name, x, z) in new[] { ("wheel-front-left", -0.25f, 0.3f), ("wheel-front-right", 0.25f, 0.3f), ("wheel-back-left", -0.25f, -0.3f), ("wheel-back-right", 0.25f, -0.3f) })
                Part(name, car.transform, new Vector3(x, 0.06f, z), Quaternion.identity, Box(0.06f, 0.12f, 0.12f));
            var dust = new GameObject("партикл пыль");
            dust.transform.SetParent(car.transform, false);
            dust.transform.localPosition = new Vector3(0, 0.05f, -0.5f);
            dust.AddComponent<ParticleSystem>();
            return car;
        }

        static Camera NewCamera(string name, Transform parent, Vector3 position, Vector3 lookAt)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.position = position;
            // The camera is aimed at a world point after it has been placed.
            go.transform.LookAt(lookAt);
            return go.AddComponent<Camera>();
        }

        static GameObject Part(string name, Transform parent, Vector3 position, Quaternion rotation, Mesh mesh)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            // The position and rotation are local to the parent.
            go.transform.localPosition = position;
            go.transform.localRotation = rotation;
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
            return go;
        }

        static GameObject Trigger(string name, Transform parent, Vector3 position, int heading, Vector3 size)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            // Rotated by the heading, so the box's x size (Tile wide for gates and the finish)
            // spans across the road.
            go.transform.localRotation = Quaternion.Euler(0, 90 * heading, 0);
            var col = go.AddComponent<BoxCollider>();
            col.isTrigger = true;
            col.size = size;
            return go;
        }

        static Mesh Quad(float width, float length) => new Mesh
        {
            name = "Quad",
            vertices = new[] { new Vector3(-width / 2, 0, -length / 2), new Vector3(-width / 2, 0, length / 2), new Vector3(width / 2, 0, length / 2), new Vector3(width / 2, 0, -length / 2) },
            triangles = new[] { 0, 1, 2, 0, 2, 3 }
        };

        static Mesh Box(float x, float y, float z)
        {
            var v = new List<Vector3>();
            // Bit 0 of i picks the sign of x, bit 1 the sign of y and bit 2 the sign of z. For
            // example, i = 5 (binary 101) gives (+x/2, -y/2, +z/2). The triangle list holds two
            // triangles for each of the six faces.
            for (int i = 0; i < 8; i++) v.Add(new Vector3((i & 1) == 0 ? -x / 2 : x / 2, (i & 2) == 0 ? -y / 2 : y / 2, (i & 4) == 0 ? -z / 2 : z / 2));
            return new Mesh { name = "Box", vertices = v.ToArray(), triangles = new[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5 } };
        }

        static Sprite Blank(string name)
        {
            // A 1x1 texture using its full rect with a centred pivot, named so the theme sprites
            // can be told apart.
            var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }
    }
}
