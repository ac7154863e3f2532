namespace LobbyReactions.UI
{
    // Converts between viewport (window pixel) positions and HUD units.
    // Every caller measures the HUD's own rect; nothing here assumes a size.
    internal static class UiSpace
    {
        /// <summary>
        /// Each axis scale is hud size times Factor over screen size. With a 1920-pixel screen and
        /// a 960-unit HUD, kx = 0.5075, so viewport x 100 becomes 50.75 units.
        /// </summary>
        internal const float Factor = 1.015f;

        // Each axis has its own scale.
        internal static void UiFromViewport(float vx, float vy, float screenW, float screenH,
                                            float hudW, float hudH, out float ux, out float uy)
        {
            Scales(screenW, screenH, hudW, hudH, out float kx, out float ky);
            ux = vx * kx;
            uy = vy * ky;
        }

        // The inverse. False when there is no screen or no sizes to divide by.
        internal static bool ViewportFromUi(float ux, float uy, float screenW, float screenH,
                                             float hudW, float hudH, out float vx, out float vy)
        {
            vx = vy = 0f;
            // Checked before Scales, so it never divides by a zero screen size.
            if (screenW <= 0f || screenH <= 0f || hudW <= 0f || hudH <= 0f) return false;

            Scales(screenW, screenH, hudW, hudH, out float kx, out float ky);
            if (kx == 0f || ky == 0f) return false;
            vx = ux / kx;
            vy = uy / ky;
            return true;
        }

        private static void Scales(float screenW, float screenH, float hudW, float hudH,
                                    out float kx, out float ky)
        {
            kx = hudW * Factor / screenW;
            ky = hudH * Factor / screenH;
        }
    }
}
