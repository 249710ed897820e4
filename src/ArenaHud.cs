/*
 * Builds the whole match HUD in code at runtime. It creates a screen-space canvas whose "safe"
 * rect follows Screen.safeArea, and fills it with panels, labels, fill bars, a virtual stick and
 * aim pad, action buttons and a modal overlay. Initialize must run once with the owning
 * MatchManager before anything else, because it assigns every field that Update and SetVisible
 * read. After that, Update polls the match each frame and rewrites texts, fill amounts, visibility
 * and stick and label positions. Button callbacks write straight back into the match or into the
 * player's command flags.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SnowballSquad
{
    public sealed class ArenaHud : MonoBehaviour
    {
        MatchManager match;
        Canvas canvas;
        /// <summary>
        /// safe is the parent of almost every element, so narrowing its anchors in SetSafeArea
        /// moves the whole layout inside notches and rounded corners.
        /// </summary>
        RectTransform safe, movePad, moveKnob, aimPad, modal, playerLabel, enemyLabel;
        Text timer, state, playerHp, enemyHp, chargeText, dashText, wallText, modalTitle, modalBody, rematchLabel, fps, hint, soundLabel, hapticLabel;
        Image playerFill, enemyFill, chargeFill;
        Button dashButton, wallButton, rematchButton;
        GameObject shade;
        Font font;
        Sprite round, circle;
        /// <summary>
        /// The safe area last applied, so Update recomputes anchors only when Screen.safeArea
        /// actually changes.
        /// </summary>
        Rect lastSafe;
        /// <summary>
        /// Frame-time accumulators for the roughly one-second FPS window in Update.
        /// </summary>
        float fpsTime;
        int fpsFrames;
        /// <summary>
        /// Fixed once in Initialize; it picks the reference resolution, pad and button sizes and
        /// positions, font sizes and the hint and button texts.
        /// </summary>
        bool mobileLayout;
        readonly Color ink = new Color(0.07f, 0.17f, 0.23f), muted = new Color(0.34f, 0.47f, 0.53f), paper = new Color(0.97f, 0.99f, 1f, .94f);
        /// <summary>
        /// Every rect created by Action is appended here and never removed; BlocksGameplay
        /// hit-tests against this list.
        /// </summary>
        readonly List<RectTransform> blocked = new List<RectTransform>();
        Button menuButton;
        Text pauseLabel, playerName, enemyName, locationLabel, modalLocation, buffLabel;
        RectTransform buffPanel;
        /// <summary>
        /// Filled in index order 0 to 2, so button i maps to match.Allies[i] in Update.
        /// </summary>
        readonly List<Button> squadButtons = new List<Button>();
        /// <summary>
        /// Frames divided by unscaled seconds, refreshed about once per second by Update; it stays
        /// 0 until the first window completes.
        /// </summary>
        public float AverageFps { get; private set; }
        /// <summary>
        /// Requires Initialize to have run, because canvas is only assigned there.
        /// </summary>
        public void SetVisible(bool visible) { canvas.gameObject.SetActive(visible); }

        public void Initialize(MatchManager owner)
        {
            match = owner;
            // Label reads this field, so it has to be loaded before the first Label call below.
            font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            // The "--touch-preview" command-line flag lets a non-mobile build use the mobile
            // layout.
            mobileLayout = Application.isMobilePlatform ||
                System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "--touch-preview") >= 0;
            // Radius 14 on a 64-pixel texture gives rounded corners for sliced panels; radius 32,
            // half the size, makes a full circle for the pads.
            round = CreateRoundedSprite(64, 14f);
            circle = CreateRoundedSprite(64, 32f);
            var root = new GameObject("Arena HUD", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            root.transform.SetParent(transform);
            canvas = root.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            CanvasScaler scaler = root.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // A height match of 1 on mobile scales by screen height only; 0.5 on desktop blends
            // width and height.
            scaler.referenceResolution = mobileLayout ? new Vector2(1280, 720) : new Vector2(1600, 900); scaler.matchWidthOrHeight = mobileLayout ? 1f : .5f;
            // Starts stretched over the whole canvas; SetSafeArea at the end narrows its anchors.
            safe = Rect("Safe area", root.transform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            // Buttons need an EventSystem to receive clicks, so one is added only when none
            // exists, which avoids duplicates.
            if (FindFirstObjectByType<EventSystem>() == null)
            {
                var events = new GameObject("Touch and mouse UI", typeof(EventSystem), typeof(StandaloneInputModule));
                events.transform.SetParent(transform);
            }
            RectTransform topLeft = Panel("Brand", safe, new Vector2(0, 1), new Vector2(238, 66), new Vector2(28, -23), paper);
            Label("SNOWBALL", topLeft, new Vector2(16, -7), new Vector2(210, 29), 24, ink, FontStyle.Bold, TextAnchor.MiddleLeft);
            locationLabel = Label("", topLeft, new Vector2(17, -36), new Vector2(214, 20), 11, muted, FontStyle.Bold, TextAnchor.MiddleLeft);
            // Panel puts the pivot at the top-left corner, so with anchor x 0.5 an offset of minus
            // half the width centres it: 134 wide at -67.
            RectTransform clock = Panel("Clock", safe, new Vector2(.5f, 1), new Vector2(134, 70), new Vector2(-67, -22), ink);
            timer = Label("2:00", clock, new Vector2(0, -2), new Vector2(134, 40), 32, Color.white, FontStyle.Bold, TextAnchor.MiddleCenter);
            state = Label("LOCAL DUEL", clock, new Vector2(0, -44), new Vector2(134, 15), 10, new Color(.65f, .85f, .88f), FontStyle.Bold, TextAnchor.MiddleCenter);
            Button pause = Action("Pause", safe, new Vector2(1, 1), new Vector2(102, 48), new Vector2(-128, -24), "II  PAUSE", match.TogglePause); pauseLabel = pause.GetComponentInChildren<Text>(); pause.GetComponent<Image>().color = paper;
            HealthPanel(true, new Vector2(0, 1), new Vector2(28, -103));
            // The top-right anchor with x -272 and width 244 leaves a 28-pixel right margin,
            // mirroring the left panel's 28.
            HealthPanel(false, new Vector2(1, 1), new Vector2(-272, -103));
            buffPanel = Panel("Powerup status", safe, new Vector2(0,1), new Vector2(244,38), new Vector2(28,-181), ink);
            buffLabel = Label("", buffPanel, new Vector2(10,-6), new Vector2(224,28), 14, Color.white, FontStyle.Bold, TextAnchor.MiddleCenter);
            // Width 312 at x -156 centres the meter horizontally; y 142 puts its top 142 units
            // above the bottom edge.
            RectTransform charge = Panel("Charge meter", safe, new Vector2(.5f, 0), new Vector2(312, 69), new Vector2(-156, 142), paper);
            chargeText = Label("HOLD TO PACK", charge, new Vector2(16, -9), new Vector2(280, 23), 15, ink, FontStyle.Bold, TextAnchor.MiddleCenter);
            RectTransform track = Panel("Charge track", charge, new Vector2(0, 1), new Vector2(280, 9), new Vector2(16, -44), new Color(.8f,.87f,.91f)); chargeFill = Fill(track, new Color(1, .68f, .18f));
            // Label anchors to the top-left, so the next three lines re-anchor the hint to bottom
            // centre, 25 units up.
            hint = Label("WASD  MOVE     HOLD + RELEASE  THROW     SPACE  DODGE     E  WALL", safe, Vector2.zero, new Vector2(800, 26), 12, ink, FontStyle.Bold, TextAnchor.MiddleCenter);
            hint.rectTransform.anchorMin = hint.rectTransform.anchorMax = new Vector2(.5f, 0);
            hint.rectTransform.pivot = new Vector2(.5f, 0);
            hint.rectTransform.anchoredPosition = new Vector2(0, 25);
            
            // With the top-left pivot, the pad's bottom edge sits at 185-138 = 47 on desktop and
            // 235-180 = 55 on mobile. Update restores these same positions when no touch is
            // moving.
            movePad = Panel("Movement stick", safe, new Vector2(0, 0), mobileLayout ? new Vector2(180, 180) : new Vector2(138, 138), mobileLayout ? new Vector2(40, 235) : new Vector2(54, 185), new Color(1,1,1,.24f)); movePad.GetComponent<Image>().sprite = circle; movePad.GetComponent<Image>().type = Image.Type.Simple;
            // A centre anchor with offset (-29, 29) puts the 58-pixel knob's centre on the pad's
            // centre; Update adds the drag vector to this base.
            moveKnob = Panel("Thumb", movePad, new Vector2(.5f, .5f), new Vector2(58, 58), new Vector2(-29, 29), new Color(.05f,.55f,.58f,.45f)); moveKnob.GetComponent<Image>().sprite = circle; moveKnob.GetComponent<Image>().type = Image.Type.Simple;
            Label("MOVE", movePad, new Vector2(0, -144), new Vector2(138, 18), 11, muted, FontStyle.Bold, TextAnchor.MiddleCenter);
            aimPad = Panel("Aim pad", safe, new Vector2(1, 0), mobileLayout ? new Vector2(180, 180) : new Vector2(138, 138), mobileLayout ? new Vector2(-220, 235) : new Vector2(-190, 185), new Color(1,1,1,.30f)); aimPad.GetComponent<Image>().sprite = circle; aimPad.GetComponent<Image>().type = Image.Type.Simple;
            Label("HOLD\nAIM\nRELEASE", aimPad, new Vector2(0, -30), mobileLayout ? new Vector2(180,110) : new Vector2(138,80), mobileLayout ? 22 : 13, ink, FontStyle.Bold, TextAnchor.MiddleCenter);
            // Dodge and wall only set a one-shot flag on the player's command, and only while
            // Fighting; clicks in any other phase do nothing.
            dashButton = Action("Dodge", safe, new Vector2(1, 0), mobileLayout ? new Vector2(128,112) : new Vector2(99,67), mobileLayout ? new Vector2(-366,254) : new Vector2(-300,153), "DODGE\nSPACE", () => { if (match.Phase == MatchPhase.Fighting) match.Player.Command.dodge = true; }); dashText = dashButton.GetComponentInChildren<Text>();
            wallButton = Action("Snow wall", safe, new Vector2(1, 0), mobileLayout ? new Vector2(128,112) : new Vector2(99,67), mobileLayout ? new Vector2(-366,130) : new Vector2(-300,76), "WALL\nE", () => { if (match.Phase == MatchPhase.Fighting) match.Player.Command.ability = true; }); wallText = wallButton.GetComponentInChildren<Text>();
            // playerHp and enemyHp are only assigned by the HealthPanel calls above, so this line
            // must stay after them.
            if (mobileLayout) { dashText.fontSize = wallText.fontSize = 24; chargeText.fontSize = 19; playerHp.fontSize = enemyHp.fontSize = 24; }

            // The world labels are centre-anchored children of safe; PositionWorld moves them
            // every frame.
            playerLabel = WorldLabel("YOU", owner.Player.Tint); enemyLabel = WorldLabel("ROOK", owner.Opponent.Tint);
            fps = Label("", safe, Vector2.zero, new Vector2(150, 20), 10, muted, FontStyle.Normal, TextAnchor.MiddleLeft); fps.rectTransform.anchorMin = fps.rectTransform.anchorMax = Vector2.zero; fps.rectTransform.anchoredPosition = new Vector2(24,28);
            // The shade stretches over the safe area and parents the modal and the main-menu
            // button, so toggling the shade shows or hides them all together.
            shade = new GameObject("Modal shade", typeof(RectTransform), typeof(Image)); shade.transform.SetParent(safe, false); RectTransform shadeRect = shade.GetComponent<RectTransform>(); shadeRect.anchorMin = Vector2.zero; shadeRect.anchorMax = Vector2.one; shadeRect.offsetMin = shadeRect.offsetMax = Vector2.zero;
            shade.GetComponent<Image>().color = new Color(.035f,.13f,.19f,.49f);
            modal = Panel("Duel status", shade.transform, new Vector2(.5f,.5f), new Vector2(470,326), new Vector2(-235,163), paper);
            modalLocation = Label("", modal, new Vector2(0,-25), new Vector2(470,25), 12, muted, FontStyle.Bold, TextAnchor.MiddleCenter);
            modalTitle = Label("READY?", modal, new Vector2(10,-68), new Vector2(450,62), 46, ink, FontStyle.Bold, TextAnchor.MiddleCenter);
            modalBody = Label("", modal, new Vector2(26,-137), new Vector2(418,68), 15, muted, FontStyle.Normal, TextAnchor.MiddleCenter);
            // While Paused it resumes. When Finished, it starts the next campaign battle only if
            // the result string is exactly "YOU WIN!" and this is not the last battle (index <
            // Length-1); otherwise it restarts. For example, a won battle at index 2 calls
            // StartBattle(3, 0).
            rematchButton = Action("Continue", modal, new Vector2(.5f,1), new Vector2(280,52), new Vector2(-140,-220), "LET'S PLAY", () => { if (match.Phase == MatchPhase.Paused) match.TogglePause(); else if (match.Phase == MatchPhase.Finished) { if (match.CampaignIndex >= 0 && match.CampaignIndex < Campaign.Battles.Length - 1 && match.Result == "YOU WIN!") match.StartBattle(match.CampaignIndex + 1, 0); else match.Restart(); } }); rematchButton.GetComponent<Image>().color = owner.Player.Tint; rematchLabel = rematchButton.GetComponentInChildren<Text>(); rematchLabel.color = Color.white;
            // A chained assignment flips the feedback flag and stores the same value in
            // LocalProgress; Update refreshes the label while the overlay is shown.
            Button sound = Action("Sound", modal, new Vector2(0,1), new Vector2(185,28), new Vector2(45,-286), "SOUND ON", () => LocalProgress.Sound = match.Feedback.SoundEnabled = !match.Feedback.SoundEnabled); soundLabel = sound.GetComponentInChildren<Text>(); soundLabel.fontSize=11;
            Button haptic = Action("Haptics", modal,new Vector2(0,1), new Vector2(185,28), new Vector2(240,-286), "HAPTICS ON", () => LocalProgress.Haptics = match.Feedback.HapticsEnabled = !match.Feedback.HapticsEnabled); hapticLabel = haptic.GetComponentInChildren<Text>(); hapticLabel.fontSize=11;
            menuButton = Action("Main menu", shade.transform, new Vector2(.5f,0), new Vector2(230,52), new Vector2(-115,100), "MAIN MENU", match.OpenMenu);
            // index copies s for each lambda; capturing s itself would make every button call
            // SwitchTo(3). The x offsets are -170, -54 and 62, so with width 108 and 8-pixel gaps
            // the middle button is centred.
            for (int s=0;s<3;s++) { int index=s; Button sw = Action("Squad "+s, safe,new Vector2(.5f,0),new Vector2(108,58),new Vector2(-170+s*116,230),"",()=>match.SwitchTo(index)); squadButtons.Add(sw);}
            // Moving the shade to last sibling makes it draw over, and take raycasts before, the
            // squad buttons and labels added to safe after it.
            shade.transform.SetAsLastSibling();
            SetSafeArea();
        }

        RectTransform WorldLabel(string text, Color color) { Text label = Label(text, safe, Vector2.zero, new Vector2(100, 20), 11, color, FontStyle.Bold, TextAnchor.MiddleCenter); label.rectTransform.pivot = new Vector2(.5f,.5f); label.rectTransform.anchorMin = label.rectTransform.anchorMax = new Vector2(.5f,.5f); return label.rectTransform; }
        /// <summary>
        /// Fills either the player fields or the enemy fields, depending on the flag, and reads the
        /// match's Player or Opponent tint.
        /// </summary>
        void HealthPanel(bool player, Vector2 anchor, Vector2 position)
        {
            RectTransform panel = Panel(player ? "Player health" : "Bot health", safe, anchor, new Vector2(244, 76), position, paper);
            Color color = player ? match.Player.Tint : match.Opponent.Tint;
            Text name = Label(player ? "PIP   /   YOU" : "ROOK   /   BOT", panel, new Vector2(16, -10), new Vector2(145, 22), 14, ink, FontStyle.Bold);
            if (player) playerName = name; else enemyName = name;
            Text value = Label("100", panel, new Vector2(162, -6), new Vector2(66, 36), 20, ink, FontStyle.Bold, TextAnchor.MiddleRight);
            RectTransform track = Panel("Health track", panel, new Vector2(0, 1), new Vector2(212, 10), new Vector2(16, -45), new Color(.82f,.88f,.91f));
            Image fill = Fill(track, color);
            if (player) { playerHp = value; playerFill = fill; } else { enemyHp = value; enemyFill = fill; }
        }
        /// <summary>
        /// Stretches across its track. A horizontal Filled image means fillAmount from 0 to 1
        /// reveals the bar from the left.
        /// </summary>
        Image Fill(RectTransform parent, Color color) { RectTransform rect = Rect("Fill", parent, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero); Image image = rect.gameObject.AddComponent<Image>(); image.color = color; image.sprite = round; image.type = Image.Type.Filled; image.fillMethod = Image.FillMethod.Horizontal; image.raycastTarget = false; return image; }
        /// <summary>
        /// SetParent with worldPositionStays false keeps the given anchors and offsets in the
        /// parent's local space.
        /// </summary>
        static RectTransform Rect(string name, Transform parent, Vector2 min, Vector2 max, Vector2 offsetMin, Vector2 offsetMax)
        { GameObject rectObject = new GameObject(name, typeof(RectTransform)); rectObject.transform.SetParent(parent, false); RectTransform rect = rectObject.GetComponent<RectTransform>(); rect.anchorMin = min; rect.anchorMax = max; rect.offsetMin = offsetMin; rect.offsetMax = offsetMax; return rect; }
        /// <summary>
        /// Point anchor with a top-left pivot, so position is the top-left corner's offset from the
        /// anchor. The sliced round sprite keeps its corners at any size. Raycasts stay off, so
        /// only buttons catch input.
        /// </summary>
        RectTransform Panel(string name, Transform parent, Vector2 anchor, Vector2 size, Vector2 position, Color color)
        { RectTransform rect = Rect(name, parent, anchor, anchor, Vector2.zero, Vector2.zero); rect.pivot = new Vector2(0, 1); rect.sizeDelta = size; rect.anchoredPosition = position; Image image = rect.gameObject.AddComponent<Image>(); image.sprite = round; image.type = Image.Type.Sliced; image.color = color; image.raycastTarget = false; return rect; }
        /// <summary>
        /// The object is named after its initial text. Text wraps horizontally and is cut off
        /// vertically when it exceeds the height.
        /// </summary>
        Text Label(string value, Transform parent, Vector2 position, Vector2 size, int fontSize, Color color, FontStyle style = FontStyle.Normal, TextAnchor alignment = TextAnchor.MiddleLeft)
        { RectTransform rect = Rect(value, parent, new Vector2(0, 1), new Vector2(0, 1), Vector2.zero, Vector2.zero); rect.pivot = new Vector2(0, 1); rect.anchoredPosition = position; rect.sizeDelta = size; Text text = rect.gameObject.AddComponent<Text>(); text.text = value; text.font = font; text.fontSize = fontSize; text.color = color; text.fontStyle = style; text.alignment = alignment; text.raycastTarget = false; text.horizontalOverflow = HorizontalWrapMode.Wrap; text.verticalOverflow = VerticalWrapMode.Truncate; return text; }
        /// <summary>
        /// Reuses Panel, then turns raycasting back on for this image only, so the button is
        /// clickable while plain panels are not. The 13-point label covers the full button size.
        /// </summary>
        Button Action(string name, Transform parent, Vector2 anchor, Vector2 size, Vector2 position, string text, UnityEngine.Events.UnityAction callback)
        { RectTransform rect = Panel(name, parent, anchor, size, position, paper); Image image = rect.GetComponent<Image>(); image.raycastTarget = true; Button button = rect.gameObject.AddComponent<Button>(); button.targetGraphic = image; button.onClick.AddListener(callback); Label(text, rect, Vector2.zero, size, 13, ink, FontStyle.Bold, TextAnchor.MiddleCenter); blocked.Add(rect); return button; }
        /// <summary>
        /// Outside Fighting every point counts as blocked. Otherwise inactive buttons, such as
        /// hidden squad buttons or modal buttons under an inactive shade, are skipped through
        /// activeInHierarchy. The null camera suits the overlay canvas.
        /// </summary>
        public bool BlocksGameplay(Vector2 screenPosition)
        { if (match.Phase != MatchPhase.Fighting) return true; foreach (RectTransform rect in blocked) if (rect.gameObject.activeInHierarchy && RectTransformUtility.RectangleContainsScreenPoint(rect, screenPosition)) return true; return false; }
        /// <summary>
        /// Converts pixel bounds to normalized anchors; for example, on a 2400-pixel-wide screen,
        /// safe xMin 132 gives anchorMin.x 0.055.
        /// </summary>
        void SetSafeArea() { lastSafe = Screen.safeArea; safe.anchorMin = new Vector2(lastSafe.xMin / Screen.width, lastSafe.yMin / Screen.height); safe.anchorMax = new Vector2(lastSafe.xMax / Screen.width, lastSafe.yMax / Screen.height); }

        void Update()
        {
            // Does nothing before Initialize assigns match, and nothing while the menu is open.
            if (!match) return; if (match.InMenu) return;
            var location = match.Map.Name.ToUpperInvariant(); locationLabel.text = (match.Online?"PVP":"LV "+PlayerEconomy.Level) + " / " + location;
            // The buff panel appears only offline, and only when a powerup is active or pickups
            // are present.
            var buff = match.Player.Powerup; buffPanel.gameObject.SetActive(!match.Online && (buff.Active || match.Pickups.Count>0));
            // Names and Colors are indexed by the buff kind's enum value.
            buffLabel.text = buff.Active ? PowerupBuff.Names[(int)buff.Kind] + " / " + buff.Remaining.ToString("0.0") + "s" : "POWERUP BEACON ON THE MAP";
            buffLabel.color = buff.Active ? PowerupBuff.Colors[(int)buff.Kind] : Color.white;
            modalLocation.text = (match.CampaignIndex>=0?"BATTLE "+(match.CampaignIndex+1)+" / "+Campaign.Battles.Length+"  -  ":"") + location;
            pauseLabel.text = match.Online ? "LEAVE" : "II  PAUSE";
            // Squad buttons appear only from campaign index 5 onward, and only for allies whose
            // objects are active. The ally being controlled is drawn in its tint with white text,
            // and a fallen ally shows "OUT" and cannot be clicked.
            for (int i=0;i<squadButtons.Count;i++) { Button button=squadButtons[i]; bool available = match.CampaignIndex >= 5 && i < match.Allies.Count && match.Allies[i].gameObject.activeSelf; button.gameObject.SetActive(available); if(!available) continue; CharacterActor actor=match.Allies[i]; button.interactable=actor.Health.Alive && match.Phase==MatchPhase.Fighting; button.GetComponent<Image>().color = actor==match.Player ? actor.Tint : paper; Text label=button.GetComponentInChildren<Text>(); label.color=actor==match.Player?Color.white:ink; label.text=(i==0?"PIP":i==1?"MOSS":"FERN")+"\n"+(actor.Health.Alive?Mathf.CeilToInt(actor.Health.Current)+" HP":"OUT"); }
            fps.gameObject.SetActive(!match.InputController.Automation);
            if (Screen.safeArea != lastSafe) SetSafeArea();
            // Unscaled time keeps counting while timeScale is zero. For example, 58 frames over
            // 1.02 s gives 56.9, shown as "57 FPS".
            fpsTime += Time.unscaledDeltaTime; fpsFrames++; if (fpsTime >= 1){ AverageFps = fpsFrames / fpsTime; fps.text = Mathf.RoundToInt(AverageFps) + " FPS  /  LOCAL"; fpsTime = 0; fpsFrames = 0; }

            // CeilToInt means 0.3 HP still shows 1; the number reads 0 only at zero or below.
            playerHp.text = Mathf.CeilToInt(match.Player.Health.Current).ToString(); enemyHp.text = Mathf.CeilToInt(match.Opponent.Health.Current).ToString();
            playerFill.fillAmount = match.Player.Health.Current / match.Player.Health.Maximum; enemyFill.fillAmount = match.Opponent.Health.Current / match.Opponent.Health.Maximum;
            // These names are set first so that the team-mode and online lines below can overwrite
            // them; that order decides which text wins.
            playerName.text = (match.Player==match.Allies[0]?"PIP":match.Player==match.Allies[1]?"MOSS":"FERN")+" / YOU"; if(match.CampaignIndex<0&&!match.Online) playerName.text=(Wearables.Character==0?"PIP":Wearables.Character==1?"MOSS":"FERN")+" / YOU"; enemyName.text=match.CampaignIndex>=5?"RIVALS / "+match.Living(1)+" LEFT":"ROOK / BOT";
            // Team modes replace the bar with combined enemy health over 100 per enemy: Wave in
            // waves mode, the battle's Enemies count in campaign, otherwise 2. For example,
            // enemies at 60 and 30 HP in a two-enemy mode show "90" and fill 0.45.
            if (match.CampaignIndex>=5 || match.Solo!=SoloMode.Duel) { enemyName.text="RIVALS / "+match.Living(1)+" LEFT"; enemyHp.text=Mathf.CeilToInt(match.TeamHealth(1)).ToString(); enemyFill.fillAmount=match.TeamHealth(1)/(100f*(match.Solo==SoloMode.Waves?match.Wave:(match.CampaignIndex>=5?Campaign.Battles[match.CampaignIndex].Enemies:2))); }
            // Rounds up, so 75.2 seconds remaining shows "1:16".
            int time = Mathf.CeilToInt(match.Remaining); timer.text = (time / 60) + ":" + (time % 60).ToString("00");
            state.text = match.Phase == MatchPhase.Fighting ? (match.CampaignIndex>=0 ? "BATTLE "+(match.CampaignIndex+1)+" / "+Campaign.Battles.Length : match.SoloTitle) : match.Phase.ToString().ToUpperInvariant();
            // Offline non-duel modes override the phase text even when not fighting; the online
            // line after this overrides everything.
            if (!match.Online && match.Solo!=SoloMode.Duel) state.text = (match.CampaignIndex>=0?"B"+(match.CampaignIndex+1)+" / ":"")+match.SoloTitle;
            if (match.Online) { state.text="ONLINE PVP"; playerName.text="YOU"; enemyName.text="RIVALS / "+match.Living(1)+" LEFT"; }
            // Charge runs from 0 to 1. The estimated ground range sets the band: under 10 is NEAR,
            // under 16 is MID, otherwise LONG.
            float charge = match.Player.Combat.Charge; chargeFill.fillAmount = charge; float distance = Ballistics.GroundRange(charge, match.Player.Definition, 1.12f); string rangeBand = distance < 10 ? "NEAR" : distance < 16 ? "MID" : "LONG";
            // At 0.99 or more it prompts the release; otherwise it shows a percentage, so 0.634
            // reads "63%".
            chargeText.text = match.Player.Combat.Charging ? rangeBand + "  /  ~" + Mathf.RoundToInt(distance) + "m  /  " + (charge >= .99f ? "RELEASE!" : Mathf.RoundToInt(charge * 100) + "%") : "HOLD  /  AIM  /  RELEASE";
            // A positive remaining cooldown replaces the key hint with seconds left, such as
            // "DODGE\n1.4s".
            float dash = match.Player.Motor.DodgeRemaining, wall = match.Player.Ability.Remaining; dashText.text = dash>0 ? "DODGE\n"+dash.ToString("0.0")+"s" : mobileLayout ? "DODGE" : "DODGE\nSPACE"; wallText.text = wall>0 ? "WALL\n"+wall.ToString("0.0")+"s" : mobileLayout ? "WALL" : "WALL\nE";
            dashButton.interactable = dash <= 0 && match.Phase == MatchPhase.Fighting; wallButton.interactable = wall <= 0 && match.Phase == MatchPhase.Fighting;
            // Any phase other than Fighting shows the shade, including countdown, pause and
            // finish.
            bool overlay = match.Phase != MatchPhase.Fighting; shade.SetActive(overlay);
            // Countdown hides the menu and rematch buttons and shows the rounded-up seconds.
            // Accuracy is guarded against zero throws; for example, 7 hits from 12 throws gives
            // 58%.
            if (overlay) { bool intro = match.Phase == MatchPhase.Countdown; menuButton.gameObject.SetActive(!intro); modalTitle.text = intro ? Mathf.CeilToInt(match.Countdown).ToString() : match.Phase == MatchPhase.Paused ? "TAKE A BREATHER" : match.Result; modalTitle.fontSize = match.Phase == MatchPhase.Paused ? 31 : 46; modalBody.text = intro ? "Lead your throws. Keep your feet moving.\nFirst to 0 HP loses. Highest HP wins at 2:00." : match.Phase == MatchPhase.Paused ? "Your snowball fight is on ice.\nResume when you're ready." : Mathf.RoundToInt(match.Elapsed) + " seconds  /  " + match.PlayerHits + " hits from " + match.PlayerThrows + " throws\n" + ((match.PlayerThrows > 0 ? Mathf.RoundToInt(match.PlayerHits * 100f / match.PlayerThrows) : 0)) + "% accuracy. Another round?"; rematchButton.gameObject.SetActive(!intro); rematchLabel.text = match.Phase == MatchPhase.Paused ? "BACK TO THE FIGHT" : (mobileLayout ? "REMATCH" : "REMATCH   /   R");
                // Campaign text is applied after the generic text so it replaces it: the intro
                // shows the battle name and lesson, and a win relabels the button.
                if(match.CampaignIndex>=0){ if(intro) modalBody.text=Campaign.Battles[match.CampaignIndex].Name+"\n"+Campaign.Battles[match.CampaignIndex].Lesson; if(match.Phase==MatchPhase.Finished&&match.Result=="YOU WIN!") rematchLabel.text=match.CampaignIndex<Campaign.Battles.Length-1?"NEXT BATTLE":"PLAY AGAIN"; }
                // The reward line is appended after every other body text is set, so it must stay
                // last among the offline body changes.
                if(intro && match.Solo!=SoloMode.Duel) modalBody.text=match.SoloTitle+"\n"+(match.Solo==SoloMode.Survival?"Keep one squad member standing until the timer ends.":"Clear each wave. Health carries over. Three minutes total."); if(match.Phase==MatchPhase.Finished) modalBody.text+= match.Result=="YOU WIN!" ? "\n+40 coins  /  +120 XP" : "\n+10 coins  /  +40 XP";
                // Online matches never show the rematch button, and the finished body replaces all
                // offline text.
                if (match.Online) { rematchButton.gameObject.SetActive(false); if(match.Phase==MatchPhase.Finished) modalBody.text="Server-verified result. Online XP, coins and rating\nare saved to your online profile. Return home to play again."; }
                soundLabel.text = match.Feedback.SoundEnabled ? "SOUND ON" : "SOUND OFF"; hapticLabel.text = match.Feedback.HapticsEnabled ? "HAPTICS ON" : "HAPTICS OFF"; }
            hint.text = match.Player.Combat.Charging ? "RING = APPROXIMATE GROUND LANDING    /    AIM AHEAD OF MOVING TARGETS" : mobileLayout ? "LEFT THUMB  MOVE     RIGHT THUMB  DRAG, HOLD, RELEASE" : "WASD  MOVE     HOLD + RELEASE  THROW     SPACE  DODGE     E  WALL";

            // Labels float 2.6 units above each actor.
            PositionWorld(playerLabel, match.Player.transform.position + Vector3.up * 2.6f); PositionWorld(enemyLabel, match.Opponent.transform.position + Vector3.up * 2.6f);
            // While a move touch is active, the pad jumps to the touch origin, shifted by half its
            // width left and half its height up so its centre lands there. The drag is converted
            // to canvas units and clamped to 42; for example, 100 pixels at scale 1.25 becomes 80,
            // then 42.
            if (match.InputController.MovingTouch) { RectTransformUtility.ScreenPointToLocalPointInRectangle(safe, match.InputController.MoveOrigin, null, out Vector2 local); movePad.position = safe.TransformPoint(local + new Vector2(-movePad.rect.width * .5f, movePad.rect.height * .5f)); Vector2 knob = Vector2.ClampMagnitude((match.InputController.MoveTouch - match.InputController.MoveOrigin) / canvas.scaleFactor, 42); moveKnob.anchoredPosition = new Vector2(-29, 29) + knob; }
            else { movePad.anchoredPosition = mobileLayout ? new Vector2(40, 235) : new Vector2(54, 185); moveKnob.anchoredPosition = new Vector2(-29, 29); }
        }

        /// <summary>
        /// Projects through the match camera into safe-local space. The enemy label is clamped
        /// inside the safe rect, with margins of 70 at the sides, 255 at the bottom and 180 at the
        /// top. If clamping moved it more than 1 unit, it shows an arrow along the larger overshoot
        /// axis and the distance; for example, 300 past the right edge gives "&gt;". Labels are
        /// visible only while Fighting.
        /// </summary>
        void PositionWorld(RectTransform label, Vector3 position)
        { Vector3 screen = match.Camera.View.WorldToScreenPoint(position); RectTransformUtility.ScreenPointToLocalPointInRectangle(safe, screen, null, out Vector2 local); label.anchoredPosition = local; if (label == enemyLabel) { Rect bounds = safe.rect; Vector2 clamped = new Vector2(Mathf.Clamp(local.x, bounds.xMin + 70f, bounds.xMax - 70f), Mathf.Clamp(local.y, bounds.yMin + 255f, bounds.yMax - 180f)); bool offscreen = (clamped - local).sqrMagnitude > 1f; label.anchoredPosition = clamped; string arrow = Mathf.Abs(local.x-clamped.x) > Mathf.Abs(local.y-clamped.y) ? (local.x>clamped.x?">":"<") : (local.y>clamped.y?"^":"v"); label.GetComponent<Text>().text = offscreen ? arrow + " RIVAL " + Mathf.RoundToInt(Vector3.Distance(match.Player.transform.position,match.Opponent.transform.position)) + "m" : match.Online ? "RIVAL" : "ROOK"; } label.gameObject.SetActive(match.Phase == MatchPhase.Fighting); }
        /// <summary>
        /// For each pixel centre, it measures the distance to the inner rectangle inset by radius.
        /// Alpha is radius minus that distance plus 0.5, clamped, which gives about a one-pixel
        /// soft edge. The border equals radius for 9-slicing; at radius 32 on 64 pixels the inner
        /// rectangle shrinks to a point, giving a circle.
        /// </summary>
        static Sprite CreateRoundedSprite(int size, float radius)
        { Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false) { name = "Original rounded HUD shape", filterMode = FilterMode.Bilinear }; var pixels = new Color[size*size]; for(int y=0;y<size;y++) for(int x=0;x<size;x++){ float dx=Mathf.Max(radius-x-.5f,x+.5f-(size-radius)); float dy=Mathf.Max(radius-y-.5f,y+.5f-(size-radius)); float distance=new Vector2(Mathf.Max(0,dx),Mathf.Max(0,dy)).magnitude; pixels[y*size+x]=new Color(1,1,1,Mathf.Clamp01(radius-distance+.5f));} texture.SetPixels(pixels); texture.Apply(); return Sprite.Create(texture,new Rect(0,0,size,size),new Vector2(.5f,.5f),100,0,SpriteMeshType.FullRect,Vector4.one*radius); }
    }
}
