using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using Photon.Pun;
using REPOLib.Modules;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

namespace Example;

// The host's part: what BepInEx and the game do around the plug-in. It loads the plug-in, builds a level
// in the stand-in game and plays the player's input; everything else is the plug-in's and the game's own code.
public static class Host
{
    private static int nextViewId = 1;
    private static Item sword, gun;

    // As BepInEx does: the config folder is set, then the plug-in is added to the loader's object.
    public static void LoadPlugin(string configFolder)
    {
        Paths.ConfigPath = configFolder;
        var loader = new GameObject("BepInEx_Manager");
        Object.DontDestroyOnLoad(loader);
        loader.AddComponent(typeof(WeaponWieldMod.Plugin));
    }

    public static Item Sword => sword ??= Register("Item Melee Sword", "Sword", SemiFunc.itemType.melee, SwordPrefab);
    public static Item Gun => gun ??= Register("Item Gun Handgun", "Handgun", SemiFunc.itemType.gun, GunPrefab);

    private static Item Register(string assetName, string itemName, SemiFunc.itemType type, Func<Item, GameObject> prefab)
    {
        var item = new Item { name = assetName, itemName = itemName, itemType = type };
        item.prefab = prefab(item);
        Object.DontDestroyOnLoad(item.prefab);
        Items.AllItems.Add(item);
        return item;
    }

    // A new object, inactive until its parts are set, as a prefab's objects are when they awake.
    public static GameObject Make(string name, Transform parent = null, Vector3 at = default, params Type[] parts)
    {
        var go = new GameObject(name, parts);
        go.SetActive(false);
        if (parent) go.transform.SetParent(parent, false);
        go.transform.localPosition = at;
        return go;
    }

    public static T Part<T>(this GameObject go, Action<T> set = null) where T : Component
    {
        T part = go.AddComponent<T>();
        set?.Invoke(part);
        if (part is PhotonView view) view.ViewID = nextViewId++;
        return part;
    }

    // A grabbable item's body: collider, rigidbody, view, attributes and the equippable part.
    public static GameObject Body(Item item, Vector3 size)
    {
        GameObject go = Make(item.name);
        go.layer = LayerMask.NameToLayer("PhysGrabObject");
        go.tag = "Phys Grab Object";
        go.Part<Collider>(c => c.size = size);
        go.Part<Rigidbody>();
        go.Part<PhotonView>();
        go.Part<PhysGrabObject>();
        go.Part<ItemAttributes>(a => { a.item = item; a.icon = Sprite.Create(new Texture2D(8, 8, TextureFormat.RGBA32, false), new Rect(0, 0, 8, 8), Vector2.one * 0.5f, 100f); });
        go.Part<ItemEquippable>();
        return go;
    }

    private static GameObject SwordPrefab(Item item)
    {
        GameObject go = Body(item, new Vector3(0.15f, 0.15f, 1.2f));
        GameObject hurt = Make("Hurt Collider", go.transform, new Vector3(0f, 0f, 0.75f));
        hurt.layer = LayerMask.NameToLayer("Ignore Raycast");
        hurt.Part<Collider>(c => { c.isTrigger = true; c.size = new Vector3(1.2f, 1.2f, 1.5f); });
        hurt.Part<HurtCollider>(h => { h.enemyDamage = 20; h.enemyHitForce = 5f; });
        hurt.SetActive(true);
        go.Part<ItemMelee>();
        return go;
    }

    private static GameObject GunPrefab(Item item)
    {
        GameObject go = Body(item, new Vector3(0.15f, 0.2f, 0.4f));
        Transform muzzle = Make("Muzzle", go.transform, new Vector3(0f, 0f, 0.3f)).transform;
        muzzle.gameObject.SetActive(true);
        go.Part<ItemGun>(g => g.gunMuzzle = muzzle);
        go.Part<ItemToggle>();
        go.Part<ItemBattery>();
        return go;
    }

    // Spawns a registered item and names it, as the game does for every item it spawns.
    public static PhysGrabObject Spawn(Item item, Vector3 at)
    {
        GameObject go = Items.SpawnItem(item, at, Quaternion.identity);
        if (PunManager.instance)
            PunManager.instance.SetItemName(item.name, go.GetComponent<ItemAttributes>(), go.GetComponent<PhotonView>().ViewID);
        return go.GetComponent<PhysGrabObject>();
    }

    // Input as the player gives it: each call runs one frame with the key or button down, then one with it up.
    public static void Tap(Key key) => Tap(Keyboard.current[key]);

    public static void Tap(UnityEngine.InputSystem.Controls.ButtonControl button)
    {
        button.Press();
        Engine.Step();
        button.Release();
        Engine.Step();
    }
}

// A small level: the local player with camera, grabber, health, stamina and inventory; the game's HUD
// (an overlay canvas with the item-info line and the inventory bar); an enemy, two valuables, a sword and a gun.
public sealed class Level
{
    public Camera Camera;
    public PlayerAvatar Avatar;
    public PhysGrabber Grabber;
    public PlayerHealth Health;
    public PlayerController Stamina;
    public Canvas Canvas;
    public TextMeshProUGUI ItemInfo;
    public InventoryUI InventoryUI;
    public Enemy Enemy;
    public ValuableObject[] Valuables;
    public PhysGrabObject Sword, Gun;

    // Ends the last scene as the game does and lets a frame pass without a level; then builds this one,
    // spawns and names its items once the inventory is up, and lets its first second pass.
    public static Level Load()
    {
        if (StatsManager.instance) StatsManager.instance.StuffNeedingResetAtTheEndOfAScene();
        Engine.UnloadScene();
        Engine.Step();
        var level = new Level();
        level.Build();
        Engine.Step();
        level.Sword = Host.Spawn(Host.Sword, new Vector3(-0.6f, 1.3f, 1.2f));
        level.Gun = Host.Spawn(Host.Gun, new Vector3(1.5f, 1f, 1.5f));
        Engine.Run(1f);
        return level;
    }

    private void Build()
    {
        GameObject game = Host.Make("Game");
        game.Part<InputManager>();
        game.Part<RunManager>();
        game.Part<LevelGenerator>(l => l.Generated = true);
        game.Part<StatsManager>();
        game.Part<PunManager>();
        game.Part<MenuManager>();
        game.Part<EnemyDirector>();
        game.Part<ValuableDirector>();
        game.Part<Map>();
        GameDirector director = game.Part<GameDirector>();
        game.SetActive(true);

        GameObject player = Host.Make("Player");
        player.layer = LayerMask.NameToLayer("Player");
        player.Part<Collider>(c => { c.size = new Vector3(0.6f, 1.8f, 0.6f); c.center = new Vector3(0f, 0.9f, 0f); });
        player.Part<PhotonView>();
        GameObject eyes = Host.Make("Camera", player.transform, new Vector3(0f, 1.6f, 0f));
        eyes.tag = "MainCamera";
        Camera = eyes.Part<Camera>(c => c.fieldOfView = 70f);
        eyes.Part<PlayerVisionTarget>();
        PlayerLocalCamera local = eyes.Part<PlayerLocalCamera>();
        GameObject hands = Host.Make("Grabber", player.transform);
        GameObject beam = Host.Make("Grab Beam", hands.transform);
        beam.Part<LineRenderer>();
        Grabber = hands.Part<PhysGrabber>(g => g.physGrabBeam = beam);
        Health = Host.Make("Health", player.transform).Part<PlayerHealth>();
        Stamina = player.Part<PlayerController>();
        player.Part<Inventory>();
        Avatar = player.Part<PlayerAvatar>(a => { a.localCamera = local; a.playerName = "You"; a.steamID = "76561190000000001"; });
        director.MainCamera = Camera;
        foreach (Transform part in new[] { eyes.transform, hands.transform, beam.transform, Health.transform })
            part.gameObject.SetActive(true);
        player.SetActive(true);

        BuildHud();
        Enemy = SpawnEnemy("Grunt", new Vector3(0f, 0f, 2.2f));
        Valuables = new[] { SpawnValuable(new Vector3(-1.5f, 1f, 1f), 1200f), SpawnValuable(new Vector3(3f, 0.5f, -3f), 450f) };
    }

    private void BuildHud()
    {
        GameObject canvas = Host.Make("HUD Canvas", null, default, typeof(RectTransform));
        Canvas = canvas.Part<Canvas>(c => c.renderMode = RenderMode.ScreenSpaceOverlay);
        GameObject info = Host.Make("Item Info", canvas.transform, default, typeof(RectTransform));
        ItemInfo = info.Part<TextMeshProUGUI>();
        info.Part<ItemInfoUI>();
        GameObject bar = Host.Make("Inventory", canvas.transform, default, typeof(RectTransform));
        for (int i = 0; i < 3; i++)
        {
            GameObject spot = Host.Make("Inventory Spot " + (i + 1), bar.transform, default, typeof(RectTransform));
            TextMeshProUGUI Label(string name)
            {
                GameObject label = Host.Make(name, spot.transform, default, typeof(RectTransform));
                label.SetActive(true);
                return label.Part<TextMeshProUGUI>(t => t.text = (i + 1).ToString());
            }
            TextMeshProUGUI empty = Label("No Item"), binding = Label("Binding");
            GameObject battery = Host.Make("Battery", spot.transform);
            battery.SetActive(true);
            BatteryVisualLogic bars = battery.Part<BatteryVisualLogic>();
            int index = i;
            spot.Part<InventorySpot>(s => { s.inventorySpotIndex = index; s.noItem = empty; s.bindingLabel = binding; s.batteryVisualLogic = bars; });
            spot.SetActive(true);
        }
        InventoryUI = bar.Part<InventoryUI>();
        info.SetActive(true);
        bar.SetActive(true);
        canvas.SetActive(true);
    }

    public Enemy SpawnEnemy(string name, Vector3 at)
    {
        GameObject root = Host.Make("Enemy " + name, null, at);
        GameObject core = Host.Make("Enemy", root.transform, new Vector3(0f, 1.2f, 0f));
        core.Part<PhotonView>();
        core.Part<EnemyHealth>(h => h.health = 100);
        Enemy enemy = core.Part<Enemy>();
        GameObject body = Host.Make("Body", root.transform, new Vector3(0f, 1.2f, 0f));
        body.layer = LayerMask.NameToLayer("Enemy");
        body.Part<Collider>(c => c.size = new Vector3(0.8f, 1.6f, 0.8f));
        body.Part<EnemyRigidbody>();
        core.SetActive(true);
        body.SetActive(true);
        root.Part<EnemyParent>(p => p.enemyName = name);
        root.SetActive(true);
        return enemy;
    }

    public ValuableObject SpawnValuable(Vector3 at, float value)
    {
        GameObject go = Host.Make("Valuable Vase", null, at);
        go.layer = LayerMask.NameToLayer("PhysGrabObject");
        go.tag = "Phys Grab Object";
        go.Part<Collider>(c => c.size = new Vector3(0.4f, 0.6f, 0.4f));
        go.Part<PhotonView>();
        go.Part<PhysGrabObject>();
        ValuableObject valuable = go.Part<ValuableObject>(v => v.dollarValueCurrent = value);
        go.SetActive(true);
        return valuable;
    }

    // Turns the player's view to a point.
    public void LookAt(Vector3 point) =>
        Camera.transform.rotation = Quaternion.LookRotation(point - Camera.transform.position);

    // What the HUD shows: the text of every active label on the overlay canvas.
    public List<string> HudTexts() =>
        Canvas.GetComponentsInChildren<TMP_Text>().Select(t => t.text).Where(t => !string.IsNullOrEmpty(t)).ToList();
}
