// Stand-in for the game's item classes (global namespace): grabbable objects, their attributes, toggles,
// batteries, equipping into inventory spots, melee swings, guns and valuables.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class PhysGrabObject : MonoBehaviour
{
    public List<PhysGrabber> playerGrabbing = new();
    public Rigidbody rb;
    public PhotonView photonView;
    public bool dead;
    public float grabDisableTimer;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        photonView = GetComponent<PhotonView>();
    }

    private void Update() => grabDisableTimer = Mathf.Max(0f, grabDisableTimer - Time.deltaTime);
}

public class ItemAttributes : MonoBehaviour
{
    public Item item;
    public SemiFunc.itemType itemType;
    public string itemAssetName, cachedItemName, promptName;
    public Sprite icon;
    public PhysGrabObject physGrabObject;

    private void Awake()
    {
        physGrabObject = GetComponent<PhysGrabObject>();
        if (!item) return;
        itemType = item.itemType;
        cachedItemName = item.itemName;
    }

    // While the local player holds the item, its prompt is shown on the item-info line.
    private void Update()
    {
        PhysGrabber grabber = PhysGrabber.instance;
        if (!grabber || !grabber.grabbed || grabber.grabbedPhysGrabObject != physGrabObject) return;
        ShowingInfo();
        if (!string.IsNullOrEmpty(promptName) && ItemInfoUI.instance) ItemInfoUI.instance.ItemInfoText(this, promptName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowingInfo() => promptName = cachedItemName;
}

public class ItemToggle : MonoBehaviour
{
    public bool disabled, toggleState;
    public PhysGrabObject physGrabObject;

    private void Awake() => physGrabObject = GetComponent<PhysGrabObject>();

    // Interact switches the item while the local player holds it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (!disabled && physGrabObject.playerGrabbing.Any(g => g.isLocal) && SemiFunc.InputDown(InputKey.Interact))
            ToggleItem(!toggleState);
    }

    public void ToggleItem(bool toggle) => toggleState = toggle;
}

public class ItemBattery : MonoBehaviour
{
    public bool suppressBatteryUI, batteryUIShown;
    public int batteryBars = 6, currentBars = 6;
    public PhysGrabObject physGrabObject;

    private void Awake() => physGrabObject = GetComponent<PhysGrabObject>();

    // The battery display shows over the item while someone holds it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update() => batteryUIShown = !suppressBatteryUI && physGrabObject.playerGrabbing.Count > 0;
}

public class ItemEquippable : MonoBehaviour
{
    public bool isEquipped, isEquipping;
    public PhysGrabObject physGrabObject;
    private InventorySpot spot;
    private PlayerAvatar owner;

    private void Awake() => physGrabObject = GetComponent<PhysGrabObject>();

    public bool IsEquipped() => isEquipped;

    private string ItemName => GetComponent<ItemAttributes>() is { } a && a.item ? a.item.name : name;

    // Puts the item into the inventory spot of the player whose view ID is given (-1: the local player).
    public void RequestEquip(int spotIndex, int physGrabberPhotonViewId)
    {
        // The stub equips on this client alone and at once: it sends no Photon RPC, unlike the
        // game, whose equip request goes over the network. The view ID is only used to find the
        // owner for the stats update.
        Inventory inventory = Inventory.instance;
        InventorySpot target = inventory && spotIndex < inventory.inventorySpots.Count ? inventory.inventorySpots[spotIndex] : null;
        if (isEquipped || !target || target.IsOccupied()) return;
        owner = SemiFunc.PlayerAvatarGetFromPhotonID(physGrabberPhotonViewId) ?? PlayerAvatar.instance;
        foreach (PhysGrabber grabber in physGrabObject.playerGrabbing.ToList()) grabber.ReleaseObject();
        isEquipped = true;
        spot = target;
        spot.EquipItem(this);
        gameObject.SetActive(false);
        if (StatsManager.instance && owner) StatsManager.instance.PlayerInventoryUpdate(owner.steamID, ItemName, spotIndex);
    }

    // Takes the item out of its spot into the local player's grab.
    public void RequestUnequip()
    {
        if (!isEquipped) return;
        PhysGrabber grabber = PhysGrabber.instance;
        Transform view = grabber && grabber.playerAvatar ? grabber.playerAvatar.localCamera.GetOverrideTransform() : transform;
        Unequip(view.position + view.forward * (grabber ? grabber.holdDistance : 1f));
        if (grabber) grabber.OverrideGrab(physGrabObject, 0.5f);
    }

    // Drops the item out of its spot at the given point.
    public void ForceUnequip(Vector3 position, int physGrabberPhotonViewId) => Unequip(position);

    private void Unequip(Vector3 position)
    {
        if (!isEquipped) return;
        int index = spot.inventorySpotIndex;
        spot.UnequipItem();
        spot = null;
        isEquipped = false;
        transform.position = position;
        gameObject.SetActive(true);
        if (StatsManager.instance && owner) StatsManager.instance.PlayerInventoryUpdate(owner.steamID, "", index);
    }
}

public class HurtCollider : MonoBehaviour
{
    public int enemyDamage = 10;
    public float enemyHitForce, enemyHitTorque, physHitForce, physHitTorque;
    internal readonly List<Enemy> hurtThisSwing = new();

    // While active, hurts each enemy whose body its collider meets, once per swing.
    private void Update()
    {
        Bounds box = GetComponent<Collider>().bounds;
        foreach (EnemyRigidbody body in FindObjectsOfType<EnemyRigidbody>())
        {
            Enemy enemy = body.enemy;
            if (!enemy || !enemy.Health || hurtThisSwing.Contains(enemy)) continue;
            if (body.GetComponent<Collider>() is not { enabled: true } c || !c.bounds.Intersects(box)) continue;
            hurtThisSwing.Add(enemy);
            enemy.Health.Hurt(enemyDamage, (body.transform.position - transform.position).normalized);
        }
    }
}

public class ItemMelee : MonoBehaviour
{
    public HurtCollider hurtCollider;
    private float swingTimer;

    private void Awake()
    {
        hurtCollider = GetComponentInChildren<HurtCollider>(true);
        if (hurtCollider) hurtCollider.gameObject.SetActive(false);
    }

    // Swings for the given time: the hurt collider is active while the swing lasts.
    public void ForceSwing(float time)
    {
        swingTimer = time;
        if (!hurtCollider) return;
        hurtCollider.hurtThisSwing.Clear();
        hurtCollider.gameObject.SetActive(true);
    }

    private void Update()
    {
        if (swingTimer <= 0f) return;
        swingTimer -= Time.deltaTime;
        if (swingTimer <= 0f && hurtCollider) hurtCollider.gameObject.SetActive(false);
    }
}

public class ItemGun : MonoBehaviour
{
    public Transform gunMuzzle;
    public int damage = 25;
    public float range = 50f;

    // A shot from the muzzle hurts the enemy it hits first.
    public void Shoot()
    {
        if (!Physics.Raycast(gunMuzzle.position, gunMuzzle.forward, out RaycastHit hit, range,
                LayerMask.GetMask("Default", "PhysGrabObject", "Enemy"), QueryTriggerInteraction.Ignore)) return;
        EnemyRigidbody body = hit.collider.GetComponentInParent<EnemyRigidbody>();
        if (body && body.enemy && body.enemy.Health) body.enemy.Health.Hurt(damage, gunMuzzle.forward);
    }
}

public class ValuableObject : MonoBehaviour
{
    public float dollarValueCurrent;

    private void Awake()
    {
        if (ValuableDirector.instance) ValuableDirector.instance.valuableList.Add(this);
    }
}

public class ValuableDirector : MonoBehaviour
{
    public static ValuableDirector instance;
    public List<ValuableObject> valuableList = new();
    private void Awake() => instance = this;
}
