/*
 * Checks the plugin end to end through Host. Each fact first calls Host.Start, which removes
 * earlier patches, clears the registered skills and the chat, and deletes or edits the config
 * file; it then drives local players with frames, jumps and hits. Expected values are written as
 * base value plus bonus, such as 300 + 50 × 4 for carry weight at vitality 50. The facts run one
 * at a time, as Host's assembly attribute sets, because they share patches, the skill registry,
 * the chat buffer, Player.m_localPlayer and the config file.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using HarmonyLib;
using UnityEngine;
using Xunit;
using Plugin = VitalityMod.VitalityMod;

public class VitalityTests
{
    [Fact]
    public void Load_RegistersTheSkillWithItsIcon_BindsEverySetting_AppliesEveryPatch()
    {
        Host.Start();

        Skills.SkillDef def = new Skills().GetSkillDef(Host.Vitality);
        Assert.Equal("Vitality", def.m_name);
        Assert.Equal(1f, def.m_increaseStep);
        Assert.Equal((32, 32), (def.m_icon.texture.width, def.m_icon.texture.height));
        // Save writes one "key = value" line per bound entry, and only comment lines start with #,
        // so this counts the bound settings.
        Assert.Equal(32, File.ReadAllLines(Host.ConfigPath).Count(line => !line.StartsWith("#") && line.Contains(" = ")));
        // Counts the prefixes and postfixes of the plugin's Harmony id over all patched methods.
        // SkillInjector's postfix on GetSkillDef has its own id, so it is left out.
        Assert.Equal(21, new Harmony(Plugin.PluginGUID).GetPatchedMethods().Select(Harmony.GetPatchInfo)
            .Sum(info => info.Prefixes.Concat(info.Postfixes).Count(patch => patch.owner == Plugin.PluginGUID)));
    }

    [Fact]
    public async Task Settings_TheEditedFileChangesThePluginAtTheNextStart()
    {
        Host.Start();
        // The block is what Save writes for one entry: the description after ##, then the type and
        // the default. Single is the runtime name of float.
        Assert.Contains("## 0.01 add 0.01 carryweight. Values between 0.0 and 4.0\n# Setting type: Single\n# Default value: 4\nCarryWeight = 4\n",
            File.ReadAllText(Host.ConfigPath));

        // The edit works on the file the previous start wrote. At vitality 50 the bonus becomes 50
        // × 2 = 100.
        Host.Start(text => text.Replace("CarryWeight = 4", "CarryWeight = 2"));
        Assert.Equal(300f + 50 * 2, Host.NewPlayer(50).GetMaxCarryWeight());

        Plugin plugin = Host.Start(text => text.Replace("Mod enable: = True", "Mod enable: = False").Replace("Autoraise enable: = False", "Autoraise enable: = True"));
        Assert.Null(new Skills().GetSkillDef(Host.Vitality));
        Player player = Host.NewPlayer(0, 25, 50, 25);
        // Auto-raise must leave the unregistered skill alone instead of raising it for ever, also once
        // the mod is enabled while the game runs.
        Task frame = Task.Run(() => player.Frames(1));
        // WhenAny returns the delay task if the frame has not ended within 5 s, so an endless
        // frame fails the assertion instead of stopping the run.
        Assert.Same(frame, await Task.WhenAny(frame, Task.Delay(5000)));
        Assert.Equal(300f, player.GetMaxCarryWeight());
        // Bind finds the entry bound at start by section, key and type and returns it, so this
        // changes the live setting.
        plugin.Set("1. General GameSetting", "Mod enable:", true);
        frame = Task.Run(() => player.Frames(1));
        Assert.Same(frame, await Task.WhenAny(frame, Task.Delay(5000)));
    }

    [Fact]
    public void Training_RunningSwimmingAndJumpingRaiseVitality_FlyingDoesNot()
    {
        Host.Start();
        Player player = Host.NewPlayer(0);

        player.m_running = true;
        player.Frames(600); // 600 x 0.002
        // Progress 1.2 makes level 1 and leaves 0.2. Swimming adds 1.1 for 1.3, which is level 2,
        // and the jumps add 1.05 for 1.35, which is level 3.
        Assert.Equal(1f, player.Level());
        player.m_flying = true;
        player.Frames(600);
        Assert.Equal(1f, player.Level());

        player.m_running = player.m_flying = false;
        player.m_inWater = true;
        player.Frames(220); // stamina falls on each frame: 220 x 0.005
        Assert.Equal(2f, player.Level());
        player.m_stamina = 0;
        player.Frames(300); // stamina stays at 0
        Assert.Equal(2f, player.Level());
        for (int i = 0; i < 70; i++) // 70 x 0.015, with or without the stamina to jump
            player.Jump();
        Assert.Equal(3f, player.Level());
    }

    [Fact]
    public void AutoRaise_UnderThreeQuartersOfTheJumpRunSwimMean_RaisesVitalityToTheMean()
    {
        Plugin plugin = Host.Start();
        Player off = Host.NewPlayer(0, 25, 50, 25);
        off.Frames(1);
        Assert.Equal(0f, off.Level());

        plugin.Set("1. General GameSetting", "Autoraise enable:", true);
        Player atTrigger = Host.NewPlayer(25, 25, 50, 25);
        atTrigger.Frames(1);
        // The mean of 25, 50 and 25 is 33.3, and three quarters of it is 25. A level of 25 is not
        // under that and stays; 24 is under it and goes to 34, the mean rounded up.
        Assert.Equal(25f, atTrigger.Level());
        Player under = Host.NewPlayer(24, 25, 50, 25);
        under.Frames(1);
        Assert.Equal(34f, under.Level());
    }

    [Fact]
    public void Hardcore_ScalesTheBonusesByTheJumpRunSwimMean()
    {
        Plugin plugin = Host.Start();
        plugin.Set("1. General GameSetting", "Hardcore enable:", true);
        Player player = Host.NewPlayer(50, 25, 50, 25);
        Player other = Host.NewPlayer(0);
        // NewPlayer makes each new player local, so the first is made local again.
        Player.m_localPlayer = player;
        // The jump force patch runs before the one that sets the multiplier, so it takes a frame more.
        player.Frames(2);
        // Another player's character, whose frame must not set the local player's multiplier.
        other.Frames(1);

        // The mean 33.3 is a third of 100, and each expected bonus is the normal one divided by 3.
        // The precision argument covers thirds that a float cannot hold exactly.
        Assert.Equal(300f + 50 * 4 / 3f, player.GetMaxCarryWeight(), 3);
        Assert.Equal(8f + 8 * 0.5f / 3, player.m_jumpForce, 4);
        Assert.Equal(25f + 25 * 0.5f / 3, player.GetMaxHealth(), 4);
    }

    [Fact]
    public void Health_MaxHealthAndFoodTimerGain_HealthIsSetToTheMaximumOnlyWhenVitalityChanges()
    {
        Host.Start();
        Player player = Host.NewPlayer(40);
        player.Frames(1);
        player.m_skills.SetSkillLevel(Host.Vitality, 50);
        player.m_health = 10;
        player.m_foodRegenTimer = 1;
        player.Frames(1);

        Assert.Equal(25f + 25 * 0.5f, player.GetMaxHealth());
        // The vitality change from 40 to 50 fills health to the new max, 37.5.
        Assert.Equal(player.GetMaxHealth(), player.m_health);
        // The start value 1, plus the frame's 0.02, plus an extra 0.0125 gives 1.0325.
        Assert.Equal(1f + 0.02f + 0.5f * 0.5f / 20, player.m_foodRegenTimer, 5);
        player.m_health = 10;
        player.Frames(1);
        // With vitality unchanged, health stays at 10; the timer is far under 10 s, so the food
        // tick does not heal.
        Assert.Equal(10f, player.m_health);
        float timer = player.m_foodRegenTimer;
        player.UpdateFood(0, true);
        Assert.Equal(timer, player.m_foodRegenTimer);
    }

    [Fact]
    public void SelfHeal_OnAFrameWhereTheFoodTimerIsZero_WithoutFoodWithFoodAndAtACampfire()
    {
        Host.Start();
        Player player = Host.NewPlayer(50);
        player.Frames(1);
        float Heal(float timer)
        {
            player.m_health = 10;
            player.m_foodRegenTimer = timer;
            player.Frames(1);
            return player.m_health - 10;
        }

        // A timer of 0 becomes 0.02 in UpdateFood, far from the 10 s tick, so all the gain is the
        // self heal. Without food, max health is 37.5, giving 2 + 1.125 × 0.5 = 2.5625. At the
        // campfire, max health is 57.5 with the food, giving 4 + 2.3 × 0.5 = 5.15.
        Assert.Equal(2 + 37.5f * 0.03f * 0.5f, Heal(0), 4);
        Assert.Equal(0f, Heal(5));
        player.m_foods.Add(new Player.Food { m_health = 20 });
        Assert.Equal(2f, Heal(0));
        player.GetSEMan().m_statusEffects.Add(new StatusEffect { name = "CampFire" });
        Assert.Equal(4 + 57.5f * 0.04f * 0.5f, Heal(0), 4);
    }

    [Fact]
    public void Stamina_MoreStaminaAndRegen_LessDelayJumpCostAndSwimDrain()
    {
        Host.Start();
        Player player = Host.NewPlayer(50);
        player.Frames(1);

        // For example, max stamina is 50 + 75 × 0.25 = 68.75, the regen delay 0.75 s and the jump
        // cost 8.75.
        Assert.Equal(50f + 75 * 0.5f * 0.5f, player.m_maxStamina);
        Assert.Equal(6f + 6 * 0.5f * 0.12f, player.m_staminaRegen, 5);
        Assert.Equal(1f - 0.5f * 0.5f, player.m_staminaRegenDelay);
        Assert.Equal(10f - 10 * 0.5f * 0.25f, player.m_jumpStaminaUsage);
        Assert.Equal(3f - 3 * 0.5f * 0.33f, player.m_swimStaminaDrainMinSkill, 5);
        Assert.Equal(6f - 6 * 0.5f * 0.33f, player.m_swimStaminaDrainMaxSkill, 5);
    }

    [Fact]
    public void Movement_FasterJogRunAndSwim_HigherJump_PeakPulledTowardTheHeight()
    {
        Host.Start();
        Player player = Host.NewPlayer(50);
        player.Frames(1);

        Assert.Equal(1f + 0.5f * 0.25f / 2, player.GetJogSpeedFactor());
        Assert.Equal(1f + 0.5f * 0.5f / 2, player.GetRunSpeedFactor());
        Assert.Equal(2f + 2 * 0.5f, player.m_swimSpeed);
        Assert.Equal(50f + 50 * 0.5f, player.m_swimTurnSpeed);
        Assert.Equal(8f + 8 * 0.5f, player.m_jumpForce);
        // Jump records 0 as the peak, and the frame at 2 raises it to 2. On the fall,
        // UpdateGroundContact alone would keep 2.
        player.Jump();
        player.transform.position.y = 2;
        player.Frames(1);
        player.transform.position.y = 0.5f;
        player.Frames(1);
        Assert.Equal(0.5f + 1.5f * (0.947f + 0.012f * 0.5f), player.m_maxAirAltitude, 4);
    }

    [Fact]
    public void CarryWeight_GainsTheLevelTimesTheSetting_ClampedToZeroToFour()
    {
        Plugin plugin = Host.Start();
        Player player = Host.NewPlayer(50);
        Assert.Equal(300f + 50 * 4, player.GetMaxCarryWeight());

        plugin.Set("5. Various Values", "CarryWeight", 10f);
        // 10 is clamped to 4 and -1 to 0. No frame is needed between setting and reading.
        Assert.Equal(300f + 50 * 4, player.GetMaxCarryWeight());
        plugin.Set("5. Various Values", "CarryWeight", -1f);
        Assert.Equal(300f, player.GetMaxCarryWeight());
    }

    [Fact]
    public void Work_HitsGainDamageExperienceAndLessStamina_UnderTheTreeTierTheyShout()
    {
        Host.Start();
        Player player = Host.NewPlayer(50);
        player.Frames(1);
        HitData Hit(Skills.SkillType skill, int tier = 0) => new HitData
        {
            m_attacker = player.GetZDOID(), m_skill = skill, m_toolTier = tier, m_damage = new HitData.DamageTypes { m_damage = 20 },
        };
        float AttackStamina() => player.GetRightItem().m_shared.m_attack.m_attackStamina;
        MineRock5 rock = new GameObject("rock4_copper").AddComponent<MineRock5>();
        Destructible stone = new GameObject("Rock_3").AddComponent<Destructible>();
        Destructible bush = new GameObject("Bush01").AddComponent<Destructible>();
        TreeLog log = new GameObject("beech_log").AddComponent<TreeLog>();
        TreeBase oak = new GameObject("Oak1").AddComponent<TreeBase>();
        oak.m_minToolTier = 2;

        HitData hit = Hit(Skills.SkillType.Pickaxes);
        rock.DamageArea(0, hit);
        // At vitality 50 the damage of 20 gains half, to 30, and the rock's health falls from 100
        // to 70. Attack stamina falls by 0.825, to 4.175.
        Assert.Equal(30f, hit.m_damage.m_damage);
        Assert.Equal(70f, rock.m_health);
        Assert.Equal(5f - 5 * 0.5f * 0.33f, AttackStamina(), 5);
        stone.Damage(Hit(Skills.SkillType.Pickaxes));
        bush.Damage(Hit(Skills.SkillType.WoodCutting));
        // Destructible starts at 20 and nothing clamps it, so 30 damage leaves -10.
        Assert.Equal((-10f, -10f), (stone.m_health, bush.m_health));
        // Three hits of 0.1 + 30 x 0.01 experience
        Assert.Equal(51f, player.Level());

        bush.Damage(Hit(Skills.SkillType.Pickaxes));
        Assert.Equal(5f, AttackStamina());
        log.Damage(Hit(Skills.SkillType.WoodCutting));
        Assert.Equal(30f, log.m_health);
        oak.Damage(hit = Hit(Skills.SkillType.WoodCutting, 1));
        // Tier 1 is under the oak's tier 2, so the hit does no damage, gets no bonus and keeps the
        // base stamina. It adds one chat line, which Chat.SendText forms from type, colon and
        // text.
        Assert.Equal((20f, 5f, 100f), (hit.m_damage.m_damage, AttackStamina(), oak.m_health));
        Assert.Equal("Shout: LOL^^", Assert.Single(Chat.instance.m_chatBuffer));

        Player other = Host.NewPlayer(0);
        Player.m_localPlayer = player;
        hit = Hit(Skills.SkillType.Pickaxes);
        hit.m_attacker = other.GetZDOID();
        rock.DamageArea(0, hit);
        // A hit whose attacker is another player's ZDOID keeps its 20.
        Assert.Equal(20f, hit.m_damage.m_damage);
    }
}
