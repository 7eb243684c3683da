/*
 * Small runtime components for the mod. SwingBoost multiplies a melee item's HurtCollider values
 * and puts them back when a timer runs out or the component is destroyed. ThrowFlight waits for
 * the thrower to let go, then sets the body's velocity and spin, and makes a melee item swing,
 * boosted through SwingBoost on charged throws. Teammates draws ScreenSpace world markers over the
 * heads of players whose deadSet flag is true, TestKeys spawns test items for the host, and
 * ValuePeek shows the dollar value of a valuable under the crosshair. Apply and Launch reuse a
 * component already on the object instead of stacking new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using REPOLib.Modules;
using UnityEngine;

namespace WeaponWieldMod
{
    /// <summary>The hit-power knobs this component has overridden, so they can
    /// be put back.</summary>
    internal sealed class SwingBoost : MonoBehaviour
    {
        /// <summary>
        /// Set only when the component is first added; later Apply calls reuse it.
        /// </summary>
        private HurtCollider hurt;
        /// <summary>
        /// The values read just before scaling, which Restore writes back.
        /// </summary>
        private int enemyDamage;
        private float enemyHitForce;
        private float enemyHitTorque;
        private float physHitForce;
        private float physHitTorque;
        /// <summary>
        /// Seconds left before Restore, counted down in scaled time.
        /// </summary>
        private float timer;

        // Scales the melee object's HurtCollider damage, force and torque by
        // the given power for the given duration, then restores them.
        internal static void Apply(ItemMelee melee, float power, float duration)
        {
            HurtCollider hurt = melee.GetComponentInChildren<HurtCollider>(true);
            if(!hurt) return;
            SwingBoost boost = melee.GetComponent<SwingBoost>();
            if(!boost)
            {
                boost = melee.gameObject.AddComponent<SwingBoost>();
                boost.hurt = hurt;
            }
            else boost.Restore();
            boost.enemyDamage = hurt.enemyDamage;
            boost.enemyHitForce = hurt.enemyHitForce;
            boost.enemyHitTorque = hurt.enemyHitTorque;
            boost.physHitForce = hurt.physHitForce;
            boost.physHitTorque = hurt.physHitTorque;
            // Mathf.RoundToInt rounds halves to even: damage 7 at power 1.5 gives 10.5, which
            // becomes 10.
            hurt.enemyDamage = Mathf.RoundToInt(hurt.enemyDamage * power);
            hurt.enemyHitForce *= power;
            hurt.enemyHitTorque *= power;
            hurt.physHitForce *= power;
            hurt.physHitTorque *= power;
            boost.timer = duration;
            // Enabling is what restarts the Update countdown.
            boost.enabled = true;
        }

        private void Update()
        {
            timer -= Time.deltaTime;
            if(timer <= 0f) Restore();
        }

        private void OnDestroy()
        {
            Restore();
        }

        private void Restore()
        {
            // enabled marks whether boosted values are live, so the timer and OnDestroy never
            // restore twice.
            if(!enabled) return;
            enabled = false;
            if(!hurt) return;
            hurt.enemyDamage = enemyDamage;
            hurt.enemyHitForce = enemyHitForce;
            hurt.enemyHitTorque = enemyHitTorque;
            hurt.physHitForce = physHitForce;
            hurt.physHitTorque = physHitTorque;
        }
    }

    /// <summary>Post-throw flight controller.
    /// Waits (up to a short timeout) until the thrower has released the grab,
    /// then hands the body the throw velocity and spin; a melee item also fires
    /// a swing, boosted for charged throws.</summary>
    internal sealed class ThrowFlight : MonoBehaviour
    {
        /// <summary>
        /// Seconds of physics steps to wait for the grab to end before giving up.
        /// </summary>
        private const float WaitForRelease = 0.5f;
        /// <summary>
        /// Hitbox time handed to ForceSwing; the swing boost lasts 0.1 s longer to cover it.
        /// </summary>
        private const float MeleeFlightHitbox = 0.6f;

        private PhysGrabObject body;
        private PhysGrabber thrower;
        private Vector3 velocity;
        private Vector3 spin;
        private float power;
        private float waitTimer;
        private bool launched;

        internal static void Launch(PhysGrabObject body, PhysGrabber thrower,
            Vector3 velocity, Vector3 spin, float power)
        {
            ThrowFlight flight = body.GetComponent<ThrowFlight>()
                ?? body.gameObject.AddComponent<ThrowFlight>();
            // Every field is reset, so a second throw of the same object starts its wait again.
            flight.body = body;
            flight.thrower = thrower;
            flight.velocity = velocity;
            flight.spin = spin;
            flight.power = power;
            flight.waitTimer = WaitForRelease;
            flight.launched = false;
            flight.enabled = true;
        }

        private void FixedUpdate()
        {
            if(!body || !body.rb)
            {
                enabled = false;
                return;
            }
            if(launched)
            {
                // Reapply the spin once more on the step after launch.
                if(!body.rb.isKinematic) body.rb.angularVelocity = spin;
                enabled = false;
                return;
            }
            // While the thrower still holds the object, only the wait timer runs.
            if(thrower && body.playerGrabbing.Contains(thrower))
            {
                waitTimer -= Time.fixedDeltaTime;
                if(waitTimer <= 0f) enabled = false; // grab never released
                return;
            }
            // Marked launched before the kinematic check, so a kinematic body ends the flight
            // without retrying.
            launched = true;
            if(body.rb.isKinematic)
            {
                enabled = false;
                return;
            }
            // Velocity is set only on this step; the next step reapplies the spin alone.
            body.rb.linearVelocity = velocity;
            body.rb.angularVelocity = spin;

            ItemMelee melee = body.GetComponent<ItemMelee>();
            if(melee)
            {
                // Charged throws land harder: scale the swing that gets fired.
                if(power > 1.01f) SwingBoost.Apply(melee, power, MeleeFlightHitbox + 0.1f);
                melee.ForceSwing(MeleeFlightHitbox);
            }
        }
    }

    /// <summary>Downed teammate markers (world scope). Heads already in the
    /// truck are skipped.</summary>
    internal sealed class Teammates : MonoBehaviour, IHudDrawer
    {
        private static readonly Color DownColor = new Color(1f, 0.35f, 0.3f);

        public void DrawHud()
        {
            if(!WieldConfig.DownedMarkers.Value || ScreenSpace.WorldHudHidden()) return;
            Camera cam = ScreenSpace.GameCamera();
            PlayerAvatar me = PlayerAvatar.instance;
            if(!cam || !me) return;
            Rect view = ScreenSpace.GameView();
            float scale = ScreenSpace.Scale(view);

            foreach(PlayerAvatar ally in SemiFunc.PlayerGetList())
            {
                // Skips the local player and anyone whose deadSet flag is false.
                if(!ally || ally == me || ally.isLocal || !ally.deadSet) continue;
                PlayerDeathHead head = ally.playerDeathHead;
                if(!head || !head.gameObject.activeInHierarchy || head.inTruck) continue;
                // The marker floats 0.5 m above the head.
                Vector3 pos = head.transform.position + Vector3.up * 0.5f;
                int meters = Mathf.RoundToInt(Vector3.Distance(cam.transform.position, pos));
                // Alpha swings between 0.5 and 1.0.
                float pulse = 0.75f + 0.25f * Mathf.Sin(Time.time * 4f);
                string who = string.IsNullOrEmpty(ally.playerName) ? "Player" : ally.playerName;
                string sub = head.inExtractionPoint ? "at extraction" : "carry to truck or extraction";
                ScreenSpace.WorldMarker(cam, view, pos, ScreenSpace.Diamond,
                    who + " DOWN  " + meters + "m", sub, DownColor, pulse, scale);
            }
        }
    }

    /// <summary>Quick-spawn keys for testing, gated at runtime behind the
    /// TestKeys config entry. F6 spawns a melee item (preferring a sword),
    /// F7 a gun (preferring a handgun), right in front of the camera.</summary>
    internal sealed class TestKeys : MonoBehaviour
    {
        /// <summary>
        /// Read on every frame, so changing the config takes effect at once.
        /// </summary>
        private static bool Enabled => WieldConfig.TestKeys.Value;

        private void Update()
        {
            if(!Enabled) return;
            var kb = UnityEngine.InputSystem.Keyboard.current;
            PlayerAvatar me = PlayerAvatar.instance;
            // Keys are ignored while a text field is taking input.
            if(kb == null || !me || !SemiFunc.NoTextInputsActive()) return;
            if(!SemiFunc.RunIsLevel() && !SemiFunc.RunIsShop() && !SemiFunc.RunIsLobby()) return;
            if(kb.f6Key.wasPressedThisFrame) Spawn(me, SemiFunc.itemType.melee, "Sword");
            if(kb.f7Key.wasPressedThisFrame) Spawn(me, SemiFunc.itemType.gun, "Handgun");
        }

        private static void Spawn(PlayerAvatar me, SemiFunc.itemType type, string name)
        {
            if(!SemiFunc.IsMasterClientOrSingleplayer())
            {
                Plugin.Log.LogWarning("Test spawns only work for the host");
                return;
            }
            List<Item> pool = Items.AllItems.Where(i => i && i.itemType == type).ToList();
            // A substring match on either name wins. Otherwise the first item of the type is used,
            // so with no sword the first melee item spawns.
            Item item = pool.FirstOrDefault(i => i.name.Contains(name) || i.itemName.Contains(name))
                ?? pool.FirstOrDefault();
            if(!item)
            {
                Plugin.Log.LogWarning("No " + type + " item found to spawn");
                return;
            }
            Transform cam = GameDirector.instance && GameDirector.instance.MainCamera
                ? GameDirector.instance.MainCamera.transform : me.transform;
            // Spawns 1.2 m in front of the camera, facing its horizontal heading.
            Items.SpawnItem(item, cam.position + cam.forward * 1.2f,
                Quaternion.LookRotation(Vector3.ProjectOnPlane(cam.forward, Vector3.up)));
            Plugin.Log.LogInfo("Spawned " + item.itemName);
        }
    }

    /// <summary>Peeks a valuable's value under the crosshair (pure client-side
    /// reading, gated by the ValuePeek config entry): shown as the HUD
    /// item-info line while not grabbing.</summary>
    internal sealed class ValuePeek : MonoBehaviour
    {
        private void Update()
        {
            if(!WieldConfig.ValuePeek.Value || !ItemInfoUI.instance) return;
            if(!LevelGenerator.Instance || !LevelGenerator.Instance.Generated) return;
            PhysGrabber grabber = PhysGrabber.instance;
            PlayerAvatar me = PlayerAvatar.instance;
            if(!grabber || !me || !me.localCamera || me.deadSet || me.isDisabled) return;
            if(grabber.grabbed || Wielder.Equipped || ScreenSpace.HudHidden()) return;
            Transform cam = me.localCamera.GetOverrideTransform();
            // RaycastAll returns hits in no set order, hence the sort by distance below.
            RaycastHit[] hits = Physics.RaycastAll(cam.position, cam.forward,
                grabber.grabRange, grabber.mask, QueryTriggerInteraction.Ignore);
            foreach(RaycastHit hit in hits.OrderBy(h => h.distance))
            {
                // Colliders belonging to the local avatar are passed over.
                if(hit.collider.transform.IsChildOf(me.transform)) continue;
                ValuableObject valuable = hit.collider.GetComponentInParent<ValuableObject>();
                // The nearest other hit decides: if it is not part of a valuable, nothing is
                // shown.
                if(!valuable) return;
                string dollars = "$" + SemiFunc.DollarGetString(
                    Mathf.RoundToInt(valuable.dollarValueCurrent));
                // The value is wrapped in a rich-text colour tag for the info line.
                ItemInfoUI.instance.ItemInfoText(null,
                    "<color=#FFD24A>" + dollars + "</color>", false);
                return;
            }
        }
    }
}
