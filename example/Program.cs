// The host's part: loads the plugin as the loader and the engine do, sets up the local player and what
// it hits, runs frames and hits, and prints what the plugin changed.
using System;
using UnityEngine;
using Plugin = VitalityMod.VitalityMod;

// AddComponent runs the plugin's Awake, as the engine does on load. By then the BaseUnityPlugin
// constructor has already opened BepInEx/config/<GUID>.cfg under the program's folder, and that is
// the path printed next.
Plugin plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
Console.WriteLine($"Loaded {Plugin.PluginName} {Plugin.PluginVersion}; settings: {plugin.Config.ConfigFilePath}");

// 638 is no member of SkillType, so GetSkillDef can find it only through SkillInjector's postfix,
// which looks in the registered skills when the game's own list gives null.
Skills.SkillType vitality = (Skills.SkillType)638;
Skills.SkillDef def = new Skills().GetSkillDef(vitality);
Console.WriteLine(def == null ? "Skill 638: not registered"
    : $"Skill 638 \"{def.m_name}\" registered: {def.m_description}; step {def.m_increaseStep}; icon {def.m_icon?.texture.width} x {def.m_icon?.texture.height}");

Player player = new GameObject("Player").AddComponent<Player>();
// Player.UpdateCharacter updates stats only for m_localPlayer, so without this line the frames
// would change no stat.
Player.m_localPlayer = player;
// Hit reads the attack stamina through GetRightItem, so a null item would throw there.
player.m_rightItem = new ItemDrop.ItemData();

// Each frame is one FixedUpdate of Time.fixedDeltaTime, 0.02 s, so 1200 frames are 24 s of play.
void Frames(int count)
{
    for (int i = 0; i < count; i++)
        player.FixedUpdate();
}

Console.WriteLine("-- Training");
player.m_running = true;
Frames(1200);
Console.WriteLine($"running 1200 frames: vitality level {player.m_skills.GetSkillLevel(vitality)}");
player.m_running = false;
// While swimming, UseStamina resets the regen timer on every frame, so stamina only falls.
player.m_inWater = true;
Frames(400);
Console.WriteLine($"swimming 400 frames: vitality level {player.m_skills.GetSkillLevel(vitality)}, stamina {player.m_stamina}");
player.m_inWater = false;
for (int i = 0; i < 70; i++)
{
    player.Jump();
    // Jump leaves the ground only from the ground and with stamina for the jump. Setting
    // m_onGround again lets each call try, and the tests count every call, with or without the
    // stamina.
    player.m_onGround = true;
}
Console.WriteLine($"70 jumps: vitality level {player.m_skills.GetSkillLevel(vitality)}");

Console.WriteLine("-- Jump 25, Run 50, Swim 25: one frame (Auto-raise and Hardcore as the settings say)");
// Jump, Run and Swim have a mean of 33.3 here. With Auto-raise on, the tests raise a vitality
// under three quarters of that mean (25) to 34; with it off, the level stays.
player.m_skills.SetSkillLevel(Skills.SkillType.Jump, 25);
player.m_skills.SetSkillLevel(Skills.SkillType.Run, 50);
player.m_skills.SetSkillLevel(Skills.SkillType.Swim, 25);
Frames(1);
Console.WriteLine($"vitality level {player.m_skills.GetSkillLevel(vitality)}");

Console.WriteLine("-- Vitality 50 with one food (health 20, stamina 20, regen 2): one frame");
player.m_skills.SetSkillLevel(vitality, 50);
// UpdateFood adds the food to the base values, 25 + 20 health and 50 + 20 stamina, before any
// vitality bonus.
player.m_foods.Add(new Player.Food { m_health = 20, m_stamina = 20, m_regen = 2 });
float timer = player.m_foodRegenTimer;
Frames(1);
Console.WriteLine($"max health {player.GetMaxHealth()}, health {player.m_health}, food regen timer {timer} -> {player.m_foodRegenTimer}");
Console.WriteLine($"max stamina {player.m_maxStamina}, stamina regen {player.m_staminaRegen}, regen delay {player.m_staminaRegenDelay}, jump stamina {player.m_jumpStaminaUsage}, swim drain {player.m_swimStaminaDrainMinSkill} to {player.m_swimStaminaDrainMaxSkill}");
Console.WriteLine($"jog speed factor {player.GetJogSpeedFactor()}, run speed factor {player.GetRunSpeedFactor()}, swim speed {player.m_swimSpeed}, swim turn speed {player.m_swimTurnSpeed}, jump force {player.m_jumpForce}");
Console.WriteLine($"max carry weight {player.GetMaxCarryWeight()}");

void SelfHeal(string what)
{
    player.m_health = 10;
    // The tests tie the self heal to a frame that starts with the food timer at 0. Health 10 lies
    // under max health, so the gain shows.
    player.m_foodRegenTimer = 0;
    Frames(1);
    Console.WriteLine($"self heal {what}: health 10 -> {player.m_health}");
}
SelfHeal("with food");
// Without food, the next UpdateFood lowers max health, and SetMaxHealth clamps health to it.
player.m_foods.Clear();
SelfHeal("without food");
player.GetSEMan().m_statusEffects.Add(new StatusEffect { name = "CampFire" });
SelfHeal("at a campfire");

// Full stamina lets Jump pass UseJumpStamina and record the start height, 0, as the peak.
player.m_stamina = player.m_maxStamina;
player.Jump();
player.transform.position = new Vector3(0, 2, 0);
Frames(1);
player.transform.position = new Vector3(0, 0.5f, 0);
Frames(1);
// Off the ground, UpdateGroundContact alone would keep the highest y, 2. The tests expect the peak
// pulled toward the current height, to 0.5 + 1.5 × 0.953 = 1.9295.
Console.WriteLine($"jump to 2, one frame falling at 0.5: recorded peak {player.m_maxAirAltitude}");
player.m_onGround = true;
player.transform.position = new Vector3();

Console.WriteLine("-- Work: hits of 20 by the local player");
void Hit(UnityEngine.Object target, Skills.SkillType skill, int tier, Action<HitData> damage)
{
    // Each hit is built anew with damage 20, since the Damage methods it passes through may change
    // the HitData they get.
    HitData hit = new HitData { m_attacker = player.GetZDOID(), m_skill = skill, m_toolTier = tier, m_damage = new HitData.DamageTypes { m_damage = 20 } };
    damage(hit);
    Console.WriteLine($"{target.name}, {skill} tier {tier}: damage {hit.m_damage.m_damage}, attack stamina {player.GetRightItem().m_shared.m_attack.m_attackStamina}, vitality level {player.m_skills.GetSkillLevel(vitality)}");
}
MineRock5 rock = new GameObject("rock4_copper").AddComponent<MineRock5>();
Destructible stone = new GameObject("Rock_3").AddComponent<Destructible>();
Destructible bush = new GameObject("Bush01").AddComponent<Destructible>();
TreeBase beech = new GameObject("Beech1").AddComponent<TreeBase>();
TreeBase oak = new GameObject("Oak1").AddComponent<TreeBase>();
// TreeBase.Damage ignores a tool under its minimum tier, so the tier 1 hit leaves the oak at 100.
oak.m_minToolTier = 2;
TreeLog log = new GameObject("beech_log").AddComponent<TreeLog>();
Hit(rock, Skills.SkillType.Pickaxes, 0, hit => rock.DamageArea(0, hit));
Hit(stone, Skills.SkillType.Pickaxes, 0, stone.Damage);
Hit(bush, Skills.SkillType.WoodCutting, 0, bush.Damage);
Hit(bush, Skills.SkillType.Pickaxes, 0, bush.Damage);
Hit(beech, Skills.SkillType.WoodCutting, 1, beech.Damage);
Hit(oak, Skills.SkillType.WoodCutting, 1, oak.Damage);
Hit(log, Skills.SkillType.WoodCutting, 1, log.Damage);
Hit(log, Skills.SkillType.Pickaxes, 1, log.Damage);
// Health starts at 100 for rock, beech and oak, at 20 for Destructible and at 60 for the log, and
// nothing stops it below 0.
Console.WriteLine($"health left: rock {rock.m_health}, Rock_3 {stone.m_health}, bush {bush.m_health}, beech {beech.m_health}, oak {oak.m_health}, log {log.m_health}");
