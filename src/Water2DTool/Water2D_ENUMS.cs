/*
 * Declares two enums for surface wave modes and water types.
 */
namespace Water2DTool
{
    public enum Water2D_SurfaceWaves
    {
        /// <summary>
        /// None is zero, so it is the enum's default value.
        /// </summary>
        None,
        RandomSplashes,
        SineWaves,
        ControlPoint
    }

    public enum Water2D_Type
    {
        Dynamic,
        Decorative
    }
    
}
