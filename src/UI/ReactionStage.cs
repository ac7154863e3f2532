using System.Collections.Generic;
using LobbyReactions.Core;
using LobbyReactions.Players;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

namespace LobbyReactions.UI
{
    /// <summary>
    /// The stage: each live reaction plays over its sender's head on the lobby page, its sticker
    /// in a speech bubble aimed at the head, with its particles around it.
    /// </summary>
    internal sealed class ReactionStage : MonoBehaviour
    {
        /// <summary>The canvas's height in its own units, whatever the window, as the wheel's.</summary>
        private const float Height = 1080f;

        /// <summary>
        /// One stage for the process; Init returns early once it is set.
        /// </summary>
        private static ReactionStage instance;

        /// <summary>
        /// Only the scripts the engine can play. An entry whose id is not here is skipped, and so
        /// its sender stays hidden.
        /// </summary>
        private Dictionary<string, ReactionAnimCore.Script> scripts;
        private readonly Dictionary<string, ReactionBubbleLayout.Bubble> bubbles = new Dictionary<string, ReactionBubbleLayout.Bubble>();
        /// <summary>
        /// Keyed by actor number. A sender's objects are kept and reused for that actor's later
        /// reactions, and only ever hidden.
        /// </summary>
        private readonly Dictionary<int, Sender> senders = new Dictionary<int, Sender>();
        /// <summary>
        /// Refilled every frame rather than allocated anew.
        /// </summary>
        private readonly List<ReactionsCore.LiveEntry> live = new List<ReactionsCore.LiveEntry>();
        /// <summary>
        /// One frame reused by every Evaluate, so its values hold only until the next reaction is
        /// evaluated.
        /// </summary>
        private readonly ReactionAnimCore.Frame frame = new ReactionAnimCore.Frame();

        /// <summary>One sender's objects, made on its first reaction and reused for every one after.</summary>
        private sealed class Sender
        {
            internal ReactionBubbleGraphic Bubble;
            internal RawImage Sticker;
            internal readonly RawImage[] Particles = new RawImage[ReactionAnimCore.MaxParticles];
            /// <summary>
            /// -1 never equals Time.frameCount, so a new sender counts as not drawn until Draw runs
            /// for it.
            /// </summary>
            internal int DrawnFrame = -1;
        }

        internal static void Init()
        {
            if (instance != null)
            {
                return;
            }

            GameObject root = new GameObject("LobbyReactionsStage");
            root.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(root);

            Canvas canvas = root.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = ModStyle.ReactionStageSortingOrder;

            CanvasScaler scaler = root.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, Height);
            // Matching height only keeps the canvas Height units high in any window, and its width
            // follows the aspect: 3440 x 1440 gives 2580 x 1080.
            scaler.matchWidthOrHeight = 1f;

            instance = root.AddComponent<ReactionStage>();

            // A script the engine cannot play is left out, and said once.
            List<string> refused = new List<string>();
            instance.scripts = ReactionAnimCore.Playable(ReactionAnimCore.Scripts.Values, refused);
            foreach (string why in refused)
            {
                Plugin.Logger.LogWarning("Reaction stage: " + why + " - it is not played");
            }
        }

        /// <summary>Draws every live reaction whose sender has a head on the lobby page, and hides the rest.</summary>
        private void Update()
        {
            // Cleared before the gate, so when the stage must not draw, every sender falls through
            // to Hide below.
            live.Clear();
            if (WheelGate.StageDraws(SharePermissionsBridge.StoodDown, ReactionWheel.OnLobbyPage()))
            {
                Reactions.CopyLive(live);
            }

            // The head's transform is in window pixels, and this canvas is Height units high: one
            // scale takes a head into the stage's units. No HUD units come into it, so no UiSpace.
            float unit = Height / Screen.height;
            // One frame number for the whole pass, so the hiding loop sees exactly the senders
            // drawn here. For the scale, a 1440-pixel window gives 0.75, which takes a head at
            // (1000, 800) pixels to (750, 600) and a 2560-pixel width to 1920.
            int frameCount = Time.frameCount;
            foreach (ReactionsCore.LiveEntry entry in live)
            {
                Transform head = HeadOf(entry.Actor);
                // A sender with no listed head, or with an unplayable reaction, is skipped and so
                // hidden below.
                if (head == null || !scripts.TryGetValue(entry.Id, out ReactionAnimCore.Script script))
                {
                    continue;
                }
                // When one actor has more than one live entry, all of them draw into the same
                // objects and the last in the list is what shows.
                if (!senders.TryGetValue(entry.Actor, out Sender sender))
                {
                    senders[entry.Actor] = sender = NewSender(entry.Actor);
                }
                // head.position is a Vector3, so passing it as a Vector2 drops z.
                Draw(sender, entry, script, head.position * unit, Screen.width * unit);
                sender.DrawnFrame = frameCount;
            }

            // Any sender not drawn this frame, including one whose reaction has ended, is hidden.
            foreach (Sender sender in senders.Values)
            {
                if (sender.DrawnFrame != frameCount)
                {
                    Hide(sender);
                }
            }
        }

        /// <summary>The head of the actor's player on the lobby page, or null when none is listed.</summary>
        private static Transform HeadOf(int actor)
        {
            MenuPageLobby page = MenuPageLobby.instance;
            if (page == null)
            {
                return null;
            }
            foreach (MenuPlayerListed listed in page.menuPlayerListedList)
            {
                PhotonView view = listed.playerAvatar.photonView;
                // The first listed player whose derived actor matches wins.
                if (AvatarOwnership.ActorOf(view.OwnerActorNr, view.CreatorActorNr) == actor)
                {
                    return listed.playerHead.transform;
                }
            }
            return null;
        }

        /// <summary>One reaction's frame: the bubble, the sticker in it and the particles about the sticker.</summary>
        private void Draw(Sender sender, ReactionsCore.LiveEntry entry, ReactionAnimCore.Script script, Vector2 head, float width)
        {
            string code = entry.Id;
            if (!bubbles.TryGetValue(code, out ReactionBubbleLayout.Bubble bubble))
            {
                // A bubble's layout depends only on its script, so it is made once per code.
                bubbles[code] = bubble = ReactionBubbleLayout.For(script);
            }
            // The result is not checked. With no flipbook, frames stays null, fps 0 and momentOnce
            // false for Evaluate.
            ReactionTextures.TryFlipbook(code, out int[] frames, out float fps, out bool momentOnce);
            // Unscaled time, so the game's time scale does not slow a reaction. The seed comes
            // only from actor and start, so one reaction gets the same seed every frame.
            ReactionAnimCore.Evaluate(script, Time.unscaledTime - entry.Start,
                ReactionAnimCore.Seed(entry.Actor, entry.Start), frame, frames, fps, momentOnce);

            // Order matters: Place needs the anchor, and HeadInBubble needs the placed position
            // and scale to aim the bubble at the head.
            ReactionBubbleLayout.Anchor(bubble, head.x, head.y, width, Height, out float ax, out float ay);
            ReactionBubbleLayout.Place(frame, head.x, head.y, ax, ay, out float x, out float y, out float scale);
            ReactionBubbleLayout.HeadInBubble(head.x, head.y, x, y, scale, out float headX, out float headY);
            sender.Bubble.rectTransform.anchoredPosition = new Vector2(x, y);
            sender.Bubble.rectTransform.localScale = new Vector3(scale, scale, 1f);
            sender.Bubble.Show(bubble.Body, headX, headY, scale, frame.Alpha);

            // The scripts turn clockwise, Unity anticlockwise.
            ReactionAnimCore.StickerPosition(frame, head.x, head.y, ax, ay, out float sx, out float sy);
            RawImage sticker = sender.Sticker;
            sticker.rectTransform.anchoredPosition = new Vector2(sx, sy);
            sticker.rectTransform.localScale = new Vector3(frame.ScaleX, frame.ScaleY, 1f);
            sticker.rectTransform.localRotation = Quaternion.Euler(0f, 0f, -frame.Rotation);
            // Red fades green and blue together. At 0 the sticker is left as drawn, at 0.5 it is
            // multiplied by (1, 0.5, 0.5), and at 1 by pure red.
            sticker.color = new Color(1f, 1f - frame.Red, 1f - frame.Red, frame.Alpha);
            // Null when no frame of the reaction loaded.
            sticker.texture = ReactionTextures.FrameToDraw(code, frame.Phase, frame.FrameIndex);
            // Turned on every frame, since Hide turns it off.
            sticker.enabled = true;

            // Slots past ParticleCount are turned off, so a frame with fewer particles keeps none
            // left over from a fuller one.
            for (int i = 0; i < sender.Particles.Length; i++)
            {
                RawImage image = sender.Particles[i];
                if (i >= frame.ParticleCount)
                {
                    image.enabled = false;
                    continue;
                }
                ReactionAnimCore.Particle particle = frame.Particles[i];
                // Particle offsets are measured from the sticker, not the head.
                image.rectTransform.anchoredPosition = new Vector2(sx + particle.X, sy + particle.Y);
                image.rectTransform.sizeDelta = Vector2.one * particle.Size;
                image.rectTransform.localRotation = Quaternion.Euler(0f, 0f, -particle.Rotation);
                // Tint holds a 0xRRGGBB value and Sprite an index into ReactionArt.Particles; both
                // are cast to int.
                Color tint = ModStyle.ReactionWheelColor((int)particle.Tint);
                tint.a = particle.Alpha;
                image.color = tint;
                image.texture = ReactionTextures.Particle(ReactionArt.Particles[(int)particle.Sprite]);
                image.enabled = true;
            }
        }

        private static void Hide(Sender sender)
        {
            sender.Bubble.Hide();
            sender.Sticker.enabled = false;
            foreach (RawImage image in sender.Particles)
            {
                image.enabled = false;
            }
        }

        /// <summary>A sender's objects: "Reaction actor" over the whole canvas, holding its bubble, sticker and particles.</summary>
        private Sender NewSender(int actor)
        {
            // Stretched over the whole canvas, so its children's bottom-left anchors are the
            // canvas's own bottom left.
            GameObject go = new GameObject("Reaction " + actor, typeof(RectTransform));
            RectTransform root = (RectTransform)go.transform;
            root.SetParent(transform, false);
            root.anchorMin = Vector2.zero;
            root.anchorMax = Vector2.one;
            root.offsetMin = Vector2.zero;
            root.offsetMax = Vector2.zero;

            Sender sender = new Sender();
            // Made in draw order. Later siblings draw over earlier ones, so particles sit over the
            // sticker and the sticker over the bubble.
            sender.Bubble = NewRect(root, "Bubble").gameObject.AddComponent<ReactionBubbleGraphic>();
            sender.Bubble.raycastTarget = false;
            sender.Sticker = NewImage(root, "Sticker");
            // A fixed size; each frame's scale comes through localScale.
            sender.Sticker.rectTransform.sizeDelta = Vector2.one * ReactionAnimCore.StickerPx;
            for (int i = 0; i < sender.Particles.Length; i++)
            {
                sender.Particles[i] = NewImage(root, "Particle " + i);
            }
            return sender;
        }

        /// <summary>A rect placed from the canvas's bottom left, +y up, as the layouts' positions are.</summary>
        private static RectTransform NewRect(Transform parent, string name)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            RectTransform rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            // Anchored at bottom left with a centred pivot, so anchoredPosition is the centre
            // measured from the canvas's bottom left.
            rect.anchorMin = rect.anchorMax = Vector2.zero;
            rect.pivot = new Vector2(0.5f, 0.5f);
            return rect;
        }

        private static RawImage NewImage(Transform parent, string name)
        {
            RawImage image = NewRect(parent, name).gameObject.AddComponent<RawImage>();
            image.raycastTarget = false;
            return image;
        }
    }
}
