/*
 * Builds the whole game scene in code. It first creates the data assets: mem records gathered in a
 * database, a likes table and two zones. Then come an inactive prefab root, the world geometry
 * with graves and a zone gate, the player rig, and a UI canvas with one panel per screen. Last is
 * a managers root whose components receive references to the objects built before them. The local
 * Mem and Grave functions gather the database entries, graves, stone renderers and grave-to-mem
 * pairs into lists that the managers then share. Each root stays inactive until the final loop, so
 * every field is set before the objects become active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Valtanex.Example
{
    /// <summary>
    /// The scene of «Гробовщик», built in code as its scene file would hold it: roots inactive, fields set,
    /// then activated. Art and sound are blank placeholders.
    /// </summary>
    public static class Scene
    {
        /// <summary>
        /// Key under which Program registers Build and then loads it.
        /// </summary>
        public const string Name = "Gravedigger";
        /// <summary>
        /// Passed to ZoneManager.boundaryZ. The fences and gate stand at z 18 and the crypt spawn
        /// at z 24, so 20 lies between the passage and the crypt.
        /// </summary>
        public const float BoundaryZ = 20f;

        /// <summary>
        /// Shared by every Txt call and by the combat float text. It is null until Build assigns
        /// it, so the UI helpers may only run after that.
        /// </summary>
        static Font _font;

        public static void Build()
        {
            // Assigned before any Txt call, because Txt copies this font into each Text it makes.
            _font = new Font { name = "Placeholder" };
            // One sprite shared by DirtBurst and AmbientMotes near the end of Build.
            var blank = Blank("blank");

            // ---------- data ----------
            var db = ScriptableObject.CreateInstance<MemDatabase>();
            // Creates one MemData, names it by its id, gives it its own 1x1 portrait and appends
            // it to db.all, so the database holds every mem made here. Battle values default to
            // Straight, 20 HP, 5 damage and no boss flag. For example, grumpy overrides them with
            // 18 HP and 4 damage.
            MemData Mem(string id, string memName, MemType type, Rarity rarity, int damage, int hp, EnemyPattern pattern = EnemyPattern.Straight, int battleHp = 20, int battleDamage = 5, bool boss = false)
            {
                var m = ScriptableObject.CreateInstance<MemData>();
                m.name = id;
                m.memId = id;
                m.memName = memName;
                m.type = type;
                m.rarity = rarity;
                m.baseDamage = damage;
                m.baseHp = hp;
                m.portrait = Blank(id);
                m.pattern = pattern;
                m.battleHp = battleHp;
                m.battleDamage = battleDamage;
                m.isBoss = boss;
                db.all.Add(m);
                return m;
            }
            // This record is added to the database only; no grave maps to it, so the return value
            // is dropped.
            Mem("kamen", "Камень с могилы", MemType.Neutral, Rarity.Common, 2, 1);
            var doge = Mem("doge", "Пёс Доге", MemType.Good, Rarity.Common, 4, 20);
            var troll = Mem("troll", "Тролль", MemType.Neutral, Rarity.Common, 5, 22);
            var grumpy = Mem("grumpy", "Злой кот", MemType.Evil, Rarity.Rare, 6, 18, EnemyPattern.Straight, 18, 4);
            var frog = Mem("frog", "Грустная лягушка", MemType.Evil, Rarity.Common, 5, 16, EnemyPattern.Heavy, 16, 3);
            var nyan = Mem("nyan", "Нян-кот", MemType.Legendary, Rarity.Legendary, 8, 30);
            // The only record with the boss flag and the Boss pattern. It is mapped to Crypt_01,
            // inside the zone marked isBossZone.
            var oblivion = Mem("oblivion", "Забвение", MemType.Evil, Rarity.Legendary, 9, 40, EnemyPattern.Boss, 40, 4, true);

            var likes = ScriptableObject.CreateInstance<LikesTable>();
            // The table is reset before EconomyManager receives it at economy.likesTable.
            likes.ResetToDefaults();

            // The start zone costs 0 and has neutral multipliers. The crypt costs 40 and scales
            // likes by 1.5, enemy HP by 1.3, and adds 0.25 to card drops.
            var cemetery = Zone("cemetery", "Кладбище", 0, 1f, 1f, 0f, true);
            var crypt = Zone("crypt", "Склеп", 40, 1.5f, 1.3f, 0.25f, false);
            // The boss flag, rarity bonus and light tint are not parameters of Zone, so they are
            // set here on the returned asset.
            crypt.isBossZone = true;
            crypt.rarityBonus = 1;
            crypt.lightTint = new Color(0.85f, 0.6f, 0.6f);

            // ---------- prefabs (kept under an inactive root, as assets) ----------
            var prefabs = new GameObject("Prefabs");
            // This root is never activated by the final loop, so the mem and card objects below
            // stay inactive templates.
            prefabs.SetActive(false);
            var memPrefab = Child("Mem", prefabs.transform);
            var memSprite = Child("Sprite", memPrefab.transform);
            var memRenderer = memSprite.AddComponent<SpriteRenderer>();
            memSprite.AddComponent<Billboard>();
            // MemInstance is given the renderer on its Sprite child, which also carries the
            // Billboard.
            memPrefab.AddComponent<MemInstance>().spriteRenderer = memRenderer;

            // A single card template, later handed to the combat panel, the deck screen and the
            // collection screen.
            var cardPrefab = Ui("Card", prefabs.transform);
            var card = cardPrefab.AddComponent<CardView>();
            card.frame = cardPrefab.AddComponent<Image>();
            card.button = cardPrefab.AddComponent<Button>();
            card.portrait = Img(cardPrefab.transform, "Portrait");
            card.nameText = Txt(cardPrefab.transform, "Name");
            card.statsText = Txt(cardPrefab.transform, "Stats");
            card.typeText = Txt(cardPrefab.transform, "Type");
            card.levelText = Txt(cardPrefab.transform, "Level");
            card.typeIcon = Img(cardPrefab.transform, "Type icon");

            // ---------- world ----------
            var world = new GameObject("World");
            world.SetActive(false);
            var ground = Child("Ground", world.transform);
            // The box is centred at world (0, -0.5, 20) and is 80 by 1 by 120, so its top is at y
            // 0 and it spans z -40 to 80. That covers both zone spawns at z 0 and z 24.
            Solid(ground, new Vector3(0, -0.5f, 20), new Vector3(80, 1, 120));
            var sun = Child("Sun", world.transform).AddComponent<Light>();
            sun.transform.rotation = Quaternion.Euler(50, -35, 0);

            // The order matters: the style list below pairs style i with materials[i], and every
            // stone starts with materials[0].
            var materials = new[] { new Material(Shader.Find("Standard")) { name = "Камень" }, new Material(Shader.Find("Standard")) { name = "Мрамор" }, new Material(Shader.Find("Standard")) { name = "Обсидиан" } };
            // Filled by Grave and later handed to GraveStyleManager.targets.
            var stones = new List<Renderer>();
            // Filled by Grave and later handed to GraveManager.graves.
            var graves = new List<GraveDigging>();
            // Filled by Grave and later handed to MemSpawner.mapping.
            var mapping = new List<MemSpawner.GraveMemPair>();

            // Index 0 is the cemetery and index 1 is the crypt. gate.targetZoneIndex = 1 and the
            // two lookups below depend on this order.
            var zoneRoots = new List<ZoneManager.ZoneRuntime>();
            // The cemetery spawn sits at z 0 and the crypt spawn at z 24.
            foreach (var (data, z) in new[] { (cemetery, 0f), (crypt, 24f) })
            {
                var root = Child("Zone " + data.zoneName, world.transform);
                var spawn = Child("Spawn " + data.zoneName, root.transform);
                spawn.transform.position = new Vector3(0, 0, z);
                zoneRoots.Add(new ZoneManager.ZoneRuntime { data = data, root = root, spawnPoint = spawn.transform });
            }
            var cemeteryRoot = zoneRoots[0].root.transform;
            var cryptRoot = zoneRoots[1].root.transform;
            // Builds one grave under its zone root and records it in graves, stones and, when a
            // mem is given, mapping. The parameter is named sealed_ because sealed is a C#
            // keyword.
            GraveDigging Grave(string id, Transform parent, Vector3 position, MemData mem, bool sealed_ = false)
            {
                var g = Child("Grave " + id, parent);
                g.transform.position = position;
                var grave = g.AddComponent<GraveDigging>();
                grave.graveId = id;
                // The centre is given in world space 0.7 above the grave. Solid turns it into the
                // local point (0, 0.7, 0), so the 1.4-high box spans y 0 to 1.4 above the ground.
                grave.solidCollider = Solid(g, position + new Vector3(0, 0.7f, 0), new Vector3(1.2f, 1.4f, 2.2f));
                var visual = Child("Visual", g.transform);
                grave.visualRoot = visual.transform;
                var stone = Child("Stone", visual.transform);
                // The stone sits 0.9 along local z inside Visual. Only its renderer is styled; the
                // mound keeps its default.
                stone.transform.localPosition = new Vector3(0, 0.7f, 0.9f);
                var stoneRenderer = stone.AddComponent<MeshRenderer>();
                stoneRenderer.sharedMaterial = materials[0];
                stones.Add(stoneRenderer);
                Child("Mound", visual.transform).AddComponent<MeshRenderer>();
                grave.hoverIndicator = Child("Hover", g.transform);
                // A sealed grave needs an unlock costing 10 and shows a Seal child.
                if (sealed_)
                {
                    grave.requiresUnlock = true;
                    grave.unlockCost = 10;
                    grave.sealVisual = Child("Seal", g.transform);
                }
                graves.Add(grave);
                // Every call below passes a mem, so all six graves get a mapping entry.
                if (mem != null) mapping.Add(new MemSpawner.GraveMemPair { graveId = id, mem = mem });
                return grave;
            }
            Grave("Cemetery_01", cemeteryRoot, new Vector3(-2.5f, 0, 2.2f), doge);
            Grave("Cemetery_02", cemeteryRoot, new Vector3(2.5f, 0, 2.2f), troll);
            Grave("Cemetery_03", cemeteryRoot, new Vector3(-5.5f, 0, 2.2f), grumpy);
            // The only sealed grave, and the one that holds the legendary mem.
            Grave("Cemetery_04", cemeteryRoot, new Vector3(5.5f, 0, 2.2f), nyan, true);
            // Crypt graves sit at z 26.2, the same 2.2 offset from their spawn (24) as cemetery
            // graves have from theirs (0).
            Grave("Crypt_01", cryptRoot, new Vector3(-2.5f, 0, 26.2f), oblivion);
            Grave("Crypt_02", cryptRoot, new Vector3(2.5f, 0, 26.2f), frog);

            // The passage between the zones: fences and a gate that blocks until the zone is bought.
            Solid(Child("Fence left", world.transform), new Vector3(-16, 1, 18), new Vector3(29, 2, 0.4f));
            Solid(Child("Fence right", world.transform), new Vector3(16, 1, 18), new Vector3(29, 2, 0.4f));
            var gateObject = Child("Zone gate", world.transform);
            var gate = gateObject.AddComponent<ZoneGate>();
            // Index 1 in zoneRoots, the crypt.
            gate.targetZoneIndex = 1;
            gate.lockedVisual = Child("Locked bars", gateObject.transform);
            // The blocking collider sits on lockedVisual itself. Its parent is at the world
            // origin, so the world centre (0, 1.25, 18) is also its local centre.
            Solid(gate.lockedVisual, new Vector3(0, 1.25f, 18), new Vector3(3, 2.5f, 0.4f));
            gate.openVisual = Child("Open arch", gateObject.transform);
            // The arch starts hidden; the bars are the visible state at build time.
            gate.openVisual.SetActive(false);

            // ---------- player ----------
            var player = new GameObject("Player");
            player.SetActive(false);
            var cc = player.AddComponent<CharacterController>();
            // A height of 1.8 with a centre of 0.9 puts the capsule from y 0 to 1.8 above the
            // player's origin.
            cc.height = 1.8f;
            cc.radius = 0.35f;
            cc.center = new Vector3(0, 0.9f, 0);
            var movement = player.AddComponent<PlayerMovement>();
            var detector = player.AddComponent<InteractableDetector>();
            player.AddComponent<MemReveal>();
            player.AddComponent<PlayerProfile>();
            var cameraRoot = Child("Camera root", player.transform);
            // Eye height; the camera and the lantern hang from this root, and the bob and feel
            // components move it.
            cameraRoot.transform.localPosition = new Vector3(0, 1.6f, 0);
            movement.cameraRoot = cameraRoot.transform;
            cameraRoot.AddComponent<HeadBob>();
            cameraRoot.AddComponent<CameraFeel>();
            var mainCamera = Child("Main Camera", cameraRoot.transform);
            // The MainCamera tag is what Unity's Camera.main looks up.
            mainCamera.tag = "MainCamera";
            mainCamera.AddComponent<Camera>();
            mainCamera.AddComponent<CameraShake>();
            // Interaction rays start from the camera, so they follow the head bob and the camera
            // shake.
            detector.rayOrigin = mainCamera.transform;
            var lantern = cameraRoot.AddComponent<PlayerLantern>();
            lantern.lantern = Child("Lantern", mainCamera.transform).AddComponent<Light>();
            Child("Shovel", mainCamera.transform).AddComponent<ShovelAnimator>();

            // ---------- UI ----------
            var ui = new GameObject("UI", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            ui.SetActive(false);
            var canvas = ui.transform;
            var eventSystem = new GameObject("EventSystem", typeof(EventSystem));
            // Placed under the canvas, so the event system only becomes active together with the
            // UI root.
            eventSystem.transform.SetParent(canvas, false);

            // HUD
            var hudRoot = Ui("HUD", canvas);
            var hud = hudRoot.AddComponent<HudPanel>();
            // A fixed caption; no reference is kept because only the value text beside it changes.
            Txt(hudRoot.transform, "Likes caption", "Лайки");
            hud.likesText = Txt(hudRoot.transform, "Likes");
            hud.hintRoot = Ui("Hint", hudRoot.transform);
            hud.hintText = Txt(hud.hintRoot.transform, "Hint text");
            hud.clockText = Txt(hudRoot.transform, "Clock");
            hud.zoneText = Txt(hudRoot.transform, "Zone");
            hud.saveIndicator = Txt(hudRoot.transform, "Saved", "сохранено");
            hud.messageRoot = Ui("Message", hudRoot.transform);
            hud.messageText = Txt(hud.messageRoot.transform, "Message text");
            hud.digRoot = Ui("Dig", hudRoot.transform);
            hud.digFill = Img(hud.digRoot.transform, "Dig fill");
            hud.digPercentText = Txt(hud.digRoot.transform, "Dig percent");

            // Main menu
            var menuPanel = Ui("Main Menu Panel", canvas).AddComponent<MainMenuPanel>();
            // The panel component stays on the outer object while root is its child. UIManager
            // also receives this inner root.
            menuPanel.root = Ui("Main Menu", menuPanel.transform);
            var m = menuPanel.root.transform;
            Txt(m, "Title", "ГРОБОВЩИК");
            menuPanel.infoText = Txt(m, "Info");
            menuPanel.versionText = Txt(m, "Version");
            menuPanel.mainGroup = Ui("Main", m);
            var g = menuPanel.mainGroup.transform;
            // Discarding the label with out _ means its text stays as given. Buttons whose labels
            // change keep them through the out argument.
            menuPanel.playButton = Btn(g, "New game", "Новая игра", out _);
            menuPanel.continueButton = Btn(g, "Continue", "Продолжить", out menuPanel.continueLabel);
            menuPanel.settingsButton = Btn(g, "Settings", "Настройки", out _);
            menuPanel.developersButton = Btn(g, "Developers", "Разработчики", out _);
            menuPanel.exitButton = Btn(g, "Exit", "Выход", out _);
            menuPanel.settingsGroup = Ui("Settings", m);
            var s = menuPanel.settingsGroup.transform;
            menuPanel.musicSlider = Sld(s, "Музыка");
            menuPanel.musicLabel = Txt(s, "Music label");
            menuPanel.sfxSlider = Sld(s, "Эффекты");
            menuPanel.sfxLabel = Txt(s, "Sfx label");
            // Toggle labels start empty and are stored on the panel for later text.
            menuPanel.musicToggleButton = Btn(s, "Music toggle", "", out menuPanel.musicToggleLabel);
            menuPanel.sfxToggleButton = Btn(s, "Sfx toggle", "", out menuPanel.sfxToggleLabel);
            menuPanel.shakeButton = Btn(s, "Shake", "", out menuPanel.shakeLabel);
            menuPanel.bobButton = Btn(s, "Bob", "", out menuPanel.bobLabel);
            menuPanel.fovButton = Btn(s, "Fov", "", out menuPanel.fovLabel);
            menuPanel.sensitivityButton = Btn(s, "Sensitivity", "", out menuPanel.sensitivityLabel);
            menuPanel.settingsCloseButton = Btn(s, "Back", "Назад", out _);
            menuPanel.developersGroup = Ui("Developers", m);
            menuPanel.developersText = Txt(menuPanel.developersGroup.transform, "Developers text");
            menuPanel.developersCloseButton = Btn(menuPanel.developersGroup.transform, "Back", "Назад", out _);
            // Credits are stored as role and name pairs in menuPanel.developers; only
            // developersText is created as a display.
            foreach (var (role, name) in new[] { ("3D-художник", "Tavrin"), ("2D-художник", "Elsa Norr"), ("Программист", "pixel_quill"), ("Геймдизайнер", "Oren Talb"), ("Музыкант", "Veno") })
                menuPanel.developers.Add(new MainMenuPanel.DevEntry { role = role, name = name });

            // Pause
            var pause = Ui("Pause Panel", canvas).AddComponent<PausePanel>();
            // Popup adds UiPopIn. The pause, choice, result, deck and collection roots use it,
            // while the HUD, menu and combat roots are plain Ui objects.
            pause.root = Popup("Pause", pause.transform);
            var p = pause.root.transform;
            Txt(p, "Title", "ПАУЗА");
            pause.resumeButton = Btn(p, "Resume", "Продолжить", out _);
            pause.menuButton = Btn(p, "To menu", "Выйти в меню", out _);
            pause.musicSlider = Sld(p, "Музыка");
            pause.musicLabel = Txt(p, "Music label");
            pause.sfxSlider = Sld(p, "Звуки");
            pause.sfxLabel = Txt(p, "Sfx label");
            pause.shakeButton = Btn(p, "Shake", "", out pause.shakeLabel);
            pause.bobButton = Btn(p, "Bob", "", out pause.bobLabel);
            pause.sensitivityButton = Btn(p, "Sensitivity", "", out pause.sensitivityLabel);

            // Choice
            var choice = Ui("Choice Panel", canvas).AddComponent<ChoicePanel>();
            choice.root = Popup("Choice", choice.transform);
            var c = choice.root.transform;
            choice.portrait = Img(c, "Portrait");
            choice.titleText = Txt(c, "Title");
            choice.typeText = Txt(c, "Type");
            choice.rewardText = Txt(c, "Reward");
            choice.costText = Txt(c, "Cost");
            choice.infoText = Txt(c, "Info");
            choice.killButton = Btn(c, "Kill", "", out choice.killButtonText);
            choice.reviveButton = Btn(c, "Revive", "", out choice.reviveButtonText);

            // Combat
            var combat = Ui("Combat Panel", canvas).AddComponent<CombatPanel>();
            combat.root = Ui("Combat", combat.transform);
            var b = combat.root.transform;
            var enemyObject = Ui("Enemy", b);
            // This one EnemyController is shared: the combat panel shows it and CombatManager
            // receives the same instance.
            var enemy = enemyObject.AddComponent<EnemyController>();
            enemy.portrait = Img(enemyObject.transform, "Enemy portrait");
            enemy.nameText = Txt(enemyObject.transform, "Enemy name");
            enemy.hpFill = Img(enemyObject.transform, "Enemy HP fill");
            enemy.hpText = Txt(enemyObject.transform, "Enemy HP");
            combat.enemy = enemy;
            combat.enemyTypeText = Txt(b, "Enemy type");
            combat.enemyIntentText = Txt(b, "Enemy intent");
            combat.playerHpFill = Img(b, "Player HP fill");
            combat.playerHpText = Txt(b, "Player HP");
            // The cast holds because Ui always creates its object with a RectTransform.
            combat.handRoot = (RectTransform)Ui("Hand", b).transform;
            combat.cardPrefab = cardPrefab;
            combat.lowHpVignette = Img(b, "Low HP vignette");
            combat.bannerRoot = Ui("Banner", b);
            combat.bannerText = Txt(combat.bannerRoot.transform, "Banner text");
            // The banner starts hidden inside the combat root.
            combat.bannerRoot.SetActive(false);
            combat.hitFlash = Img(b, "Hit flash");
            combat.floatRoot = (RectTransform)Ui("Floats", b).transform;
            // Reuses the shared font, because float texts have no Text template here.
            combat.floatFont = _font;
            combat.logText = Txt(b, "Log");

            // Result
            var result = Ui("Result Panel", canvas).AddComponent<ResultPanel>();
            result.root = Popup("Result", result.transform);
            var r = result.root.transform;
            result.titleText = Txt(r, "Title");
            result.rewardText = Txt(r, "Reward");
            result.infoText = Txt(r, "Info");
            result.cardText = Txt(r, "Card");
            result.continueButton = Btn(r, "Continue", "Продолжить", out result.continueLabel);
            result.healButton = Btn(r, "Heal", "", out result.healLabel);

            // Deck
            var deck = Ui("Deck Screen", canvas).AddComponent<DeckScreen>();
            deck.root = Popup("Deck", deck.transform);
            var d = deck.root.transform;
            deck.titleText = Txt(d, "Title");
            deck.content = (RectTransform)Ui("Cards", d).transform;
            deck.cardPrefab = cardPrefab;
            deck.counterText = Txt(d, "Counter");
            deck.hintText = Txt(d, "Hint");
            deck.fightButton = Btn(d, "Fight", "В бой", out deck.fightLabel);
            deck.autoButton = Btn(d, "Auto", "Авто", out deck.autoLabel);
            deck.cancelButton = Btn(d, "Cancel", "Отмена", out deck.cancelLabel);

            // Collection
            var collection = Ui("Collection Screen", canvas).AddComponent<CollectionScreen>();
            collection.root = Popup("Collection", collection.transform);
            var k = collection.root.transform;
            Txt(k, "Title", "КОЛЛЕКЦИЯ");
            collection.content = (RectTransform)Ui("Cards", k).transform;
            collection.cardPrefab = cardPrefab;
            // Preset text; unlike the other collection texts it has a fixed string at build time.
            collection.emptyText = Txt(k, "Empty", "Коллекция пуста — оживи мема");
            collection.counterText = Txt(k, "Counter");
            collection.infoText = Txt(k, "Info");
            collection.burnButton = Btn(k, "Burn", "", out collection.burnLabel);
            collection.graveStyleButton = Btn(k, "Grave style", "", out collection.graveStyleLabel);
            collection.backButton = Btn(k, "Back", "Закрыть", out _);

            // ---------- managers ----------
            var managers = new GameObject("Managers");
            // Inactive like the other roots and listed last in the activation loop, after
            // everything it references.
            managers.SetActive(false);
            managers.AddComponent<GameManager>();
            managers.AddComponent<GameStateMachine>();
            managers.AddComponent<InputController>();
            var economy = managers.AddComponent<EconomyManager>();
            economy.likesTable = likes;
            var audio = managers.AddComponent<AudioManager>();
            // There are eleven keys, each with a 4410-sample mono clip at 44100 Hz, which is 0.1
            // s. Exploration and combat go to Music, keys starting with ui_ go to UI, and all
            // others go to Sfx: "step" lands in Sfx.
            foreach (var key in new[] { "ui_click", "ui_confirm", "ui_deny", "step", "exploration", "combat", "enemy_hit", "player_hit", "victory", "defeat", "heartbeat" })
                audio.clips.Add(new AudioManager.SoundClip
                {
                    key = key,
                    clip = AudioClip.Create(key, 4410, 1, 44100, false),
                    group = key == "exploration" || key == "combat" ? SoundGroup.Music : key.StartsWith("ui_") ? SoundGroup.UI : SoundGroup.Sfx
                });
            var cardPool = managers.AddComponent<CardPool>();
            var deckManager = managers.AddComponent<DeckManager>();
            var graveManager = managers.AddComponent<GraveManager>();
            // The list holds all six graves, sealed one included, and respawnDelay is 30.
            graveManager.graves = graves;
            graveManager.respawnDelay = 30f;
            var spawner = managers.AddComponent<MemSpawner>();
            spawner.memPrefab = memPrefab;
            spawner.database = db;
            spawner.mapping = mapping;
            var zones = managers.AddComponent<ZoneManager>();
            zones.playerRoot = player.transform;
            zones.economy = economy;
            zones.zones = zoneRoots;
            zones.boundaryZ = BoundaryZ;
            // The gate can only get its ZoneManager here, after both exist, since the gate was
            // built in the world section.
            gate.zones = zones;
            var styles = managers.AddComponent<GraveStyleManager>();
            // Style costs are 0, 20 and 60, matched by index to the three materials.
            styles.styles = new List<GraveStyleManager.GraveStyle>
            {
                new GraveStyleManager.GraveStyle { name = "Камень", cost = 0, material = materials[0] },
                new GraveStyleManager.GraveStyle { name = "Мрамор", cost = 20, material = materials[1] },
                new GraveStyleManager.GraveStyle { name = "Обсидиан", cost = 60, material = materials[2] }
            };
            // The stone renderers collected by Grave, one per grave.
            styles.targets = stones;
            styles.economy = economy;
            var dayNight = managers.AddComponent<DayNightCycle>();
            dayNight.sun = sun;
            // The same DayNightCycle is linked both to the sun light and to ZoneManager.
            zones.dayNight = dayNight;
            managers.AddComponent<PerformanceSettings>();
            managers.AddComponent<DirtBurst>().sprite = blank;
            managers.AddComponent<AmbientMotes>().sprite = blank;
            var uiManager = managers.AddComponent<UIManager>();
            uiManager.hudRoot = hudRoot;
            // The inner menu root, not the object that carries MainMenuPanel.
            uiManager.mainMenuRoot = menuPanel.root;

            // The profile added to the player earlier; CombatManager and SaveSystem share this
            // instance.
            var profile = player.GetComponent<PlayerProfile>();
            var combatManager = managers.AddComponent<CombatManager>();
            combatManager.panel = combat;
            combatManager.resultPanel = result;
            combatManager.enemy = enemy;
            combatManager.cardPool = cardPool;
            combatManager.profile = profile;
            combatManager.database = db;
            combatManager.economy = economy;
            combatManager.deckManager = deckManager;
            combatManager.deckScreen = deck;
            combatManager.zones = zones;
            combatManager.playerRoot = player.transform;

            // SaveSystem receives the same instances that the other managers use, so it works on
            // their live objects.
            var save = managers.AddComponent<SaveSystem>();
            save.economy = economy;
            save.cardPool = cardPool;
            save.profile = profile;
            save.database = db;
            save.playerRoot = player.transform;
            save.graveManager = graveManager;
            save.deckManager = deckManager;
            save.zoneManager = zones;
            save.graveStyles = styles;
            save.dayNight = dayNight;

            // World, player, UI and managers are activated in this order; the prefab root is left
            // out on purpose of staying inactive.
            foreach (var root in new[] { world, player, ui, managers }) root.SetActive(true);
        }

        /// <summary>
        /// Both the asset name and zoneId take the id. The boss flag, rarity bonus and tint are
        /// left to the caller.
        /// </summary>
        static ZoneData Zone(string id, string zoneName, int cost, float likesMultiplier, float hpMultiplier, float dropBonus, bool start)
        {
            var z = ScriptableObject.CreateInstance<ZoneData>();
            z.name = id;
            z.zoneId = id;
            z.zoneName = zoneName;
            z.unlockCost = cost;
            z.likesMultiplier = likesMultiplier;
            z.enemyHpMultiplier = hpMultiplier;
            z.cardDropBonus = dropBonus;
            z.isStartZone = start;
            return z;
        }

        /// <summary>
        /// SetParent with false keeps the new object's identity local transform, so it starts at
        /// the parent's origin until a position is set.
        /// </summary>
        static GameObject Child(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>A solid box: its collider placed at a world position.</summary>
        static BoxCollider Solid(GameObject go, Vector3 center, Vector3 size)
        {
            var box = go.AddComponent<BoxCollider>();
            // InverseTransformPoint turns the world centre into the object's local space, so
            // callers pass world coordinates. The size is not converted, so scale is taken as 1.
            // For example, the grave at (-2.5, 0, 2.2) with centre (-2.5, 0.7, 2.2) gets local (0,
            // 0.7, 0).
            box.center = go.transform.InverseTransformPoint(center);
            box.size = size;
            return box;
        }

        static GameObject Ui(string name, Transform parent)
        {
            // Created with a RectTransform from the start, which the RectTransform casts elsewhere
            // rely on.
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }

        static GameObject Popup(string name, Transform parent)
        {
            // A plain UI object that also gets UiPopIn.
            var go = Ui(name, parent);
            go.AddComponent<UiPopIn>();
            return go;
        }

        /// <summary>
        /// The text defaults to empty and always uses the shared _font, so Build must have set
        /// _font first.
        /// </summary>
        static Text Txt(Transform parent, string name, string text = "")
        {
            var t = Ui(name, parent).AddComponent<Text>();
            t.text = text;
            t.font = _font;
            return t;
        }

        static Image Img(Transform parent, string name)
        {
            return Ui(name, parent).AddComponent<Image>();
        }

        /// <summary>
        /// The Image is the button's target graphic. The label is a child named Label, returned
        /// through labelText so callers can keep or discard it.
        /// </summary>
        static Button Btn(Transform parent, string name, string label, out Text labelText)
        {
            var go = Ui(name, parent);
            var button = go.AddComponent<Button>();
            button.targetGraphic = go.AddComponent<Image>();
            labelText = Txt(go.transform, "Label", label);
            return button;
        }

        static Slider Sld(Transform parent, string name)
        {
            var go = Ui(name, parent);
            var slider = go.AddComponent<Slider>();
            // Only a Handle child is created and assigned; no fill or background rect is set.
            slider.handleRect = (RectTransform)Ui("Handle", go.transform).transform;
            return slider;
        }

        static Sprite Blank(string name)
        {
            // A 1x1 texture using its full rect with a centred pivot, named so the sprites can be
            // told apart.
            var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }
    }
}
