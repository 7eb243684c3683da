/*
 * Sorts grab objects into melee, stock gun, script gun, toggle gun or none, and caches the result
 * per object. Get probes an object once and prunes destroyed keys past 400 entries. Probe checks
 * components in a fixed order, and ShapeOf caches per script type whether it has a Transform
 * gunMuzzle field and a parameterless Shoot method, plus an optional float shootCooldown. Fire
 * invokes that Shoot by reflection and logs any failure.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace WeaponWieldMod;

internal static class Weapons
{
    /// <summary>
    /// Includes non-public instance members, so private gunMuzzle fields and Shoot methods match.
    /// </summary>
    private const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
    /// <summary>
    /// Null is cached for types that don't fit, so each type is inspected once.
    /// </summary>
    private static readonly Dictionary<Type, GunShape> shapes = new();
    private static readonly Dictionary<PhysGrabObject, Info> known = new();
    internal sealed class Info
    {
        public Kind Kind;
        public Component Script;
        public MethodInfo Shoot;
        public Transform Muzzle;
        /// <summary>
        /// Used unless a script gun's shootCooldown is read.
        /// </summary>
        public float Cooldown = 0.25f;

        public bool IsMelee => Kind == Kind.Melee;
        public bool IsGun => Kind == Kind.VanillaGun || Kind == Kind.ScriptGun || Kind == Kind.ToggleGun;
    }

    internal enum Kind { None, Melee, VanillaGun, ScriptGun, ToggleGun }

    private sealed class GunShape
    {
        public FieldInfo Muzzle;
        public MethodInfo Shoot;
        public FieldInfo Cooldown;
    }

    internal static bool IsWeapon(PhysGrabObject obj) => obj && Get(obj).Kind != Kind.None;

    internal static Info Get(PhysGrabObject obj)
    {
        if (known.TryGetValue(obj, out var info)) return info;
        // A cache grown past 400 entries is pruned before the new entry is added.
        if (known.Count > 400) Prune();

        info = Probe(obj);
        known[obj] = info;

        return info;
    }
    private static void Prune()
    {
        var gone = new List<PhysGrabObject>();
        foreach (var obj in known.Keys)
        {
            // Unity's bool test is false for destroyed objects. Keys are removed after the loop
            // because removing during enumeration throws.
            if (!obj)
            {
                gone.Add(obj);
            }
        }

        foreach (var obj in gone)
        {
            known.Remove(obj);
        }

        // If still over 400 live entries, everything is dropped and reprobed on the next Get.
        if (known.Count > 400) known.Clear();
    }
    private static Info Probe(PhysGrabObject obj)
    {
        var info = new Info();

        // The first match wins: ItemMelee, then ItemGun, then a script shape, then the item-type
        // fallback.
        if (obj.GetComponent<ItemMelee>())
        {
            info.Kind = Kind.Melee;
            return info;
        }

        var gun = obj.GetComponent<ItemGun>();
        if (gun)
        {
            info.Kind = Kind.VanillaGun;
            info.Muzzle = gun.gunMuzzle;
            return info;
        }

        foreach (var script in obj.GetComponents<MonoBehaviour>())
        {
            // Null component entries are skipped. The first script whose type fits wins.
            if (!script) continue;

            var shape = ShapeOf(script.GetType());

            if (shape == null) continue;

            info.Kind = Kind.ScriptGun;
            info.Script = script;
            info.Shoot = shape.Shoot;
            info.Muzzle = shape.Muzzle.GetValue(script) as Transform;
            
            if (shape.Cooldown != null)
            {
                try
                {
                    // Clamped to 0.05–3 s, so 10 becomes 3. A read or conversion failure keeps
                    // 0.25.
                    info.Cooldown = Mathf.Clamp(Convert.ToSingle(shape.Cooldown.GetValue(script)), 0.05f, 3f);
                }
                catch
                {
                }
            }
            return info;
        }

        var attrs = obj.GetComponent<ItemAttributes>();
        if (attrs)
        {
            // A gun counts only with an ItemToggle. Any other type stays None.
            if (attrs.itemType == SemiFunc.itemType.melee)
            {
                info.Kind = Kind.Melee;
            }
            else if (attrs.itemType == SemiFunc.itemType.gun && obj.GetComponent<ItemToggle>())
            {
                info.Kind = Kind.ToggleGun;
            }
        }
        return info;
    }
    private static GunShape ShapeOf(Type type)
    {
        if (shapes.TryGetValue(type, out var shape)) return shape;

        shape = null;

        var muzzle = type.GetField("gunMuzzle", Members);
        var shoot = type.GetMethod("Shoot", Members, null, Type.EmptyTypes, null);

        // Both the muzzle field and Shoot are required. Cooldown is used only when it is a float.
        if (muzzle != null && muzzle.FieldType == typeof(Transform) && shoot != null)
        {
            var cooldown = type.GetField("shootCooldown", Members);

            shape = new GunShape
            {
                Muzzle = muzzle,
                Shoot = shoot,
                Cooldown = cooldown != null && cooldown.FieldType == typeof(float) ? cooldown : null
            };
        }

        shapes[type] = shape;

        return shape;
    }
    internal static string DisplayName(PhysGrabObject obj)
    {
        var attrs = obj.GetComponent<ItemAttributes>();

        if (attrs && !string.IsNullOrEmpty(attrs.cachedItemName))
        {
            return attrs.cachedItemName;
        }

        if (attrs && attrs.item && !string.IsNullOrEmpty(attrs.item.itemName))
        {
            return attrs.item.itemName;
        }

        // Example: "Valuable Item Sword(Clone)" loses "(Clone)", then "Valuable ", then "Item ",
        // leaving "Sword". An empty result becomes "Weapon".
        string name = obj.gameObject.name.Replace("(Clone)", "");

        foreach (string prefix in new[] { "Valuable ", "Item " })
        {
            if (name.StartsWith(prefix))
            {
                name = name.Substring(prefix.Length);
            }
        }

        name = name.Trim();

        return string.IsNullOrEmpty(name) ? "Weapon" : name;
    }

    internal static void Fire(Info info)
    {
        // Only script guns carry Script and Shoot, so other kinds do nothing here.
        if (info.Script && info.Shoot != null)
        {
            try
            {
                info.Shoot.Invoke(info.Script, null);
            }
            catch (Exception ex)
            {
                // Reflection wraps thrown exceptions, so the inner message is logged when there is
                // one.
                Plugin.Log.LogWarning($"Couldn't fire {info.Script.GetType().Name}: {(ex.InnerException ?? ex).Message}");
            }
        }
    }
}
