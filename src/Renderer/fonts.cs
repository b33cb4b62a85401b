namespace Renderer
{
    /// <summary>
    /// Font ids; each is the SpriteFont asset "fonts/" + its name.
    /// </summary>
    public enum fonts
    {
        Bold,
        C64Regular,
        C64Small,
        Hud,
        Large,
        META_HUD,
        menuFont,
        Normal,
        Optimus20,
        OutlineVerdana20,
        PericlesMedium14,
        PericlesSmall14,
        SegoeMedium,
        SegoeSmall,
        segoe,
        SmallFont,
        SmallText
    }
}
