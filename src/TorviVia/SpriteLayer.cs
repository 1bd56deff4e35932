namespace TorviVia
{
    /// <summary>
    /// Renderer layers of a SpriteState, as bits so several can be shown or hidden at once.
    /// </summary>
    [System.Flags]
    public enum SpriteLayer
    {
        Base = 1 << 0,
        Skirt = 1 << 1,
        Shadow = 1 << 2,
        Fill = 1 << 3,
        Anim = 1 << 4,
        Platform = 1 << 5,
        Turret = 1 << 6,
        All = Base | Skirt | Shadow | Fill | Anim | Platform | Turret
    }
}
