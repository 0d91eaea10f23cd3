/*
 * Tint colors for the glow material's _Color, both with zero alpha.
 */
using UnityEngine;

public static class Colors {
    public static Color WhiteGlow = new Color(1.0f, 1.0f, 1.0f, 0.0f);
    public static Color YellowGlow = new Color(1.0f, 1.0f, 0.15f, 0.0f);
}
