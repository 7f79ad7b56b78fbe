// Plain stand-in for the game's own classes (not rebuilt): skills, characters and players with their
// stats, food, stamina and frames, the objects that mining and woodcutting hit, held items and chat.
// The methods that the plugin patches are kept from inlining, so that their patches always run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Skills
{
    public enum SkillType { None, Jump, Run, Swim, Pickaxes, WoodCutting }

    public class SkillDef
    {
        public SkillType m_skill;
        public string m_name;
        public string m_description;
        public Sprite m_icon;
        public float m_increaseStep = 1f;
    }

    /// <summary>The skills that the game itself knows.</summary>
    public static readonly List<SkillDef> m_skillDefs = new[] { SkillType.Jump, SkillType.Run, SkillType.Swim, SkillType.Pickaxes, SkillType.WoodCutting }
        .Select(type => new SkillDef { m_skill = type, m_name = type.ToString() }).ToList();

    private readonly Dictionary<SkillType, float> m_levels = new Dictionary<SkillType, float>();
    private readonly Dictionary<SkillType, float> m_progress = new Dictionary<SkillType, float>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public SkillDef GetSkillDef(SkillType type)
    {
        return m_skillDefs.Find(def => def.m_skill == type);
    }

    /// <summary>The level, 0 to 100, of a skill that the game knows; 0 for any other.</summary>
    public float GetSkillLevel(SkillType type)
    {
        return GetSkillDef(type) != null && m_levels.TryGetValue(type, out float level) ? level : 0f;
    }

    public void SetSkillLevel(SkillType type, float level)
    {
        m_levels[type] = level;
    }

    public float GetSkillFactor(SkillType type)
    {
        return GetSkillLevel(type) / 100f;
    }

    /// <summary>
    /// Adds value times the skill's increase step to its progress; every whole 1 of progress is a
    /// level, up to 100. A skill that the game does not know is not raised.
    /// </summary>
    public void RaiseSkill(SkillType type, float value)
    {
        SkillDef def = GetSkillDef(type);
        if (def == null)
            return;
        m_levels.TryGetValue(type, out float level);
        m_progress.TryGetValue(type, out float progress);
        progress += value * def.m_increaseStep;
        for (; progress >= 1f && level < 100f; progress -= 1f)
            level++;
        m_levels[type] = level;
        m_progress[type] = progress;
    }
}

public record struct ZDOID(long m_id);

public class StatusEffect : UnityEngine.Object
{
}

public class SEMan
{
    public readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public StatusEffect GetStatusEffect(string name)
    {
        return m_statusEffects.Find(effect => effect.name == name);
    }
}

public class Character : MonoBehaviour
{
    private static long s_lastId;
    private readonly ZDOID m_zdoid = new ZDOID(++s_lastId);
    private readonly SEMan m_seman = new SEMan();

    public float m_jumpForce = 8f;
    public float m_swimSpeed = 2f;
    public float m_swimTurnSpeed = 50f;
    /// <summary>The highest point of the current time in the air.</summary>
    public float m_maxAirAltitude;
    public bool m_onGround = true;

    public virtual bool IsPlayer() => false;
    public bool IsOnGround() => m_onGround;
    public virtual float GetSkillFactor(Skills.SkillType skill) => 0f;
    public SEMan GetSEMan() => m_seman;
    public ZDOID GetZDOID() => m_zdoid;

    /// <summary>One frame of the character.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FixedUpdate()
    {
        UpdateGroundContact(Time.fixedDeltaTime);
        UpdateCharacter(Time.fixedDeltaTime);
    }

    protected virtual void UpdateCharacter(float dt)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateGroundContact(float dt)
    {
        float y = transform.position.y;
        m_maxAirAltitude = IsOnGround() ? y : Math.Max(m_maxAirAltitude, y);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Jump()
    {
        if (IsOnGround() && UseJumpStamina())
        {
            m_onGround = false;
            m_maxAirAltitude = transform.position.y;
        }
    }

    protected virtual bool UseJumpStamina() => true;
}

public class Player : Character
{
    public class Food
    {
        public float m_health;
        public float m_stamina;
        public float m_regen;
    }

    public static Player m_localPlayer;

    public readonly Skills m_skills = new Skills();
    public readonly List<Food> m_foods = new List<Food>();
    public ItemDrop.ItemData m_rightItem;
    public bool m_running;
    public bool m_flying;
    public bool m_inWater;

    public float m_baseHP = 25f;
    public float m_baseStamina = 50f;
    public float m_health = 25f;
    public float m_maxHealth = 25f;
    public float m_stamina = 50f;
    public float m_maxStamina = 50f;
    public float m_maxCarryWeight = 300f;
    public float m_jumpStaminaUsage = 10f;
    public float m_staminaRegen = 6f;
    public float m_staminaRegenDelay = 1f;
    public float m_swimStaminaDrainMinSkill = 3f;
    public float m_swimStaminaDrainMaxSkill = 6f;
    /// <summary>Seconds since the last food tick.</summary>
    public float m_foodRegenTimer;
    /// <summary>Seconds since stamina was last spent.</summary>
    private float m_staminaRegenTimer;

    public override bool IsPlayer() => true;
    public override float GetSkillFactor(Skills.SkillType skill) => m_skills.GetSkillFactor(skill);
    public void RaiseSkill(Skills.SkillType skill, float value = 1f) => m_skills.RaiseSkill(skill, value);
    public ItemDrop.ItemData GetRightItem() => m_rightItem;
    public string GetPlayerName() => name;
    public bool IsRunning() => m_running;
    public bool IsFlying() => m_flying;
    public bool InWaterSwimDepth() => m_inWater;
    public float GetStaminaPercentage() => m_stamina / m_maxStamina;
    public List<Food> GetFoods() => m_foods;
    public float GetMaxHealth() => m_maxHealth;
    public void SetHealth(float health) => m_health = health;
    public void Heal(float hp, bool showText = true) => m_health = Math.Min(m_health + hp, m_maxHealth);

    public void UseStamina(float stamina)
    {
        m_stamina = Math.Max(0f, m_stamina - stamina);
        m_staminaRegenTimer = 0f;
    }

    protected override bool UseJumpStamina()
    {
        if (m_stamina < m_jumpStaminaUsage)
            return false;
        UseStamina(m_jumpStaminaUsage);
        return true;
    }

    /// <summary>
    /// Every loaded character has its frames, but stats are updated for the local player only: each
    /// other player's client updates its own.
    /// </summary>
    protected override void UpdateCharacter(float dt)
    {
        if (this == m_localPlayer)
            UpdateStats(dt);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetMaxCarryWeight() => m_maxCarryWeight;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetRunSpeedFactor() => 1f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetJogSpeedFactor() => 1f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetMaxHealth(float health, bool flashBar)
    {
        m_maxHealth = health;
        m_health = Math.Min(m_health, health);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetMaxStamina(float stamina, bool flashBar)
    {
        m_maxStamina = stamina;
        m_stamina = Math.Min(m_stamina, stamina);
    }

    /// <summary>
    /// Every 10 seconds the foods heal their regen and the timer starts again from 0. Max health and
    /// stamina are the base values plus the foods'.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateFood(float dt, bool forceUpdate)
    {
        if (!forceUpdate)
        {
            m_foodRegenTimer += dt;
            if (m_foodRegenTimer >= 10f)
            {
                m_foodRegenTimer = 0f;
                Heal(m_foods.Sum(food => food.m_regen));
            }
        }
        SetMaxHealth(m_baseHP + m_foods.Sum(food => food.m_health), true);
        SetMaxStamina(m_baseStamina + m_foods.Sum(food => food.m_stamina), true);
    }

    /// <summary>
    /// Swimming spends stamina at a rate between the two drain values by the Swim factor; stamina
    /// regenerates once m_staminaRegenDelay has passed since it was last spent.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateStats(float dt)
    {
        UpdateFood(dt, false);
        m_staminaRegenTimer += dt;
        if (InWaterSwimDepth())
        {
            float swim = GetSkillFactor(Skills.SkillType.Swim);
            UseStamina((m_swimStaminaDrainMinSkill + (m_swimStaminaDrainMaxSkill - m_swimStaminaDrainMinSkill) * swim) * dt);
        }
        if (m_staminaRegenTimer >= m_staminaRegenDelay)
            m_stamina = Math.Min(m_maxStamina, m_stamina + m_staminaRegen * dt);
    }
}

public class HitData
{
    public struct DamageTypes
    {
        public float m_damage;
    }

    public DamageTypes m_damage;
    public int m_toolTier;
    public ZDOID m_attacker;
    public Skills.SkillType m_skill;

    public float GetTotalPhysicalDamage() => m_damage.m_damage;
}

public class MineRock5 : MonoBehaviour
{
    public float m_health = 100f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DamageArea(int hitAreaIndex, HitData hit) => m_health -= hit.GetTotalPhysicalDamage();
}

public class Destructible : MonoBehaviour
{
    public float m_health = 20f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit) => m_health -= hit.GetTotalPhysicalDamage();
}

public class ZNetView : MonoBehaviour
{
}

public class TreeBase : MonoBehaviour
{
    public float m_health = 100f;
    public int m_minToolTier;
    public ZNetView m_nview;

    /// <summary>A tool under the tree's tier does no damage.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (hit.m_toolTier >= m_minToolTier)
            m_health -= hit.GetTotalPhysicalDamage();
    }
}

public class TreeLog : MonoBehaviour
{
    public float m_health = 60f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit) => m_health -= hit.GetTotalPhysicalDamage();
}

public class Attack
{
    public float m_attackStamina = 5f;
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public class SharedData
        {
            public Attack m_attack = new Attack();
        }

        public SharedData m_shared = new SharedData();
    }
}

public class Talker : MonoBehaviour
{
    public enum Type { Whisper, Normal, Shout }
}

public class Chat : MonoBehaviour
{
    public static Chat instance { get; } = new Chat();
    public readonly List<string> m_chatBuffer = new List<string>();

    public void SendText(Talker.Type type, string text)
    {
        string line = type + ": " + text;
        m_chatBuffer.Add(line);
        UnityEngine.Debug.Log(line);
    }
}
