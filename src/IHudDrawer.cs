namespace WeaponWieldMod;

/// <summary>
/// A component that paints part of the mod's HUD. HudDriver collects them from the controller object and
/// calls each between HudCanvas.Begin and End.
/// </summary>
internal interface IHudDrawer
{
    void DrawHud();
}
