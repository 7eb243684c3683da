// Stand-in for the game's own classes (global namespace): plain versions of the players, items, enemies,
// inventory, input and HUD pieces that the plug-in reads and patches. Each patched method is called where
// the game calls it and marked NoInlining, so that the patches always run. Not rebuilt: rendering, sound,
// the network and a physics simulation.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

/// <summary>
/// The game's singletons (InputManager, RunManager, GameDirector, LevelGenerator, MenuManager,
/// RenderTextureMain, StatsManager, PunManager) set their static instance in Awake, and the
/// SemiFunc helpers read those instances. Game keys map to fixed keyboard keys, except Grab and
/// Rotate, which map to the left and right mouse buttons, so a key press only counts while no
/// text-input or disable timer blocks it. Enemy, player and dollar lookups go through the director
/// lists directly.
/// </summary>
public enum InputKey { Jump, Crouch, Sprint, Tumble, Interact, Grab, Rotate, Map, Inventory1, Inventory2, Inventory3, InventoryToggle, Menu, Chat }
public enum InputModes { KeyboardMouse, Controller }
public enum RunLevel { Menu, Lobby, Shop, Level }

public static class SemiFunc
{
    public enum itemType { tool, melee, gun, grenade }

    public static bool InputDown(InputKey key) => InputManager.instance && InputManager.instance.KeyDown(key);
    public static bool InputHold(InputKey key) => InputManager.instance && InputManager.instance.KeyHold(key);

    public static bool IsMultiplayer() => PhotonNetwork.InRoom;
    public static bool IsMasterClientOrSingleplayer() => !PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient;

    public static bool NoTextInputsActive() => !InputManager.instance || !InputManager.instance.textInputActive;
    public static bool RunIsLevel() => RunManager.instance && RunManager.instance.levelCurrent == RunLevel.Level;
    public static bool RunIsShop() => RunManager.instance && RunManager.instance.levelCurrent == RunLevel.Shop;
    public static bool RunIsLobby() => RunManager.instance && RunManager.instance.levelCurrent == RunLevel.Lobby;

    public static LayerMask LayerMaskGetVisionObstruct() => LayerMask.GetMask("Default");

    public static List<PlayerAvatar> PlayerGetList() =>
        GameDirector.instance ? GameDirector.instance.PlayerList : new List<PlayerAvatar>();

    public static PlayerAvatar PlayerAvatarGetFromPhotonID(int id) =>
        PlayerGetList().FirstOrDefault(p => p && p.photonView && p.photonView.ViewID == id);

    public static Color PlayerGetColorMain(PlayerAvatar player) => player.playerColor;

    public static Enemy EnemyGetFromIndex(int index)
    {
        EnemyDirector director = EnemyDirector.instance;
        return director && index >= 0 && index < director.enemiesSpawned.Count && director.enemiesSpawned[index]
            ? director.enemiesSpawned[index].Enemy : null;
    }

    public static Enemy EnemyGetNearest(Vector3 position, float range)
    {
        if (!EnemyDirector.instance) return null;
        return EnemyDirector.instance.enemiesSpawned
            .Where(p => p && p.Spawned && p.Enemy && p.Enemy.isActiveAndEnabled)
            .Select(p => p.Enemy)
            .Where(e => Vector3.Distance(e.transform.position, position) <= range)
            .OrderBy(e => Vector3.Distance(e.transform.position, position))
            .FirstOrDefault();
    }

    public static string DollarGetString(int value) => value.ToString("#,0", CultureInfo.InvariantCulture);

    // "[interact]" becomes the key bound to Interact, wrapped in the given tags.
    public static string InputDisplayReplaceTags(string text, string prefix, string suffix) =>
        Regex.Replace(text, @"\[(\w+)\]", m =>
            System.Enum.TryParse(m.Groups[1].Value, true, out InputKey key) && InputManager.Binding(key) is { } name
                ? prefix + name + suffix : m.Value);
}

public class InputManager : MonoBehaviour
{
    public static InputManager instance;
    public InputModes CurrentMode = InputModes.KeyboardMouse;
    public bool textInputActive;
    public float gamepadTextInputBlockTimer, disableMovementTimer, disableControlsExceptTimer, disableControlsIncludeTimer;
    public List<InputKey> disableControlsExceptList = new(), disableControlsIncludeList = new();

    // The default keyboard bindings; Grab and Rotate are on the mouse.
    private static readonly Dictionary<InputKey, Key> keys = new()
    {
        [InputKey.Jump] = Key.Space, [InputKey.Crouch] = Key.LeftCtrl, [InputKey.Sprint] = Key.LeftShift,
        [InputKey.Tumble] = Key.Q, [InputKey.Interact] = Key.E, [InputKey.Map] = Key.Tab,
        [InputKey.Inventory1] = Key.Digit1, [InputKey.Inventory2] = Key.Digit2, [InputKey.Inventory3] = Key.Digit3,
        [InputKey.InventoryToggle] = Key.Q, [InputKey.Menu] = Key.Escape, [InputKey.Chat] = Key.T,
    };

    internal static string Binding(InputKey key) =>
        key == InputKey.Grab ? "LMB" : key == InputKey.Rotate ? "RMB" : keys.TryGetValue(key, out Key k) ? k.ToString() : null;

    private static ButtonControl Control(InputKey key) =>
        key == InputKey.Grab ? Mouse.current.leftButton : key == InputKey.Rotate ? Mouse.current.rightButton
        : keys.TryGetValue(key, out Key k) ? Keyboard.current[k] : null;

    private void Awake() => instance = this;

    private void Update()
    {
        float dt = Time.deltaTime;
        gamepadTextInputBlockTimer = Mathf.Max(0f, gamepadTextInputBlockTimer - dt);
        disableMovementTimer = Mathf.Max(0f, disableMovementTimer - dt);
        disableControlsExceptTimer = Mathf.Max(0f, disableControlsExceptTimer - dt);
        disableControlsIncludeTimer = Mathf.Max(0f, disableControlsIncludeTimer - dt);
    }

    // The game's input blocks: text input, and unless allowed while disabled, the disable timers.
    private bool Allowed(InputKey key, bool allowWhenDisabled) =>
        gamepadTextInputBlockTimer <= 0f && (allowWhenDisabled
            || disableMovementTimer <= 0f
            && !(disableControlsExceptTimer > 0f && !disableControlsExceptList.Contains(key))
            && !(disableControlsIncludeTimer > 0f && disableControlsIncludeList.Contains(key)));

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool KeyDown(InputKey key, bool allowWhenDisabled = false) =>
        Allowed(key, allowWhenDisabled) && Control(key) is { wasPressedThisFrame: true };

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool KeyUp(InputKey key, bool allowWhenDisabled = false) =>
        Allowed(key, allowWhenDisabled) && Control(key) is { wasReleasedThisFrame: true };

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool KeyHold(InputKey key, bool allowWhenDisabled = false) =>
        Allowed(key, allowWhenDisabled) && Control(key) is { isPressed: true };
}

public class RunManager : MonoBehaviour
{
    public static RunManager instance;
    public RunLevel levelCurrent = RunLevel.Level;
    private void Awake() => instance = this;
}

public class GameDirector : MonoBehaviour
{
    public static GameDirector instance;
    public Camera MainCamera;
    public List<PlayerAvatar> PlayerList = new();
    private void Awake() => instance = this;
}

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public bool Generated;
    private void Awake() => Instance = this;
}

public class MenuPage : MonoBehaviour { }

public class MenuManager : MonoBehaviour
{
    public static MenuManager instance;
    public MenuPage currentMenuPage;
    private void Awake() => instance = this;

    // The menu's hover sound; there is no sound here.
    public void MenuEffectHover(float pitch, float volume) { }
}

public class RenderTextureMain : MonoBehaviour
{
    public static RenderTextureMain instance;
    public RenderTexture renderTexture;
    private void Awake() => instance = this;
}

public class StatsManager : MonoBehaviour
{
    public static StatsManager instance;
    // Per Steam ID, the item name in each inventory spot.
    public Dictionary<string, Dictionary<int, string>> playerInventory = new();
    private void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlayerInventoryUpdate(string _steamID, string itemName, int spot)
    {
        if (!playerInventory.TryGetValue(_steamID, out var spots)) playerInventory[_steamID] = spots = new();
        spots[spot] = itemName;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StuffNeedingResetAtTheEndOfAScene() { }
}

public class Item : ScriptableObject
{
    public string itemName;
    public SemiFunc.itemType itemType;
    public GameObject prefab;
}

public class PunManager : MonoBehaviour
{
    public static PunManager instance;
    private void Awake() => instance = this;

    public class ItemSpawn
    {
        public Item item;
        public Vector3 position;
    }

    // Names a spawned item by its asset name, as the game does for every item it spawns.
    public void SetItemName(string name, ItemAttributes itemAttributes, int photonViewID) =>
        SetItemNameLOGIC(name, photonViewID, itemAttributes);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetItemNameLOGIC(string _name, int photonViewID, ItemAttributes _itemAttributes)
    {
        if (_itemAttributes) _itemAttributes.itemAssetName = _name;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TruckPopulateItemVolumes(List<ItemSpawn> itemSpawns)
    {
        foreach (ItemSpawn spawn in itemSpawns)
            REPOLib.Modules.Items.SpawnItem(spawn.item, spawn.position, Quaternion.identity);
    }
}
