// Stand-in for the game's characters and attacks (the game itself does not run here): players
// that equip items as the game does for each item type, and attacks that play their animation,
// hit once at the clip's Hit event (or half-way) with the weapon's damage read at that moment,
// and end when the clip ends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public class Attack
{
    public enum AttackType { Horizontal, Area }
    public enum HitPointType { Average }

    public AttackType m_attackType;
    public string m_attackAnimation = "";
    public int m_attackChainLevels;
    public float m_attackStamina = 20f;
    public float m_damageMultiplier = 1f, m_forceMultiplier = 1f, m_staggerMultiplier = 1f;
    public float m_attackRange = 1.5f, m_attackHeight = 0.6f, m_attackOffset, m_attackAngle = 90f;
    public float m_attackRayWidth, m_attackRayWidthCharExtra, m_maxYAngle;
    public bool m_hitTerrain = true;
    public HitPointType m_hitPointtype;
    public string m_attackOriginJoint = "";
    public EffectList m_triggerEffect = new EffectList(), m_hitTerrainEffect = new EffectList();
    public GameObject m_spawnOnTrigger, m_spawnOnHit;
    public float m_spawnOnHitChance;
    public Skills.SkillType m_skillHitType = Skills.SkillType.Swords, m_specialHitSkill;
    public DestructibleType m_specialHitType, m_resetChainIfHit;
    public bool m_lowerDamagePerHit = true, m_pickaxeSpecial, m_harvest;

    Humanoid m_character;
    ItemDrop.ItemData m_weapon;
    AnimationClip m_clip;
    float m_time, m_hitTime, m_duration;
    bool m_hitDone;

    public Attack Clone() => (Attack)MemberwiseClone();

    /// <summary>Starts the swing: plays the animation state (with the chain level appended for a chained swing).</summary>
    public bool Start(Humanoid character, ItemDrop.ItemData weapon, int chainLevel)
    {
        m_character = character;
        m_weapon = weapon;
        m_time = 0f;
        m_hitDone = false;
        Animator anim = character.GetComponentInChildren<Animator>();
        string state = m_attackChainLevels > 1 ? m_attackAnimation + chainLevel : m_attackAnimation;
        if (anim != null)
        {
            anim.Play(state);
            AnimatorClipInfo[] info = anim.GetCurrentAnimatorClipInfo(0);
            m_clip = info.Length > 0 ? info[0].clip : null;
        }
        AnimationEvent hit = m_clip != null ? m_clip.events.FirstOrDefault(e => e.functionName == "Hit") : null;
        m_duration = m_clip != null && m_clip.length > 0f ? m_clip.length : 1f;
        m_hitTime = hit != null ? hit.time : m_duration * 0.5f;
        return true;
    }

    public AnimationClip PlayingClip => m_clip;

    public void Update(float dt)
    {
        m_time += dt;
        if (m_hitDone || m_time < m_hitTime) return;
        m_hitDone = true;
        if (m_attackType == AttackType.Area) DoAreaAttack();
        else DoMeleeAttack();
    }

    public bool IsDone() => m_time >= m_duration;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void DoMeleeAttack() => Hit();

    [MethodImpl(MethodImplOptions.NoInlining)]
    void DoAreaAttack() => Hit();

    // The weapon's damage at its quality, read now, times this attack's multiplier.
    void Hit()
    {
        m_character.m_lastHit = new HitData { m_damage = m_weapon.GetDamage() * m_damageMultiplier };
    }
}

public class Character : MonoBehaviour
{
    protected bool m_crouchToggled;
    /// <summary>The last hit this character's attacks dealt.</summary>
    public HitData m_lastHit;

    protected virtual void Awake() { }
    public bool IsCrouching() => m_crouchToggled;
    public void SetCrouch(bool crouch) { m_crouchToggled = crouch; }
}

public class Humanoid : Character
{
    protected ItemDrop.ItemData m_rightItem;
    protected ItemDrop.ItemData m_leftItem;
    protected Attack m_currentAttack;
    protected VisEquipment m_visEquipment;
    int m_chain;

    protected override void Awake()
    {
        base.Awake();
        m_visEquipment = GetComponent<VisEquipment>();
    }

    public ItemDrop.ItemData GetRightItem() => m_rightItem;
    public Attack GetCurrentAttack() => m_currentAttack;

    /// <summary>Equips an item in the hand(s) its item type takes, as the game does.</summary>
    public void EquipItem(ItemDrop.ItemData item)
    {
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                m_rightItem = item; m_leftItem = null; break;
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                m_leftItem = item; m_rightItem = null; break;
            default:
                m_rightItem = item; break;
        }
        m_chain = 0;
        if (m_visEquipment == null) return;
        m_visEquipment.SetRightItem(m_rightItem != null && m_rightItem.m_dropPrefab != null ? m_rightItem.m_dropPrefab.name : "");
        m_visEquipment.SetLeftItem(m_leftItem != null && m_leftItem.m_dropPrefab != null ? m_leftItem.m_dropPrefab.name : "");
    }

    public bool InAttack() => m_currentAttack != null;

    /// <summary>
    /// Starts an attack with the held weapon: the secondary one, or the primary one at the next
    /// step of its chain.
    /// </summary>
    public bool StartAttack(bool secondaryAttack)
    {
        ItemDrop.ItemData weapon = m_rightItem ?? m_leftItem;
        if (weapon == null || InAttack()) return false;
        Attack template = secondaryAttack ? weapon.m_shared.m_secondaryAttack : weapon.m_shared.m_attack;
        if (template == null) return false;
        m_currentAttack = template.Clone();
        int level = secondaryAttack ? 0 : m_chain;
        if (!secondaryAttack) m_chain = template.m_attackChainLevels > 1 ? (m_chain + 1) % template.m_attackChainLevels : 0;
        return m_currentAttack.Start(this, weapon, level);
    }

    protected virtual void FixedUpdate()
    {
        if (m_currentAttack == null) return;
        m_currentAttack.Update(Time.deltaTime);
        if (m_currentAttack.IsDone()) m_currentAttack = null;
    }

    void Update() => FixedUpdate();
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    static readonly List<Player> s_players = new List<Player>();
    public string m_playerName = "Stranger";

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void Awake()
    {
        base.Awake();
        s_players.Add(this);
    }

    void OnDestroy() { s_players.Remove(this); }

    public static List<Player> GetAllPlayers() => s_players;
    public string GetPlayerName() => m_playerName;
}

public class VisEquipment : MonoBehaviour
{
    int m_currentRightItemHash;
    int m_currentLeftItemHash;
    GameObject m_rightItemInstance, m_leftItemInstance;

    public void SetRightItem(string name) { m_currentRightItemHash = Hash(name); m_rightItemInstance = Attach(m_rightItemInstance, name); }
    public void SetLeftItem(string name) { m_currentLeftItemHash = Hash(name); m_leftItemInstance = Attach(m_leftItemInstance, name); }

    static int Hash(string name) => string.IsNullOrEmpty(name) ? 0 : NameHash.Of(name);

    // The item's skinned in-hand model goes onto the character, its bones mapped to the
    // character's bones of the same names.
    GameObject Attach(GameObject old, string name)
    {
        if (old != null) Destroy(old);
        GameObject prefab = string.IsNullOrEmpty(name) || ObjectDB.instance == null ? null : ObjectDB.instance.GetItemPrefab(name);
        SkinnedMeshRenderer smr = prefab != null ? prefab.GetComponentInChildren<SkinnedMeshRenderer>(true) : null;
        if (smr == null) return null;
        GameObject instance = Instantiate(smr.gameObject, transform);
        Transform[] own = GetComponentsInChildren<Transform>(true);
        SkinnedMeshRenderer copy = instance.GetComponent<SkinnedMeshRenderer>();
        copy.bones = copy.bones.Select(b => b == null ? null : own.FirstOrDefault(t => t.name == b.name)).ToArray();
        return instance;
    }
}
