using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using LobbyReactions.Core;
using LobbyReactions.Net;
using LobbyReactions.Players;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LobbyReactions.UI
{
    /// <summary>
    /// The reaction wheel: hold the wheel key in the lobby, point at a reaction, and let go to
    /// send it. Its reactions sit around a hub over several pages, and mouse clicks over the open
    /// wheel turn between them.
    /// </summary>
    internal sealed class ReactionWheel : MonoBehaviour
    {
        /// <summary>
        /// One wheel for the process; Init returns early once it is set.
        /// </summary>
        private static ReactionWheel instance;

        /// <summary>The page now shown: 0..<see cref="ReactionsCore.PageCount"/>-1.</summary>
        internal static int CurrentPage => currentPage;

        /// <summary>
        /// Static, so the wheel reopens on the page it last showed.
        /// </summary>
        private static int currentPage;

        private const float OpenSeconds = 0.15f;
        private const float CloseSeconds = 0.1f;

        /// <summary>The refill value that marks the plate as showing a refusal.</summary>
        private const float RefusalPlateShown = -3f;

        /// <summary>The refill value of a plate at rest.</summary>
        private const float PlateStill = -1f;

        /// <summary>
        /// Each page keeps its own tiles, and pages may differ in size.
        /// </summary>
        private readonly Tile[][] tiles = PerPage<Tile>();
        /// <summary>
        /// A placeholder until Build and TryOpen make one for the current page.
        /// </summary>
        private FlipTimeline timeline = new FlipTimeline(ReactionsCore.Pages[0].Count, 0, 0d);
        private Canvas canvas;
        private CanvasGroup group;
        private RectTransform ring;
        private WheelShapeGraphic hubShape;
        private WheelShapeGraphic beam;

        /// <summary>The slot the beam is drawn to, so a moving icon redraws it only then.</summary>
        private int beamSlot = -1;

        /// <summary>The held slot's icon, which sits on top of everything else while its tile is hovered.</summary>
        private RectTransform held;
        private RawImage heldImage;
        private RawImage hubImage;

        /// <summary>The name plate on the hub, which sweeps the cooldown while a reaction is spent.</summary>
        private WheelShapeGraphic plate;

        /// <summary>The slot count and landing the beam was last drawn for, so an unmoving beam is not re-dirtied every frame.</summary>
        private int beamCount;
        /// <summary>
        /// NaN equals nothing, so the first comparison cannot match.
        /// </summary>
        private float beamLand = float.NaN;

        private TilePose heldPose;
        private bool heldPosed;
        /// <summary>
        /// heldCode is what Animate wants the held icon to show; heldShown is what it shows now.
        /// </summary>
        private string heldCode;
        private string heldShown;
        private TextMeshProUGUI hubLabel;
        private TextMeshProUGUI countdownLabel;
        private TextMeshProUGUI refusalLabel;
        private string hubCode;
        private float hubSince;

        private readonly TextMeshProUGUI[] coinLabels = new TextMeshProUGUI[ReactionsCore.PageCount];
        private readonly WheelShapeGraphic[] coins = new WheelShapeGraphic[ReactionsCore.PageCount];
        private readonly WheelShapeGraphic[] glyphs = new WheelShapeGraphic[2];

        /// <summary>The brightness each button was last drawn at, so it is recoloured only on a change.</summary>
        private readonly float[] glyphFlash = new float[] { -1f, -1f };
        /// <summary>
        /// Now minus negative infinity is infinite, so a button never clicked reads as flashed long
        /// ago.
        /// </summary>
        private float leftClickAt = float.NegativeInfinity;
        private float rightClickAt = float.NegativeInfinity;
        private TextMeshProUGUI titleLabel;

        private bool built;
        private bool open;
        /// <summary>When the wheel closed, the animation's starting point, or negative once it has finished.</summary>
        private float closingSince = -1f;
        /// <summary>The frame the wheel last closed on.</summary>
        private int closedFrame = -1;

        /// <summary>Whether the left mouse button was down when the wheel last closed, until it is let go.</summary>
        private bool leftLatched;
        /// <summary>The same, for the right mouse button.</summary>
        private bool rightLatched;

        // The key is held, so letting go of it is how the wheel sends.
        private KeyCode heldKey;
        /// <summary>
        /// -1 means no slot.
        /// </summary>
        private int hovered = -1;
        /// <summary>
        /// -2 is neither a slot nor the -1 of no slot, so the first Restyle after opening sees a
        /// change even with nothing hovered.
        /// </summary>
        private int styledHover = -2;
        private int styledPage = -1;
        private float openedAt;
        private bool styledGrey;
        private ReactRefusal styledRefusal;
        private bool styledSpent;
        /// <summary>
        /// Sentinels that force the next countdown and refill to be written.
        /// </summary>
        private int shownCountdown = -1;
        private float shownRefill = -2f;
        /// <summary>
        /// -1 makes the first SkinFont apply the font.
        /// </summary>
        private int fontGeneration = -1;
        private readonly WheelKeyWarnings keyWarnings = new WheelKeyWarnings();
        private KeyCode notedKey;
        private bool keyNoted;
        /// <summary>
        /// Static, so each of these warnings is logged once per process.
        /// </summary>
        private static bool hoverClearFailedLogged;
        private static bool soundFailedLogged;

        /// <summary>One reaction's art: its cells and which image is drawn in its place.</summary>
        private sealed class Tile
        {
            internal RectTransform Root;
            internal WheelShapeGraphic Shape;
            internal RectTransform Icon;
            internal RawImage Image;
            /// <summary>Whether its face is the page showing now; a tile flipping away is not.</summary>
            internal bool Shown;
            /// <summary>
            /// A held tile hides its own icon because the held icon draws it. Styled and Posed say
            /// whether Colors and Pose hold anything yet.
            /// </summary>
            internal bool Held;
            internal bool Styled;
            internal TileColors Colors;
            internal bool Posed;
            internal TilePose Pose;
        }

        /// <summary>One list per page, each the size of that page, so the wheel can reshape a page when it is flipped to.</summary>
        private static T[][] PerPage<T>()
        {
            T[][] lists = new T[ReactionsCore.PageCount][];
            for (int p = 0; p < lists.Length; p++)
            {
                lists[p] = new T[ReactionsCore.Pages[p].Count];
            }
            return lists;
        }

        /// <summary>The frame's opening question, judged once per frame however many surfaces ask it.</summary>
        private WheelOpen check;
        /// <summary>
        /// Valid only while checkedFrame equals Time.frameCount.
        /// </summary>
        private int checkedFrame = -1;
        private KeyCode checkKey;
        private WheelKeyVerdict checkVerdict;

        /// <summary>
        /// Whether the wheel is holding the menu's press input this frame: while it is open, on the
        /// frame a key press opens it, or while a mouse button held as it closed is still down.
        /// </summary>
        internal static bool BlocksMenu => instance != null && WheelGate.Blocks(
            SharePermissionsBridge.StoodDown, instance.open,
            instance.CheckOpen() == WheelOpen.Opens, instance.closedFrame, Time.frameCount,
            instance.leftLatched, Input.GetMouseButton(0), instance.rightLatched, Input.GetMouseButton(1));

        internal static void Init()
        {
            if (instance != null)
            {
                return;
            }

            GameObject root = new GameObject("LobbyReactionsWheel");
            root.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(root);
            OverlayFont.RegisterOwnRoot(root.transform);

            Canvas canvas = root.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = ModStyle.ReactionWheelSortingOrder;
            // Hidden until TryOpen enables it; AnimateClose disables it again.
            canvas.enabled = false;

            CanvasScaler scaler = root.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            // Scaled like the stage, 1080 units high in any window, which PointerOffset relies on.
            scaler.matchWidthOrHeight = 1f;

            instance = root.AddComponent<ReactionWheel>();
            instance.canvas = canvas;
        }

        /// <summary>
        /// Builds the wheel on first reaching the lobby and opens it on the key. While it is open,
        /// clicks turn its pages, the slot under the pointer is chosen, and letting go sends it.
        /// It closes on leaving the lobby, on typing, on losing focus, or when the key changes.
        /// </summary>
        private void Update()
        {
            // Tracked every frame, not only while the wheel is open, so one opened by a click
            // cannot count the click that opened it as a press on its first frame over.
            if (leftLatched && !Input.GetMouseButton(0))
            {
                leftLatched = false;
            }
            if (rightLatched && !Input.GetMouseButton(1))
            {
                rightLatched = false;
            }

            // Built once, on the first lobby frame while SharePermissions has not stood the mod
            // down.
            bool lobby = OnLobbyPage();
            if (lobby && !built && !SharePermissionsBridge.StoodDown)
            {
                Build();
            }

            // The overlay's font is pumped once the wheel is built, or earlier when the rules ask for it.
            if (built || FallbackFontRules.PumpsBeforeLobby(SharePermissionsBridge.Verdict))
            {
                OverlayFont.Pump();
            }

            // Nothing below can run before Build has made the group, ring and labels.
            if (!built)
            {
                return;
            }

            SkinFont();

            float now = Time.unscaledTime;
            if (!open)
            {
                if (closingSince >= 0)
                {
                    AnimateClose(now);
                }
                // Checked on each closed frame, so a key changed in the config is warned about
                // before anyone presses it.
                if (!keyNoted || ModConfig.WheelKey.Value != notedKey)
                {
                    NoteKeyInEffect();
                }
                // An opening frame goes no further. Pointer, clicks and release are read from the
                // next frame.
                TryOpen(now);
                return;
            }

            // Letting go of the key is how the wheel sends.
            bool released = Input.GetKeyUp(heldKey);
            ReactRefusal refusal = Reactions.Refusal();
            // On the release frame GetKey is already false, but released keeps the wheel open long
            // enough to send below.
            if (!lobby || KeyUse.IsTyping() || refusal == ReactRefusal.NotReady
                || !Application.isFocused ||
                heldKey != ModConfig.WheelKey.Value
                || (!released && !Input.GetKey(heldKey)))
            {
                Close(now);
                return;
            }

            // A spent local budget greys the wheel just as a refusal does.
            bool spent = !Reactions.LocalBudget.CanTake(now);
            bool greyed = refusal != ReactRefusal.None || spent;

            Vector2 offset = PointerOffset();
            // Clicks on the release frame are dropped, so letting go of the key while clicking
            // sends without turning the page.
            bool leftDown = Input.GetMouseButtonDown(0) && !released;
            bool rightDown = Input.GetMouseButtonDown(1) && !released;
            if (leftDown)
            {
                leftClickAt = now;
            }
            if (rightDown)
            {
                rightClickAt = now;
            }
            (int page, string chosen, bool send) = ReactionsCore.OpenWheelFrame(
                currentPage, leftDown, rightDown, released, greyed,
                offset.x, offset.y);
            // Asked of the page OpenWheelFrame returned, so the slot after a flip is read on the
            // new page.
            int slot = ReactionsCore.SliceAt(page, offset.x, offset.y);
            if (page != currentPage)
            {
                // A right click on its own turns the other way from every other turn.
                Flip(page, rightDown && !leftDown ? 1 : -1, slot, now);
            }
            // The hover sound plays only when the pointer enters a new slot while the wheel is not
            // greyed.
            if (slot != hovered && slot >= 0 && !greyed)
            {
                PlayHover(ReactionWheelLayout.HoverPitch(ReactionsCore.Pages[currentPage].Count, slot));
            }

            // Set after the sound check, which compares against the previous frame's slot.
            hovered = slot;
            // Order matters: Restyle sets hubCode and Animate sets heldCode, and UpdateArt reads
            // both.
            AnimateOpen(now);
            Restyle(refusal, spent, now);
            Animate(greyed, now);
            UpdateArt(now);

            // A send closes the wheel whether or not a slot was chosen. Letting go over no slot
            // sends nothing.
            if (send)
            {
                if (chosen != null)
                {
                    Reactions.TrySend(chosen);
                }
                Close(now);
            }
        }

        /// <summary>Whether the player is in the lobby menu, on its lobby page.</summary>
        internal static bool OnLobbyPage()
        {
            // The stage asks this too, to decide whether to draw.
            MenuManager manager = MenuManager.instance;
            return manager != null
                && manager.currentMenuPageIndex == MenuPageIndex.Lobby
                && SemiFunc.RunIsLobbyMenu();
        }

        /// <summary>
        /// Opens when the frame has the key down over the lobby and the key is one the wheel may
        /// use. The key is kept, so letting go of it or changing it closes the wheel.
        /// </summary>
        private void TryOpen(float now)
        {
            // Order matters: an unusable key is warned about before the NotReady check, so the
            // warning is given even while reactions are not ready.
            WheelOpen verdict = CheckOpen();
            if (verdict == WheelOpen.Nothing)
            {
                return;
            }

            if (!KeyUsable(checkKey, checkVerdict))
            {
                return;
            }

            if (verdict == WheelOpen.NotReady)
            {
                return;
            }

            // Kept so that a config change while the wheel is open closes it.
            heldKey = checkKey;
            open = true;
            openedAt = now;
            closingSince = -1;
            // The sentinels are reset so the first open frame restyles, recounts and redraws
            // everything.
            hovered = -1;
            styledHover = -2;
            styledPage = -1;
            shownCountdown = -1;
            shownRefill = -2f;
            leftClickAt = rightClickAt = float.NegativeInfinity;
            // In milliseconds, as every timeline call takes.
            timeline = new FlipTimeline(ReactionsCore.Pages[currentPage].Count, currentPage, now * 1000d);
            // Alpha is zeroed before the canvas shows, so a close cut short does not flash at its
            // old alpha. Clearing closingSince above stops AnimateClose from hiding the canvas
            // again.
            group.alpha = 0f;
            canvas.enabled = true;
            // Whatever the menu had lit under the pointer is let go, so nothing stays hovered behind the wheel.
            ClearMenuHover();
        }

        /// <summary>
        /// The frame's opening question, shared by the input and <see cref="BlocksMenu"/> so the two
        /// cannot disagree about whether a press would open it.
        /// </summary>
        private WheelOpen CheckOpen()
        {
            int frame = Time.frameCount;
            // One answer per frame. Even after TryOpen has set open, BlocksMenu still reads Opens
            // for the rest of that frame.
            if (checkedFrame == frame)
            {
                return check;
            }
            checkedFrame = frame;

            check = WheelOpen.Nothing;
            bool stoodDown = SharePermissionsBridge.StoodDown;
            // Because open is one of these exits, an open wheel never reports Opens.
            if (stoodDown || open || !built || !isActiveAndEnabled || !OnLobbyPage())
            {
                return check;
            }
            KeyCode wheelKey = ModConfig.WheelKey.Value;
            // A key of None never opens the wheel.
            if (wheelKey == KeyCode.None || !Input.GetKeyDown(wheelKey))
            {
                return check;
            }

            // While typing, the press is handed to the gate as typing.
            if (KeyUse.IsTyping())
            {
                return check = WheelGate.OnKeyDown(stoodDown, true, WheelKeyVerdict.Usable, ReactRefusal.None);
            }
            // A key SharePermissions holds is not also asked of the game.
            bool shareTaken = SharePermissionsBridge.IsHotkeyTaken(wheelKey);
            bool gameWanted = !shareTaken && KeyUse.GameUsesKey(wheelKey);
            WheelKeyVerdict verdict = HotkeyRules.JudgeWheelKey((int)wheelKey, gameWanted, shareTaken);
            // TryOpen acts on this key and verdict.
            checkKey = wheelKey;
            checkVerdict = verdict;

            // The reactions' refusal is asked only about a usable key.
            ReactRefusal refusal = verdict == WheelKeyVerdict.Usable
                ? Reactions.Refusal()
                : ReactRefusal.None;
            return check = WheelGate.OnKeyDown(stoodDown, false, verdict, refusal);
        }

        /// <summary>
        /// Ends the main menu's hovers as the wheel opens, so nothing stays lit behind it. The
        /// game's members are reached in separate non-inlined methods, so a change to them fails
        /// there and is caught.
        /// </summary>
        private static void ClearMenuHover()
        {
            // Each pass is guarded on its own, so one failing does not stop the other.
            try
            {
                EndButtonHoversRaw();
            }
            catch (Exception ex)
            {
                HoverClearFailed(ex);
            }
            try
            {
                EndRowHoversRaw();
            }
            catch (Exception ex)
            {
                HoverClearFailed(ex);
            }
        }

        /// <summary>Logs a failed hover clear, once.</summary>
        private static void HoverClearFailed(Exception ex)
        {
            if (hoverClearFailedLogged)
            {
                return;
            }
            hoverClearFailedLogged = true;
            Plugin.Logger.LogWarning("Reaction wheel: could not end the menu's hover as it opened (logged once): "
                + ex.GetType().Name + ": " + ex.Message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void EndButtonHoversRaw()
        {
            List<MenuButton> buttons = MenuManager.instance != null
                ? MenuManager.instance.allMenuButtons : null;
            if (buttons == null)
            {
                return;
            }
            for (int i = 0; i < buttons.Count; i++)
            {
                MenuButton button = buttons[i];
                if (button == null)
                {
                    continue;
                }
                if (button.hovering)
                {
                    // The button is told its hover ended, so it plays its own way out of it.
                    button.OnHoverEnd();
                }
                // Hover state and timer are cleared on every button, hovered or not.
                button.hovering = false;
                button.hoverTimer = 0f;
            }
        }

        /// <summary>Clears the hover flag of every menu element hover, which the button pass does not reach.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void EndRowHoversRaw()
        {
            // A scene-wide search, made only as the wheel opens; no sort is asked for, since the
            // order does not matter.
            MenuElementHover[] rows = UnityEngine.Object.FindObjectsByType<MenuElementHover>(FindObjectsSortMode.None);
            if (rows == null)
            {
                return;
            }
            foreach (MenuElementHover row in rows)
            {
                if (row == null)
                {
                    continue;
                }
                row.isHovering = false;
            }
        }

        /// <summary>
        /// Warns about an unusable key once per key and verdict, and says whether the wheel may open on it.
        /// </summary>
        private bool KeyUsable(KeyCode key, WheelKeyVerdict verdict)
        {
            // The warnings are shared with NoteKeyInEffect, so a key and verdict already warned
            // about when noted are not warned about again on a press.
            if (keyWarnings.ShouldWarn((int)key, verdict))
            {
                WarnKey(key, verdict);
            }
            return verdict == WheelKeyVerdict.Usable;
        }

        private static void WarnKey(KeyCode key, WheelKeyVerdict verdict)
        {
            string effect = verdict == WheelKeyVerdict.SharePermissionsKey
                ? "so the wheel is off while it does (the setting is kept, and the wheel opens on it again once SharePermissions no longer uses it)"
                : "so the wheel does not open on it";
            Plugin.Logger.LogWarning($"Reaction wheel: {key} {HotkeyRules.Why(verdict)}, {effect}. " +
                                     "Pick another key: [Reactions] WheelKey in LobbyReactions' config, which any config-editor mod edits in game.");
        }

        /// <summary>
        /// Notes the key in effect whenever it is set or changed, and warns once if SharePermissions
        /// holds it, so a key that cannot open the wheel is reported before anyone presses it.
        /// </summary>
        private void NoteKeyInEffect()
        {
            // Noted even when the key is None, so None is not rechecked on every closed frame.
            keyNoted = true;
            notedKey = ModConfig.WheelKey.Value;
            if (notedKey == KeyCode.None)
            {
                return;
            }

            bool shareTaken = SharePermissionsBridge.IsHotkeyTaken(notedKey);
            // Warns here only when SharePermissions leaves the wheel no key; other verdicts are
            // warned about on a press.
            if (HotkeyRules.EffectiveWheelKey((int)notedKey, shareTaken) != HotkeyRules.None)
            {
                return;
            }
            if (keyWarnings.ShouldWarn((int)notedKey, WheelKeyVerdict.SharePermissionsKey))
            {
                WarnKey(notedKey, WheelKeyVerdict.SharePermissionsKey);
            }
        }

        /// <summary>
        /// Closes the wheel and starts its fade out. The mouse buttons down now are latched, so
        /// a press still held after the close is not taken by the menu.
        /// </summary>
        private void Close(float now)
        {
            open = false;
            heldKey = KeyCode.None;
            hovered = -1;
            closingSince = now;
            closedFrame = Time.frameCount;
            // GetMouseButtonDown is included for a press that began on this very frame.
            leftLatched = Input.GetMouseButton(0) || Input.GetMouseButtonDown(0);
            rightLatched = Input.GetMouseButton(1) || Input.GetMouseButtonDown(1);
        }

        /// <summary>
        /// Turns to the given page, carrying the running turn on when the page sizes allow it,
        /// and plays the turn's sound.
        /// </summary>
        private void Flip(int page, int direction, int origin, float now)
        {
            int previous = currentPage;
            currentPage = page;
            double at = now * 1000d;
            // A turn can only carry on into a page of the same size; otherwise it lands on the new page.
            int size = ReactionsCore.Pages[page].Count;
            // timeline.Count is checked too, since a landing under way may be for a page of
            // another size.
            if (timeline.Count == size && ReactionsCore.Pages[previous].Count == size)
            {
                timeline.Click(direction, page, origin, at);
            }
            else
            {
                timeline = FlipTimeline.Landing(size, page, at);
            }
            // The sound's pitch follows the direction of the turn.
            PlayFlip(ReactionWheelLayout.FlipPitch(direction));
        }

        /// <summary>
        /// Fades the wheel in and scales it up to full size with a small overshoot, so it lands
        /// with a settle rather than stopping dead.
        /// </summary>
        private void AnimateOpen(float now)
        {
            float t = Mathf.Clamp01((now - openedAt) / OpenSeconds);
            group.alpha = t;
            // The scale runs from 0.85 at t = 0 to 1 at t = 1, passing about 1.015 on the way.
            ring.localScale = Vector3.one * Mathf.LerpUnclamped(0.85f, 1f, EaseOutBack(t));
        }

        /// <summary>Fades the wheel out, then hides its canvas.</summary>
        private void AnimateClose(float now)
        {
            float t = Mathf.Clamp01((now - closingSince) / CloseSeconds);
            // Min keeps a wheel closed partway through fading in from brightening. Closed at alpha
            // 0.3, it holds 0.3 until 1 - t drops below that.
            group.alpha = Mathf.Min(group.alpha, 1f - t);
            if (t >= 1f)
            {
                closingSince = -1;
                // Only now is the canvas hidden, and closingSince back at -1 stops further calls.
                canvas.enabled = false;
            }
        }

        private static float EaseOutBack(float t)
        {
            // t = 0 gives 0 and t = 1 gives 1. In between it peaks near 1.10 at about t = 0.58,
            // then settles.
            float overshoot = t - 1f;
            return 1f + 2.70158f * overshoot * overshoot * overshoot + 1.70158f * overshoot * overshoot;
        }

        /// <summary>The pointer's offset from the screen's centre, in the wheel canvas's units.</summary>
        private static Vector2 PointerOffset()
        {
            // The canvas matches the screen's height at 1080 units.
            float unitsPerPixel = 1080f / Mathf.Max(1, Screen.height);
            // Max(1, ...) keeps a zero-height window from dividing by zero. In a 2560 x 1440
            // window the pointer at (1600, 900) is (320, 180) pixels off centre, which is (240,
            // 135) units with +y up.
            return ((Vector2)Input.mousePosition
                    - new Vector2(Screen.width, Screen.height) * 0.5f) * unitsPerPixel;
        }

        /// <summary>Restyles only what changed: tiles on the slot, the hub on the slot or the refusal.</summary>
        private void Restyle(ReactRefusal refusal, bool spent, float now)
        {
            bool greyed = refusal != ReactRefusal.None || spent;
            // Greying counts as a hover change, since it takes away the chosen tile.
            bool hoverChanged = hovered != styledHover || greyed != styledGrey;
            bool changed = hoverChanged || currentPage != styledPage
                || refusal != styledRefusal || spent != styledSpent;
            // Stored before styling, so the next frame compares against this one.
            styledHover = hovered;
            styledGrey = greyed;
            styledPage = currentPage;
            styledRefusal = refusal;
            styledSpent = spent;

            if (hoverChanged)
            {
                RestyleTiles(greyed);

                hubShape.RoleColors[(int)ShapeRole.Rim] = Rgb(greyed ? ReactionWheelLayout.GreyRimRgb : ReactionWheelLayout.RimRgb);
                hubShape.SetVerticesDirty();
            }

            if (changed)
            {
                ShowHub(refusal, spent, now);
                RestyleMarker(greyed);
            }

            // While a reaction is spent, the countdown and the plate's sweep follow the budget,
            // each updated only on a change.
            if (refusal == ReactRefusal.None && spent)
            {
                ReactionsCore.Budget budget = Reactions.LocalBudget;
                // Rounded up, so 2.3 s left shows 3, and 0 shows only when no time is left.
                int remaining = Mathf.CeilToInt(budget.SecondsUntilNext(now));
                if (remaining != shownCountdown)
                {
                    shownCountdown = remaining;
                    countdownLabel.text = remaining.ToString(CultureInfo.InvariantCulture);
                }

                // Rounded to steps of 1 / RefillWidth, so the plate is redrawn only when the sweep
                // moves a whole step. Were the width 200, 0.4567 would become 0.455.
                float fraction = Mathf.Round(budget.NextFraction(now) * ReactionWheelLayout.RefillWidth) / ReactionWheelLayout.RefillWidth;
                if (fraction != shownRefill)
                {
                    shownRefill = fraction;
                    plate.Layers = ReactionWheelLayout.PlateLayers(fraction);
                    plate.SetVerticesDirty();
                }
            }
        }

        /// <summary>Colours the tiles by their group, the hovered one as chosen, everything greyed while a reaction is refused.</summary>
        private void RestyleTiles(bool greyed)
        {
            bool anySlot = hovered >= 0;

            // Every page is styled, not only the shown one, and the hovered index counts as chosen
            // on each page, so a page flipped to is already coloured.
            for (int p = 0; p < tiles.Length; p++)
            {
                Tile[] list = tiles[p];
                for (int slot = 0; slot < list.Length; slot++)
                {
                    Tile tile = list[slot];
                    bool chosen = slot == hovered && !greyed;
                    TileColors colors = ReactionWheelLayout.TileStyle(
                        ReactionsCore.GroupOf(p, slot), anySlot, chosen, greyed);
                    // A tile is recoloured only when its colours change.
                    if (!tile.Styled || !colors.Same(tile.Colors))
                    {
                        tile.Styled = true;
                        tile.Colors = colors;
                        tile.Shape.RoleColors[(int)ShapeRole.Rim] = Rgb(colors.Rim);
                        tile.Shape.RoleColors[(int)ShapeRole.Lip] = Rgb(colors.Lip);
                        tile.Shape.RoleColors[(int)ShapeRole.Plate] = Rgb(colors.Plate);
                        tile.Shape.SetVerticesDirty();
                        tile.Image.color = new Color(1, 1, 1, colors.StickerAlpha);
                    }

                    // The chosen tile hides its own icon, which the held icon draws instead, and
                    // goes on top of its page.
                    if (chosen != tile.Held)
                    {
                        tile.Held = chosen;
                        tile.Icon.gameObject.SetActive(!chosen);
                    }
                    if (chosen)
                    {
                        // Done on each hover change, so the chosen tile draws over its neighbours.
                        tile.Root.SetAsLastSibling();
                    }
                }
            }
        }

        /// <summary>Shows the hub's one line for this frame: its reaction to name, a refusal or spent reason, or its own name.</summary>
        private void ShowHub(ReactRefusal refusal, bool spent, float now)
        {
            // No reaction is named while refused, spent, or with nothing hovered.
            string reacting = hovered >= 0 && refusal == ReactRefusal.None && !spent
                ? ReactionsCore.Pages[currentPage][hovered] : null;
            HubLook look = ReactionWheelLayout.Hub(
                Reactions.RefusalText(refusal), spent,
                reacting == null ? null : ReactionNames.Of(reacting), Loc.T("Reactions"));

            hubCode = look.Sticker ? reacting : null;
            // Restarts the hub flipbook's clock for the newly shown reaction.
            hubSince = now;

            // Left off here; UpdateArt turns it on once it has a frame for hubCode.
            hubImage.enabled = false;
            hubLabel.enabled = look.Shows == HubShows.Idle || look.Shows == HubShows.Name;
            countdownLabel.enabled = look.Shows == HubShows.Countdown;
            refusalLabel.enabled = look.Shows == HubShows.Refusal;

            // -1 makes Restyle write the number, since its countdown block runs right after this
            // call.
            shownCountdown = -1;
            if (look.Shows == HubShows.Countdown)
            {
                // The countdown and its plate are kept up by Restyle while the budget is spent.
                return;
            }

            if (look.Shows == HubShows.Refusal)
            {
                // The refusal plate is rebuilt only when the plate was showing something else.
                if (shownRefill != RefusalPlateShown)
                {
                    shownRefill = RefusalPlateShown;
                    plate.Layers = ReactionWheelLayout.RefusalPlateLayers();
                    plate.SetVerticesDirty();
                }
                refusalLabel.text = look.Text;
                refusalLabel.color = Rgb(look.TextRgb);
                return;
            }

            if (shownRefill != PlateStill)
            {
                shownRefill = PlateStill;
                plate.Layers = ReactionWheelLayout.PlateLayers(PlateStill);
                plate.SetVerticesDirty();
            }
            hubLabel.text = look.Text;
            hubLabel.color = Rgb(look.TextRgb);
        }

        /// <summary>Marks which page the wheel is showing, and names it.</summary>
        private void RestyleMarker(bool greyed)
        {
            for (int i = 0; i < coins.Length; i++)
            {
                bool lit = ReactionWheelLayout.CoinLit(i, currentPage);
                WheelShapeGraphic coin = coins[i];
                coin.RoleColors[(int)ShapeRole.Rim] = Rgb(lit ? ReactionWheelLayout.CoinOnRimRgb : ReactionWheelLayout.CoinOffRimRgb);
                coin.RoleColors[(int)ShapeRole.Ring] = Rgb(!lit ? ReactionWheelLayout.CoinOffRingRgb
                    : greyed ? ReactionWheelLayout.CoinGreyRingRgb : ReactionWheelLayout.CoinOnRingRgb);
                coin.RoleColors[(int)ShapeRole.Face] = Rgb(!lit ? ReactionWheelLayout.CoinOffFaceRgb
                    : greyed ? ReactionWheelLayout.CoinGreyFaceRgb : ReactionWheelLayout.CoinOnFaceRgb);
                coin.SetVerticesDirty();
                coinLabels[i].color = Rgb(lit ? ReactionWheelLayout.CoinOnNumberRgb : ReactionWheelLayout.CoinOffNumberRgb);
            }

            titleLabel.text = PageTitle(currentPage).ToUpperInvariant();
            // Only the title and the lit coin turn grey while greyed; the other coins keep their
            // off colours.
            titleLabel.color = Rgb(greyed ? 0x7F7F7F : ReactionWheelLayout.TitleRgb);
        }

        /// <summary>Each page is named for what its reactions are, because that is what the player scrolls for.</summary>
        private static string PageTitle(int page)
        {
            switch (ReactionWheelLayout.PageTitleKey(page))
            {
                case "Classics": return Loc.T("Classics");
                case "Memes": return Loc.T("Memes");
                // An unknown key leaves the title empty.
                default: return string.Empty;
            }
        }

        /// <summary>Moves every tile to its pose for this frame, pops the chosen one out on top, and steers the beam.</summary>
        private void Animate(bool greyed, float now)
        {
            timeline.Advance(now * 1000d);
            int count = timeline.Count;

            // A greyed wheel lifts no tile and draws no beam.
            int slot = greyed ? -1 : hovered;

            for (int p = 0; p < tiles.Length; p++)
            {
                // Only pages of the timeline's size can face. During a landing from a page of
                // another size, the other pages stay hidden.
                bool sized = ReactionsCore.Pages[p].Count == count;
                Tile[] list = tiles[p];
                for (int s = 0; s < list.Length; s++)
                {
                    Tile tile = list[s];
                    // Judged per slot, since in the middle of a turn neighbouring slots can face
                    // different pages.
                    bool facing = sized && timeline.Face(s) == p;
                    if (facing != tile.Shown)
                    {
                        tile.Shown = facing;
                        tile.Root.gameObject.SetActive(facing);
                    }
                    if (!facing)
                    {
                        continue;
                    }

                    TilePose pose = ReactionWheelLayout.Pose(count, s, s == slot,
                        timeline.Turn(s), timeline.Land(s));
                    // An unchanged pose is not placed again.
                    if (tile.Posed && pose.Same(tile.Pose))
                    {
                        continue;
                    }
                    tile.Posed = true;
                    tile.Pose = pose;
                    Place(tile.Root, pose);
                }
            }

            // The bound check covers a hovered slot past the end of a smaller page.
            if (slot >= 0 && slot < count)
            {
                float land = timeline.Land(slot);
                TilePose lifted = ReactionWheelLayout.Pose(count, slot, true, timeline.Turn(slot), land);
                if (!heldPosed || !lifted.Same(heldPose))
                {
                    heldPosed = true;
                    heldPose = lifted;
                    Place(held, lifted);
                    // Place turns the root by -Degrees and this turns the icon back by +Degrees,
                    // so the held icon stays upright.
                    heldImage.rectTransform.localRotation =
                        Quaternion.Euler(0f, 0f, lifted.Degrees);
                }

                // The page this slot faces now, which during a turn need not be currentPage.
                heldCode = ReactionsCore.Pages[timeline.Face(slot)][slot];
                if (!held.gameObject.activeSelf)
                {
                    held.gameObject.SetActive(true);
                }

                if (slot != beamSlot || land != beamLand || count != beamCount)
                {
                    beamSlot = slot;
                    beamLand = land;
                    beamCount = count;
                    beam.Layers = ReactionWheelLayout.BeamLayers(count, slot, land);
                    beam.SetVerticesDirty();
                }
                if (!beam.enabled)
                {
                    beam.enabled = true;
                }
            }
            else
            {
                heldCode = null;
                if (held.gameObject.activeSelf)
                {
                    held.gameObject.SetActive(false);
                }
                if (beam.enabled)
                {
                    beam.enabled = false;
                }
                // The beam is redrawn when a slot is next chosen.
                beamSlot = -1;
            }

            // Each button flashes from its last click, and is recoloured only when the brightness
            // changes.
            for (int button = 0; button < 2; button++)
            {
                float clicked = button == 0 ? leftClickAt : rightClickAt;
                float brightness = ReactionWheelLayout.ClickFlash(now - clicked);
                if (brightness != glyphFlash[button])
                {
                    glyphFlash[button] = brightness;
                    glyphs[button].RoleColors[(int)ShapeRole.Accent] = Rgb(ReactionWheelLayout.Mix(
                        ReactionWheelLayout.GlyphRgb, ReactionWheelLayout.ClickRgb, brightness));
                    glyphs[button].SetVerticesDirty();
                }
            }
        }

        private static void Place(RectTransform rect, TilePose pose)
        {
            rect.anchoredPosition = new Vector2(pose.X, pose.Y);
            // The layouts turn clockwise and Unity anticlockwise, as on the stage.
            rect.localRotation = Quaternion.Euler(0f, 0f, -pose.Degrees);
            rect.localScale = new Vector3(pose.ScaleX, pose.ScaleY, 1f);
        }

        /// <summary>
        /// Puts each reaction's icon into its tile once its texture has loaded, keeps the held icon
        /// up to date, and draws the hub's reaction: its flipbook while it has one, its still otherwise.
        /// </summary>
        private void UpdateArt(float now)
        {
            for (int p = 0; p < tiles.Length; p++)
            {
                Tile[] list = tiles[p];
                for (int s = 0; s < list.Length; s++)
                {
                    RawImage image = list[s].Image;
                    // A tile keeps its icon once set; one not yet loaded is asked for again each
                    // frame.
                    if (image.texture != null)
                    {
                        continue;
                    }
                    Texture2D icon = ReactionTextures.IconIfLoaded(ReactionsCore.Pages[p][s]);
                    if (icon == null)
                    {
                        continue;
                    }
                    image.texture = icon;
                    image.enabled = true;
                }
            }

            // Fetched again when the held code changes, or while its icon has not loaded.
            if (heldCode != heldShown || (heldCode != null && heldImage.texture == null))
            {
                heldShown = heldCode;
                Texture2D art = heldCode == null ? null : ReactionTextures.IconIfLoaded(heldCode);
                heldImage.texture = art;
                heldImage.enabled = art != null;
            }

            if (hubCode == null)
            {
                if (hubImage.enabled)
                {
                    hubImage.enabled = false;
                }
                return;
            }

            string code = hubCode;
            int phase = 1;
            int index = 0;
            // A moment of more than one frame plays from when the hub began showing it. A single
            // frame, or no flipbook, shows the icon frame.
            if (ReactionTextures.TryFlipbook(code, out int[] frames, out float fps, out bool momentOnce)
                && frames[1] > 1)
            {
                index = ReactionAnimCore.FrameIndex(now - hubSince, frames[1],
                    ReactionAnimCore.MomentRate(frames[1], fps, momentOnce));
            }
            else
            {
                (phase, index) = ReactionTextures.IconFrame(code);
            }

            Texture2D sheet = ReactionTextures.FrameToDraw(code, phase, index);
            hubImage.texture = sheet;
            hubImage.enabled = sheet != null;
        }

        /// <summary>Applies a font new since the last frame's check to every wheel label, which re-measures once.</summary>
        private void SkinFont()
        {
            int generation = OverlayFont.Generation;
            if (generation == fontGeneration)
            {
                return;
            }
            fontGeneration = generation;

            TMP_FontAsset font = OverlayFont.Font;
            if (font == null)
            {
                return;
            }
            foreach (TextMeshProUGUI label in labels)
            {
                label.font = font;
                label.ForceMeshUpdate(true, true);
            }
        }

        /// <summary>
        /// Every label made by NewLabel and NewWrappingLabel, for SkinFont.
        /// </summary>
        private readonly List<TextMeshProUGUI> labels = new List<TextMeshProUGUI>();

        /// <summary>Plays the menu's hover sound at the given pitch, if sounds are on.</summary>
        private static void PlayHover(float pitch)
        {
            if (!ModConfig.Sounds.Value)
            {
                return;
            }
            try
            {
                PlayHoverRaw(pitch);
            }
            catch (Exception ex)
            {
                SoundFailed(ex);
            }
        }

        /// <summary>Plays the menu's move sound at the given pitch, if sounds are on.</summary>
        private static void PlayFlip(float pitch)
        {
            if (!ModConfig.Sounds.Value)
            {
                return;
            }
            try
            {
                PlayFlipRaw(pitch);
            }
            catch (Exception ex)
            {
                SoundFailed(ex);
            }
        }

        /// <summary>
        /// The raw menu sound and menu manager pointers, kept behind a NoInlining body so
        /// SoundFailed below catches a signature change at this boundary rather than in the
        /// callers above.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PlayHoverRaw(float pitch)
        {
            MenuManager menu = MenuManager.instance;
            if (menu == null)
            {
                return;
            }

            Sound hover = menu.soundHover;
            if (hover == null)
            {
                return;
            }

            // Its pitch and volume are put back after the one play, so later menu sounds are unchanged.
            hover.StoreDefault(false);
            // Both are restored in finally, so a play that throws still leaves them as they were.
            float pitchWas = hover.Pitch;
            float volumeWas = hover.Volume;
            try
            {
                menu.MenuEffectHover(pitch, -1f);
            }
            finally
            {
                hover.Pitch = pitchWas;
                hover.Volume = volumeWas;
            }
        }

        /// <summary>The raw move sound pointers behind <see cref="PlayFlip"/>, in the same guarded boundary as <see cref="PlayHoverRaw"/>.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PlayFlipRaw(float pitch)
        {
            MenuManager menu = MenuManager.instance;
            if (menu == null)
            {
                return;
            }

            Sound move = menu.soundMove;
            if (move == null)
            {
                return;
            }

            // The pitch is borrowed for the one play and put back.
            move.StoreDefault(false);
            float pitchWas = move.Pitch;
            move.Pitch = pitch;
            try
            {
                menu.MenuEffectMove();
            }
            finally
            {
                move.Pitch = pitchWas;
            }
        }

        /// <summary>Logged once, like <see cref="HoverClearFailed"/>.</summary>
        private static void SoundFailed(Exception ex)
        {
            if (soundFailedLogged)
            {
                return;
            }
            soundFailedLogged = true;
            Plugin.Logger.LogWarning("Reaction wheel: could not play a menu sound (logged once): "
                + ex.GetType().Name + ": " + ex.Message);
        }

        /// <summary>Builds the wheel once: backdrop, ring, the tiles of every page, hub, beam, click buttons and page marker.</summary>
        private void Build()
        {
            // Set first, so a Build that throws is not tried again every frame.
            built = true;

            ReactionSounds.WarmAll();

            GameObject groupObject = new GameObject("Wheel", typeof(RectTransform), typeof(CanvasGroup));
            RectTransform groupRect = (RectTransform)groupObject.transform;
            groupRect.SetParent(transform, false);
            Stretch(groupRect);
            group = groupObject.GetComponent<CanvasGroup>();

            // The wheel only reads; it never takes the pointer from the room behind it.
            group.blocksRaycasts = false;
            group.interactable = false;

            GameObject shade = new GameObject("Backdrop", typeof(RectTransform));
            shade.transform.SetParent(groupRect, false);
            Image backdrop = shade.AddComponent<Image>();
            backdrop.raycastTarget = false;
            backdrop.color = new Color(0f, 0f, 0f, ModStyle.ReactionWheelBackdropAlpha);
            Stretch(backdrop.rectTransform);

            ring = NewRect(groupRect, "Ring");
            // 724 units across.
            ring.sizeDelta = Vector2.one * 724f;
            NewShape(ring, "Shadow", ReactionWheelLayout.ShadowLayers());

            // Tile layouts depend only on a page's size, so each size is built once.
            Dictionary<int, ShapeLayer[]> layoutsBySize = new Dictionary<int, ShapeLayer[]>();
            for (int p = 0; p < ReactionsCore.PageCount; p++)
            {
                RectTransform page = NewRect(ring, "Page " + (p + 1).ToString(CultureInfo.InvariantCulture));
                IReadOnlyList<string> codes = ReactionsCore.Pages[p];
                int size = codes.Count;
                if (!layoutsBySize.TryGetValue(size, out ShapeLayer[] layers))
                {
                    layoutsBySize[size] = layers = ReactionWheelLayout.TileLayers(size);
                }
                for (int slot = 0; slot < size; slot++)
                {
                    Tile tile = new Tile();

                    tile.Shape = NewShape(page, "Tile " + codes[slot], layers);
                    tile.Root = tile.Shape.rectTransform;

                    tile.Icon = NewRect(tile.Root, "Icon");
                    tile.Icon.anchoredPosition = new Vector2(0f, ReactionWheelLayout.IconLocalY);
                    tile.Icon.localRotation = Quaternion.Euler(0f, 0f,
                        ReactionWheelLayout.CentreDegrees(size, slot));
                    tile.Icon.sizeDelta = Vector2.one * ReactionWheelLayout.IconSize;
                    tile.Image = tile.Icon.gameObject.AddComponent<RawImage>();
                    tile.Image.raycastTarget = false;
                    // Shown once its icon has loaded.
                    tile.Image.enabled = false;

                    // A new object is active, so the tile starts marked as shown.
                    tile.Shown = true;

                    tiles[p][slot] = tile;
                }
            }

            hubShape = NewShape(ring, "Hub", ReactionWheelLayout.HubLayers());
            hubShape.RoleColors[(int)ShapeRole.Plate] = Rgb(ReactionWheelLayout.PlateRgb);
            hubShape.RoleColors[(int)ShapeRole.Rim] = Rgb(ReactionWheelLayout.RimRgb);

            // With no layers, NewShape sizes it to a 708-unit square until Animate gives it
            // layers.
            beam = NewShape(ring, "Beam", Array.Empty<ShapeLayer>());
            beam.RoleColors[(int)ShapeRole.Beam] = Rgb(ReactionWheelLayout.BeamRgb);
            beam.RoleColors[(int)ShapeRole.Glow] = Rgb(ReactionWheelLayout.BeamRgb);
            beam.RoleColors[(int)ShapeRole.BeamCore] = Rgb(ReactionWheelLayout.BeamCoreRgb);
            beam.enabled = false;

            // Made after every page, so the held icon draws over all tiles. The hub icon, plate
            // and labels come later still and draw over it.
            held = NewRect(ring, "Held");
            RectTransform sticker = NewRect(held, "Held icon");
            sticker.anchoredPosition = new Vector2(0f, ReactionWheelLayout.IconLocalY);
            sticker.sizeDelta = Vector2.one * 103.04f;
            heldImage = sticker.gameObject.AddComponent<RawImage>();
            heldImage.raycastTarget = false;
            heldImage.enabled = false;
            held.gameObject.SetActive(false);

            RectTransform face = NewRect(ring, "Hub icon");
            face.anchoredPosition = new Vector2(0f, ReactionWheelLayout.HubPreviewY);
            face.sizeDelta = Vector2.one * ReactionWheelLayout.HubPreviewSize;
            hubImage = face.gameObject.AddComponent<RawImage>();
            hubImage.raycastTarget = false;
            hubImage.enabled = false;

            plate = NewShape(ring, "Name plate", ReactionWheelLayout.PlateLayers(PlateStill));
            plate.RoleColors[(int)ShapeRole.Accent] = Rgb(0xFF8E00);
            // Matches the plate just built, so ShowHub does not rebuild it at once.
            shownRefill = PlateStill;

            hubLabel = NewLabel(ring, "Hub label", ReactionWheelLayout.NameFontSize, ReactionWheelLayout.NameWidth,
                new Vector2(0f, ReactionWheelLayout.NameY));
            hubLabel.text = Loc.T("Reactions").ToUpperInvariant();
            hubLabel.color = Rgb(ReactionWheelLayout.IdleNameRgb);

            countdownLabel = NewLabel(ring, "Countdown", ReactionWheelLayout.CountdownFontSize,
                ReactionWheelLayout.NameWidth, new Vector2(0f, ReactionWheelLayout.CountdownY));
            countdownLabel.color = Rgb(ReactionWheelLayout.NameRgb);
            countdownLabel.enabled = false;

            refusalLabel = NewWrappingLabel(ring, "Refusal", ReactionWheelLayout.RefusalFontSize, ReactionWheelLayout.RefusalFontSizeMin,
                new Vector2(ReactionWheelLayout.RefusalTextWidth, ReactionWheelLayout.RefusalTextHeight),
                new Vector2(0f, ReactionWheelLayout.RefusalTextY));
            refusalLabel.color = Rgb(ReactionWheelLayout.RefusalRgb);
            refusalLabel.enabled = false;

            RectTransform marker = NewRect(ring, "Page marker");
            marker.anchoredPosition = new Vector2(0f, ReactionWheelLayout.MarkerY);

            int pages = ReactionsCore.PageCount;
            for (int p = 0; p < pages; p++)
            {
                float x = ReactionWheelLayout.CoinX(p, pages);
                coins[p] = NewShape(marker, "Coin " + (p + 1).ToString(CultureInfo.InvariantCulture), ReactionWheelLayout.CoinLayers());
                coins[p].rectTransform.anchoredPosition = new Vector2(x, 0f);
                coinLabels[p] = NewLabel(marker, "Coin number", ReactionWheelLayout.CoinFontSize, ReactionWheelLayout.CoinPitch,
                    new Vector2(x, ReactionWheelLayout.CoinNumberDy));
                coinLabels[p].text = (p + 1).ToString(CultureInfo.InvariantCulture);
            }

            for (int button = 0; button < 2; button++)
            {
                WheelShapeGraphic glyph = NewShape(marker,
                    button == 0 ? "Left button" : "Right button",
                    ReactionWheelLayout.GlyphLayers(button == 0 ? -1 : 1, pages));
                glyph.RoleColors[(int)ShapeRole.Body] = Rgb(ReactionWheelLayout.GlyphBodyRgb);
                glyph.RoleColors[(int)ShapeRole.Accent] = Rgb(ReactionWheelLayout.GlyphRgb);
                glyphs[button] = glyph;
                // The buttons start as drawn at brightness 0.
                glyphFlash[button] = 0f;
            }

            titleLabel = NewLabel(marker, "Page title", ReactionWheelLayout.TitleFontSize, ReactionWheelLayout.TitleWidth,
                new Vector2(0f, ReactionWheelLayout.TitleDy));

            timeline = new FlipTimeline(ReactionsCore.Pages[currentPage].Count, currentPage,
                Time.unscaledTime * 1000d);

            // -1 makes the next SkinFont give every new label the font.
            fontGeneration = -1;
        }

        private static RectTransform NewRect(Transform parent, string name)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            RectTransform rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            // Centred anchors, so wheel positions are measured from the canvas's centre, unlike
            // the stage's bottom left.
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = Vector2.zero;
            return rect;
        }

        /// <summary>One vector shape, sized to the outermost point of its layers so any tessellation still fits the graphic.</summary>
        private static WheelShapeGraphic NewShape(Transform parent, string name, ShapeLayer[] layers)
        {
            RectTransform rect = NewRect(parent, name);
            // A shape with no layers yet is sized to the whole wheel.
            float extent = layers.Length == 0 ? 354f : 0f;
            foreach (ShapeLayer layer in layers)
            {
                foreach (float v in layer.FeatherPoints)
                {
                    extent = Mathf.Max(extent, Mathf.Abs(v));
                }
            }
            // Twice the furthest point: a layer reaching 354 gives a 708-unit square.
            rect.sizeDelta = Vector2.one * (2f * extent);

            WheelShapeGraphic graphic = rect.gameObject.AddComponent<WheelShapeGraphic>();
            graphic.Layers = layers;
            graphic.raycastTarget = false;
            graphic.RoleColors[(int)ShapeRole.Ink] = Rgb(ReactionWheelLayout.InkRgb);
            graphic.SetVerticesDirty();
            return graphic;
        }

        private TextMeshProUGUI NewLabel(Transform parent, string name, float size, float width, Vector2 at)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            TextMeshProUGUI label = go.AddComponent<TextMeshProUGUI>();
            label.fontSize = size;
            label.color = Color.white;
            label.alignment = TextAlignmentOptions.Center;
            // Rich text is off, so angle brackets in a name show as typed.
            label.richText = false;
            ModStyle.ConfigureSingleLineEllipsis(label);
            label.raycastTarget = false;

            RectTransform rect = label.rectTransform;
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            // Eight units taller than the font size.
            rect.sizeDelta = new Vector2(width, size + 8f);
            rect.anchoredPosition = at;

            labels.Add(label);
            return label;
        }

        /// <summary>
        /// A label that shrinks down to its minimum size and wraps within its box, so a longer
        /// text such as a refusal stays whole.
        /// </summary>
        private TextMeshProUGUI NewWrappingLabel(Transform parent, string name,
            float size, float minSize, Vector2 box, Vector2 at)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            TextMeshProUGUI label = go.AddComponent<TextMeshProUGUI>();
            label.fontSize = size;
            label.enableAutoSizing = true;
            label.fontSizeMin = minSize;
            label.fontSizeMax = size;
            label.enableWordWrapping = true;
            // With Overflow, text still too long at the minimum size spills past its box rather
            // than being cut.
            label.overflowMode = TextOverflowModes.Overflow;
            label.color = Color.white;
            label.alignment = TextAlignmentOptions.Center;
            label.richText = false;
            label.raycastTarget = false;

            RectTransform rect = label.rectTransform;
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = box;
            rect.anchoredPosition = at;

            labels.Add(label);
            return label;
        }

        private static void Stretch(RectTransform rect)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }

        /// <summary>A 0xRRGGBB colour in the mod's wheel style.</summary>
        private static Color Rgb(int rgb)
        {
            return ModStyle.ReactionWheelColor(rgb);
        }
    }
}
