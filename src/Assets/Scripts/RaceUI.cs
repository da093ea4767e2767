/*
 * Builds the game's entire interface in code under one overlay canvas. It makes nine screens (main
 * menu, track select, settings, controls, wheels, credits, HUD, result and pause), and Show keeps
 * exactly one of them active. Buttons and sliders write straight into game.save and call back into
 * RaceGame. Update follows game.State to switch screens and rewrites the HUD text every frame. Key
 * rebinding spans two steps: a controls button arms pendingBind and captureFrame, and
 * CaptureBinding reads the key in a later Update.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace KrutoiPovorot
{
    /// <summary>
    /// Disables itself in Start when the game, its car or readiness is missing, so Update never
    /// runs against screens that were not built.
    /// </summary>
    public class RaceUI : MonoBehaviour
    {
        /// <summary>
        /// If left unassigned, Start falls back to the RaceGame on the same GameObject.
        /// </summary>
        public RaceGame game;
        /// <summary>
        /// Each shadow is a sibling of its button rather than a child, so it does not follow
        /// automatically. PinButton and the recovery toggle look the shadow up here to move or hide
        /// it together with its button.
        /// </summary>
        readonly Dictionary<UnityEngine.UI.Button, RectTransform> buttonShadows = new Dictionary<UnityEngine.UI.Button, RectTransform>();
        /// <summary>
        /// 0 means the left key is being captured, 1 the right key, 2 the pause key, and -1 means
        /// no capture is in progress.
        /// </summary>
        int pendingBind = -1;

        TMP_FontAsset font;
        /// <summary>
        /// Set only when Start created the font from the built-in font, so OnDestroy destroys only
        /// that generated asset and never an assigned or default font.
        /// </summary>
        bool generatedFont;
        RectTransform canvas;
        GameObject main, tracks, settings, controls, skins, credits, hud, result, pause;
        TMP_Text timer, pumpkins, speed, cameraLabel, hint, notice, countdown;
        TMP_Text resultText, wallet, trackRecord;
        Image wheel;
        TMP_Text[] skinLabels;
        Image[] skinImages;
        /// <summary>
        /// Starts at a value no RaceState member uses, so the first Update always sees a change and
        /// shows the screen for the current state.
        /// </summary>
        RaceState previous = (RaceState)(-1);
        TMP_Text[] percentages;
        TMP_Text[] levelLabels;
        Button[] levelButtons;
        TMP_Text[] bindLabels;
        TMP_Text bindStatus, mouseLabel, mainControlHelp, hudControlHelp;
        Button recoveryButton;
        TMP_Text recoveryLabel;
        /// <summary>
        /// Frame on which capture was armed; CaptureBinding ignores that frame so input from the
        /// same frame as the click is not read as the new key.
        /// </summary>
        int captureFrame;
        CanvasScaler canvasScaler;
        Color dark = new Color(.075f, .09f, .13f, .97f), panel = new Color(.14f, .17f, .23f, .98f), blue = new Color(.18f, .4f, .68f), orange = new Color(1f, .58f, .17f);
        /// <summary>
        /// Arms the two-press progress reset in BuildSettings.
        /// </summary>
        bool confirmReset;

        void Start()
        {
            if (!game) game = GetComponent<RaceGame>();
            // Bails out before building anything if the car or readiness check fails.
            if (!game || !game.car || !game.IsReady) { enabled = false; return; }
            font = game.uiFontAsset;
            // Font fallback chain: the asset assigned on the game, then an asset generated from
            // the built-in legacy font, then the TMP default. With none of them the component
            // stops.
            if (!font)
            {
                try
                {
                    font = TMP_FontAsset.CreateFontAsset(Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf"));
                    // Uses UnityEngine.Object's implicit bool, so this is true only if creation
                    // returned a live asset.
                    generatedFont = font;
                }
                catch (Exception e) { Debug.LogWarning("TMP fallback font: " + e.Message, this); }
            }
            if (!font) font = TMP_Settings.defaultFontAsset;
            if (!font) { Debug.LogError("Assign TMP Font Asset in Build Game and import TMP Essential Resources.", this); enabled = false; return; }

            GameObject c = new GameObject("Race Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            c.transform.SetParent(transform, false);
            c.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            // Sorting order 50 draws this canvas above overlay canvases with a lower order.
            c.GetComponent<Canvas>().sortingOrder = 50;
            CanvasScaler scaler = c.GetComponent<CanvasScaler>();
            canvasScaler = scaler;
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            // Wide screens match height (1) and narrower ones match width (0). For example,
            // 2560×1080 gives 2.37 ≥ 1.78, so 1; 1280×1024 gives 1.25, so 0. Update recomputes
            // this each frame so window resizes are followed.
            scaler.matchWidthOrHeight = UnityEngine.Screen.width / (float)Mathf.Max(1, UnityEngine.Screen.height) >= 16f / 9f ? 1 : 0;
            canvas = (RectTransform)c.transform;
            // Buttons need an EventSystem to receive clicks, so one is created with the Input
            // System UI module when the scene has none.
            if (!FindFirstObjectByType<EventSystem>()) { var e = new GameObject("EventSystem", typeof(EventSystem)); e.transform.SetParent(transform); e.AddComponent<InputSystemUIInputModule>(); }

            // Every screen must exist before RefreshBindings writes labels from BuildMenu,
            // BuildControls and BuildHUD, and before Show toggles all nine screens.
            BuildMenu(); BuildTracks(); BuildSettings(); BuildControls(); BuildSkins(); BuildCredits(); BuildHUD(); BuildResult(); BuildPause(); RefreshBindings(); Show(main);
        }

        /// <summary>
        /// Anchors at the parent's center, so x and y are offsets from that center and w and h are
        /// in reference-resolution units.
        /// </summary>
        RectTransform Rect(string name, Transform parent, float x, float y, float w, float h)
        { var g = new GameObject(name, typeof(RectTransform)); g.transform.SetParent(parent, false); var r = (RectTransform)g.transform; r.anchorMin = r.anchorMax = new Vector2(.5f, .5f); r.anchoredPosition = new Vector2(x, y); r.sizeDelta = new Vector2(w, h); return r; }
        Image Box(Transform parent, string name, float x, float y, float w, float h, Color color) { var img = Rect(name, parent, x, y, w, h).gameObject.AddComponent<Image>(); img.color = color; return img; }
        /// <summary>
        /// Auto-size runs from the given size down to 65% of it, but never below 14; size 30 gives
        /// a minimum of 19.5, and size 21 gives 13.65, clamped to 14. raycastTarget is off so text
        /// never blocks clicks meant for the button under it.
        /// </summary>
        TMP_Text Label(Transform parent, string text, float x, float y, float w, float h, int size = 30, Color? color = null)
        { var t = Rect(text, parent, x, y, w, h).gameObject.AddComponent<TextMeshProUGUI>(); t.text = text; t.font = font; t.fontSize = size; t.fontStyle = FontStyles.Bold; t.alignment = TextAlignmentOptions.Center; t.color = color ?? Color.white; t.raycastTarget = false; t.enableWordWrapping = true; t.enableAutoSizing = true; t.fontSizeMax = size; t.fontSizeMin = Mathf.Max(14, size * .65f); return t; }
        Button Button(Transform parent, string text, float x, float y, float w, float h, Action action, bool accent = false)
        {
            // The shadow is created first so it sits earlier among siblings and draws behind the
            // button: 5 units lower, 4 wider and 8 taller.
            var shadow = Box(parent, text, x, y - 5, w + 4, h + 8, new Color(0, 0, 0, .45f));
            var img = Box(parent, text, x, y, w, h, accent ? blue : panel);
            var outline = img.gameObject.AddComponent<Outline>();
            outline.effectColor = accent ? orange : new Color(.35f, .47f, .63f);
            outline.effectDistance = new Vector2(2, -2);
            var b = img.gameObject.AddComponent<Button>(); b.targetGraphic = img;
            buttonShadows[b] = shadow.rectTransform;
            var c = b.colors; c.highlightedColor = new Color(1f, .8f, .5f); c.pressedColor = new Color(.7f, .7f, .7f); b.colors = c;
            Label(img.transform, text, 0, 0, w - 20, h);
            // Every click plays game.Click first; action may be null for buttons whose callers add
            // their own listener afterwards.
            b.onClick.AddListener(() => { game.Click(); action?.Invoke(); });
            return b;
        }
        /// <summary>
        /// The root is stretched to the canvas and starts inactive, so nothing shows until Show
        /// picks it. An empty title adds no label.
        /// </summary>
        GameObject Screen(string name, string title, bool dim = true)
        { var root = Rect(name, canvas, 0, 0, 1920, 1080); Stretch(root); if (dim) Stretch(Box(root, "Dim", 0, 0, 1920, 1080, new Color(.025f, .04f, .07f, .86f)).rectTransform); if (!string.IsNullOrEmpty(title)) Label(root, title, 0, 400, 1500, 120, 68); root.gameObject.SetActive(false); return root.gameObject; }
        void Show(GameObject target)
        {
            // Leaving the controls screen cancels any half-done key capture so the game is not
            // left in capture mode.
            if (target != controls && game)
            {
                pendingBind = -1;
                game.CapturingBinding = false;
            }
            if (target == controls) RefreshBindings();
            // Null entries are skipped, and every screen except the target is deactivated.
            foreach (var o in new[] { main, tracks, settings, controls, skins, credits, hud, result, pause }) if (o) o.SetActive(o == target);
        }
        static void Stretch(RectTransform rt) { rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.offsetMin = rt.offsetMax = Vector2.zero; }
        static void Pin(RectTransform rt, Vector2 anchor, Vector2 position)
        {
            rt.anchorMin = rt.anchorMax = anchor;
            rt.anchoredPosition = position;
        }
        /// <summary>
        /// Keeps the shadow 5 units under its button, the same offset Button uses.
        /// </summary>
        void PinButton(Button button, Vector2 anchor, Vector2 position)
        {
            Pin(button.transform as RectTransform, anchor, position);
            if (buttonShadows.TryGetValue(button, out var shadow))
                Pin(shadow, anchor, position + Vector2.down * 5f);
        }
        void BuildMenu()
        {
            main = Screen("Main menu", "", false); Stretch(Box(main.transform, "Background tint", 0, 0, 1920, 1080, new Color(.02f, .04f, .07f, .18f)).rectTransform);
            var sidebar = Box(main.transform, "Menu sidebar", 0, 0, 640, 1080, new Color(.035f, .055f, .09f, .92f));
            // Anchored to the left edge at full height with a width of 640 and centered at x=320,
            // so the sidebar spans 0–640. The items below are pinned at x=320 to center them in
            // it.
            sidebar.rectTransform.anchorMin = new Vector2(0, 0); sidebar.rectTransform.anchorMax = new Vector2(0, 1); sidebar.rectTransform.sizeDelta = new Vector2(640, 0); sidebar.rectTransform.anchoredPosition = new Vector2(320, 0);
            Vector2 leftAnchor = new Vector2(0f, .5f);
            var title = Label(main.transform, "КРУТОЙ\nПОВОРОТ", 0, 0, 600, 170, 62, orange); Pin(title.rectTransform, leftAnchor, new Vector2(320, 350));
            var subtitle = Label(main.transform, "ТЫ — РУЛЬ", 0, 0, 600, 60, 26); Pin(subtitle.rectTransform, leftAnchor, new Vector2(320, 225));
            PinButton(Button(main.transform, "ИГРАТЬ", 0, 0, 500, 82, () => { RefreshTracks(); Show(tracks); }, true), leftAnchor, new Vector2(320, 110));
            PinButton(Button(main.transform, "РУЛИ", 0, 0, 500, 82, () => { RefreshSkins(); Show(skins); }), leftAnchor, new Vector2(320, 0));
            PinButton(Button(main.transform, "НАСТРОЙКИ", 0, 0, 500, 82, () => Show(settings)), leftAnchor, new Vector2(320, -110));
            PinButton(Button(main.transform, "РАЗРАБОТЧИКИ", 0, 0, 500, 82, () => Show(credits)), leftAnchor, new Vector2(320, -220));
            PinButton(Button(main.transform, "ВЫХОД", 0, 0, 500, 82, () => Application.Quit()), leftAnchor, new Vector2(320, -330));
            mainControlHelp = Label(main.transform, "", 0, 0, 600, 65, 21);
            // Bottom-left corner; its text comes from RaceGame bindings via RefreshBindings.
            Pin(mainControlHelp.rectTransform, Vector2.zero, new Vector2(320, 65));
            var camHelp = Label(main.transform, "КАМЕРЫ МЕНЯЮТ ПРАВИЛА", 0, 0, 1000, 80, 28);
            // Anchored to the bottom-right corner, 540 units in from the right.
            Pin(camHelp.rectTransform, Vector2.right, new Vector2(-540, 75));
        }
        void BuildTracks()
        {
            tracks = Screen("Track select", "ВЫБОР УРОВНЯ", true);
            levelLabels = new TMP_Text[3]; levelButtons = new Button[3];
            string[] d = { "5 поворотов\nОбучающая трасса", "7 поворотов\nБольше смен ракурса", "12 поворотов\nТехнический маршрут" };
            for (int i = 0; i < 3; i++)
            {
                // id copies i because a C# for-loop variable is shared across iterations, so a
                // lambda capturing i would see 3 when clicked. Cards sit at x = -570, 0 and 570.
                int id = i; float x = (i - 1) * 570;
                Box(tracks.transform, "Level card", x, 20, 520, 540, panel);
                Label(tracks.transform, "0" + (i + 1), x, 220, 450, 90, 66, orange);
                Label(tracks.transform, RaceGame.LevelNames[i], x, 110, 480, 80, 37);
                Label(tracks.transform, d[i], x, 0, 450, 120, 27);
                levelLabels[i] = Label(tracks.transform, "", x, -110, 460, 90, 24);
                levelButtons[i] = Button(tracks.transform, "СТАРТ", x, -220, 430, 75, () => game.LoadLevel(id), true);
            }
            Label(tracks.transform, "Если уровень недоступен: создай сцены кнопкой CREATE 3 LEVELS в Build Game.", 0, -360, 1700, 70, 25);
            Button(tracks.transform, "НАЗАД", -680, -460, 300, 70, () => Show(main));
        }
        /// <summary>
        /// For each of the three levels, START is clickable only when the level is available. The
        /// label shows the record only when the best time is above 0; an unavailable level shows
        /// the missing-scene text instead.
        /// </summary>
        void RefreshTracks(){for(int i=0;i<3;i++){bool a=game.IsLevelAvailable(i);levelButtons[i].interactable=a;float b=game.GetBestTime(i);levelLabels[i].text=a? (b>0?"Рекорд: "+FormatTime(b):"Рекорда пока нет"): "СЦЕНА ЕЩЁ НЕ СОЗДАНА";}}
        void BuildSettings()
        {
            settings = Screen("Settings", "НАСТРОЙКИ", true);
            Box(settings.transform, "Settings panel", 0, 0, 1100, 650, panel);
            percentages = new TMP_Text[3];
            // Slider changes go straight into game.save; they are written to disk only when НАЗАД
            // calls game.Save.
            AddSlider("МУЗЫКА", 200, game.save.music, 0, v => game.save.music = v);
            AddSlider("ЭФФЕКТЫ", 70, game.save.sfx, 1, v => game.save.sfx = v);
            AddSlider("ОКРУЖЕНИЕ", -60, game.save.ambience, 2, v => game.save.ambience = v);
            // Passes a null action and then adds its own listener, which needs the label text
            // found below.
            var hints = Button(settings.transform, "ПОДСКАЗКИ ПОВОРОТОВ", 0, -180, 800, 75, null);
            var hintsText = hints.GetComponentInChildren<TMP_Text>();
            hintsText.text = "ПОДСКАЗКИ: " + (game.save.hints ? "ВКЛ" : "ВЫКЛ");
            hints.onClick.AddListener(() => { game.save.hints=!game.save.hints; hintsText.text="ПОДСКАЗКИ: "+(game.save.hints?"ВКЛ":"ВЫКЛ"); });
            Button(settings.transform, "УПРАВЛЕНИЕ", 0, -285, 800, 75, () => Show(controls), true);
            // The first press only arms confirmReset and changes the label. The second press calls
            // game.ResetProgress and disarms it.
            var reset=Button(settings.transform,"СБРОС ПРОГРЕССА",0,-390,650,60,null,true); reset.onClick.AddListener(()=>{if(!confirmReset){confirmReset=true;reset.GetComponentInChildren<TMP_Text>().text="НАЖМИ ЕЩЁ РАЗ ДЛЯ СБРОСА";}else{game.ResetProgress();confirmReset=false;reset.GetComponentInChildren<TMP_Text>().text="ПРОГРЕСС СБРОШЕН";}});
            Button(settings.transform, "НАЗАД", 0, -480, 350, 65, () => { game.Save(); Show(main); });
        }
        void BuildControls()
        {
            controls = Screen("Controls", "УПРАВЛЕНИЕ", true);
            Box(controls.transform, "Controls panel", 0, 0, 1100, 650, panel);
            Label(controls.transform, "Нажми кнопку и затем нужную клавишу", 0, 270, 1000, 70, 27);
            bindLabels = new TMP_Text[3];
            string[] actions = { "ПОВОРОТ ВЛЕВО", "ПОВОРОТ ВПРАВО", "ПАУЗА" };
            for (int i = 0; i < 3; i++)
            {
                int id = i;
                // Rows sit at y = 160, 50 and -60.
                float y = 160 - i * 110;
                Label(controls.transform, actions[i], -260, y, 490, 75, 28);
                var button = Button(controls.transform, "", 270, y, 430, 75,
                    () =>
                    {
                        // Only arms capture: the key itself is read later by CaptureBinding from
                        // Update.
                        pendingBind = id;
                        captureFrame = Time.frameCount;
                        // Game-side flag kept true for as long as a key is being captured; every
                        // path that ends capture sets it back to false.
                        game.CapturingBinding = true;
                        bindStatus.text =
                            "Нажми клавишу. ESC — отмена (кроме назначения паузы).";
                        RefreshBindings();
                    }, true);
                bindLabels[i] = button.GetComponentInChildren<TMP_Text>();
            }
            var mouse = Button(controls.transform, "", 0, -175, 900, 70,
                () =>
                {
                    // Toggling mouse steering saves at once, unlike the audio sliders.
                    game.save.mouseSteering = !game.save.mouseSteering;
                    game.Save();
                    RefreshBindings();
                });
            mouseLabel = mouse.GetComponentInChildren<TMP_Text>();
            Button(controls.transform, "СБРОСИТЬ УПРАВЛЕНИЕ", 0, -275, 900, 65,
                () =>
                {
                    // Restores the default keys and mouse steering, cancels any pending capture,
                    // and applies the bindings to the game before saving.
                    pendingBind = -1; game.CapturingBinding = false;
                    game.save.leftKey = "A";
                    game.save.rightKey = "D";
                    game.save.pauseKey = "Escape";
                    game.save.mouseSteering = true;
                    game.ApplyControlBindings();
                    game.Save();
                    RefreshBindings();
                    bindStatus.text = "Управление восстановлено";
                }, false);
            // Created after the buttons above, which is safe because their lambdas read bindStatus
            // only when clicked.
            bindStatus = Label(controls.transform,
                "Колёсико мыши — камеры. ЛКМ на руле — вращение.",
                0, -365, 1500, 70, 24);
            Button(controls.transform, "НАЗАД", -680, -465, 350, 70, () =>
            { game.Save(); Show(settings); }, false);
        }
        void RefreshBindings()
        {
            if (!game) return;
            // Called before the key strings are read, so the saved bindings pass through
            // RaceControls.Ensure first.
            RaceControls.Ensure(game.save);

            var keys = new[] { game.save.leftKey, game.save.rightKey, game.save.pauseKey };
            // The row being captured shows the prompt, and the others show their current key.
            if (bindLabels != null)
                for (int i = 0; i < bindLabels.Length; i++)
                    if (bindLabels[i])
                        bindLabels[i].text = i == pendingBind
                            ? "НАЖМИ КЛАВИШУ..."
                            : RaceControls.Display(keys[i]);

            if (mouseLabel)
                mouseLabel.text = "РУЛЬ МЫШЬЮ: " +
                    (game.save.mouseSteering ? "ВКЛ" : "ВЫКЛ");

            var steering = RaceControls.Display(game.save.leftKey) + " / "
                + RaceControls.Display(game.save.rightKey);
            if (mainControlHelp)
                mainControlHelp.text = steering + " — РУЛЬ   •   "
                    + RaceControls.Display(game.save.pauseKey) + " — ПАУЗА";
            // The HUD hint mentions mouse steering only when it is enabled.
            if (hudControlHelp)
                hudControlHelp.text = steering + (game.save.mouseSteering
                    ? "   или вращай руль мышью"
                    : " — руление");
        }
        void CaptureBinding()
        {
            // Does nothing without an armed capture, or on the frame it was armed.
            if (pendingBind < 0 ||
                Time.frameCount <= captureFrame)
                return;
            if (!RaceControls.TryCapture(out string key)) return;
            // Escape cancels capture for the left and right keys only, so Escape can still be
            // assigned to pause (index 2).
            if (key == "Escape" && pendingBind != 2)
            { pendingBind = -1; game.CapturingBinding = false;
              bindStatus.text = "Назначение отменено";
              RefreshBindings(); return; }
            var keys = new[] { game.save.leftKey, game.save.rightKey,
                game.save.pauseKey };
            // A key already held by another action is rejected and capture stays armed, so the
            // player can press a different key.
            for (int i = 0; i < keys.Length; i++)
                if (i != pendingBind && keys[i] == key)
                { bindStatus.text = "Эта клавиша уже занята. Выбери другую.";
                  return; }
            if (pendingBind == 0) game.save.leftKey = key;
            else if (pendingBind == 1) game.save.rightKey = key;
            else game.save.pauseKey = key;
            pendingBind = -1;
            game.CapturingBinding = false;
            // The new key is applied to the game before saving, then the labels are redrawn with
            // pendingBind cleared.
            game.ApplyControlBindings();
            game.Save();
            RefreshBindings();
            bindStatus.text = "Сохранено";
        }
        void AddSlider(string name,float y,float value,int index,Action<float> action)
        { Label(settings.transform,name,-180,y+40,650,45,28); var sb=Box(settings.transform,name,-50,y-10,650,22,dark); var slider=sb.gameObject.AddComponent<Slider>(); slider.minValue=0;slider.maxValue=1;var h=Box(sb.transform,"Handle",0,0,38,46,blue);slider.handleRect=h.rectTransform;slider.targetGraphic=h;slider.value=value;percentages[index]=Label(settings.transform,Mathf.RoundToInt(value*100)+"%",400,y-10,150,60,30);slider.onValueChanged.AddListener(v=>{action(v);percentages[index].text=Mathf.RoundToInt(v*100)+"%";});}
        void BuildSkins()
        {
            skins = Screen("Wheels", "ВЫБОР РУЛЯ", true);
            wallet = Label(skins.transform, "", 0, 280, 1200, 60, 30, orange);
            skinLabels = new TMP_Text[3];
            skinImages = new Image[3];
            for (int i = 0; i < 3; i++) {
                // Cards sit at x = -480, 0 and 480, and each whole card is a button that selects
                // its wheel.
                int id = i; float x = (i - 1) * 480;
                var card = Button(skins.transform, "", x, 0, 400, 380, () => {
                    game.SelectWheel(id); RefreshSkins();
                });
                // An image is added only when a sprite exists for that index, so skinImages
                // entries can stay null; RefreshSkins checks for that.
                if (i < game.wheelSkins.Length && game.wheelSkins[i]) {
                    var img = Box(card.transform, "Wheel", 0, 35, 235, 235, Color.white);
                    img.sprite = game.wheelSkins[i]; img.preserveAspect = true;
                    img.raycastTarget = false;
                    skinImages[i] = img;
                }
                skinLabels[i] = Label(card.transform, "", 0, -125, 370, 90, 25);
            }
            Button(skins.transform, "НАЗАД", 0, -410, 350, 75, () => Show(main));
        }
        /// <summary>
        /// The 50 and 150 counts are label text only; whether a wheel is open is decided by
        /// game.WheelUnlocked. Locked wheels show darkened.
        /// </summary>
        void RefreshSkins() { wallet.text=string.Format("ТЫКВЫ: {0}    •    ВСЕГО ЗАРАБОТАНО: {1}",game.save.wallet,game.save.lifetime); for(int i=0;i<3;i++){bool unlocked=game.WheelUnlocked(i);skinLabels[i].text=unlocked?(game.save.selectedWheel==i?"ВЫБРАН":"ВЫБРАТЬ"):"ЗАКРЫТО\nНужно всего "+(i==1?50:150)+" тыкв";if(skinImages[i])skinImages[i].color=unlocked?Color.white:new Color(.2f,.2f,.2f);}}
        static string DeveloperName(string value)
        {
            // Null, empty or whitespace-only names show a placeholder instead of a blank row.
            return string.IsNullOrWhiteSpace(value) ? "Имя не указано" : value;
        }

        void BuildCredits()
        {
            credits = Screen("Developers", "РАЗРАБОТЧИКИ", true);
            Box(credits.transform, "Credits panel", 0, 0, 1400, 650, panel);

            string[] roles =
            {
                "3D-ХУДОЖНИК",
                "2D-ХУДОЖНИК",
                "ПРОГРАММИСТ",
                "ГЕЙМДИЗАЙНЕР",
                "МУЗЫКАНТ"
            };
            string[] names =
            {
                game.artist3D,
                game.artist2D,
                game.programmer,
                game.gameDesigner,
                game.musician
            };

            for (int i = 0; i < roles.Length; i++)
            {
                // Five rows at y = 240, 135, 30, -75 and -180.
                float y = 240 - i * 105;
                Label(credits.transform, roles[i], -360, y, 600, 70, 28, orange);
                Label(credits.transform, DeveloperName(names[i]), 340, y, 650, 75, 31);
            }

            Button(credits.transform, "НАЗАД", -680, -445, 350, 75, () => Show(main));
        }
        /// <summary>
        /// A 100-tall bar pinned to the top edge at anchorX, with its center 90 below the top;
        /// anchorX 0, 0.5 and 1 give the left, center and right panels.
        /// </summary>
        RectTransform TopPanel(string name, float anchorX, float x, float width)
        {
            var img = Box(hud.transform, name, 0, 0, width, 100, dark);
            Pin(img.rectTransform, new Vector2(anchorX, 1), new Vector2(x, -90));
            var outline = img.gameObject.AddComponent<Outline>();
            outline.effectColor = blue;
            outline.effectDistance = new Vector2(2, -2);
            return img.rectTransform;
        }
        void BuildHUD()
        {
            hud = Screen("HUD", "", false);
            var left = TopPanel("Timer panel", 0, 240, 400);
            var center = TopPanel("Camera panel", .5f, 0, 360);
            var right = TopPanel("Pumpkin panel", 1, -240, 400);
            timer = Label(left, "00:00.00", 0, 0, 390, 90, 42);
            cameraLabel = Label(center, "", 0, 0, 350, 90, 27);
            if (game.pumpkinIcon)
            {
                var icon = Box(right, "Pumpkin", -130, 0, 70, 70, Color.white);
                icon.sprite = game.pumpkinIcon;
                icon.preserveAspect = true;
                icon.raycastTarget = false;
            }
            pumpkins = Label(right, "0", 35, 0, 250, 90, 42, orange);
            hint = Label(hud.transform, "", 0, 0, 900, 90, 43, orange);
            Pin(hint.rectTransform, new Vector2(.5f, 1), new Vector2(0, -200));
            notice = Label(hud.transform, "", 0, 0, 900, 90, 43);
            Pin(notice.rectTransform, new Vector2(.5f, 1), new Vector2(0, -290));
            countdown = Label(hud.transform, "", 0, 0, 500, 230, 150, orange);
            // Hidden together with its shadow after creation; Update shows both only while an
            // assist offer is visible during a race.
            recoveryButton = Button(hud.transform, "", 0, -280, 850, 75,
                () => { if (game.carAssist) game.carAssist.ConfirmPush(); }, true);
            recoveryLabel = recoveryButton.GetComponentInChildren<TMP_Text>();
            recoveryButton.gameObject.SetActive(false);
            if (buttonShadows.TryGetValue(recoveryButton, out var recoveryShadow))
                recoveryShadow.gameObject.SetActive(false);
            var wheelInput = Rect("Wheel input", hud.transform, 0, 0, 310, 310);
            Pin(wheelInput, Vector2.zero, new Vector2(360, 215));
            // A nearly transparent image covers the wheel area so it has a Graphic for UI
            // raycasts, used by the attached WheelDrag.
            wheelInput.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, .01f);
            wheelInput.gameObject.AddComponent<WheelDrag>().game = game;
            wheel = Box(wheelInput, "Wheel visual", 0, 0, 310, 310, Color.white);
            // The visible wheel does not take raycasts, so pointer hits land on the input rect
            // behind it.
            wheel.raycastTarget = false;
            wheel.preserveAspect = true;
            var sp = Box(hud.transform, "Speed panel", 0, 0, 500, 90, dark);
            Pin(sp.rectTransform, new Vector2(1, 0), new Vector2(-310, 120));
            speed = Label(sp.transform, "", 0, 0, 490, 85, 32);
            hudControlHelp = Label(hud.transform, "", 0, 0, 700, 40, 22);
            Pin(hudControlHelp.rectTransform, Vector2.zero, new Vector2(360, 30));
            var pauseButton = Button(hud.transform, "ПАУЗА", 0, 0, 270, 65, () => game.Pause());
            PinButton(pauseButton, new Vector2(1, 0), new Vector2(-170, 255));
        }
        void BuildResult()
        { result = Screen("Result", "РЕЗУЛЬТАТ", true); Box(result.transform, "Results panel", 0, 0, 1000, 650, panel); resultText = Label(result.transform, "", 0, 0, 900, 610, 32); Button(result.transform, "ЕЩЁ РАЗ", -560, -430, 460, 85, () => game.StartRace(), true); Button(result.transform, "МЕНЮ", 0, -430, 430, 85, () => game.MainMenu()); Button(result.transform, "СЛЕДУЮЩИЙ", 560, -430, 460, 85, () => game.LoadLevel((game.currentLevelIndex + 1) % 3)); }
        void BuildPause()
        { pause = Screen("Pause", "ПАУЗА", true); Button(pause.transform, "ПРОДОЛЖИТЬ", 0, 100, 550, 85, () => game.Pause(), true); Button(pause.transform, "НАЧАТЬ ЗАНОВО", 0, -20, 550, 85, () => game.StartRace()); Button(pause.transform, "МЕНЮ", 0, -140, 550, 85, () => game.MainMenu()); }

        void Update()
        {
            if (!game || !hud) return;
            // Key capture is polled before anything else each frame.
            CaptureBinding();
            if (canvasScaler) canvasScaler.matchWidthOrHeight = UnityEngine.Screen.width / (float)Mathf.Max(1, UnityEngine.Screen.height) >= 16f / 9f ? 1 : 0;
            // The screen switches only when the state changes, so clicks that open sub-menus are
            // not undone on the next frame.
            if (previous != game.State)
            {
                previous = game.State;
                if (previous == RaceState.Menu) Show(main);
                else if (previous == RaceState.Racing || previous == RaceState.Countdown) Show(hud);
                else if (previous == RaceState.Paused) Show(pause);
                else if (previous == RaceState.Finished)
                { Show(result); resultText.text = string.Format("ВРЕМЯ    {0}\n\nТЫКВ СОБРАНО    {1}\n\nНАГРАДА ЗА ТЫКВЫ    {2}\n\nОШИБОК    {3}\n\nМНОЖИТЕЛЬ    ×{4:0.0}\n\nСЧЁТ    {5}\n\nВ КОШЕЛЁК    +{6}",FormatTime(game.RaceTime),game.CollectedItems,game.Collected,game.Errors,game.Multiplier,game.Score,game.Pumpkins); }
            }
            // The recovery button is offered only while racing and only when the car assist
            // reports a visible offer.
            bool assistOffer = game.State == RaceState.Racing &&
                game.carAssist && game.carAssist.OfferVisible;
            if (recoveryButton)
            {
                recoveryButton.gameObject.SetActive(assistOffer);
                if (buttonShadows.TryGetValue(recoveryButton, out var shadow))
                    shadow.gameObject.SetActive(assistOffer);
                if (assistOffer)
                    recoveryLabel.text = "ЗАСТРЯЛ?  [" +
                        RaceControls.Display(game.carAssist.RecoveryKey) +
                        "]  ТОЛКНУТЬ НАЗАД";
            }
            // HUD text is rewritten every frame, even while another screen shows. The notice uses
            // unscaled time, so it still expires while the time scale changes. The countdown
            // rounds up, so 2.3 shows "3" and 0.01 shows "1".
            timer.text = FormatTime(game.RaceTime); pumpkins.text = game.Pumpkins.ToString();speed.text=string.Format("СКОРОСТЬ  {0:0.0} ед/с",game.car.CurrentSpeed); cameraLabel.text = string.Format("КАМЕРА {0:00}  /  {1:00}", game.CameraIndex + 1, game.cameras.Length); hint.text = game.save.hints&&game.HasHint?(game.HintLeft?"← ПОВОРОТ НАЛЕВО":"ПОВОРОТ НАПРАВО →"):""; notice.text=Time.unscaledTime<game.NoticeUntil?game.Notice:""; notice.color=game.NoticePositive?new Color(.4f,1,.5f):new Color(1,.3f,.2f); countdown.text=game.State==RaceState.Countdown?Mathf.CeilToInt(game.Countdown).ToString():"";
            // Clamps an out-of-range saved wheel index; with no skins the index is 0 and the
            // sprite is left unchanged.
            int skinIndex = Mathf.Clamp(game.save.selectedWheel, 0, Mathf.Max(0, game.wheelSkins.Length - 1));
            if (game.wheelSkins.Length > 0) wheel.sprite = game.wheelSkins[skinIndex];
            wheel.rectTransform.localRotation = Quaternion.Euler(0, 0, game.WheelAngle);
        }
        /// <summary>
        /// Minutes, seconds and hundredths, truncated. For example, 75.456 gives c=75, so 01:15,
        /// and (int)7545.6 % 100 gives 45, so the result is "01:15.45".
        /// </summary>
        static string FormatTime(float t) { int c = (int)t; return string.Format("{0:00}:{1:00}.{2:00}", c / 60, c % 60, (int)(t * 100) % 100); }
        void OnDestroy()
        { if (game) game.CapturingBinding = false; if (generatedFont && font) { if (font.atlasTextures != null) foreach (var t in font.atlasTextures) if (t) Destroy(t); if (font.material) Destroy(font.material); Destroy(font); } }
    }
}
