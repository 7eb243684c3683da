// Stand-in for the game's enemies, inventory, HUD pieces and level map (global namespace). The HUD keeps
// what it shows in its labels and fields, where the host can read it; nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Photon.Pun;
using TMPro;
using UnityEngine;

public class EnemyDirector : MonoBehaviour
{
    public static EnemyDirector instance;
    public List<EnemyParent> enemiesSpawned = new();
    private void Awake() => instance = this;
}

public class EnemyParent : MonoBehaviour
{
    public string enemyName = "Enemy";
    public bool Spawned = true;
    public Enemy Enemy;

    private void Awake()
    {
        Enemy = GetComponentInChildren<Enemy>(true);
        if (EnemyDirector.instance) EnemyDirector.instance.enemiesSpawned.Add(this);
    }
}

public class Enemy : MonoBehaviour
{
    public Transform CenterTransform;
    public EnemyParent EnemyParent;
    public EnemyHealth Health;
    public bool HasHealth;
    public PhotonView PhotonView;

    private void Awake()
    {
        EnemyParent = GetComponentInParent<EnemyParent>();
        Health = GetComponent<EnemyHealth>();
        HasHealth = Health;
        PhotonView = GetComponent<PhotonView>();
        if (!CenterTransform) CenterTransform = transform;
    }
}

// The enemy's body, which colliders and hits belong to.
public class EnemyRigidbody : MonoBehaviour
{
    public Enemy enemy;

    private void Awake()
    {
        EnemyParent parent = GetComponentInParent<EnemyParent>();
        if (!enemy && parent) enemy = parent.GetComponentInChildren<Enemy>(true);
    }
}

public class EnemyHealth : MonoBehaviour
{
    public int health = 100, healthCurrent;
    public float damageResistance;
    public bool dead;
    public Enemy enemy;

    private void Awake()
    {
        healthCurrent = health;
        enemy = GetComponent<Enemy>();
    }

    // The death follows the hurt once it has been dealt, as its own call.
    public void Hurt(int damage, Vector3 hurtDirection)
    {
        if (dead || damage <= 0) return;
        HurtRPC(damage, hurtDirection);
        if (healthCurrent == 0) DeathRPC();
    }

    // The damage, less the enemy's resistance, comes off its health, down to 0.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HurtRPC(int _damage, Vector3 _hurtDirection)
    {
        healthCurrent -= Mathf.Max(1, (int)(_damage * (1f - Mathf.Min(damageResistance, 1f))));
        if (healthCurrent < 0) healthCurrent = 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DeathRPC() => dead = true;
}

public class Inventory : MonoBehaviour
{
    public static Inventory instance;
    public List<InventorySpot> inventorySpots;

    // The local player's three spots, filled in by the spots themselves when they start.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
        inventorySpots = new List<InventorySpot> { null, null, null };
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int InventorySpotsOccupied() => inventorySpots.Count(s => s && s.IsOccupied());
}

public class BatteryVisualLogic : MonoBehaviour
{
    public ItemBattery itemBattery;
    public float targetScale = 1f;
    public int barsShown;

    public void ResetOutro() => targetScale = 1f;
    public void BatteryBarsSet() => barsShown = itemBattery ? itemBattery.currentBars : 0;
}

// One spot of the inventory bar: it registers itself with the inventory and answers its own key.
public class InventorySpot : MonoBehaviour
{
    public int inventorySpotIndex;
    public ItemEquippable CurrentItem;
    public TMP_Text noItem, bindingLabel;
    public BatteryVisualLogic batteryVisualLogic;
    public Sprite emoji;
    public float pingTimer;

    private void Start()
    {
        Inventory inventory = Inventory.instance;
        if (inventory && inventorySpotIndex < inventory.inventorySpots.Count)
            inventory.inventorySpots[inventorySpotIndex] = this;
    }

    private void Update()
    {
        pingTimer = Mathf.Max(0f, pingTimer - Time.deltaTime);
        InputKey? key = inventorySpotIndex switch
        {
            0 => InputKey.Inventory1, 1 => InputKey.Inventory2, 2 => InputKey.Inventory3, _ => null
        };
        if (key is { } k && SemiFunc.InputDown(k)) Use();
        UpdateUI();
    }

    // Takes the item out, or puts the held item in.
    private void Use()
    {
        if (IsOccupied())
        {
            CurrentItem.RequestUnequip();
            return;
        }
        PhysGrabber grabber = PhysGrabber.instance;
        ItemEquippable held = grabber && grabber.grabbed && grabber.grabbedPhysGrabObject
            ? grabber.grabbedPhysGrabObject.GetComponent<ItemEquippable>() : null;
        if (held) held.RequestEquip(inventorySpotIndex, grabber.photonView ? grabber.photonView.ViewID : -1);
    }

    public bool IsOccupied() => CurrentItem;

    public void EquipItem(ItemEquippable item)
    {
        CurrentItem = item;
        UpdateUI();
    }

    public void UnequipItem()
    {
        CurrentItem = null;
        UpdateUI();
    }

    public void UpdateUI()
    {
        if (!IsOccupied())
        {
            StateEmpty();
            return;
        }
        ItemAttributes attributes = CurrentItem.GetComponent<ItemAttributes>();
        SetEmoji(attributes ? attributes.icon : null);
        if (batteryVisualLogic) batteryVisualLogic.itemBattery = CurrentItem.GetComponent<ItemBattery>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StateEmpty()
    {
        SetEmoji(null);
        if (batteryVisualLogic) batteryVisualLogic.targetScale = 0f;
    }

    public void SetEmoji(Sprite sprite)
    {
        emoji = sprite;
        if (noItem) noItem.gameObject.SetActive(!sprite);
    }

    // Flashes the spot for the given time.
    public void Ping(float scale, float speed, float time) => pingTimer = time;
}

// The inventory bar: its spots laid out left to right around slotCenterX, in the order of inventorySpots.
public class InventoryUI : MonoBehaviour
{
    public static InventoryUI instance;
    public float slotCenterX, itemWidth;
    public InventorySpot[] inventorySpots;
    public TMP_Text[] bindingLabels;
    public float[] slotPositionsX;
    public string[] previousBindings;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
        LayoutSetup();
    }

    public void LayoutSetup()
    {
        inventorySpots = GetComponentsInChildren<InventorySpot>(true).OrderBy(s => s.inventorySpotIndex).ToArray();
        bindingLabels = inventorySpots.Select(s => s.bindingLabel).ToArray();
        if (itemWidth <= 0f) itemWidth = 60f;
        int n = inventorySpots.Length;
        slotPositionsX = Enumerable.Range(0, n).Select(i => slotCenterX + (i - (n - 1) * 0.5f) * itemWidth).ToArray();
        previousBindings = new string[n];
    }

    private void Update()
    {
        int n = inventorySpots.Length;
        for (int i = 0; i < n; i++)
            inventorySpots[i].transform.localPosition = new Vector3(slotCenterX + (i - (n - 1) * 0.5f) * itemWidth, 0f, 0f);
    }
}

// A label whose text comes from a template of input tags.
public class InputGlyphText : MonoBehaviour
{
    public string template;

    public void SetTemplate(string text)
    {
        template = text;
        GetComponent<TMP_Text>().text = SemiFunc.InputDisplayReplaceTags(text, "", "");
    }
}

// The item-info line of the HUD: it keeps a message while it is refreshed, and clears it shortly after.
public class ItemInfoUI : MonoBehaviour
{
    public static ItemInfoUI instance;
    private TextMeshProUGUI label;
    private float showTimer;

    private void Awake()
    {
        instance = this;
        label = GetComponent<TextMeshProUGUI>();
    }

    public void ItemInfoText(ItemAttributes _itemAttributes, string message, bool enemy = false)
    {
        label.text = message;
        showTimer = 0.1f;
    }

    private void Update()
    {
        if (showTimer > 0f && (showTimer -= Time.deltaTime) <= 0f) label.text = "";
    }
}

// The level map, open while the map key is held.
public class Map : MonoBehaviour
{
    public static Map Instance;
    public bool Active;
    public Transform PlayerGraphicTransform;
    public float scale = 0.1f;

    private void Awake() => Instance = this;

    private void Update() => Active = SemiFunc.InputHold(InputKey.Map);
}

// Something shown on the level map at its object's position.
public class MapCustom : MonoBehaviour
{
    public bool autoAdd = true;
    public float fadeAlpha = 1f;
    public Sprite sprite;
    public Color color = Color.white;
    public MapCustomEntity mapCustomEntity;

    private void Start()
    {
        if (autoAdd) Add();
    }

    public void Add()
    {
        if (!Map.Instance || mapCustomEntity) return;
        var go = new GameObject("Map Custom " + name);
        go.transform.SetParent(Map.Instance.transform, false);
        mapCustomEntity = go.AddComponent<MapCustomEntity>();
        mapCustomEntity.parent = this;
        mapCustomEntity.spriteRenderer = go.AddComponent<SpriteRenderer>();
        mapCustomEntity.spriteRenderer.sprite = sprite;
        mapCustomEntity.spriteRenderer.color = color;
    }

    private void OnDestroy()
    {
        if (mapCustomEntity) Destroy(mapCustomEntity.gameObject);
    }
}

public class MapCustomEntity : MonoBehaviour
{
    public MapCustom parent;
    public SpriteRenderer spriteRenderer;

    private void Update()
    {
        if (parent) transform.localPosition = parent.transform.position * Map.Instance.scale;
    }
}
