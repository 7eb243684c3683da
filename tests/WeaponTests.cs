/*
 * Checks how items are classed as weapons and how each kind fires. The kinds are built-in melee
 * and guns, toggle guns, and script guns recognised by a muzzle field and a private parameterless
 * Shoot called by reflection. The Item helper builds a small test item of a chosen item type with
 * chosen components and places it near the player, so Weapons.Get can be probed on combinations.
 * The file also covers the cooldown clamp, logging of a failing shot, resetting of the swing
 * boost, and the value and key text in prompts.
 */
using Example;
using UnityEngine;
using UnityEngine.InputSystem;
using WeaponWieldMod;
using Xunit;

namespace Tests;

// A mod's gun: a behaviour with a muzzle and a parameterless Shoot; the muzzle's shape is what counts.
internal sealed class Blaster : MonoBehaviour
{
    public Transform gunMuzzle = null;
    public float shootCooldown;
    public int shots;
    public bool jammed;

    private void Shoot()
    {
        if (jammed) throw new System.InvalidOperationException("jammed");
        shots++;
    }
}

public class WeaponTests
{
    private static PhysGrabObject Item(SemiFunc.itemType type, params System.Type[] parts)
    {
        GameObject go = Host.Body(new Item { name = "Item Test", itemName = "Test", itemType = type }, Vector3.one * 0.2f);
        foreach (System.Type part in parts) go.AddComponent(part);
        go.transform.position = new Vector3(-1f, 1.6f, 1f);
        go.SetActive(true);
        return go.GetComponent<PhysGrabObject>();
    }

    [Fact]
    public void Weapons_ProbeMeleeThenGunThenScriptThenAttributes()
    {
        Game.Level();
        // Earlier probes win. An ItemMelee beats an ItemGun and the gun item type, ItemGun beats a
        // script gun, and a script gun beats the melee type. With no parts the item type decides:
        // melee gives Melee, gun alone gives None, and gun with ItemToggle gives ToggleGun.
        Assert.Equal(Weapons.Kind.Melee, Weapons.Get(Item(SemiFunc.itemType.gun, typeof(ItemMelee), typeof(ItemGun))).Kind);
        Assert.Equal(Weapons.Kind.VanillaGun, Weapons.Get(Item(SemiFunc.itemType.melee, typeof(ItemGun), typeof(Blaster))).Kind);
        Assert.Equal(Weapons.Kind.ScriptGun, Weapons.Get(Item(SemiFunc.itemType.melee, typeof(Blaster))).Kind);
        Assert.Equal(Weapons.Kind.Melee, Weapons.Get(Item(SemiFunc.itemType.melee)).Kind);
        Assert.Equal(Weapons.Kind.ToggleGun, Weapons.Get(Item(SemiFunc.itemType.gun, typeof(ItemToggle))).Kind);
        Assert.Equal(Weapons.Kind.None, Weapons.Get(Item(SemiFunc.itemType.gun)).Kind);
    }

    [Fact]
    public void ScriptGun_FiresByReflection_NoFasterThanItsClampedCooldown_AndAFailureIsLogged()
    {
        Level level = Game.Level();
        PhysGrabObject gun = Item(SemiFunc.itemType.gun, typeof(Blaster));
        Blaster blaster = gun.GetComponent<Blaster>();
        blaster.shootCooldown = 10f;
        // A shootCooldown of 10 is clamped down to 3, which is why each wait below is 3 s.
        Assert.Equal(3f, Weapons.Get(gun).Cooldown);
        level.Wield(gun);
        // Past the cooldown of any earlier shot.
        Engine.Run(3f);
        Host.Tap(Mouse.current.leftButton);
        Host.Tap(Mouse.current.leftButton);
        // Two taps within one cooldown give only one shot.
        Assert.Equal(1, blaster.shots);
        Engine.Run(3f);
        Host.Tap(Mouse.current.leftButton);
        Assert.Equal(2, blaster.shots);
        // A shot that throws is logged, and the gun stays wielded.
        blaster.jammed = true;
        Engine.Run(3f);
        Host.Tap(Mouse.current.leftButton);
        Assert.Contains("Couldn't fire Blaster: jammed", Game.Log.ToString());
        Assert.True(Wielder.Equipped);
    }

    [Fact]
    public void ToggleGun_FiresByItsToggle()
    {
        Level level = Game.Level();
        PhysGrabObject gun = Item(SemiFunc.itemType.gun, typeof(ItemToggle));
        level.Wield(gun);
        Host.Tap(Mouse.current.leftButton);
        Assert.True(gun.GetComponent<ItemToggle>().toggleState);
    }

    [Fact]
    public void SwingBoost_ASecondChargedSwingDoesNotCompound_AndTheValuesGoBack()
    {
        Level level = Game.Level();
        level.Wield(level.Sword);
        level.LookAt(level.Enemy.CenterTransform.position);
        // Held 0.3 s, each swing is charged a sixth: 20 becomes 22.
        Game.Hold(Mouse.current.leftButton, 0.3f);
        Game.Hold(Mouse.current.leftButton, 0.3f);
        Engine.Step();
        // 100 - 22 - 22 = 56, so the second swing is boosted from the base 20 again and not from
        // the first swing's 22.
        Assert.Equal(100 - 22 - 22, level.Enemy.Health.healthCurrent);
        Engine.Run(0.6f);
        // 0.6 s after the swings, the HurtCollider is back at its base enemyDamage of 20.
        Assert.Equal(20, level.Sword.GetComponentInChildren<HurtCollider>(true).enemyDamage);
    }

    [Fact]
    public void Prompts_AValuableWeaponAddsItsValue_AndWithoutTheHintTheHeldPromptListsTheKeys()
    {
        Level level = Game.Level();
        level.Sword.gameObject.AddComponent<ValuableObject>().dollarValueCurrent = 300f;
        level.LookAt(level.Sword.transform.position);
        Engine.Step();
        // A weapon that is also a valuable shows its dollar value between the name and the key
        // text.
        Assert.StartsWith("Sword <color=#FFD24A>$300</color> <color=#FFFFFF>[", level.ItemInfo.text);
        WieldConfig.ControlsHint.Value = false;
        try
        {
            Host.Tap(Key.E);
            // ControlsHint is shared config, so the finally block turns it back on for later
            // tests.
            Assert.Equal("Sword <color=#FFFFFF>[1] Holster  [Q] Drop</color>", level.Sword.GetComponent<ItemAttributes>().promptName);
        }
        finally
        {
            WieldConfig.ControlsHint.Value = true;
        }
    }
}
