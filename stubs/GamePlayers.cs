// Stand-in for the game's player classes (global namespace): the avatar, its camera, grabber, health and
// stamina. Grabbing is plain: the grabbed object is held in front of the camera, without physics.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class PlayerAvatar : MonoBehaviour
{
    public static PlayerAvatar instance;
    public bool isLocal = true;
    public bool deadSet, isDisabled;
    public string playerName = "Player", steamID = "";
    public Color playerColor = Color.white;
    public PlayerLocalCamera localCamera;
    public PlayerVisionTarget PlayerVisionTarget;
    public PlayerHealth playerHealth;
    public PlayerDeathHead playerDeathHead;
    public PhotonView photonView;

    private void Awake()
    {
        if (isLocal) instance = this;
        photonView = GetComponent<PhotonView>();
        playerHealth = GetComponentInChildren<PlayerHealth>(true);
        PlayerVisionTarget = GetComponentInChildren<PlayerVisionTarget>(true);
        if (GameDirector.instance) GameDirector.instance.PlayerList.Add(this);
    }

    public void PlayerDeath(int enemyIndex)
    {
        deadSet = true;
        if (playerDeathHead) playerDeathHead.gameObject.SetActive(true);
    }
}

// The local player's camera; the override transform is where the view is taken from.
public class PlayerLocalCamera : MonoBehaviour
{
    public Transform GetOverrideTransform() => transform;
}

public class PlayerVisionTarget : MonoBehaviour
{
    public Transform VisionTransform;
    private void Awake() { if (!VisionTransform) VisionTransform = transform; }
}

public class PlayerDeathHead : MonoBehaviour
{
    public bool inTruck, inExtractionPoint;
}

public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;
    public float EnergyStart = 40f, EnergyCurrent = 40f;
    private void Awake() => instance = this;
}

public class PlayerHealth : MonoBehaviour
{
    public int health = 100, maxHealth = 100;
    public PlayerAvatar playerAvatar;

    private void Awake() => playerAvatar = GetComponentInParent<PlayerAvatar>();

    // Lowers health and kills the avatar at 0; saving grace leaves 1 health instead.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hurt(int damage, bool savingGrace, int enemyIndex = -1)
    {
        if (health <= 0 || damage <= 0) return;
        health = Mathf.Max(savingGrace ? 1 : 0, health - damage);
        if (health == 0 && playerAvatar) playerAvatar.PlayerDeath(enemyIndex);
    }
}

public class PhysGrabber : MonoBehaviour
{
    public static PhysGrabber instance;
    public bool isLocal = true;
    public bool grabbed;
    public PhysGrabObject grabbedPhysGrabObject;
    public PlayerAvatar playerAvatar;
    public PhotonView photonView;
    public float grabRange = 4f, holdDistance = 1f;
    public LayerMask mask = LayerMask.GetMask("Default", "PhysGrabObject");
    public GameObject physGrabBeam;
    private float overrideGrabTimer;

    private void Awake()
    {
        if (isLocal) instance = this;
        playerAvatar = GetComponentInParent<PlayerAvatar>();
        photonView = GetComponentInParent<PhotonView>();
    }

    // Grab held: the object looked at is grabbed and held; let go when the button is, unless an
    // override grab still lasts.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (!isLocal || !playerAvatar || !playerAvatar.localCamera) return;
        overrideGrabTimer -= Time.deltaTime;
        if (grabbed && (!grabbedPhysGrabObject || !grabbedPhysGrabObject.gameObject.activeInHierarchy
            || !SemiFunc.InputHold(InputKey.Grab) && overrideGrabTimer <= 0f))
            ReleaseObject();
        Transform view = playerAvatar.localCamera.GetOverrideTransform();
        if (!grabbed && !playerAvatar.deadSet && SemiFunc.InputDown(InputKey.Grab)
            && Physics.Raycast(view.position, view.forward, out RaycastHit hit, grabRange, mask, QueryTriggerInteraction.Ignore)
            && hit.transform.GetComponentInParent<PhysGrabObject>() is { } target && target && target.grabDisableTimer <= 0f)
            Grab(target);
        if (grabbed)
        {
            grabbedPhysGrabObject.transform.position = view.position + view.forward * holdDistance;
            grabbedPhysGrabObject.transform.rotation = view.rotation;
        }
        if (physGrabBeam) physGrabBeam.SetActive(grabbed);
    }

    // Grabs the object for at least the given time, whether or not the grab button is held.
    public void OverrideGrab(PhysGrabObject target, float time)
    {
        if (grabbedPhysGrabObject != target)
        {
            ReleaseObject();
            Grab(target);
        }
        overrideGrabTimer = time;
    }

    public void ReleaseObject()
    {
        if (grabbedPhysGrabObject) grabbedPhysGrabObject.playerGrabbing.Remove(this);
        grabbed = false;
        grabbedPhysGrabObject = null;
        overrideGrabTimer = 0f;
    }

    private void Grab(PhysGrabObject target)
    {
        grabbed = true;
        grabbedPhysGrabObject = target;
        target.playerGrabbing.Add(this);
    }
}
