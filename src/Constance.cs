using UnityEngine;

public static class Constance
{
    // DES key of the level data file (Resources/LevelData).
    public const string LEVEL_KEY = "HighHigh";
}

public static class Vectors
{
    public static class PoisonGas
    {
        // The collider of a resting gas: a tiny box at the nozzle that the player cannot reach.
        public static readonly Vector2 SizeOnDeactivate = new Vector2(0.1f, 0.1f);
        /// <summary>
        /// A zero offset keeps the box centered on the object's origin.
        /// </summary>
        public static readonly Vector2 OffsetOnDeactivate = Vector2.zero;
    }
}
