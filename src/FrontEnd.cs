/*
 * Builds and runs the game's whole menu layer as code-generated Unity UI: one overlay canvas holds
 * a full-screen backdrop, a cover-cropped artwork, a tint layer and a safe-area container, and
 * every screen is rebuilt from scratch inside that container. Each Show method starts with Page,
 * which destroys the previous page, clears the flags that mark which online screen is showing and
 * then lays out labels, boxes and buttons whose callbacks call other Show methods or start play
 * through MatchManager. The OnlineClient callbacks read those flags to redraw the wallet, ranked,
 * locker or friends screen when server data arrives. Character portraits are rendered off-screen
 * from posed 3D rigs into render textures, cached in six slots and thrown away whenever equipment
 * or the locker's view changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SnowballSquad
{
    /// <summary>
    /// Creates no UI until Initialize is called; the canvas then stays hidden until a Show method
    /// runs Page.
    /// </summary>
    public sealed class FrontEnd : MonoBehaviour
    {
        /// <summary>
        /// Owner passed to Initialize; used to start solo and campaign play, reach the feedback
        /// settings and exclude the portrait layer from its camera.
        /// </summary>
        MatchManager match;
        Canvas canvas;
        /// <summary>
        /// safe is re-anchored every frame to Screen.safeArea; page is the container of the current
        /// screen and is replaced by each call to Page.
        /// </summary>
        RectTransform safe, page;
        Font font, displayFont;
        Sprite rounded;
        /// <summary>
        /// True while a menu screen is showing; Update does nothing when it is false, and starting
        /// a match clears it.
        /// </summary>
        bool opened;
        readonly Color ink = new Color(0.055f, 0.115f, 0.16f), cream = new Color(0.96f, 0.94f, 0.86f), mint = new Color(0.37f, 0.86f, 0.73f);
        /// <summary>
        /// Portrait cache: slots 0 to 2 hold the front views of the three characters and slots 3 to
        /// 5 their rear views.
        /// </summary>
        readonly RenderTexture[] portraits = new RenderTexture[6];
        OnlineClient online;
        /// <summary>
        /// Status label on the current page; Update copies online.Status into it each frame, so a
        /// page that has no status line sets it to null.
        /// </summary>
        Text onlineStatus;
        RawImage menuArtwork;
        Image menuShade;
        /// <summary>
        /// campaignPage flips between 0 and 1 for the two campaign grids; friendPage selects which
        /// group of three rows the friends list shows.
        /// </summary>
        int campaignPage, soloMap, friendPage;
        /// <summary>
        /// walletOpen, friendsOpen, lockerOpen and rankedOpen say which data-driven screen is up;
        /// Page clears all four and the matching Show method sets its own back to true after
        /// calling Page.
        /// </summary>
        bool walletOpen, friendsOpen, lockerOpen, lockerOnline, lockerRear, rankedOpen;
        int lockerTab;

        public bool IsOpen { get { return opened; } }

        /// <summary>
        /// Must run once before any Show method, because Button, Label and Page rely on the fonts,
        /// sprite, canvas and safe area set up here.
        /// </summary>
        public void Initialize(MatchManager owner)
        {
            match = owner;
            font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            online = gameObject.AddComponent<OnlineClient>();
            online.Initialize(match);
            // Redraws whichever profile-driven screen is open when the server profile changes; the
            // wallet wins over ranked, which wins over the locker, though Page keeps at most one
            // of these flags true.
            online.ProfileChanged = () =>
            {
                if (walletOpen) ShowOnlineWallet();
                else if (rankedOpen) ShowRanked();
                else if (lockerOpen)
                {
                    // The locker portrait is tinted from the online profile, so its cached
                    // textures are cleared before the redraw captures them again.
                    InvalidatePortrait();
                    ShowLocker();
                }
            };
            online.SocialChanged = () => { if (friendsOpen) ShowFriends(); };
            string[] args = Environment.GetCommandLineArgs();
            // The prefix is twelve characters long, so Substring(12) passes on only the text after
            // the equals sign; each matching argument adds its own OnlineSmoke component.
            foreach (string arg in args) if (arg.StartsWith("--pvp-smoke=")) gameObject.AddComponent<OnlineSmoke>().Initialize(match, online, arg.Substring(12));
            displayFont = Resources.Load<Font>("SnowballDisplay");
            rounded = Rounded();
            // Every screen lives under this one overlay canvas; children created later draw on
            // top, so the order below is backdrop, artwork, contrast shade, then the safe-area
            // container with the pages.
            GameObject root = new GameObject("Front end", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            root.transform.SetParent(transform, false);
            canvas = root.GetComponent<Canvas>(); canvas.renderMode = RenderMode.ScreenSpaceOverlay; canvas.sortingOrder = 20;
            CanvasScaler scaler = root.GetComponent<CanvasScaler>(); scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // With matchWidthOrHeight at 1 the scale follows screen height only, so the canvas is
            // always 720 units tall and its width varies with aspect ratio; the layout coordinates
            // used throughout assume this.
            scaler.referenceResolution = new Vector2(1280f, 720f); scaler.matchWidthOrHeight = 1f;

            GameObject back = new GameObject("Midnight backdrop", typeof(RectTransform), typeof(Image));
            back.transform.SetParent(root.transform, false);
            RectTransform backRect = back.GetComponent<RectTransform>();
            // Zero offsets with anchors at 0 and 1 stretch the backdrop over the whole canvas; the
            // artwork and shade below do the same.
            backRect.anchorMin = Vector2.zero; backRect.anchorMax = Vector2.one; backRect.offsetMax = backRect.offsetMin = Vector2.zero;
            back.GetComponent<Image>().color = ink;

            GameObject artworkObject = new GameObject("Winter village artwork", typeof(RectTransform), typeof(RawImage));
            artworkObject.transform.SetParent(root.transform, false);
            RectTransform artworkRect = artworkObject.GetComponent<RectTransform>();
            artworkRect.anchorMin = Vector2.zero; artworkRect.anchorMax = Vector2.one;
            artworkRect.offsetMax = artworkRect.offsetMin = Vector2.zero;
            menuArtwork = artworkObject.GetComponent<RawImage>();
            menuArtwork.texture = Resources.Load<Texture2D>("MenuArt/WinterSquad");
            // Artwork and shade are decoration only, so they take no raycasts and clicks pass
            // through to the page buttons.
            menuArtwork.raycastTarget = false;

            GameObject shade = new GameObject("Artwork contrast", typeof(RectTransform), typeof(Image));
            shade.transform.SetParent(root.transform, false);
            RectTransform shadeRect = shade.GetComponent<RectTransform>();
            shadeRect.anchorMin = Vector2.zero; shadeRect.anchorMax = Vector2.one;
            shadeRect.offsetMax = shadeRect.offsetMin = Vector2.zero;
            menuShade = shade.GetComponent<Image>();
            menuShade.raycastTarget = false;

            safe = new GameObject("Safe area", typeof(RectTransform)).GetComponent<RectTransform>();
            safe.SetParent(root.transform, false);
            // Anchors are left at the default here; Update sets them from the safe area each frame
            // while the menu is open.
            safe.offsetMax = safe.offsetMin = Vector2.zero;

            // MatchManager calls ShowHome to come back to the menu, and the saved sound and
            // haptics choices are pushed into its feedback settings at start-up.
            match.ReturnToMenu = ShowHome; match.Feedback.SoundEnabled = LocalProgress.Sound;
            match.Feedback.HapticsEnabled = LocalProgress.Haptics;
            // Kept hidden until the first Page call reactivates it.
            root.SetActive(false);
        }

        /// <summary>
        /// Runs every frame while a menu is open: refreshes the status text, fits the safe area and
        /// crops the artwork.
        /// </summary>
        void Update()
        {
            if (!opened) return;
            if (onlineStatus) onlineStatus.text = online.Status;
            // Safe-area pixels become fractions of the screen; for example a 2400-pixel-wide
            // screen whose safe area starts at x = 120 gives anchorMin.x = 0.05.
            Rect area = Screen.safeArea; safe.anchorMin = new Vector2(area.xMin / Screen.width, area.yMin / Screen.height);
            safe.anchorMax = new Vector2(area.xMax / Screen.width, area.yMax / Screen.height);
            if (menuArtwork.texture)
            {
                float imageAspect = menuArtwork.texture.width / (float)menuArtwork.texture.height;
                float screenAspect = Screen.width / (float)Screen.height;
                // Crops the artwork to fill the screen without stretching: a 16:9 image on a 4:3
                // screen gives horizontal = 1.333 / 1.778 = 0.75 and vertical = 1, so uvRect is
                // (0.125, 0, 0.75, 1) and only the middle three quarters of the width shows.
                float horizontal = Mathf.Min(1f, screenAspect / imageAspect);
                float vertical = Mathf.Min(1f, imageAspect / screenAspect);
                menuArtwork.uvRect = new Rect((1f - horizontal) * 0.5f, (1f - vertical) * 0.5f, horizontal, vertical);
            }
        }

        /// <summary>
        /// Adds a solid-colour Image under parent. Anchor at top-centre and pivot at top-left mean
        /// x is measured from the parent's horizontal centre to the box's left edge and y runs
        /// downward as it grows more negative, so x = -570 with w = 1140 spans the 1140 units
        /// centred on the page.
        /// </summary>
        RectTransform Box(string name, Transform parent, float x, float y, float w, float h, Color color)
        {
            RectTransform r = new GameObject(name, typeof(RectTransform), typeof(Image)).GetComponent<RectTransform>(); r.SetParent(parent, false);
            r.anchorMin = r.anchorMax = new Vector2(0.5f, 1f); r.pivot = new Vector2(0f, 1f); r.anchoredPosition = new Vector2(x, y); r.sizeDelta = new Vector2(w, h);
            r.GetComponent<Image>().color = color; return r;
        }
        /// <summary>
        /// Same placement rule as Box but for text; the text also names the GameObject. Sizes of 27
        /// and above use the display font when it loaded and otherwise the built-in font. Text
        /// wraps across the width and is cut off at the bottom, and it never blocks clicks.
        /// </summary>
        Text Label(string value, Transform parent, float x, float y, float w, float h, int size, Color color)
        {
            RectTransform r = new GameObject(value, typeof(RectTransform), typeof(Text)).GetComponent<RectTransform>(); r.SetParent(parent, false);
            r.anchorMin = r.anchorMax = new Vector2(0.5f, 1f); r.pivot = new Vector2(0f, 1f); r.anchoredPosition = new Vector2(x, y); r.sizeDelta = new Vector2(w, h);
            Text text = r.GetComponent<Text>(); text.text = value;
            text.font = size >= 27 && displayFont ? displayFont : font; text.fontSize = size; text.fontStyle = FontStyle.Bold; text.color = color; text.raycastTarget = false;
            text.horizontalOverflow = HorizontalWrapMode.Wrap; text.verticalOverflow = VerticalWrapMode.Truncate; return text;
        }
        /// <summary>
        /// Always adds to page, so it can only be used after Page has created the current one.
        /// Primary buttons get a mint fill with dark text, others a dark fill with cream text. The
        /// caption is placed at -w/2 + 18 relative to the button's own top-centre, which puts it 18
        /// units in from the left edge with 18 units of padding on each side.
        /// </summary>
        Button Button(string label, float x, float y, float w, float h, UnityEngine.Events.UnityAction action, bool primary = false)
        {
            // The rounded sprite is nine-sliced, so corners keep their radius at any button size.
            RectTransform r = Box(label, page, x, y, w, h, primary ? mint : new Color(0.12f, 0.22f, 0.27f)); r.GetComponent<Image>().sprite = rounded; r.GetComponent<Image>().type = Image.Type.Sliced;
            Shadow shadow = r.gameObject.AddComponent<Shadow>(); shadow.effectColor = new Color(0f, 0f, 0f, 0.22f); shadow.effectDistance = new Vector2(0f, -5f);
            Button button = r.gameObject.AddComponent<Button>(); button.targetGraphic = r.GetComponent<Image>(); button.onClick.AddListener(action);
            Text t = Label(label, r, -w / 2f + 18f, -4f, w - 36f, h - 8f, 22, primary ? ink : cream); t.alignment = TextAnchor.MiddleLeft; return button;
        }
        /// <summary>
        /// Starts every screen. Clears portrait cache if the locker was showing, resets all screen
        /// flags and the heavy 0.95-alpha shade, makes sure the canvas is active, replaces the page
        /// and draws the shared header.
        /// </summary>
        void Page(string eyebrow)
        {
            // Locker portraits may carry the online tint; dropping them here makes the next screen
            // capture untinted portraits.
            if (lockerOpen) InvalidatePortrait();
            walletOpen = friendsOpen = rankedOpen = lockerOpen = false;
            menuShade.color = new Color(ink.r, ink.g, ink.b, 0.95f);
            opened = true; canvas.gameObject.SetActive(true);
            // Destroy only takes effect later in the frame, so the old page is deactivated first
            // to keep it from drawing or taking clicks alongside the new one.
            if (page) { page.gameObject.SetActive(false); Destroy(page.gameObject); }
            page = new GameObject("Menu page", typeof(RectTransform)).GetComponent<RectTransform>(); page.SetParent(safe, false);
            page.anchorMin = Vector2.zero; page.anchorMax = Vector2.one; page.offsetMin = page.offsetMax = Vector2.zero;
            Label("SNOWBALL SQUAD", page, -570f, -32f, 550f, 35f, 20, mint);
            Label(eyebrow, page, 250f, -37f, 340f, 28f, 14, cream).alignment = TextAnchor.MiddleRight;
            Box("Accent", page, -570f, -82f, 70f, 4f, mint);
        }
        /// <summary>
        /// Home screen: draws a status summary from PlayerEconomy and buttons to every other
        /// screen.
        /// </summary>
        public void ShowHome()
        {
            Page("WINTER ONE  /  THE NEIGHBOURHOOD");
            // Overrides the heavier shade set by Page so the artwork shows through on this screen
            // only.
            menuShade.color = new Color(0.02f, 0.04f, 0.09f, 0.12f);
            Text title = Label("SNOWBALL\nSQUAD", page, -570f, -110f, 560f, 190f, 72, cream); title.lineSpacing = 0.82f;
            Shadow titleShadow = title.gameObject.AddComponent<Shadow>(); titleShadow.effectDistance = new Vector2(0f, -5f); titleShadow.effectColor = new Color(0.025f, 0.055f, 0.08f, 0.75f);
            Label("Small squad. Big snowball energy.", page, -568f, -301f, 530f, 36f, 21, cream);
            RectTransform progressBox = Box("Campaign progress", page, -570f, -355f, 440f, 79f, new Color(0.025f, 0.08f, 0.13f, 0.88f));
            progressBox.GetComponent<Image>().sprite = rounded; progressBox.GetComponent<Image>().type = Image.Type.Sliced;
            Label("LV " + PlayerEconomy.Level + "     /     " + PlayerEconomy.Coins + " COINS", progressBox, -202f, -11f, 400f, 28f, 20, cream);
            // The display assumes 250 XP per level; with 620 XP it shows 120 / 250.
            Label(PlayerEconomy.XP % 250 + " / 250 XP TO NEXT LEVEL", progressBox, -202f, -42f, 400f, 21f, 12, mint);
            Box("XP track", progressBox, -202f, -68f, 400f, 4f, new Color(0.2f, 0.34f, 0.39f));
            // Bar width is the same fraction of 400 units: 400 × 120 / 250 = 192 for the 620 XP
            // example.
            Box("XP earned", progressBox, -202f, -68f, 400 * (PlayerEconomy.XP % 250) / 250f, 4f, mint);
            Button("PLAY CAMPAIGN    >", -570f, -452f, 440f, 68f, ShowCampaign, true);
            Button("ONLINE PVP", -570f, -535f, 214f, 58f, ShowOnline);
            Button("SOLO PLAY", -342f, -535f, 212f, 58f, ShowPractice);
            Label("PIP  /  MOSS  /  FERN", page, 80f, -573f, 500f, 28f, 16, cream).alignment = TextAnchor.MiddleCenter;
            Button("LOCKER", -570f, -636f, 204f, 58f, () => ShowLocker());
            Button("RANKED", 365f, -102f, 205f, 52f, ShowRanked);
            Button("SHOP", -350f, -636f, 204f, 58f, ShowShop);
            Button("WINTER PASS", -130f, -636f, 250f, 58f, ShowPass);
            Button("FRIENDS", 136f, -636f, 204f, 58f, ShowFriends);
            Button("SETTINGS", 356f, -636f, 214f, 58f, ShowSettings);
        }
        /// <summary>
        /// Draws the front portrait of character 0 in a framed card with captions; nothing in this
        /// document calls it.
        /// </summary>
        void AddPortrait()
        {
            RectTransform art = Box("Pip character portrait", page, 5f, -105f, 568f, 510f, new Color(0.08f, 0.17f, 0.22f));
            CharacterArt(art, 0, -204f, 5f, 408f, 510f);
            Label("MEET YOUR FIRST SNOWBALLER", art, -255f, -22f, 510f, 28f, 14, mint);
            Label("PIP", page, 61f, -570f, 470f, 50f, 32, cream).alignment = TextAnchor.MiddleCenter;
            Label("PACK LIGHT. THROW HARD.", page, 61f, -620f, 470f, 30f, 15, mint).alignment = TextAnchor.MiddleCenter;
        }
        /// <summary>
        /// Returns the cached portrait for the character and view, or renders a new one. The rig is
        /// posed in a temporary studio, its skinned meshes are baked into static copies, and a
        /// disabled orthographic camera that sees only layer 10 renders it once into a 512 × 640
        /// texture with a transparent background. Returns null, and caches nothing, if the model
        /// cannot be created, so the next call tries again.
        /// </summary>
        RenderTexture CapturePortrait(int index, bool rear = false)
        {
            // Rear views use slots 3 to 5; for example index 1 rear is slot 4.
            int cacheIndex = index + (rear ? 3 : 0);
            if (portraits[cacheIndex]) return portraits[cacheIndex];
            GameObject stage = new GameObject("Menu portrait studio");
            // The studio is placed away from the origin; layer masks, not distance, keep it
            // separate from the other cameras.
            stage.transform.position = new Vector3(50f, 0f, 0f);
            string[] rigs = { "Pip/PipRigged", "Moss/MossRigged", "Fern/FernRigged" };
            SkinnedPipVisual model = SkinnedPipVisual.Create(stage.transform, WorldArt.PlayerCoat, rigs[index]);
            if (!model) { Destroy(stage); return null; }
            // The online tint and pack are applied only while the locker is open in online mode,
            // which is why Page and the locker buttons clear the cache when that state changes.
            if (lockerOpen && lockerOnline && online.Profile != null)
            {
                OnlineMessage profile = online.Profile;
                Color[] fallback = { new Color(0.06f,0.61f,0.60f), new Color(0.24f,0.31f,0.17f), new Color(0.44f,0.22f,0.42f) };
                // Coat 0 means no bought colour, so each character falls back to its own colour;
                // other values index PlayerEconomy.Colors after clamping to 0..3.
                model.SetOnlineTint(profile.equipped == 0 ? fallback[index] : PlayerEconomy.Colors[Mathf.Clamp(profile.equipped, 0, 3)]);
                model.SetOnlinePack(profile.pack);
            }
            // Each character gets its own fixed pose, and only index 1 is shown holding a
            // snowball.
            model.Pose(index == 2 ? 1 : 0, index == 2 ? 3 : 0, index == 1 ? 0.7f : 0f, 0f, 0f, false, Vector3.zero);
            model.HeldBall.gameObject.SetActive(index == 1);
            List<Mesh> tempMeshes = new List<Mesh>();
            foreach (SkinnedMeshRenderer skinned in stage.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                // Each skinned renderer is baked into a new Mesh and shown by a static child
                // renderer, so the captured pose is frozen as a plain mesh.
                Mesh baked = new Mesh();
                skinned.BakeMesh(baked);
                tempMeshes.Add(baked);
                GameObject posed = new GameObject("Portrait pose", typeof(MeshFilter), typeof(MeshRenderer));
                posed.transform.SetParent(skinned.transform, false);
                Vector3 parentScale = skinned.transform.lossyScale;
                // The child cancels its parent's lossy scale so the hierarchy's scale is not
                // applied a second time to the baked vertices.
                posed.transform.localScale = new Vector3(1f / parentScale.x, 1f / parentScale.y, 1f / parentScale.z);
                posed.GetComponent<MeshFilter>().sharedMesh = baked;
                MeshRenderer renderer = posed.GetComponent<MeshRenderer>();
                renderer.sharedMaterials = skinned.sharedMaterials;
                MaterialPropertyBlock properties = new MaterialPropertyBlock();
                skinned.GetPropertyBlock(properties);
                // Copies the skinned renderer's property block so its per-renderer overrides also
                // show on the baked copy.
                renderer.SetPropertyBlock(properties);
                // Hides the skinned original so only the baked copy is drawn.
                skinned.enabled = false;
            }
            foreach (Transform t in stage.GetComponentsInChildren<Transform>()) t.gameObject.layer = 10;
            // Removes layer 10 from the match camera's mask so the studio never shows up in its
            // view.
            match.Camera.View.cullingMask &= ~(1 << 10);

            GameObject camObject = new GameObject("Portrait camera");
            // Left disabled so it draws only when Render is called below.
            Camera cam = camObject.AddComponent<Camera>(); cam.enabled = false;
            cam.cullingMask = 1 << 10;
            cam.orthographic = true; cam.orthographicSize = 1.32f;
            cam.clearFlags = CameraClearFlags.SolidColor; cam.backgroundColor = Color.clear;
            // Front views look from z = +4 and rear views from z = -4; character 1 is framed from
            // the left side and the others from the right.
            cam.transform.position = stage.transform.position + new Vector3(index == 1 ? -1.5f : 1.3f, 1.55f, rear ? -4f : 4f);
            cam.transform.LookAt(stage.transform.position + Vector3.up * 1.13f);
            GameObject lightObject = new GameObject("Portrait softbox");
            // The light affects only layer 10, so it lights the studio and nothing else in the
            // scene.
            Light light = lightObject.AddComponent<Light>(); light.type = LightType.Directional; light.intensity = 0.95f; light.color = new Color(0.88f,0.96f,1f);
            light.cullingMask = 1 << 10;
            lightObject.transform.rotation = Quaternion.Euler(25f, 205f, 0f);
            RenderTexture image = new RenderTexture(512, 640, 24, RenderTextureFormat.ARGB32);
            image.name = "Squad portrait " + index;
            // The target is cleared straight after the single render so the texture is not tied to
            // a camera that is about to be destroyed.
            cam.targetTexture = image; cam.Render(); cam.targetTexture = null;
            // Hidden and switched off at once because the Destroy calls below take effect only
            // later in the frame.
            stage.SetActive(false); light.enabled = false;
            Destroy(stage); Destroy(lightObject); Destroy(camObject);
            // Meshes made with new Mesh are not freed with their GameObjects, so the baked copies
            // are destroyed explicitly; the portrait texture is already rendered and does not need
            // them.
            foreach (Mesh m in tempMeshes) Destroy(m);
            portraits[cacheIndex] = image;
            return image;
        }
        /// <summary>
        /// Places a RawImage using the same top-centre anchor rule as Box and fills it with the
        /// character's portrait; if the capture failed the texture is null.
        /// </summary>
        void CharacterArt(Transform parent, int index, float x, float y, float w, float h, bool rear = false)
        {
            RectTransform rect = new GameObject("Character artwork", typeof(RectTransform), typeof(RawImage)).GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 1f);
            rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = new Vector2(x, y);
            rect.sizeDelta = new Vector2(w, h);
            RawImage graphic = rect.GetComponent<RawImage>();
            graphic.texture = CapturePortrait(index, rear);
            graphic.raycastTarget = false;
        }
        /// <summary>
        /// Campaign grid: up to ten battles per page in two rows of five, with the page chosen by
        /// campaignPage.
        /// </summary>
        public void ShowCampaign()
        {
            Page("CAMPAIGN / 18 BATTLES / FIVE LOCATIONS");
            Label("A winter worth winning.", page, -570f, -108f, 1080f, 66f, 43, cream);
            Label("Win to unlock the next battle. Keep your whole squad standing for more stars.", page, -570f, -182f, 1130f, 45f, 19, new Color(0.65f, 0.77f, 0.79f));
            // Stops at ten cards or at the end of Campaign.Battles, whichever comes first, so the
            // last page may hold fewer cards.
            for (int card = 0; card < 10 && campaignPage * 10 + card < Campaign.Battles.Length; card++)
            {
                // level is declared inside the loop body, so each button's lambda captures its own
                // battle index rather than a shared counter.
                int level = campaignPage * 10 + card;
                // A battle is playable when its index is at most LocalProgress.Unlocked.
                bool open = level <= LocalProgress.Unlocked;
                string stars = LocalProgress.Stars(level) > 0 ? new string('*', LocalProgress.Stars(level)) : "";
                // Columns are 232 units apart and rows 153; for example card 7 lands in column 2
                // of row 1, at x = -570 + 464 = -106 and y = -413. Locked battles add a third line
                // and use the dark, non-primary style.
                Button battleButton = Button((level + 1).ToString("00") + "  " + stars + "\n" + Campaign.Battles[level].Name + (open ? "" : "\nLOCKED"), -570 + (card % 5) * 232, -260 - (card / 5) * 153, 216f, 133f, () => ShowBattle(level), open);
                battleButton.interactable = open;
                battleButton.GetComponentInChildren<Text>().fontSize = 19;
            }
            Button("<  HOME", -570f, -606f, 220f, 60f, ShowHome);
            // 1 - campaignPage toggles between page 0 and page 1 and redraws the grid.
            Button(campaignPage == 0 ? "BATTLES 11 - 18  >" : "<  BATTLES 1 - 10", -290f, -606f, 420f, 60f, () => { campaignPage = 1 - campaignPage; ShowCampaign(); });
            Label("Squad joins at battle 6.", page, 160f, -619f, 420f, 40f, 17, cream);
        }
        /// <summary>
        /// Battle briefing taken from Campaign.Battles and the arena chosen for that battle.
        /// </summary>
        void ShowBattle(int level)
        {
            Page("BATTLE " + (level + 1).ToString("00") + "  /  " + ArenaDefinition.ForBattle(level).Name.ToUpperInvariant());
            CampaignBattle battle = Campaign.Battles[level];
            Label(battle.Name, page, -570f, -130f, 1100f, 85f, 52, cream);
            Label(battle.Lesson, page, -570f, -249f, 1040f, 110f, 29, cream);
            // Adds an s only when a count is not 1, then picks the rule text from the battle's
            // SoloMode.
            Label(battle.Allies + " squad member" + (battle.Allies == 1 ? "" : "s") + "  /  " + battle.Enemies + " opponent" + (battle.Enemies == 1 ? "" : "s") + "\n" + (battle.Mode == SoloMode.Survival ? "Survive 90 seconds. Rivals return." : battle.Mode == SoloMode.Waves ? "Three waves in three minutes. Keep your squad standing." : "2 minutes. Highest team HP wins if time runs out."), page, -570f, -382f, 1100f, 90f, 23, mint);
            Button("START BATTLE   >", -570f, -535f, 550f, 76f, () => Play(level), true);
            Button("<  CAMPAIGN", 20f, -535f, 350f, 76f, ShowCampaign);
        }
        /// <summary>
        /// Solo setup: arena buttons choose soloMap, a preview shows that arena, and each mode
        /// button starts solo play with that arena.
        /// </summary>
        public void ShowPractice()
        {
            Page("SOLO PLAY / FIVE ARENAS / THREE MODES");
            Label("Choose your winter adventure.", page, -570f, -112f, 1140f, 66f, 43, cream);
            for (int m = 0; m < ArenaDefinition.All.Length; m++)
            {
                // Copy of the loop index so each lambda keeps its own arena index.
                int selected = m;
                Button(ArenaDefinition.All[m].Name, -570 + m * 232, -209f, 216f, 64f, () => { soloMap = selected; ShowPractice(); }, soloMap == m).GetComponentInChildren<Text>().fontSize = 18;
            }
            ArenaDefinition arena = ArenaDefinition.All[soloMap];
            RectTransform preview = Box("Arena preview", page, -570f, -301f, 530f, 286f, new Color(0.1f,0.2f,0.25f));
            // Looks up preview art by arena index; if there is none the empty coloured box stays
            // as the preview.
            Texture2D mapArt = Resources.Load<Texture2D>("ArenaPreviews/Arena" + soloMap);
            if (mapArt)
            {
                GameObject artObject = new GameObject("Map artwork", typeof(RectTransform), typeof(RawImage));
                artObject.transform.SetParent(preview, false);
                RectTransform artRect = artObject.GetComponent<RectTransform>();
                artRect.anchorMin = Vector2.zero; artRect.anchorMax = Vector2.one;
                artRect.offsetMin = artRect.offsetMax = Vector2.zero;
                artObject.GetComponent<RawImage>().texture = mapArt;
            }
            // HalfSize is doubled to give full extents; a half size of (12, 9) reads "24 x 18m".
            Label(arena.Name + " / " + (arena.HalfSize.x * 2f).ToString() + " x " + (arena.HalfSize.y * 2f).ToString() + "m", page, -570f, -600f, 530f, 35f, 24, mint);
            string[] modeNames = { "DUEL", "SURVIVAL", "SNOWSTORM" }; string[] modeText = { "Beat one rival in two minutes.", "Stay standing for 90 seconds. Rivals return.", "Clear three waves in three minutes. Health carries over." };
            for (int mode = 0; mode < 3; mode++)
            {
                // The loop index is cast to SoloMode, so the three names and descriptions are
                // matched to SoloMode values 0, 1 and 2 by position.
                SoloMode selected = (SoloMode)mode; float y = -302 - mode * 109;
                // Hides the menu before handing control to MatchManager; opened = false also stops
                // Update.
                Button(modeNames[mode] + "  >", 10f, y, 560f, 55f, () => { opened = false; canvas.gameObject.SetActive(false); match.StartSolo(selected, soloMap); }, true);
                Label(modeText[mode], page, 10f, y - 61f, 560f, 43f, 17, cream);
            }
            Button("< HOME", -570f, -652f, 240f, 48f, ShowHome);
        }
        /// <summary>
        /// Hides the menu and starts the given campaign battle.
        /// </summary>
        public void Play(int level)
        {
            opened = false; canvas.gameObject.SetActive(false);
            match.StartBattle(level, 0);
        }
        /// <summary>
        /// Clears the screen flags as well as hiding, because a later profile or social callback
        /// that still saw a flag set would call Page and bring the menu back over the match.
        /// </summary>
        public void HideForOnline() { opened = false; walletOpen = friendsOpen = rankedOpen = lockerOpen = false; canvas.gameObject.SetActive(false); }
        /// <summary>
        /// Online hub: character pick, connect, hosting and joining rooms, and links to ranked, the
        /// online locker and online rewards.
        /// </summary>
        void ShowOnline()
        {
            Page("ONLINE  /  FRIEND ROOMS + RANKED PREVIEW");
            Label("Bring a rival. Find your rank.", page, -570f, -110f, 1140f, 85f, 44, cream);
            onlineStatus = Label(online.Status, page, -570f, -200f, 1140f, 70f, 22, mint);
            string[] names = { "PIP", "MOSS", "FERN" };
            // Picking a character stores it on the client and redraws the page so the chosen one
            // is highlighted.
            for (int c = 0; c < 3; c++) { int pick = c; Button(names[c], 280f, -290 - c * 75, 260f, 60f, () => { online.Character = pick; ShowOnline(); }, online.Character == c); }
            Button("CONNECT", -570f, -290f, 250f, 60f, online.Connect, true);
            Button("HOST 1V1", -300f, -290f, 250f, 60f, () => online.Request("create", 1, ""), false);
            Button("HOST 2V2", -30f, -290f, 250f, 60f, () => online.Request("create", 2, ""), false);
            RectTransform joinBox = Box("Room code", page, -570f, -378f, 300f, 60f, new Color(0.12f,0.22f,0.27f));
            InputField code = joinBox.gameObject.AddComponent<InputField>(); code.targetGraphic = joinBox.GetComponent<Image>();
            // The room code field accepts at most eight letters and digits.
            code.textComponent = Label("", joinBox, -132f, -10f, 270f, 40f, 24, cream); code.characterLimit = 8; code.contentType = InputField.ContentType.Alphanumeric;
            code.placeholder = Label("ROOM CODE", joinBox, -132f, -10f, 270f, 40f, 24, new Color(0.55f,0.68f,0.72f));
            Button("JOIN ROOM", -250f, -378f, 300f, 60f, () => online.Request("join", 1, code.text));
            Button("RANKED LADDERS", -570f, -466f, 300f, 60f, ShowRanked);
            // Switches the locker to online mode and clears portraits so they are captured again
            // with the online tint.
            Button("ONLINE LOCKER", -250f, -466f, 300f, 60f, () => { lockerOnline = true; InvalidatePortrait(); ShowLocker(); });
            // Does nothing while offline; otherwise it shows the wallet and asks for a fresh
            // profile, and ProfileChanged redraws the wallet once it arrives.
            Button("ONLINE REWARDS", 280f, -515f, 260f, 60f, () => { if (online.Connected) { ShowOnlineWallet(); online.Economy("profile", 0); } });
            Label("Separate demo ratings. Each person controls one character.\nRooms start when full. Leaving a fight forfeits your character.", page, -570f, -550f, 1140f, 65f, 20, cream);
            Button("< HOME", -570f, -640f, 260f, 50f, () => { online.Leave(); ShowHome(); });
        }
        /// <summary>
        /// Online rewards screen built from the server profile. walletOpen is set right after Page,
        /// so if the profile has not arrived yet only the header shows, and the ProfileChanged
        /// callback redraws the screen when it does.
        /// </summary>
        void ShowOnlineWallet()
        {
            Page("ONLINE PROFILE / EARNED COSMETICS");
            walletOpen = true;
            OnlineMessage profile = online.Profile;
            if (profile == null) return;
            // Online level is one more than whole multiples of 250 XP; 600 XP gives level 1 + 2 =
            // 3.
            Label("Level " + (1 + profile.xp / 250) + "    /    " + profile.coins + " coins", page, -570f, -105f, 1140f, 70f, 43, cream);
            Label("1v1 rating: " + profile.r1 + "     2v2 rating: " + profile.r2 + "     Total XP: " + profile.xp, page, -570f, -187f, 1140f, 40f, 22, mint);
            onlineStatus = Label(online.Status, page, -570f, -230f, 1140f, 40f, 18, cream);
            for (int s = 0; s < 4; s++)
            {
                // A coat is owned when its index appears in profile.owned; owned coats send an
                // equip request, others a buy request.
                int skin = s; bool owned = Array.IndexOf(profile.owned, s) >= 0;
                Button(PlayerEconomy.Skins[s] + "\n" + (profile.equipped == s ? "EQUIPPED" : owned ? "EQUIP" : PlayerEconomy.Prices[s] + " COINS"), -570 + s * 290, -292f, 270f, 90f, () => online.Economy(owned ? "equip" : "buy", skin), profile.equipped == s);
            }
            Label("FREE WINTER TRACK   /   50 COINS EACH", page, -570f, -430f, 1140f, 42f, 27, mint);
            for (int t = 1; t <= 10; t++)
            {
                // Tier t is ready at t × 250 XP; with 900 XP tiers 1 to 3 are ready, and a tier
                // stays disabled once it appears in profile.claimed.
                int tier = t; bool claimed = Array.IndexOf(profile.claimed, t) >= 0; bool ready = profile.xp >= t * 250;
                Button tierButton = Button(t + "\n" + (claimed ? "DONE" : ready ? "CLAIM" : (t * 250) + " XP"), -570 + (t - 1) * 116, -490f, 106f, 85f, () => online.Economy("claim", tier), ready && !claimed);
                tierButton.interactable = ready && !claimed;
                tierButton.GetComponentInChildren<Text>().fontSize = 15;
            }
            Button("< ONLINE", -570f, -640f, 260f, 50f, ShowOnline);
            Label("Server-saved demo progress. Cosmetic colourways only; no real-money checkout.", page, -280f, -654f, 850f, 44f, 17, cream);
        }
        /// <summary>
        /// Story-squad screen: one card per character with its portrait and description.
        /// </summary>
        public void ShowSquad()
        {
            Page("YOUR SQUAD");
            Label("Three mittens. One team.", page, -570f, -126f, 1140f, 78f, 47, cream);
            string[] names = { "PIP", "MOSS", "FERN" }; string[] copy = { "Your first snowballer.\nAvailable from battle 1.", "Your first teammate.\nJoins in battle 6.", "The squad is complete.\nJoins in battle 7." };
            for (int c = 0; c < 3; c++)
            {
                RectTransform card = Box(names[c], page, -570 + c * 386f, -216f, 360f, 374f, new Color(0.1f,0.2f,0.25f));
                // Uses the front portrait, so a cached one is reused if present.
                CharacterArt(card, c, -112f, 0f, 224f, 280f);
                Label("0" + (c + 1), card, -157f, -17f, 70f, 35f, 18, mint);
                Label(names[c], card, -156f, -252f, 310f, 48f, 35, mint);
                Label(copy[c], card, -156f, -308f, 315f, 63f, 18, cream);
            }
            Label("Tap a squad card in battle to switch. AI handles your teammates.\nHealth and cooldowns stay with each character. All three share fair combat stats.", page, -300f, -624f, 870f, 70f, 18, cream);
            Button("<  HOME", -570f, -632f, 240f, 56f, ShowHome);
        }
        /// <summary>
        /// Local coat shop; each card shows the price or OWNED and its button buys or equips.
        /// </summary>
        public void ShowShop()
        {
            Page(PlayerEconomy.Coins + " COINS  /  COSMETIC SHOP");
            Label("A little more you.", page, -570f, -122f, 1140f, 72f, 48, cream);
            ShopTabs(0);
            for (int s = 0; s < 4; s++)
            {
                int skin = s; RectTransform card = Box(PlayerEconomy.Skins[s], page, -570 + s * 291, -303f, 270f, 195f, PlayerEconomy.Colors[s]);
                Label(PlayerEconomy.Skins[s], card, -115f, -30f, 230f, 68f, 27, cream);
                Label(PlayerEconomy.Owned(s) ? "OWNED" : PlayerEconomy.Prices[s] + " COINS", card, -115f, -123f, 230f, 40f, 19, cream);
                // Cached portraits are cleared after a purchase or equip so later screens capture
                // them again. The button is enabled only if this coat is not already equipped and
                // is owned or affordable.
                Button(PlayerEconomy.Equipped == s ? "EQUIPPED" : PlayerEconomy.Owned(s) ? "EQUIP" : "BUY & EQUIP", -570 + s * 291, -512f, 270f, 64f, () => { PlayerEconomy.BuyOrEquip(skin); InvalidatePortrait(); ShowShop(); }).interactable = PlayerEconomy.Equipped != s && (PlayerEconomy.Owned(s) || PlayerEconomy.Coins >= PlayerEconomy.Prices[s]);
            }
            Button("<  HOME", -570f, -626f, 240f, 60f, ShowHome);
            Label("Earned currency only in this demo. No real-money purchases.", page, -294f, -642f, 900f, 35f, 18, mint);
        }
        /// <summary>
        /// Local free pass: ten tiers in two rows of five, each claimable once its XP threshold is
        /// met.
        /// </summary>
        public void ShowPass()
        {
            Page("WINTER CLUB  /  FREE REWARD TRACK");
            Label("Your season in the snow.", page, -570f, -121f, 1140f, 74f, 46, cream);
            // XP left to the next level is 250 minus the remainder; with 900 XP that is 250 - 150
            // = 100.
            Label("Level " + PlayerEconomy.Level + "  /  " + PlayerEconomy.XP + " XP  /  " + (250 - PlayerEconomy.XP % 250) + " XP to your next level", page, -570f, -211f, 1140f, 45f, 23, mint);
            for (int t = 1; t <= 10; t++)
            {
                int tier = t;
                // A tier is ready only when the XP threshold is reached and it is not yet claimed,
                // so claimed tiers show CLAIMED and stay disabled.
                bool ready = PlayerEconomy.XP >= t * 250 && !PlayerEconomy.Claimed(t);
                // Tiers 2, 4 and 6 add a cosmetic to the 50 coins; all others give coins only.
                string reward = t == 2 || t == 4 || t == 6 ? (t == 6 ? "50C + TRAIL PACK" : t == 4 ? "50C + FROST TRAIL" : "50C + FROST BALL") : "50 COINS";
                Button tierButton = Button("TIER " + t + "\n" + (PlayerEconomy.Claimed(t) ? "CLAIMED\n" + reward : ready ? "CLAIM\n" + reward : (t * 250) + " XP\n" + reward), -570 + ((t - 1) % 5) * 232, -283 - ((t - 1) / 5) * 127, 216f, 110f, () => { PlayerEconomy.Claim(tier); ShowPass(); }, ready);
                tierButton.GetComponentInChildren<Text>().fontSize = 18;
                tierButton.interactable = ready;
            }
            Label("Premium pass: planned cosmetic rewards. Purchases are unavailable in this demo.", page, -570f, -547f, 1130f, 62f, 19, cream);
            Button("<  HOME", -570f, -629f, 240f, 59f, ShowHome);
            Button("PREVIEW SEASON ART", -306f, -629f, 470f, 59f, () => ShowCollection(false));
        }
        /// <summary>
        /// Frees each cached portrait's GPU memory, destroys it and empties its slot so
        /// CapturePortrait renders it again on demand.
        /// </summary>
        void InvalidatePortrait()
        {
            for (int i = 0; i < portraits.Length; i++) if (portraits[i]) { portraits[i].Release(); Destroy(portraits[i]); portraits[i] = null; }
        }
        /// <summary>
        /// Builds the 64 × 64 white rounded-corner sprite used for buttons and previews.
        /// </summary>
        static Sprite Rounded()
        {
            Texture2D t = new Texture2D(64, 64, TextureFormat.RGBA32, false); Color[] px = new Color[64 * 64];
            for (int y = 0; y < 64; y++) for (int x = 0; x < 64; x++)
            {
                // SDF for a true rounded-rectangle alpha texture.
                float dx = Mathf.Max(14 - x - 0.5f, x + 0.5f - 50f);
                // Each coordinate is measured from the inner square 14..50; inside that band the
                // distance is negative and is clamped to zero by the next line.
                float dy = Mathf.Max(14 - y - 0.5f, y + 0.5f - 50f);
                float outside = new Vector2(Mathf.Max(0, dx), Mathf.Max(0, dy)).magnitude;
                // Alpha is fully on up to 14 pixels beyond the inner square and fades over one
                // pixel, which rounds only the corners: pixel (0, 0) is about 19.1 away and is
                // clear, while pixel (0, 32) is 13.5 away and opaque.
                px[y * 64 + x] = new Color(1f,1f,1f, Mathf.Clamp01(14.5f - outside));
            }
            t.SetPixels(px); t.Apply();
            // The 16-pixel border on each side keeps the rounded corners fixed when the sprite is
            // nine-sliced.
            return Sprite.Create(t, new Rect(0,0,64,64), new Vector2(0.5f,0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(16,16,16,16));
        }
        /// <summary>
        /// Releases the cached render textures when this component goes away.
        /// </summary>
        void OnDestroy() { InvalidatePortrait(); }
        /// <summary>
        /// Shop tab row; tab 0 opens the coat shop, tab 3 the concept art, tabs 1 and 2 the
        /// snowball and trail shop, and the selected tab is drawn as primary.
        /// </summary>
        void ShopTabs(int selected)
        {
            string[] names = { "COAT COLOURS", "SNOWBALLS", "TRAILS", "CONCEPTS" };
            for (int t = 0; t < 4; t++) { int tab = t; Button(names[t], -570 + t * 290, -224f, 270f, 52f, () => { if (tab == 0) ShowShop(); else if (tab == 3) ShowCollection(); else ShowThrowShop(tab == 2); }, t == selected); }
        }
        /// <summary>
        /// Local snowball or trail shop, chosen by trails, with three items of the chosen type.
        /// </summary>
        public void ShowThrowShop(bool trails)
        {
            Page("CAMPAIGN SHOP / " + PlayerEconomy.Coins + " COINS");
            Label(trails ? "Leave a little winter behind." : "A snowball with your name on it.", page, -570f, -118f, 1140f, 80f, 42, cream);
            ShopTabs(trails ? 2 : 1);
            for (int c = 0; c < 3; c++)
            {
                int pick = c; float x = -570 + c * 388f; bool owned = ThrowCosmetics.Owned(trails, c);
                RectTransform card = Box("Throw cosmetic", page, x, -299f, 364f, 223f, new Color(0.12f,0.22f,0.27f));
                RectTransform preview = Box("Colour preview", card, -156f, -22f, 312f, 40f, ThrowCosmetics.Tints[c]);
                preview.GetComponent<Image>().sprite = rounded; preview.GetComponent<Image>().type = Image.Type.Sliced;
                Label((trails ? ThrowCosmetics.Trails : ThrowCosmetics.Balls)[c], card, -156f, -87f, 315f, 48f, 28, cream);
                Label(owned ? "OWNED" : ThrowCosmetics.Price(c) + " COINS", card, -156f, -145f, 315f, 30f, 20, mint);
                // Item 1 is also a free pass reward, at tier 4 for the trail and tier 2 for the
                // snowball, matching the pass rewards.
                Label(c == 1 ? "Also in free pass tier " + (trails ? 4 : 2) : trails ? "Short colour ribbon" : "Tinted ice, bright white crown", card, -156f, -184f, 315f, 30f, 16, cream);
                // Owned items use the primary style; the button is enabled unless the item is
                // equipped, and needs either ownership or enough coins.
                Button(ThrowCosmetics.Equipped(trails) == c ? "EQUIPPED" : owned ? "EQUIP" : "BUY & EQUIP", x, -539f, 364f, 62f, () => { ThrowCosmetics.BuyOrEquip(trails, pick); ShowThrowShop(trails); }, owned).interactable = ThrowCosmetics.Equipped(trails) != c && (owned || PlayerEconomy.Coins >= ThrowCosmetics.Price(c));
            }
            Button("< HOME", -570f, -637f, 240f, 56f, ShowHome);
            Label("Campaign + practice colour styles. Same speed, damage and hitbox.\nDetailed effects are concepts; online equipment uses its own inventory.", page, -302f, -640f, 880f, 50f, 17, mint);
        }
        /// <summary>
        /// Concept-art viewer that swaps between outfit art and effects art.
        /// </summary>
        public void ShowCollection(bool effects = false)
        {
            Page("WINTER ONE / CONCEPT ART");
            Label(effects ? "Frost. Lantern. Aurora." : "The next winter wardrobe.", page, -570f, -108f, 1140f, 66f, 42, cream);
            Label("Art direction preview. These detailed outfits and effects are not equippable yet.", page, -570f, -179f, 1140f, 32f, 18, mint);
            RectTransform board = new GameObject("Collection concept", typeof(RectTransform), typeof(RawImage)).GetComponent<RectTransform>(); board.SetParent(page, false); board.anchorMin = board.anchorMax = new Vector2(0.5f, 1f); board.pivot = new Vector2(0f, 1f);
            RawImage raw = board.GetComponent<RawImage>(); raw.texture = Resources.Load<Texture2D>(effects ? "MenuArt/WinterEffects" : "MenuArt/WinterOutfits"); raw.raycastTarget = false;
            // An x of -292.5 is half the 585 width, which centres the board on the page.
            board.sizeDelta = new Vector2(585f, 390f); board.anchoredPosition = new Vector2(-292.5f, -225f);
            Button("< SHOP", -570f, -636f, 240f, 58f, ShowShop);
            Button(effects ? "OUTFIT ART" : "SNOWBALL + TRAIL ART", -306f, -636f, 440f, 58f, () => ShowCollection(!effects));
            Button("FREE PASS", 158f, -636f, 412f, 58f, ShowPass);
        }
        /// <summary>
        /// Builds a text input from a Box plus two Labels, one for typed text and one placeholder,
        /// both inset 14 units from the left.
        /// </summary>
        InputField FriendInput(string placeholder, float x, float y, float width, int limit)
        {
            RectTransform box = Box(placeholder, page, x, y, width, 48f, new Color(0.12f,0.22f,0.27f));
            InputField field = box.gameObject.AddComponent<InputField>(); field.targetGraphic = box.GetComponent<Image>(); field.characterLimit = limit;
            field.textComponent = Label("", box, -width / 2f + 14f, -7f, width - 28f, 34f, 18, cream);
            field.placeholder = Label(placeholder, box, -width / 2f + 14f, -7f, width - 28f, 34f, 18, new Color(0.6f, 0.7f, 0.75f));
            return field;
        }
        /// <summary>
        /// Friends screen: a connect prompt while offline, otherwise the friend code, adding and
        /// naming controls, and a list paged three rows at a time.
        /// </summary>
        public void ShowFriends()
        {
            Page("FRIENDS / PRIVATE 2V2");
            friendsOpen = true;
            Label("Winter is better together.", page, -570f, -110f, 1140f, 64f, 43, cream);
            onlineStatus = Label(online.Status, page, -570f, -177f, 1140f, 45f, 18, mint);
            if (!online.Connected)
            {
                Label("Connect to save your friends list and invite a teammate.\nYour online profile is saved on this device; keep its app data.", page, -570f, -260f, 1100f, 100f, 23, cream);
                Button("CONNECT", -570f, -400f, 340f, 62f, online.Connect, true);
                Button("< HOME", -570f, -638f, 240f, 56f, ShowHome);
                return;
            }
            // SocialState may still be null after connecting; the code then shows as loading and
            // the list stays empty until SocialChanged redraws the page.
            OnlineMessage social = online.SocialState;
            Label("YOUR FRIEND CODE   " + (social?.code ?? "Loading…"), page, -570f, -230f, 650f, 32f, 22, cream);
            // Copies the code from the state captured when the page was drawn, and does nothing if
            // it was null.
            Button("COPY CODE", 180f, -226f, 175f, 48f, () => { if (social != null) GUIUtility.systemCopyBuffer = social.code; });
            Button("REFRESH", 375f, -226f, 195f, 48f, () => online.Social("social", "", ""));
            InputField codeField = FriendInput("FRIEND CODE", -570f, -287f, 235f, 8);
            Button("ADD FRIEND", -319f, -287f, 203f, 48f, () => online.Social("friend_add", "", codeField.text));
            // Starts with the name from the online profile, or the client's display name when
            // there is no profile or it has no name.
            InputField nameField = FriendInput("DISPLAY NAME", -95f, -287f, 270f, 20); nameField.text = online.Profile?.name ?? online.DisplayName;
            Button("SAVE NAME", 191f, -287f, 185f, 48f, () => online.Social("rename", "", nameField.text));
            Button("HOST 2V2", 392f, -287f, 178f, 48f, () => online.Request("create", 2, ""), true);
            // Rows are stored as drawing actions that take a y position, so the full list can be
            // counted and only the current page drawn; their order is invites, then incoming
            // requests, then friends, then sent requests.
            List<Action<float>> rows = new List<Action<float>>();
            if (social != null)
            {
                // A missing array is treated as empty so a partial social state still draws.
                foreach (OnlineFriend invite in social.invites ?? Array.Empty<OnlineFriend>())
                {
                    OnlineFriend selected = invite;
                    rows.Add(y => { Label(selected.name + " invited you to team up", page, -550f, y, 680f, 40f, 21, cream); Button("JOIN TEAM", 210f, y, 340f, 48f, () => online.Social("accept_invite", selected.id, ""), true); });
                }
                foreach (OnlineFriend request in social.requests ?? Array.Empty<OnlineFriend>())
                {
                    OnlineFriend selected = request;
                    rows.Add(y => { Label(selected.name + " / friend request", page, -550f, y, 640f, 40f, 21, cream); Button("ACCEPT", 180f, y, 170f, 48f, () => online.Social("friend_accept", selected.id, ""), true); Button("DECLINE", 370f, y, 180f, 48f, () => online.Social("friend_remove", selected.id, "")); });
                }
                foreach (OnlineFriend friend in social.friends ?? Array.Empty<OnlineFriend>())
                {
                    OnlineFriend selected = friend;
                    // Inviting is enabled only for friends who are online.
                    rows.Add(y => { Label(selected.name + " / " + (selected.online ? "ONLINE" : "OFFLINE"), page, -550f, y, 640f, 40f, 21, selected.online ? mint : cream); Button("INVITE", 180f, y, 170f, 48f, () => online.Social("friend_invite", selected.id, "")).interactable = selected.online; Button("REMOVE", 370f, y, 180f, 48f, () => online.Social("friend_remove", selected.id, "")); });
                }
                foreach (OnlineFriend sent in social.sent ?? Array.Empty<OnlineFriend>())
                {
                    OnlineFriend selected = sent;
                    rows.Add(y => { Label(selected.name + " / request sent", page, -550f, y, 640f, 40f, 21, cream); Button("CANCEL", 370f, y, 180f, 48f, () => online.Social("friend_remove", selected.id, "")); });
                }
            }
            // Clamps the page to the last page that has rows; with seven rows the highest page is
            // (7 - 1) / 3 = 2, and with no rows (-1) / 3 is 0 in integer division, so the page is
            // 0.
            friendPage = Mathf.Clamp(friendPage, 0, Mathf.Max(0, (rows.Count - 1) / 3));
            // Draws up to three rows 70 units apart; on page 2 of seven rows only row 6 is drawn,
            // at y = -367.
            for (int i = friendPage * 3; i < Mathf.Min(rows.Count, friendPage * 3 + 3); i++) rows[i](-367f - (i % 3) * 70f);
            if (rows.Count == 0) Label("Add a friend using their code. They choose whether to accept.", page, -550f, -390f, 1080f, 80f, 23, cream);
            Label("Host a 2v2 room, then invite a friend to your team. Invites last 2 minutes.\nShare the room code with two rivals. Ranked currently matches solo players.", page, -570f, -574f, 1140f, 52f, 17, mint);
            Button("< HOME", -570f, -638f, 220f, 56f, ShowHome); Button("ONLINE MODES", -330f, -638f, 280f, 56f, ShowOnline);
            Button("PREVIOUS", 130f, -638f, 205f, 56f, () => { friendPage--; ShowFriends(); }).interactable = friendPage > 0;
            // NEXT is enabled only while more rows follow this page: with seven rows, page 1 gives
            // 6 < 7 and page 2 gives 9, so it turns off.
            Button("NEXT", 355f, -638f, 215f, 56f, () => { friendPage++; ShowFriends(); }).interactable = (friendPage + 1) * 3 < rows.Count;
        }
        /// <summary>
        /// Locker for local or online cosmetics, with tabs for coats, snowballs, trails and packs,
        /// a portrait preview and per-item buy and equip buttons. lockerOpen is set after Page so
        /// the portrait captured below uses the online tint in online mode, and ProfileChanged
        /// redraws this screen after online purchases.
        /// </summary>
        public void ShowLocker()
        {
            Page("LOCKER / " + (lockerOnline ? "ONLINE EARNINGS" : "CAMPAIGN EARNINGS"));
            lockerOpen = true;
            Label("Make this snowballer yours.", page, -570f, -116f, 1140f, 70f, 43, cream);
            Button("CAMPAIGN", -570f, -198f, 170f, 49f, () => { lockerOnline = false; InvalidatePortrait(); ShowLocker(); }, !lockerOnline);
            // Switching to online mode also asks for a fresh profile when connected, so the list
            // and tint update when it arrives.
            Button("ONLINE", -382f, -198f, 168f, 49f, () => { lockerOnline = true; InvalidatePortrait(); ShowLocker(); if (online.Connected) online.Economy("profile", 0); }, lockerOnline);
            string[] tabs = { "COATS", "SNOWBALLS", "TRAILS", "PACKS" };
            // Choosing the PACKS tab turns the preview to the rear view and any other tab turns it
            // back to the front.
            for (int t = 0; t < 4; t++) { int tab = t; Button(tabs[t], -190 + t * 194, -198f, 180f, 49f, () => { lockerTab = tab; lockerRear = tab == 3; ShowLocker(); }, lockerTab == t).GetComponentInChildren<Text>().fontSize = 18; }
            if (lockerOnline && !online.Connected)
            {
                onlineStatus = Label(online.Status, page, -570f, -307f, 1130f, 70f, 23, mint);
                Button("CONNECT FOR ONLINE INVENTORY", -570f, -412f, 760f, 64f, online.Connect, true);
                Button("< HOME", -570f, -638f, 240f, 55f, ShowHome); return;
            }
            // The preview shows the online client's character in online mode and the local
            // wearable character otherwise.
            int equipped = lockerOnline ? online.Character : Wearables.Character;
            RectTransform preview = Box("Equipped character", page, -570f, -270f, 356f, 272f, new Color(0.07f,0.16f,0.21f));
            CharacterArt(preview, equipped, -108f, 0f, 216f, 270f, lockerRear);
            Button(lockerRear ? "FRONT VIEW" : "REAR VIEW", -552f, -548f, 320f, 48f, () => { lockerRear = !lockerRear; ShowLocker(); }).GetComponentInChildren<Text>().fontSize = 18;
            string[] names = { "PIP", "MOSS", "FERN" };
            // Picking a character sets it both locally and on the online client, so the two modes
            // stay on the same character.
            for (int c = 0; c < 3; c++) { int selected=c; Button(names[c], -570 + c*120f, -602f, 112f, 48f, () => { Wearables.Character = selected; online.Character = selected; ShowLocker(); }, equipped == c).GetComponentInChildren<Text>().fontSize = 18; }
            OnlineMessage profile = online.Profile; int coins = lockerOnline ? profile.coins : PlayerEconomy.Coins;
            Label(coins + " COINS / COSMETICS ONLY", page, -170f, -269f, 740f, 31f, 20, mint);
            string[] items = lockerTab == 0 ? PlayerEconomy.Skins : lockerTab == 1 ? ThrowCosmetics.Balls : lockerTab == 2 ? ThrowCosmetics.Trails : Wearables.Packs;
            // Equipped index for the current tab, read from the server profile online and from the
            // local stores offline.
            int current = lockerOnline ? (lockerTab == 0 ? profile.equipped : lockerTab == 1 ? profile.ball : lockerTab == 2 ? profile.trail : profile.pack) : (lockerTab == 0 ? PlayerEconomy.Equipped : lockerTab == 3 ? Wearables.Pack : ThrowCosmetics.Equipped(lockerTab == 2));
            for (int i = 0; i < items.Length; i++)
            {
                // Server equipment slot used for non-coat tabs in online mode; coats go through
                // Economy calls instead.
                int item=i; string slot=lockerTab==1?"ball":lockerTab==2?"trail":"pack";
                int[] ownedList = lockerOnline ? (lockerTab == 0 ? profile.owned : lockerTab == 1 ? profile.ballOwned : lockerTab == 2 ? profile.trailOwned : profile.packOwned) : null;
                // Online, item 0 always counts as owned, and others must appear in the tab's owned
                // list; offline each store answers for its own items.
                bool owned = lockerOnline ? i == 0 || Array.IndexOf(ownedList ?? Array.Empty<int>(), i) >= 0 : lockerTab == 0 ? PlayerEconomy.Owned(i) : lockerTab == 3 ? Wearables.Owned(i) : ThrowCosmetics.Owned(lockerTab == 2, i);
                // Item 0 is the free default in every tab, so its price is 0.
                int price = i == 0 ? 0 : lockerTab == 0 ? PlayerEconomy.Prices[i] : lockerTab == 3 ? Wearables.Price(i) : ThrowCosmetics.Price(i);
                float y = -320f - i * 68f;
                Label(lockerTab == 0 && i == 0 ? "Original coat" : items[i], page, -170f, y, 425f, 34f, 25, cream);
                Label(current == i ? "EQUIPPED" : owned ? "OWNED" : price + " EARNED COINS", page, -170f, y - 35f, 425f, 24f, 14, mint);
                Button itemButton = Button(current == i ? "EQUIPPED" : owned ? "EQUIP" : "BUY " + price, 337f, y, 233f, 53f, () => {
                    // Online actions only send a request and wait for ProfileChanged to redraw;
                    // offline actions change the local stores, clear portraits and redraw at once.
                    if (lockerOnline) { if (lockerTab == 0) online.Economy(owned ? "equip" : "buy", item); else online.Equipment(slot, item, !owned); }
                    else { if (lockerTab == 0) PlayerEconomy.BuyOrEquip(item); else if (lockerTab == 3) Wearables.BuyOrEquip(item); else ThrowCosmetics.BuyOrEquip(lockerTab == 2, item); InvalidatePortrait(); ShowLocker(); }
                }, owned && current != i);
                // Enabled unless the item is already equipped, and only when it is owned or the
                // coins shown above cover the price.
                itemButton.interactable = current != i && (owned || coins >= price);
                itemButton.GetComponentInChildren<Text>().fontSize = 18;
            }
            // Offline the status label is cleared so Update has nothing to write to.
            onlineStatus = lockerOnline ? Label(online.Status, page, -170f, -605f, 740f, 27f, 15, mint) : null;
            Button("< HOME", -570f, -658f, 210f, 48f, ShowHome).GetComponentInChildren<Text>().fontSize = 18;
            Button("STORY SQUAD", -342f, -658f, 270f, 48f, ShowSquad).GetComponentInChildren<Text>().fontSize = 18;
            Label("Base character applies to practice and PvP. Campaign keeps its story squad.", page, -45f, -668f, 635f, 36f, 15, cream);
        }
        /// <summary>
        /// Ranked screen: a connect prompt while offline, otherwise one panel each for the 1v1 and
        /// 2v2 ladders with rating, tier progress, record and a queue button.
        /// </summary>
        public void ShowRanked()
        {
            Page("RANKED / SEPARATE 1V1 + 2V2 LADDERS");
            rankedOpen = true;
            Label("Make your mark on winter.", page, -570f, -117f, 1140f, 68f, 43, cream);
            if (!online.Connected)
            {
                Label("Complete five placement matches on each ladder, then climb\nBronze, Silver, Gold, Platinum, Diamond and Aurora.", page, -570f, -242f, 1100f, 110f, 25, cream);
                onlineStatus = Label(online.Status, page, -570f, -380f, 1100f, 48f, 21, mint);
                Button("CONNECT TO RANKED", -570f, -467f, 550f, 66f, online.Connect, true);
            }
            else
            {
                OnlineMessage profile = online.Profile;
                for (int mode = 1; mode <= 2; mode++)
                {
                    // Copy of the loop mode for the queue button's lambda.
                    int queueMode = mode;
                    int rating = mode == 1 ? profile.r1 : profile.r2;
                    int games = mode == 1 ? profile.games1 : profile.games2;
                    int wins = mode == 1 ? profile.wins1 : profile.wins2;
                    int delta = mode == 1 ? profile.delta1 : profile.delta2;
                    float x = -570 + (mode - 1) * 586;
                    RectTransform ladder = Box("Rank ladder", page, x, -225f, 554f, 327f, new Color(0.1f,0.2f,0.25f));
                    Label(mode + "V" + mode, ladder, -245f, -21f, 490f, 43f, 32, mint);
                    // Below five games the panel shows placement status instead of a tier name.
                    Label(games < 5 ? "PLACEMENTS" : RankedProgress.Names[RankedProgress.Tier(rating)], ladder, -245f, -81f, 490f, 54f, 39, cream);
                    Label(games < 5 ? games + " / 5 MATCHES" : rating + " RATING", ladder, -245f, -153f, 490f, 35f, 24, mint);
                    Box("Rank track", ladder, -245f, -208f, 490f, 8f, new Color(0.22f,0.34f,0.4f));
                    // During placements the bar fills by games played, so three games gives 490 ×
                    // 0.6 = 294 units; after that it uses RankedProgress.Progress for the rating.
                    Box("Rank progress", ladder, -245f, -208f, 490f * (games < 5 ? games / 5f : RankedProgress.Progress(rating)), 8f, mint);
                    int current = RankedProgress.Tier(rating);
                    // Tier 5 is treated as the top; below it the text shows the gap to the next
                    // tier's floor.
                    Label(games < 5 ? "Your rating is tracked during placements." : current == 5 ? "Top division. Keep climbing your rating." : (RankedProgress.Floors[current + 1] - rating) + " POINTS TO " + RankedProgress.Names[current + 1], ladder, -245f, -232f, 490f, 37f, 17, cream);
                    // A non-negative last change gets a plus sign, so a change of 12 shows "+12"
                    // and -8 shows "-8".
                    Label(wins + " WINS / " + games + " MATCHES   LAST " + (delta >= 0 ? "+" : "") + delta, ladder, -245f, -280f, 490f, 27f, 16, mint);
                    Button("FIND " + mode + "V" + mode + " MATCH", x, -568f, 554f, 55f, () => online.Request("queue", queueMode, ""), true);
                }
                onlineStatus = Label(online.Status, page, -570f, -193f, 1140f, 28f, 16, mint);
            }
            // Leaves any room or queue before going home.
            Button("< HOME / CANCEL", -570f, -641f, 330f, 53f, () => { online.Leave(); ShowHome(); });
            Label("Solo queue in both ladders. Friends team up in private 2v2 rooms.\nNo stat boosts from cosmetics. Leaving a match forfeits your character.", page, -206f, -637f, 790f, 58f, 17, cream);
        }
        /// <summary>
        /// Draws one percentage setting with minus and plus buttons that clamp to min and max, call
        /// change and redraw. value is the one read when the page was drawn, so each press steps
        /// from that value.
        /// </summary>
        void SettingValue(string name, float value, float min, float max, float step, float x, float y, Action<float> change)
        {
            Label(name, page, x, y, 510f, 30f, 19, mint);
            // The 0.001 margin absorbs floating-point drift from repeated steps, so a value that
            // is a hair above min still counts as the minimum.
            Button("-", x, y - 40f, 80f, 52f, () => { change(Mathf.Max(min, value - step)); ShowSettings(); }).interactable = value > min + .001f;
            // Shows the value times 100, rounded: an aim response of 1.25 reads 125%.
            Label(Mathf.RoundToInt(value * 100f) + "%", page, x + 100f, y - 42f, 280f, 48f, 28, cream).alignment = TextAnchor.MiddleCenter;
            Button("+", x + 410f, y - 40f, 80f, 52f, () => { change(Mathf.Min(max, value + step)); ShowSettings(); }).interactable = value < max - .001f;
        }
        /// <summary>
        /// Settings screen; every change is written at once through GamePreferences or
        /// LocalProgress and the page is redrawn.
        /// </summary>
        public void ShowSettings()
        {
            Page("SETTINGS / SAVED ON THIS DEVICE");
            Label("Your phone. Your feel.", page, -570f, -118f, 1140f, 70f, 44, cream);
            SettingValue("MUSIC VOLUME", GamePreferences.MusicVolume, 0f, 1f, .1f, -570f, -212f, v => GamePreferences.MusicVolume = v);
            // When sound is off the slider shows 0%, and any press turns sound back on before the
            // new volume is stored.
            SettingValue("SOUND EFFECTS", LocalProgress.Sound ? GamePreferences.SfxVolume : 0f, 0f, 1f, .1f, -570f, -327f, v => { LocalProgress.Sound = match.Feedback.SoundEnabled = true; GamePreferences.SfxVolume = v; });
            SettingValue("TOUCH AIM RESPONSE", GamePreferences.AimSensitivity, .5f, 1.5f, .25f, 50f, -212f, v => GamePreferences.AimSensitivity = v);
            SettingValue("MOVEMENT STICK", GamePreferences.MoveSensitivity, .5f, 1.5f, .25f, 50f, -327f, v => GamePreferences.MoveSensitivity = v);
            Label("Lower aim = smoother turning. Lower movement = longer thumb drag.", page, 50f, -430f, 510f, 52f, 17, cream);

            Label("GRAPHICS QUALITY", page, -570f, -451f, 530f, 28f, 19, mint);
            string[] quality = { "LOW", "BALANCED", "HIGH" };
            // Graphics levels 0 to 2 line up with LOW, BALANCED and HIGH, and the line below
            // describes the chosen one.
            for (int q = 0; q < 3; q++) { int selected = q; Button(quality[q], -570 + q * 174f, -489f, 164f, 52f, () => { GamePreferences.Graphics = selected; ShowSettings(); }, GamePreferences.Graphics == q); }
            Label(GamePreferences.Graphics == 0 ? "30 fps target / no dynamic shadows" : GamePreferences.Graphics == 1 ? "60 fps target / lighter shadows / 2x AA" : "60 fps target / detailed shadows / 4x AA", page, -570f, -553f, 550f, 35f, 16, cream);
            // Flips haptics and writes the new value to both the saved setting and the match
            // feedback.
            Button("HAPTICS: " + (LocalProgress.Haptics ? "ON" : "OFF"), 50f, -495f, 490f, 52f, () => { LocalProgress.Haptics = match.Feedback.HapticsEnabled = !LocalProgress.Haptics; ShowSettings(); });
            // Reset restores GamePreferences and turns sound and haptics back on in both the saved
            // settings and the match feedback.
            Button("< HOME", -570f, -633f, 240f, 58f, ShowHome); Button("RESET SETTINGS", 50f, -633f, 490f, 58f, () => { GamePreferences.Reset(); match.Feedback.SoundEnabled = LocalProgress.Sound = true; match.Feedback.HapticsEnabled = LocalProgress.Haptics = true; ShowSettings(); });
        }
    }
}
