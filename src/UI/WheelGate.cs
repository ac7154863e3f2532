using LobbyReactions.Net;

namespace LobbyReactions.UI
{
    // The rules at the key, and the one question every gate asks, as pure
    // values, so a test can read them. ReactionWheel keeps the bookkeeping
    // and delegates here.
    internal static class WheelGate
    {
        // What one key press does when the wheel is not open. Standing down
        // or typing swallows it; a refused key says so; otherwise the wheel
        // opens unless the seat is not ready yet.
        internal static WheelOpen OnKeyDown(bool stoodDown, bool typing, WheelKeyVerdict verdict, ReactRefusal refusal)
        {
            // Checked before the key verdict, so a refused key says nothing while stood down or
            // typing.
            if (stoodDown || typing) return WheelOpen.Nothing;
            if (verdict != WheelKeyVerdict.Usable) return WheelOpen.KeyRefused;
            // Every refusal but NotReady still opens the wheel, Wait and Off included.
            if (refusal != ReactRefusal.NotReady) return WheelOpen.Opens;
            return WheelOpen.NotReady;
        }

        // The rule everywhere else: nothing takes a click while the wheel is
        // open, and a press that starts outside it is dead until the mouse
        // lifts. Inert while stood down.
        internal static bool Blocks(bool stoodDown, bool open, bool opensThisFrame, int closedFrame, int frame,
                                     bool leftLatched, bool leftHeld, bool rightLatched, bool rightHeld)
        {
            // Standing down lifts every block, whatever the wheel state.
            return !stoodDown && ReactionsCore.BlocksClicks(open, opensThisFrame, closedFrame, frame,
                                                            leftLatched, leftHeld, rightLatched, rightHeld);
        }

        // Whether the wheel's icon draws: on a lobby page, unless stood down.
        internal static bool StageDraws(bool stoodDown, bool lobbyPage)
        {
            return !stoodDown && lobbyPage;
        }
    }
}
