/*
 * Runs either a main-menu scene or one race level. Awake loads saved progress, wires the car, road
 * tiles, cameras and audio, then parks everything in the Menu state. StartRace returns the car to
 * the pose captured in Awake and starts a three-second countdown. Update then moves through
 * Countdown, Racing and Paused, advancing time, penalties, the route index along the ordered tiles
 * and automatic camera choice. Pickups and wall hits feed Collect and RegisterError, and Finish
 * moves pumpkins and best times into the save. A static flag carries a pending start across a
 * scene load, so LoadLevel in one scene makes Start in the next begin the race.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.InputSystem;

namespace KrutoiPovorot
{
    public class RaceGame : MonoBehaviour
    {
        public const string MainMenuSceneName = "KP_MainMenu";
        /// <summary>
        /// Indexed in parallel with SceneNames by level index 0 to 2; several methods below
        /// hard-code the count 3 to match these arrays.
        /// </summary>
        public static readonly string[] LevelNames = { "ПОЛИГОН", "СПРИНТ", "СЕРПАНТИН" };
        public static readonly string[] SceneNames = { "KP_Level_01", "KP_Level_02", "KP_Level_03" };

        public bool isMenuScene;
        public Camera fixedMenuCamera;
        /// <summary>
        /// Static so it survives a scene load: LoadLevel sets it, and Start in the newly loaded
        /// race scene clears it and starts the race.
        /// </summary>
        private static bool startAfterSceneLoad;
        /// <summary>
        /// Tells which level this scene is. LoadLevel restarts in place when asked for this index,
        /// and Finish records the time under it after clamping to 0..2.
        /// </summary>
        [Range(0, 2)] public int currentLevelIndex;
        /// <summary>
        /// ApplyDeveloperDefaults restores the credit fields here and below to their fixed values
        /// whenever they are left blank.
        /// </summary>
        [Header("Developers")] public string artist3D = "Tavrin";
        public string artist2D = "Elsa Norr";
        public string programmer = "pixel_quill";
        public string gameDesigner = "Oren Talb (from Mars)";
        public string musician = "Veno";

        [Header("Decor source prefabs (builder settings)")]
        public GameObject treePrefab;
        public GameObject bigTreePrefab;
        public GameObject dirtPrefab;
        public float vegetationDensity = 2f;
        public float finishVegetationMultiplier = 3.2f;
        public bool automaticCameras = true;
        public bool wheelCameraSwitch = true;
        public bool trackCameraLooksAtCar = true;
        /// <summary>
        /// Base speed written to car.speed on every racing frame; it is also the divisor for engine
        /// pitch.
        /// </summary>
        public float raceSpeed = 2f;
        /// <summary>
        /// While penaltyRemaining is above zero, car speed is raceSpeed times this factor.
        /// </summary>
        public float penaltySpeedMultiplier = 0.55f;
        public float penaltySeconds = 1.5f;
        /// <summary>
        /// Collect ignores pickups reached while the car's current speed is below this value.
        /// </summary>
        public float minCollectSpeed = 0.5f;
        /// <summary>
        /// Extra speed factor applied after the penalty factor when brakeBeforeTurns is on and a
        /// turn lies ahead.
        /// </summary>
        [Range(0.2f, 1f)] public float cornerSpeedMultiplier = 0.7f;
        public float forestEndScale = 1.8f;
        public float forestSpread = 2.2f;
        public int Attempt { get; private set; }
        public RaceState State { get; private set; } = RaceState.Menu;
        /// <summary>
        /// Pumpkins is the spendable count and loses 3 per error. Collected is the gross value and
        /// is never reduced. CollectedItems counts pickups regardless of their value.
        /// </summary>
        public int Pumpkins { get; private set; }
        public int Collected { get; private set; }
        public int CollectedItems { get; private set; }
        public int Errors { get; private set; }
        public float RaceTime { get; private set; }
        public float Countdown { get; private set; }
        public int CameraIndex { get; private set; }
        /// <summary>
        /// Index into roadTiles of the tile nearest the car, kept current by UpdateRoute while
        /// racing.
        /// </summary>
        public int RouteIndex { get; private set; }
        /// <summary>
        /// No errors gives 2, one or two errors give 1.5, and three or more give 1.
        /// </summary>
        public float Multiplier => Errors == 0 ? 2 : (Errors <= 2 ? 1.5f : 1);
        /// <summary>
        /// Uses Collected, not Pumpkins, so penalties lower the score only through the multiplier.
        /// For example, 7 collected with 1 error gives ceil(7 × 1.5) = 11.
        /// </summary>
        public int Score => Mathf.CeilToInt(Collected * Multiplier);
        /// <summary>
        /// Set by UpdateRoute: HasHint is true when a bend lies within the next few tiles, and
        /// HintLeft gives its side.
        /// </summary>
        public bool HintLeft { get; private set; }
        public bool HasHint { get; private set; }
        public string Notice { get; private set; }
        public bool NoticePositive { get; private set; }
        /// <summary>
        /// Compared against unscaled time, so notices still expire while timeScale is changed.
        /// </summary>
        public float NoticeUntil { get; private set; }
        public ProgressData save = new ProgressData();
        public AutoDriveCar car;
        public CarAssist carAssist;
        public Transform trackRoot;
        public Transform[] roadTiles;
        public Camera[] cameras;
        public bool checkTurnWindows;
        public bool brakeBeforeTurns;
        public Sprite[] wheelSkins;
        public Sprite pumpkinIcon;
        public TMPro.TMP_FontAsset uiFontAsset;
        public GameObject finishArchPrefab;
        /// <summary>
        /// While set, Update ignores the pause key.
        /// </summary>
        [HideInInspector] public bool CapturingBinding;
        private string SavePath => Path.Combine(Application.persistentDataPath, "krutoi_povorot_save.json");
        public float WheelAngle => wheelAngle;
        /// <summary>
        /// False until Awake has passed its reference checks.
        /// </summary>
        public bool IsReady => didAwake;
        public AudioClip menuMusic, raceMusic, collectSound, errorSound, finishSound, engineLoop, ambienceLoop, clickSound;
        public AudioSource musicSource, effectSource, engineSource, ambienceSource;
        /// <summary>
        /// Pose captured once in Awake; StartRace puts the car back here on every attempt.
        /// </summary>
        private Vector3 startPosition;
        private Quaternion startRotation;
        private Rigidbody body;
        /// <summary>
        /// Seconds of penalty left. While positive, speed is reduced and further errors are
        /// ignored.
        /// </summary>
        private float penaltyRemaining;
        /// <summary>
        /// Automatic camera switching waits until Time.time reaches this value.
        /// </summary>
        private float nextCameraChange;
        /// <summary>
        /// Route tile index for each camera, parallel to cameras; used to pick the camera covering
        /// the car's progress.
        /// </summary>
        private int[] cameraTiles;
        private float wheelAngle;
        /// <summary>
        /// Created lazily by ActivateMenuCamera when a race scene shows its own menu.
        /// </summary>
        private Camera menuCamera;
        /// <summary>
        /// Set only once Awake's checks succeed; Start, Update, LoadLevel and StartRace do nothing
        /// without it.
        /// </summary>
        private bool didAwake;

        private void Awake()
        {
            // Progress must be loaded first because bindings, volumes and records read from save.
            Load();
            ApplyDeveloperDefaults();
            var theme = Resources.Load<UITheme>("KP_UITheme");
            if (theme) theme.ApplyTo(this);

            // The menu scene needs only a showcase car and a fixed camera; none of the race wiring
            // below runs there.
            if (isMenuScene)
            {
                if (!car || !fixedMenuCamera)
                {
                    Debug.LogError("Main menu: assign showcase car and fixed camera.", this);
                    enabled = false;
                    return;
                }
                didAwake = true;
                body = car.GetComponent<Rigidbody>();
                RaceControls.Ensure(save);
                car.canDrive = false;
                // Replaces the camera list with the fixed camera alone, so SwitchCamera can select
                // nothing else.
                cameras = new[] { fixedMenuCamera };
                wheelSkins = wheelSkins ?? Array.Empty<Sprite>();
                // Music, engine and ambience loop; the effect source plays one-shots, so it does
                // not loop.
                musicSource = Source(true);
                effectSource = Source(false);
                engineSource = Source(true);
                ambienceSource = Source(true);
                gameObject.AddComponent<AudioListener>();
                State = RaceState.Menu;
                // Freezes the showcase car and disables its driving.
                Hold(true);
                SetMusic(menuMusic);
                ActivateMenuCamera();
                return;
            }

            // Fills any inspector references that are empty before the checks below.
            RecoverSceneReferences();
            // At least three tiles are required, matching the minimum RecoverSceneReferences
            // treats as a usable route.
            if (!car || !trackRoot || roadTiles.Length < 3 || cameras.Length == 0)
            {
                // Builds a list naming only the references that are absent, for the error log.
                var missing = (!car ? "Car (AutoDriveCar); " : "")
                    + (!trackRoot ? "Track Root; " : "")
                    + (roadTiles.Length < 3 ? "ordered Road Tiles; " : "")
                    + (cameras.Length == 0 ? "Cameras; " : "");
                if (car) car.canDrive = false;
                Debug.LogError("RaceGame: missing " + missing
                    + "Stop Play. Open Tools > Krutoi Povorot > Build Game. Assign the scene car and Race Track, then click BUILD / REBUILD GAME. Save the scene before Play.", this);
                enabled = false;
                return;
            }
            didAwake = true;
            body = car.GetComponent<Rigidbody>();
            // Stored before any race so every restart uses the scene's placed pose.
            startPosition = car.transform.position;
            startRotation = car.transform.rotation;
            car.roadRoot = trackRoot;
            var surface = GetComponentInChildren<ContinuousRoadSurface>(true);
            if (surface) car.SetDriveSurface(surface.SurfaceCollider);
            ApplyControlBindings();
            carAssist = car.GetComponent<CarAssist>();
            if (!carAssist) carAssist = car.gameObject.AddComponent<CarAssist>();
            carAssist.game = this;
            // Every wall hit becomes a penalty through Error; OnDestroy removes this handler.
            car.WallHit += Error;
            car.canDrive = false;
            musicSource = Source(true);
            effectSource = Source(false);
            engineSource = Source(true);
            ambienceSource = Source(true);
            if (engineLoop) { engineSource.clip = engineLoop; engineSource.Play(); }
            if (ambienceLoop) { ambienceSource.clip = ambienceLoop; ambienceSource.Play(); }
            // Cameras that are null keep the default tile 0.
            cameraTiles = new int[cameras.Length];
            for (var i = 0; i < cameras.Length; i++)
            {
                var best = float.MaxValue;
                if (cameras[i])
                {
                    var view = cameras[i].GetComponent<RoadCameraView>();
                    // An explicit in-range route index on the camera wins. Otherwise the camera is
                    // matched to the tile with the smallest squared distance to it.
                    if (view && view.routeTileIndex >= 0 && view.routeTileIndex < roadTiles.Length)
                        cameraTiles[i] = view.routeTileIndex;
                    else
                        for (var j = 0; j < roadTiles.Length; j++)
                        {
                            if (!roadTiles[j]) continue;
                            var distance = (roadTiles[j].position - cameras[i].transform.position).sqrMagnitude;
                            if (distance < best) { best = distance; cameraTiles[i] = j; }
                        }
                }
            }
            // Disables every listener in the scene, inactive ones included, before adding one
            // here, so exactly this one hears the game.
            foreach (var existing in GetComponentsInChildren<AudioListener>(true)) existing.enabled = false;
            foreach (var existing in FindObjectsByType<AudioListener>(FindObjectsInactive.Include, FindObjectsSortMode.None)) existing.enabled = false;
            gameObject.AddComponent<AudioListener>();
            // Selects the first track camera; ActivateMenuCamera below then overrides it with the
            // showcase view until a race starts.
            SwitchCamera(0);
            State = RaceState.Menu;
            Hold(true);
            SetMusic(menuMusic);
            ActivateMenuCamera();
        }

        /// <summary>
        /// Copies the saved steering keys to the car. Arrow keys are added as aliases only for the
        /// A/D layout, and only when the pause key is neither arrow.
        /// </summary>
        public void ApplyControlBindings()
        {
            RaceControls.Ensure(save);
            if (!car) return;
            car.leftKey = save.leftKey;
            car.rightKey = save.rightKey;
            car.useDefaultArrowAliases = save.leftKey == "A" && save.rightKey == "D"
                && save.pauseKey != "LeftArrow" && save.pauseKey != "RightArrow";
        }

        public void ApplyDeveloperDefaults()
        {
            if (string.IsNullOrWhiteSpace(artist3D)) artist3D = "Tavrin";
            if (string.IsNullOrWhiteSpace(artist2D)) artist2D = "Elsa Norr";
            if (string.IsNullOrWhiteSpace(programmer)) programmer = "pixel_quill";
            if (string.IsNullOrWhiteSpace(gameDesigner)) gameDesigner = "Oren Talb (from Mars)";
            if (string.IsNullOrWhiteSpace(musician)) musician = "Veno";
        }

        /// <summary>
        /// Fills empty references from the scene by object name and component search, then rebuilds
        /// the tile and camera lists when they are unusable.
        /// </summary>
        private void RecoverSceneReferences()
        {
            if (!car)
            {
                // Tries the named object's own component, then a child's, then adds one. If that
                // object is missing, it falls back to the first AutoDriveCar in the scene.
                var player = GameObject.Find("тачка");
                if (player)
                {
                    car = player.GetComponent<AutoDriveCar>();
                    if (!car) car = player.GetComponentInChildren<AutoDriveCar>(true);
                    if (!car) car = player.AddComponent<AutoDriveCar>();
                }
                if (!car) car = FindFirstObjectByType<AutoDriveCar>();
            }
            if (!trackRoot)
            {
                // A track object found by name wins over the car's own roadRoot.
                var named = GameObject.Find("Race Track");
                if (named) trackRoot = named.transform;
                else if (car && car.roadRoot) trackRoot = car.roadRoot;
            }
            // Tiles are rebuilt when there are fewer than three, or when any tile is null or not
            // under trackRoot.
            var needTiles = roadTiles == null || roadTiles.Length < 3;
            if (!needTiles)
                foreach (var tile in roadTiles)
                    if (!tile || trackRoot && !tile.IsChildOf(trackRoot)) { needTiles = true; break; }
            if (needTiles && trackRoot)
            {
                var found = new List<Transform>();
                foreach (var transform in trackRoot.GetComponentsInChildren<Transform>(true))
                {
                    // A tile root's name starts with digits followed by an underscore, space or
                    // hyphen, for example "12_Corner", and it owns a MeshFilter somewhere at or
                    // below it.
                    if (!Regex.IsMatch(transform.name, @"^\d+[_ \-]") || !transform.GetComponentInChildren<MeshFilter>(true)) continue;
                    // Ignore child meshes; only named tile roots drive the race.
                    var isTileMesh = false;
                    // Walks ancestors up to trackRoot; a numbered ancestor means this object sits
                    // inside another tile, so it is skipped.
                    for (var scan = transform.parent; scan && scan != trackRoot; scan = scan.parent)
                    {
                        if (Regex.IsMatch(scan.name, @"^\d+[_ \-]")) { isTileMesh = true; break; }
                    }
                    if (!isTileMesh) found.Add(transform);
                }
                // Sorts by the numeric prefix, so "2_a" comes before "10_b", unlike a plain string
                // sort.
                found.Sort((a, b) => int.Parse(Regex.Match(a.name, @"^\d+").Value).CompareTo(int.Parse(Regex.Match(b.name, @"^\d+").Value)));
                roadTiles = found.ToArray();
            }
            // After this, roadTiles is never null, so later code reads Length directly.
            if (roadTiles == null) roadTiles = Array.Empty<Transform>();

            // Drops null entries. If none remain, uses the cameras of RoadCameraView children
            // instead.
            var cameraList = new List<Camera>();
            if (cameras != null) foreach (var item in cameras) if (item) cameraList.Add(item);
            if (cameraList.Count == 0)
                foreach (var view in GetComponentsInChildren<RoadCameraView>(true))
                    if (view.ViewCamera) cameraList.Add(view.ViewCamera);
            cameras = cameraList.ToArray();

            if (wheelSkins == null) wheelSkins = Array.Empty<Sprite>();
        }

        /// <summary>
        /// Runs after every Awake. A race scene reached through LoadLevel starts at once; a race
        /// scene opened directly goes to the main-menu scene when that scene is in the build.
        /// </summary>
        private void Start()
        {
            if (!didAwake) return;
            Hold(true);
            if (!isMenuScene && startAfterSceneLoad)
            {
                startAfterSceneLoad = false;
                StartRace();
                return;
            }
            if (!isMenuScene && Application.CanStreamedLevelBeLoaded(MainMenuSceneName))
                MainMenu();
        }

        public float GetBestTime(int index)
        {
            EnsureRecords();
            // Returns 0 for an index outside 0..2, and also when no time has been recorded.
            return index < 0 || index >= 3 ? 0 : save.levelBestTimes[index];
        }

        /// <summary>
        /// Resizes the records to exactly three, keeping up to the first three old values. An older
        /// single bestTime moves into level 0 when that slot is empty.
        /// </summary>
        private void EnsureRecords()
        {
            if (save.levelBestTimes == null || save.levelBestTimes.Length != 3)
            {
                var old = save.levelBestTimes;
                save.levelBestTimes = new float[3];
                if (old != null) Array.Copy(old, save.levelBestTimes, Mathf.Min(3, old.Length));
            }
            if (save.levelBestTimes[0] <= 0 && save.bestTime > 0) save.levelBestTimes[0] = save.bestTime;
        }

        /// <summary>
        /// In a race scene, its own level is always available; every other level needs its scene in
        /// the build.
        /// </summary>
        public bool IsLevelAvailable(int index) =>
            index >= 0 && index <= 2 &&
            ((!isMenuScene && index == currentLevelIndex) || Application.CanStreamedLevelBeLoaded(SceneNames[index]));

        public void LoadLevel(int index)
        {
            if (!didAwake || index < 0 || index > 2) return;
            // Choosing the level already loaded just restarts it without reloading.
            if (!isMenuScene && index == currentLevelIndex) { StartRace(); return; }
            if (!Application.CanStreamedLevelBeLoaded(SceneNames[index]))
            {
                Debug.LogWarning("Level scene missing: use CREATE 3 LEVELS in Build Game.", this);
                return;
            }
            // Saves and freezes the car before the load, and sets the flag that Start in the next
            // scene reads.
            Save();
            Hold(true);
            startAfterSceneLoad = true;
            UnityEngine.SceneManagement.SceneManager.LoadScene(SceneNames[index]);
        }

        /// <summary>
        /// Adds a 2D source (spatialBlend 0) that does not play on awake, so nothing sounds until a
        /// clip is assigned and played.
        /// </summary>
        private AudioSource Source(bool loop)
        {
            var source = gameObject.AddComponent<AudioSource>();
            source.loop = loop;
            source.playOnAwake = false;
            source.spatialBlend = 0;
            return source;
        }

        private void SetMusic(AudioClip clip)
        {
            // Asking for the clip already set does not restart it; a null clip stops the music.
            if (!musicSource || musicSource.clip == clip) return;
            musicSource.Stop();
            musicSource.clip = clip;
            if (clip) musicSource.Play();
        }

        /// <summary>
        /// Freezes or releases the car body and its driving. Velocities are zeroed only while the
        /// body is dynamic, since they cannot be set on a kinematic body.
        /// </summary>
        private void Hold(bool hold)
        {
            if (!body) return;
            if (!body.isKinematic)
            {
                body.linearVelocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
            }
            // Unity does not allow ContinuousDynamic on kinematic bodies, so the mode switches to
            // speculative before the body becomes kinematic and back only after it is dynamic
            // again.
            if (hold) body.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
            body.isKinematic = hold;
            if (!hold) body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            car.canDrive = !hold;
        }

        /// <summary>
        /// Restores a fresh attempt: timeScale 1, car at its start pose, pickups restored, counters
        /// zeroed, then a three-second countdown that Update counts down.
        /// </summary>
        public void StartRace()
        {
            if (!didAwake || isMenuScene) return;
            Time.timeScale = 1;
            Hold(true);
            car.transform.SetPositionAndRotation(startPosition, startRotation);
            body.position = startPosition;
            body.rotation = startRotation;
            // Pushes the new transform to physics at once, so the next step does not use the old
            // pose.
            Physics.SyncTransforms();
            foreach (var item in GetComponentsInChildren<RacePickup>(true)) item.ResetPickup();
            Pumpkins = Collected = CollectedItems = Errors = RouteIndex = 0;
            Attempt++;
            Notice = "";
            NoticeUntil = RaceTime = penaltyRemaining = 0;
            NoticePositive = false;
            Countdown = 3;
            car.speed = raceSpeed;
            car.externalSteering = 0;
            car.useExternalSteering = false;
            car.ClearSteering();
            State = RaceState.Countdown;
            SwitchCamera(0);
            SetMusic(raceMusic);
        }

        /// <summary>
        /// Toggles only between Racing and Paused; calls in any other state do nothing. RaceTime
        /// stops because Update advances it only while Racing.
        /// </summary>
        public void Pause()
        {
            if (State == RaceState.Racing) { State = RaceState.Paused; Hold(true); }
            else if (State == RaceState.Paused) { State = RaceState.Racing; Hold(false); }
        }

        public void MainMenu()
        {
            // Clearing the flag keeps the loaded menu from passing a pending start on to a later
            // race scene.
            if (!isMenuScene && Application.CanStreamedLevelBeLoaded(MainMenuSceneName))
            {
                Save();
                Hold(true);
                startAfterSceneLoad = false;
                Time.timeScale = 1;
                UnityEngine.SceneManagement.SceneManager.LoadScene(MainMenuSceneName);
                return;
            }
            if (!isMenuScene)
                Debug.LogWarning("Create KP_MainMenu and enable it in the active Build Profile to use the fixed menu scene.", this);
            // Fallback when no menu scene is loadable: stays in this scene, shows the showcase
            // camera and parks the car.
            State = RaceState.Menu;
            Hold(true);
            car.useExternalSteering = false;
            Save();
            SetMusic(menuMusic);
            ActivateMenuCamera();
        }

        public void Finish()
        {
            // Only a running race can finish, so repeated trigger contacts after finishing do
            // nothing.
            if (State != RaceState.Racing) return;
            // With more than three tiles, the car must be within the last four. With 20 tiles,
            // RouteIndex must be at least 16, or the call is ignored.
            if (roadTiles.Length > 3 && RouteIndex < roadTiles.Length - 4) return;
            State = RaceState.Finished;
            Hold(true);
            // Adds the net pumpkins, after penalties, to both the spendable wallet and the
            // lifetime total that unlocks wheels.
            save.wallet += Pumpkins;
            save.lifetime += Pumpkins;
            EnsureRecords();
            var level = Mathf.Clamp(currentLevelIndex, 0, 2);
            // Stores the time when the level has no record yet or when this run is faster.
            if (save.levelBestTimes[level] <= 0f || RaceTime < save.levelBestTimes[level]) save.levelBestTimes[level] = RaceTime;
            // Keeps the single legacy field equal to level 0's record, which EnsureRecords reads
            // back.
            save.bestTime = save.levelBestTimes[0];
            Save();
            Play(finishSound);
        }

        public void Collect(RacePickup pickup)
        {
            // Ignored outside Racing, below minCollectSpeed, or for a pickup already taken; the
            // flag makes each pickup count once per attempt.
            if (State != RaceState.Racing || car.CurrentSpeed < minCollectSpeed || pickup.Collected) return;
            pickup.Collected = true;
            pickup.gameObject.SetActive(false);
            // Values below 1 still give one pumpkin.
            var value = Mathf.Max(1, pickup.value);
            Pumpkins += value;
            Collected += value;
            CollectedItems++;
            // The word form depends on the value: one form for 1, another for 2 to 4, a third for
            // 5 and above.
            Notice = "+" + value + (value == 1 ? " ТЫКВА" : (value < 5 ? " ТЫКВЫ" : " ТЫКВ"));
            NoticePositive = true;
            NoticeUntil = Time.unscaledTime + 0.9f;
            Play(collectSound);
        }

        public void Error() => RegisterError("Удар: " + (car ? car.LastHitName : "препятствие"));

        /// <summary>
        /// At most one penalty lands per penaltySeconds window. Each costs 3 pumpkins, floored at
        /// zero, so 2 pumpkins become 0.
        /// </summary>
        public void RegisterError(string reason)
        {
            if (State != RaceState.Racing || penaltyRemaining > 0) return;
            Debug.Log("Race penalty: " + reason, this);
            Errors++;
            Pumpkins = Mathf.Max(0, Pumpkins - 3);
            penaltyRemaining = penaltySeconds;
            // Reasons carrying the prefix that Error builds get the hit notice; any other reason
            // gets the turn notice.
            Notice = reason.StartsWith("Удар") ? "УДАР  −3" : "ПОВОРОТ  −3";
            NoticePositive = false;
            NoticeUntil = Time.unscaledTime + 1.5f;
            Play(errorSound);
        }

        private void Update()
        {
            if (!didAwake) return;
            // Volumes follow the saved settings every frame, so changes apply at once.
            musicSource.volume = save.music;
            effectSource.volume = save.sfx;
            engineSource.volume = State == RaceState.Racing ? save.sfx * 0.45f : 0;
            // Pitch runs from 0.8 at rest to 1.8 at raceSpeed. With raceSpeed 2 and speed 1 it is
            // 1.3; the 0.1 floor avoids dividing by zero.
            engineSource.pitch = Mathf.Lerp(0.8f, 1.8f, Mathf.Clamp01(car.CurrentSpeed / Mathf.Max(0.1f, raceSpeed)));
            ambienceSource.volume = save.ambience;
            // The menu scene needs only the audio updates above.
            if (isMenuScene) return;
            if (State == RaceState.Countdown)
            {
                Countdown -= Time.deltaTime;
                // On the frame the countdown ends, the Racing block below also runs.
                if (Countdown <= 0) { State = RaceState.Racing; Hold(false); }
            }
            if (State == RaceState.Racing)
            {
                RaceTime += Time.deltaTime;
                penaltyRemaining = Mathf.Max(0, penaltyRemaining - Time.deltaTime);
                // Speed is rebuilt from raceSpeed every frame, so the penalty and corner factors
                // never compound. UpdateRoute must run before the corner check so the hint is
                // current.
                car.speed = raceSpeed * (penaltyRemaining > 0 ? penaltySpeedMultiplier : 1f);
                UpdateRoute();
                if (brakeBeforeTurns && HasHint) car.speed *= cornerSpeedMultiplier;
                if (automaticCameras && Time.time >= nextCameraChange)
                {
                    // Picks the camera with the farthest tile not past the car; on a tie, the
                    // later camera wins because of >=. Once it switches, it waits one second.
                    var selected = CameraIndex;
                    var farthest = -1;
                    for (var i = 0; i < cameraTiles.Length; i++)
                        if (cameras[i] && cameraTiles[i] <= RouteIndex && cameraTiles[i] >= farthest)
                        {
                            farthest = cameraTiles[i];
                            selected = i;
                        }
                    if (selected != CameraIndex) { SwitchCamera(selected); nextCameraChange = Time.time + 1; }
                }
            }
            var scroll = 0f;
            // Mouse.current is null when no mouse is connected, so scroll stays zero.
            if (Mouse.current != null) scroll = Mouse.current.scroll.ReadValue().y;
            // The wheel cycles cameras only while Racing or Paused, and pauses automatic switching
            // for three seconds.
            if (wheelCameraSwitch && scroll != 0)
            if (State == RaceState.Racing || State == RaceState.Paused)
            { SwitchCamera(CameraIndex + (scroll > 0 ? 1 : -1)); nextCameraChange = Time.time + 3; }
            if (RaceControls.Pressed(save.pauseKey) && !CapturingBinding) Pause();
            // Eases the displayed wheel toward the car's steering times -140 degrees at rate 10
            // per second.
            wheelAngle = Mathf.Lerp(wheelAngle, -car.Steering * 140, Time.deltaTime * 10);
        }

        private void UpdateRoute()
        {
            if (roadTiles == null || roadTiles.Length == 0) return;
            var best = float.MaxValue;
            var bestIndex = RouteIndex;
            // Searches only from three tiles behind to six ahead, so the index cannot jump to a
            // distant tile of the track. From RouteIndex 10, tiles 7 to 16 are checked.
            for (var i = Mathf.Max(0, RouteIndex - 3); i < Mathf.Min(roadTiles.Length, RouteIndex + 7); i++)
            {
                if (!roadTiles[i]) continue;
                var distance = (car.transform.position - roadTiles[i].position).sqrMagnitude;
                if (distance < best) { best = distance; bestIndex = i; }
            }
            RouteIndex = bestIndex;
            HasHint = false;
            // Checks up to five segment joints ahead. The first joint whose cross product y
            // exceeds 0.01 in size marks a bend; a negative y is taken as left.
            for (var i = Mathf.Max(1, bestIndex); i < Mathf.Min(roadTiles.Length - 1, bestIndex + 5); i++)
            {
                var behind = roadTiles[i].position - roadTiles[i - 1].position;
                var ahead = roadTiles[i + 1].position - roadTiles[i].position;
                var cross = Vector3.Cross(behind, ahead).y;
                if (Mathf.Abs(cross) > 0.01f) { HasHint = true; HintLeft = cross < 0; return; }
            }
        }

        /// <summary>
        /// The menu scene enables only its fixed camera among cameras that draw to the screen. A
        /// race scene builds a showcase view around the car.
        /// </summary>
        private void ActivateMenuCamera()
        {
            if (isMenuScene && fixedMenuCamera)
            {
                foreach (var camera in UnityEngine.Object.FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (camera.targetTexture == null) camera.enabled = camera == fixedMenuCamera;
                fixedMenuCamera.enabled = true;
                return;
            }
            if (!car) return;
            if (!menuCamera)
            {
                var cameraObject = new GameObject("Menu showcase camera");
                cameraObject.transform.SetParent(transform, false);
                menuCamera = cameraObject.AddComponent<Camera>();
                menuCamera.nearClipPlane = 0.02f;
                menuCamera.farClipPlane = 500;
                menuCamera.fieldOfView = 45;
                menuCamera.clearFlags = CameraClearFlags.Skybox;
            }

            // Bounds cover the car's enabled meshes, skipping particle effects found by component
            // or by object name. Without any, a 0.4 box slightly above the car's pivot is used.
            var renderers = car.GetComponentsInChildren<Renderer>();
            var bounds = new Bounds(car.transform.position + Vector3.up * 0.15f, Vector3.one * 0.4f);
            var first = false;
            foreach (var part in renderers)
            {
                if (!part.enabled || !(part is MeshRenderer || part is SkinnedMeshRenderer) || part.GetComponentInParent<ParticleSystem>())
                    continue;
                var particleOwned = false;
                for (var scan = part.transform; scan && scan != car.transform; scan = scan.parent)
                {
                    var scanName = scan.name.ToLowerInvariant();
                    if (scanName.Contains("партик") || scanName.Contains("particle")
                        || scanName.Contains("cfxr") || scanName.Contains("magic poof"))
                    { particleOwned = true; break; }
                }
                if (particleOwned) continue;
                if (part.bounds.size.sqrMagnitude < 0.000001f) continue;
                if (!first) { bounds = part.bounds; first = true; }
                else bounds.Encapsulate(part.bounds);
            }
            // Camera distance is 3.2 times the car's largest extent, with a 0.25 minimum; a car
            // 1.5 long gives 4.8.
            var limit = Mathf.Max(0.25f, Mathf.Max(bounds.size.x, Mathf.Max(bounds.size.y, bounds.size.z))) * 3.2f;
            var angle = Vector3.zero;
            var angleBlocks = int.MaxValue;
            var meshes = UnityEngine.Object.FindObjectsByType<Renderer>(FindObjectsSortMode.None);
            // Tries four raised diagonals around the car and counts other renderers whose bounds
            // the ray hits within that distance. It keeps the one with the fewest hits and stops
            // at the first with none.
            foreach (var offset in new[]
                     {
                         new Vector2(1, 1), new Vector2(-1, 1), new Vector2(1, -1), new Vector2(-1, -1)
                     })
            {
                var candidate = (car.transform.right * 2.8f * offset.x + car.transform.forward * 1.8f * offset.y + Vector3.up * 1.25f).normalized;
                var blockers = 0;
                var ray = new Ray(bounds.center, candidate);
                foreach (var mesh in meshes)
                {
                    if (!mesh.enabled || mesh is ParticleSystemRenderer || mesh is TrailRenderer || mesh is LineRenderer
                        || mesh.transform.IsChildOf(car.transform)) continue;
                    if (mesh.bounds.IntersectRay(ray, out var hit) && hit < limit) blockers++;
                }
                if (blockers < angleBlocks) { angleBlocks = blockers; angle = candidate; }
                if (blockers == 0) break;
            }
            // The second LookAt aims 0.22 of the distance to the camera's left of centre, using
            // the axis from the first, so the car sits off-centre in the frame.
            menuCamera.transform.position = bounds.center + angle * limit;
            menuCamera.transform.LookAt(bounds.center);
            var target = bounds.center - menuCamera.transform.right * limit * 0.22f;
            menuCamera.transform.LookAt(target);
            foreach (var camera in UnityEngine.Object.FindObjectsByType<Camera>(FindObjectsSortMode.None))
                if (camera.targetTexture == null) camera.enabled = camera == menuCamera;
            menuCamera.enabled = true;
        }

        /// <summary>
        /// Runs after the car has moved this frame and aims the active track camera just above it
        /// in every race state.
        /// </summary>
        private void LateUpdate()
        {
            if (isMenuScene || !didAwake || !trackCameraLooksAtCar
                || CameraIndex < 0 || CameraIndex >= cameras.Length)
                return;
            var activeCamera = cameras[CameraIndex];
            if (activeCamera && car)
                activeCamera.transform.rotation = Quaternion.LookRotation(
                    car.transform.position + Vector3.up * 0.15f - activeCamera.transform.position);
        }

        public void SwitchCamera(int index)
        {
            if (cameras == null || cameras.Length == 0) return;
            // Wraps in both directions: with 4 cameras, -1 becomes 3 and 4 becomes 0.
            CameraIndex = (index % cameras.Length + cameras.Length) % cameras.Length;
            // Turns off every active screen camera first, so only the chosen one renders; a null
            // entry leaves none enabled.
            foreach (var camera in UnityEngine.Object.FindObjectsByType<Camera>(FindObjectsSortMode.None))
                if (camera.targetTexture == null) camera.enabled = false;
            if (cameras[CameraIndex]) cameras[CameraIndex].enabled = true;
        }

        /// <summary>
        /// Wheel 0 is always open, wheel 1 needs 50 lifetime pumpkins, and any other id needs 150.
        /// </summary>
        public bool WheelUnlocked(int id) => id == 0 || save.lifetime >= (id == 1 ? 50 : 150);
        public void SelectWheel(int id) { if (WheelUnlocked(id)) { save.selectedWheel = id; Save(); } }
        public void Click() => Play(clickSound);
        public void Play(AudioClip clip) { if (clip && effectSource) effectSource.PlayOneShot(clip); }

        public void Save()
        {
            // Failures are logged rather than thrown, so the game keeps running without saving.
            try { File.WriteAllText(SavePath, JsonUtility.ToJson(save, true)); }
            catch (Exception exception) { Debug.LogWarning("Save: " + exception.Message); }
        }

        public void Load()
        {
            try
            {
                // A missing file keeps the current data; a null result or any exception resets to
                // defaults.
                if (File.Exists(SavePath)) save = JsonUtility.FromJson<ProgressData>(File.ReadAllText(SavePath)) ?? new ProgressData();
            }
            catch (Exception exception) { Debug.LogWarning("Load: " + exception.Message); save = new ProgressData(); }
        }

        /// <summary>
        /// Clears currency, the selected wheel and all records; key bindings and volumes stay.
        /// </summary>
        public void ResetProgress()
        {
            save.wallet = save.lifetime = save.selectedWheel = 0;
            save.bestTime = 0;
            save.levelBestTimes = new float[3];
            Save();
        }

        private void OnApplicationQuit() { if (didAwake) Save(); }
        /// <summary>
        /// Detaches the handler added in Awake.
        /// </summary>
        private void OnDestroy() { if (car) car.WallHit -= Error; }
    }
}
