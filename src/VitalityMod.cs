/*
 * Adds a Vitality skill to Valheim through BepInEx and Harmony, registered with SkillInjector, and
 * uses its skill factor to scale health, stamina, regeneration, movement, jumping, carry weight
 * and tool work. Awake binds every setting, registers the skill when the mod is enabled and
 * patches all nested classes. Each patch reads its config entries on every call, so changed
 * switches apply without repatching. The patches share static state: Hardcore refreshes vit,
 * Hardcoreskill and WorkerFkt for the local player on each physics step, the stat patches multiply
 * by Hardcoreskill in hardcore mode, and the tool patches read vit and WorkerFkt. Experience comes
 * back through Increase from running, swimming, jumping, mining and woodcutting.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Pipakin.SkillInjectorMod;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace VitalityMod
{
    /// <summary>
    /// Plugin entry point. The hard dependency stops BepInEx from loading it without SkillInjector,
    /// which Awake calls, and the process attribute limits it to the game's executable.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency("com.pipakin.SkillInjectorMod", BepInDependency.DependencyFlags.HardDependency)]
    [BepInProcess("Valheim.exe")]
    public class VitalityMod : BaseUnityPlugin
    {
        private static ConfigEntry<int> NexusID;

        /// <summary>
        /// General switches that the patches read on every call. Mod enable also decides, at start
        /// only, whether the skill is registered at all.
        /// </summary>
        private static ConfigEntry<bool> cfg_Enable_Mod;
        private static ConfigEntry<bool> cfg_Hardcore;       
        private static ConfigEntry<bool> cfg_SelfHeal;
        private static ConfigEntry<bool> cfg_AutoRaise;

        private static ConfigEntry<bool> cfg_Debug;

        /// <summary>
        /// Each feature has an enable switch and a factor. The config does not limit the factors,
        /// so each patch clamps its own copy to the range named in the setting's description before
        /// using it; the jump height patch only caps it from above.
        /// </summary>
        private static ConfigEntry<bool> cfg_Enable_Health;
        private static ConfigEntry<float> cfg_FactorHealth;
        private static ConfigEntry<bool> cfg_Enable_Stamina;
        private static ConfigEntry<float> cfg_FactorStamina;
        private static ConfigEntry<bool> cfg_Enable_StaReg;
        private static ConfigEntry<float> cfg_FactorStaminaReg;
        private static ConfigEntry<bool> cfg_Enable_FoodTimer;
        private static ConfigEntry<float> cfg_FactorFoodTimer;
        private static ConfigEntry<bool> cfg_Enable_WalkSpeed;
        private static ConfigEntry<float> cfg_FactorWalkSpeed;
        private static ConfigEntry<bool> cfg_Enable_RunSpeed;
        private static ConfigEntry<float> cfg_FactorRunSpeed;
        private static ConfigEntry<bool> cfg_Enable_SwimSpeed;
        private static ConfigEntry<float> cfg_FactorSwimSpeed;
        private static ConfigEntry<bool> cfg_Enable_CarryWeight;
        private static ConfigEntry<float> cfg_FactorCarryWeight;
        private static ConfigEntry<bool> cfg_Enable_JumpHeight;
        private static ConfigEntry<float> cfg_FactorJumpHeight;

        /// <summary>
        /// These factors lower a base cost or delay and are capped at 0.75 in the patches, so at a
        /// vitality factor of 1 outside hardcore mode at least a quarter of the base value remains.
        /// </summary>
        private static ConfigEntry<bool> cfg_Enable_JumpStaminaDecrease;
        private static ConfigEntry<float> cfg_FactorJumpStaminaDerease;
        private static ConfigEntry<bool> cfg_Enable_StaminaRegenDelay;
        private static ConfigEntry<float> cfg_FactorStaminaRegenDelay;  
        private static ConfigEntry<bool> cfg_Enable_SwimStaminaDrain;
        private static ConfigEntry<float> cfg_FactorSwimStaminaDrain;
        private static ConfigEntry<bool> cfg_Enable_WorkStaminaDrain;
        private static ConfigEntry<float> cfg_FactorWorkStaminaDrain;



        /// <summary>
        /// Also used as the id of the Harmony instance below.
        /// </summary>
        public const string PluginGUID = "RD_Valheim_Vitality_Mod";
        public const string PluginName = "Vitality Skill";
        public const string PluginVersion = "1.5.0.6";

        private readonly Harmony harmony = new Harmony(PluginGUID);
        /// <summary>
        /// Keyed by the full file path; LoadTexture checks it before reading a file.
        /// </summary>
        private static Dictionary<string, Texture2D> cachedTextures = new Dictionary<string, Texture2D>();

        /// <summary>
        /// Awake registers this id through SkillInjector, and every GetSkillFactor and RaiseSkill
        /// call addresses it.
        /// </summary>
        private static Skills.SkillType skill = (Skills.SkillType)638;
        /// <summary>
        /// Vitality factor from the last SetMaxHealth call that applied the bonus. VitalityHealth
        /// compares against it so that current health is refilled only when the factor changes. A
        /// single value is shared by all players.
        /// </summary>
        private static float health_lvl = 0f;
        private static float stamina_lvl = 0f;
        /// <summary>
        /// Last vitality factor of the local player, written by Hardcore or IncreaseSkill. The
        /// mining and woodcutting patches read it.
        /// </summary>
        private static float vit = 0f;

        /// <summary>
        /// Base attack stamina that the tool patches start from. Hits that earn the bonus get a
        /// reduced value, and other tool hits get this value back unchanged.
        /// </summary>
        private static float BaseAttackStamina = 5f;

        /// <summary>
        /// Mean of the local player's Jump, Run and Swim skill factors, refreshed in Hardcore. In
        /// hardcore mode every bonus is multiplied by it.
        /// </summary>
        private static float Hardcoreskill = 0;
        /// <summary>
        /// Work drain factor clamped to 0..0.75 and refreshed by Hardcore for the local player. The
        /// mining and woodcutting patches use it to lower attack stamina, and it stays 0 until
        /// Hardcore first runs.
        /// </summary>
        private static float WorkerFkt = 0;
        /// <summary>
        /// Whether Awake registered the skill. Auto-raise needs it, or raising the skill does
        /// nothing and its loop never ends.
        /// </summary>
        private static bool registered = false;

        //Sets the Harmonypatch for the vitalitySkill "Carryweight"
        private void VitalityCarryWeight()
        {
            //For Carryweight
            harmony.PatchAll(typeof(VitalityCarryWeightIncrease));
        }


        //Creates the Configfile and ingamemenu
        private void CreateConfig()
        {
            // Each setting is bound once and read later through Value, so edits to an entry reach
            // the patches on their next call. The section and key strings form the layout of the
            // config file, so renaming one creates a new entry with its default instead of the
            // stored value.
            NexusID = Config.Bind("1. General", "NexusID", 691);
            cfg_Debug = Config.Bind("1. General", "DebugLog:", false, "enable/disable the debuglog for the console");


            // Mod enable gates registration in Awake and most of the patches. Self-heal, the jump
            // patches, the drain and delay patches, Hardcore and the tool patches check only their
            // own switches or none.
            cfg_Enable_Mod = Config.Bind("1. General GameSetting", "Mod enable:", true, "enable/disable the mod");
            cfg_Hardcore = Config.Bind("1. General GameSetting", "Hardcore enable:", false, "enable/disable the HardCoreMode");
            cfg_SelfHeal = Config.Bind("1. General GameSetting", "SelfHeal enable:", true, "enable/disable the SelfHeal");
            // Auto-raise acts only while the skill is registered; see Hardcore.
            cfg_AutoRaise = Config.Bind("1. General GameSetting", "Autoraise enable:", false, "Set the vitality skill in average with the xp gain skills.");

            cfg_Enable_Health = Config.Bind("2. Health", "enabled: MaxHealth", true);
            // In VitalityHealth a factor of 1 at a skill factor of 1 adds 25 to maximum health.
            cfg_FactorHealth = Config.Bind("2. Health Values", "MaxHealth", 1f, "Incrase the healpoints, values between 0.0 and 5.0, a value from 1.0 add 25 healpoints to the character with an vitalityskill from 100.");

            cfg_Enable_FoodTimer = Config.Bind("2. Health", "enabled: FoodTimer", true);
            cfg_FactorFoodTimer = Config.Bind("2. Health Values", "FoodTimerTick", 0.5f, "Increase healpoints regeneration from food. Values between 0.0 and 3.0");

            
            cfg_Enable_Stamina = Config.Bind("3. Stamina", "enabled: MaxStamina", true);
            cfg_FactorStamina = Config.Bind("3. Stamina Values", "MaxStamina", 0.5f, "Incrase the staminapoints, values between 0.0 and 5.0, a value from 1.0 add 75 staminapoints to the character with an vitalityskill from 100.");

            cfg_Enable_StaReg = Config.Bind("3. Stamina", "enabled: StaminaRegen", true);
            cfg_FactorStaminaReg = Config.Bind("3. Stamina Values", "StaminaRegen", 0.12f, "Increase stamina regeneration. Values between 0.0 and 5.0");

            cfg_Enable_JumpStaminaDecrease = Config.Bind("3. Stamina", "enabled: JumpStamina decrease", true);
            cfg_FactorJumpStaminaDerease = Config.Bind("3. Stamina Values", "JumpStaminaDecrease", 0.25f, "Value between 0.0 and 0.75, decrease the stamina use for jumps. A Value from 0.33 are 33% decrease of stamina use at a Vitalityskill from 100.");

            cfg_Enable_StaminaRegenDelay = Config.Bind("3. Stamina", "enabled: StaminaRegenDelay", true);
            cfg_FactorStaminaRegenDelay = Config.Bind("3. Stamina Values", "StaminaRegenDelay", 0.5f, "Value between 0.0 and 0.75, decrease the stamina delay for max 75% at a Vitalityskill from 100.");

            cfg_Enable_SwimStaminaDrain = Config.Bind("3. Stamina", "enabled: SwimmingStaminaDrain decrease", true);
            cfg_FactorSwimStaminaDrain = Config.Bind("3. Stamina Values", "SwimmingStaminaDrain", 0.33f, "Value between 0.0 and 0.75, decrease the staminadrain of swimming for max 75% at a Vitalityskill from 100.");

            cfg_Enable_WorkStaminaDrain = Config.Bind("3. Stamina", "enabled: StaminaDrain decrease and damage increase for woodcutting and mining", true);
            cfg_FactorWorkStaminaDrain = Config.Bind("3. Stamina Values", "StaminaDrain for woodcutting and mining", 0.33f, "Value between 0.0 and 0.75, decrease the staminadrain of mining and woodcutting for max 75% at a Vitalityskill from 100.");

            cfg_Enable_WalkSpeed = Config.Bind("4. Speed", "enabled: WalkSpeed", true);
            cfg_FactorWalkSpeed = Config.Bind("4. Speed Values", "WalkSpeed", 0.25f, "Increase the walkspeed. Values between 0.0 and 1.0");

            cfg_Enable_RunSpeed = Config.Bind("4. Speed", "enabled: RunSpeed", true);
            cfg_FactorRunSpeed = Config.Bind("4. Speed Values", "RunSpeed", 0.5f, "Increase the runspeed. Values between 0.0 and 1.0");

            cfg_Enable_SwimSpeed = Config.Bind("4. Speed", "enabled: SwimSpeed", true);
            cfg_FactorSwimSpeed = Config.Bind("4. Speed Values", "SwimSpeed", 1f, "Increase the swimspeed. Values between 0.0 and 2.0");

            cfg_Enable_CarryWeight = Config.Bind("5. Various", "enabled: CarryWeight", true);
            // Clamped to 0..4 in VitalityCarryWeightIncrease, where it multiplies the skill factor
            // times 100.
            cfg_FactorCarryWeight = Config.Bind("5. Various Values", "CarryWeight", 4f, "0.01 add 0.01 carryweight. Values between 0.0 and 4.0");

            cfg_Enable_JumpHeight = Config.Bind("5. Various", "enabled: JumpHeight is enabled", true);
            // Capped only from above at 1; VitalityJumpHeight sets no lower bound.
            cfg_FactorJumpHeight = Config.Bind("5. Various Values", "JumpHeight", 1f, "Increase the jumpheight, maximum is 1.0");
            
        }


        //Sets the Harmonypatch for the vitalitySkill "HealthPoints", "FoodHealRegen" and Healing
        private void VitalityHealthPointPatch()
        {
            //For Health
            harmony.PatchAll(typeof(VitalityHealth));
            //For foodregen...
            harmony.PatchAll(typeof(VitalityFoodRegen));
            //For HealFromVitality
            harmony.PatchAll(typeof(VitalitySelfHeal));
        }

        //Sets the HarmonyPatch for the vitality skill "JumpHeight" and "GetAirtime"
        private void VitalityJumpPatch()
        {
            //Fot JumpHeigt
            harmony.PatchAll(typeof(VitalityJumpHeight));
            //For GetAirtime
            harmony.PatchAll(typeof(VitalityGroundContact));
        }

        //Sets the Harmonypatch for the vitalitySkill "IncreaseSkill"
        private void VitalitySkillIncrease()
        {
            //Increases the Skill Vitality
            harmony.PatchAll(typeof(IncreaseSkill));
            //Increases the Skill Vitality By Jump
            harmony.PatchAll(typeof(VitalitySkillOnJump));
        }

        //Increase the skill by giving player player and value
        public static void Increase(Player player, float value)
        {
            // Single entry point for the experience granted by the patches. The amount goes to the
            // game's RaiseSkill unchanged.
            player.RaiseSkill(skill, value);
        }

        //Sets the Harmonypatch for the vitalitySkill "Speeds"
        private void VitalitySpeedPatch()
        {
            //For WalkSpeed
            harmony.PatchAll(typeof(VitalityWalkspeed));
            //For RunSpeed
            harmony.PatchAll(typeof(VitalityRunspeed));
            //For SwimSpeed
            harmony.PatchAll(typeof(VitalitySwimmSpeed));
        }

        //Sets the Harmonypatch for the vitalitySkill "Stamina"
        private void VitalityStaminaPatch()
        {
            //Jump
            harmony.PatchAll(typeof(VitalityJumpStaminaDecrease));
            //Stamina
            harmony.PatchAll(typeof(VitalityStamina));
            //Regen
            harmony.PatchAll(typeof(VitalityStaminaRegen));
            //Regendelay
            harmony.PatchAll(typeof(VitalityStaminaRegenDelay));
            //For SwimStaminaDrain
            harmony.PatchAll(typeof(VitalitySwimmingStaminaDrain));
        }
        //Load config and harmonypatches for the mod
        private void Awake()
        {          
            // Must run first, because the lines below and every patch read the config entries.
            CreateConfig();                       

            // Recorded so that Hardcore knows whether the skill exists. Turning Mod enable on
            // later does not register it, because this runs only at start.
            registered = cfg_Enable_Mod.Value;
            if (cfg_Enable_Mod.Value)
            {
                // Registers under the numeric id held in skill with a factor of 1. The icon is
                // null when heart.png is absent.
                SkillInjector.RegisterNewSkill((int)skill, "Vitality", "Increase Health, Stamina, CarryWeight, FoodTimeTickSpeed, WalkSpeed and RunSpeed", 1f, LoadCustomTexture("heart.png"), Skills.SkillType.None);
            }     
       
            // The patches are applied even when the mod is disabled. Each one checks its switches
            // at run time instead.
            VitalitySkillIncrease();
            VitalitySpeedPatch();
            VitalityStaminaPatch();
            VitalityHealthPointPatch();
            VitalityJumpPatch();
            VitalityCarryWeight();

            //For Hardcore and autoincrease of the vitalitySkill
            harmony.PatchAll(typeof(Hardcore));

            // Tool patches for rocks, destructibles, trees and logs. They scale damage and attack
            // stamina by vit.
            harmony.PatchAll(typeof(Mining_Big_Rocks));
            harmony.PatchAll(typeof(Destroy_Little_Things));
            harmony.PatchAll(typeof(WoodCutting));
            harmony.PatchAll(typeof(WoodCutting_II));
        }
        /// <summary>
        /// Looks for the file in an Assets folder next to the plugin assembly and wraps it in a 32
        /// by 32 sprite whose pivot is the lower left corner. A missing file gives null, not an
        /// exception.
        /// </summary>
        private static Sprite LoadCustomTexture(string filename)
        {
            string pathToIcon = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Assets", filename);
            if (File.Exists(pathToIcon))
                return Sprite.Create(LoadTexture(pathToIcon), new Rect(0f, 0f, 32f, 32f), Vector2.zero);
            else
                return null;
        }

        /// <summary>
        /// Returns the stored texture for this path if there is one, otherwise decodes the file.
        /// The texture starts at size 0 and LoadImage resizes it to the image's dimensions.
        /// </summary>
        private static Texture2D LoadTexture(string filepath)
        {
            if (cachedTextures.ContainsKey(filepath))
            {
                return cachedTextures[filepath];
            }
            else
            {
                Texture2D tex = new Texture2D(0, 0);
                tex.LoadImage(File.ReadAllBytes(filepath));
                return tex;
            }
        }

        /// <summary>
        /// Adds to the result after the game computes maximum carry weight, so the base calculation
        /// stays intact. Example: a skill factor of 0.5 becomes 50, and with the default factor 4
        /// it adds 200. In hardcore mode with Hardcoreskill 0.5 it adds 100.
        /// </summary>
        [HarmonyPatch(typeof(Player), "GetMaxCarryWeight")]
        public static class VitalityCarryWeightIncrease
        {
            [HarmonyPostfix]
            static void Postfix(Player __instance, ref float __result)
            {
                if (cfg_Enable_Mod.Value)
                {
                    if (cfg_Enable_CarryWeight.Value)
                    {                       
                        float vitality = __instance.GetSkillFactor(VitalityMod.skill) * 100;
                        float value = cfg_FactorCarryWeight.Value;

                        if (value < 0) { value = 0; }
                        if (value > 4) { value = 4; }
                        if (cfg_Hardcore.Value)
                        {
                            __result += (vitality * value * Hardcoreskill);
                        }
                        else
                        {
                            __result += (vitality * value);
                        }                      
                    }
                }
            }
        }


        /// <summary>
        /// Raises the value passed into SetMaxHealth instead of a stored field, so the bonus is
        /// applied again each time the game sets maximum health.
        /// </summary>
        [HarmonyPatch(typeof(Player), "SetMaxHealth")]
        public static class VitalityHealth
        {
            /// <summary>
            /// It must stay a prefix, because changing the ref argument only has an effect before
            /// SetMaxHealth uses it.
            /// </summary>
            [HarmonyPrefix]
            static void Prefix(Player __instance, ref float health)
            {
                if (cfg_Enable_Mod.Value)
                {
                    if (cfg_Enable_Health.Value)
                    {
                        // Example: factor 0.4 and config 2 give 25 × 0.4 × 2 = 20 extra health. In
                        // hardcore mode with Hardcoreskill 0.5 that becomes 10.
                        float vitality = __instance.GetSkillFactor(VitalityMod.skill);
                        float value = cfg_FactorHealth.Value;
                        if (value < 0) { value = 0; }
                        if (value > 5) { value = 5; }

                        float vitmax;
                        if (cfg_Hardcore.Value)
                        {
                            vitmax = (25 * vitality) * value * Hardcoreskill;
                        }
                        else
                        {
                            vitmax = (25 * vitality) * value;
                        }
                        health += vitmax;

                        // When the factor differs from the last one seen, current health is set to
                        // the new maximum, so a level-up refills health. Later calls with the same
                        // factor leave current health alone. Because health_lvl is one static for
                        // all players, another player's factor also counts as a change.
                        if (health_lvl != vitality)
                        {
                            __instance.SetHealth(health);
                            health_lvl = vitality;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a vitality-based amount to the private food regeneration timer on every UpdateFood
        /// call that is not forced.
        /// </summary>
        [HarmonyPatch(typeof(Player), "UpdateFood")]
        public static class VitalityFoodRegen
        {
            /// <summary>
            /// The triple-underscore parameter is Harmony's injection of the game's private field
            /// by reference, so the addition stays in the player's timer.
            /// </summary>
            static void Prefix(Player __instance, float dt, bool forceUpdate, ref float ___m_foodRegenTimer)
            {
                if (cfg_Enable_Mod.Value)
                {
                    if (cfg_Enable_FoodTimer.Value)
                    {
                        // Forced updates are skipped, so the extra time is added only on regular
                        // ticks.
                        if (!forceUpdate)
                        {
                            float vitality = __instance.GetSkillFactor(VitalityMod.skill);
                            float foodtimer = cfg_FactorFoodTimer.Value;

                            if (foodtimer < 0) { foodtimer = 0; }
                            if (foodtimer > 3) { foodtimer = 3; }

                            // Example: factor 0.5 and the default 0.5 give 0.5 × 0.5 / 20 = 0.0125
                            // per call. At the cap of 3 with factor 1 it is 0.15.
                            float vitfood;
                            if (cfg_Hardcore.Value)
                            {
                                vitfood = (vitality * foodtimer * Hardcoreskill) / 20;
                            }
                            else
                            {
                                vitfood = (vitality * foodtimer) / 20;
                            }
                            ___m_foodRegenTimer += vitfood;
                        }
                    }                                      
                }
            }
        }

        /// <summary>
        /// Heals a player on the UpdateStats call where the food regeneration timer is exactly
        /// zero. It checks only the self-heal switch, not Mod enable.
        /// </summary>
        [HarmonyPatch(typeof(Player), "UpdateStats")]
        public static class VitalitySelfHeal
        {
            [HarmonyPrefix]
            static void Prefix(Player __instance, ref float ___m_foodRegenTimer)
            {
                if (__instance != null && __instance.isActiveAndEnabled && VitalityMod.cfg_SelfHeal.Value)
                {
                    float vitality = __instance.GetSkillFactor(VitalityMod.skill);

                    // This is an exact comparison with zero, so any other timer value skips the
                    // heal for this call.
                    if (___m_foodRegenTimer == 0.0d)
                    {
                        float healing = 0;
                        // Without food the heal scales with maximum health and vitality: a maximum
                        // of 100 and factor 0.5 give 2 + 3 × 0.5 = 3.5. With any food it is a flat
                        // 2.
                        if (__instance.GetFoods().Count < 1)
                        {
                            healing = 2 + (__instance.GetMaxHealth() * 0.03f) * vitality;
                        }
                        else
                        {
                            healing = 2;
                        }
                        // A CampFire status effect replaces either amount: a maximum of 100 and
                        // factor 0.5 give 4 + 4 × 0.5 = 6.
                        if (__instance.GetSEMan().GetStatusEffect("CampFire") != null)
                        {
                            healing = 4 + (__instance.GetMaxHealth() * 0.04f) * vitality;

                        }
                        __instance.Heal(healing, true);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the jump force of every player character on each physics step, starting from a base
        /// of 8, so the value never builds up. Example: config 1 and factor 0.5 give 8 + 8 × 0.5 =
        /// 12, and hardcore mode with Hardcoreskill 0.5 gives 10. It checks its own switch but not
        /// Mod enable.
        /// </summary>
        [HarmonyPatch(typeof(Character), "FixedUpdate")]
        public static class VitalityJumpHeight
        {
            private static void Prefix(Character __instance)
            {
                if (cfg_Enable_JumpHeight.Value)
                {
                    if (__instance.IsPlayer() == true)
                    {
                        Player player = (Player)__instance;
                        float vitality = __instance.GetSkillFactor(VitalityMod.skill);
                        float value = cfg_FactorJumpHeight.Value;
                        if (value > 1) { value = 1; }

                        if (cfg_Hardcore.Value)
                        {
                            player.m_jumpForce = 8f + 8f * value * vitality * Hardcoreskill;
                        }
                        else
                        {
                            player.m_jumpForce = 8f + 8f * value * vitality;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While a player is in the air, each call pulls the recorded maximum air altitude toward
        /// the current height by scaling the gap between them. No switch is checked.
        /// </summary>
        [HarmonyPatch(typeof(Character), "UpdateGroundContact")]
        public static class VitalityGroundContact
        {
            private static void Prefix(Character __instance, ref float ___m_maxAirAltitude)
            {
                if (__instance.IsPlayer() == true)
                {
                    if (__instance.IsOnGround() == false)
                    {
                        float jumper = 0.012000024f;
                        float vitality = __instance.GetSkillFactor(VitalityMod.skill);
                        // The multiplier is 0.947 + 0.012000024 × (1 − factor): about 0.959 at
                        // factor 0 and 0.947 at factor 1, so higher vitality shrinks the gap
                        // faster. Example: a gap of 10 at factor 1 becomes 9.47 after one call.
                        ___m_maxAirAltitude = __instance.transform.position.y + (___m_maxAirAltitude - __instance.transform.position.y) * (0.947f + (jumper - (jumper * vitality)));
                    }
                }
            }
        }

        /// <summary>
        /// Grants experience for movement during UpdateStats and stores the current vitality factor
        /// in vit.
        /// </summary>
        [HarmonyPatch(typeof(Player), "UpdateStats")]
        public static class IncreaseSkill
        {
            static float stamina;
            private static void Prefix(Player __instance)
            {
                if (VitalityMod.cfg_Enable_Mod.Value)
                {
                    // Any player passing through UpdateStats can write this. Hardcore overwrites
                    // it with the local player's factor on the next physics step.
                    vit = __instance.GetSkillFactor(VitalityMod.skill);
                    // Flying earns no experience.
                    if (!__instance.IsFlying())
                    {
                        // Grants 0.002 per call while running on the ground, so the total depends
                        // on how often UpdateStats runs.
                        if (__instance.IsRunning() && __instance.IsOnGround())
                        {
                            VitalityMod.Increase(__instance, 0.002f);
                        }

                        if (__instance.InWaterSwimDepth())
                        {
                            // Swimming pays only when the stamina percentage has changed since the
                            // previous swimming call, so an unchanged percentage earns nothing.
                            // The previous value lives in one static field shared by all players.
                            if (stamina != __instance.GetStaminaPercentage())
                            {
                                VitalityMod.Increase(__instance, 0.005f);
                            }
                            stamina = __instance.GetStaminaPercentage();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each jump by a player grants 0.015 experience. No switch is checked.
        /// </summary>
        [HarmonyPatch(typeof(Character), "Jump")]
        public static class VitalitySkillOnJump
        {
            private static void Prefix(Character __instance, ref float ___m_maxAirAltitude)
            {
                if (__instance.IsPlayer() == true)
                {
                    VitalityMod.Increase((Player)__instance, 0.015f);
                }
            }
        }

        /// <summary>
        /// Adds to the run speed factor after the game computes it. Example: factor 1 and the
        /// default 0.5 add 1 × 0.5 / 2 = 0.25, so outside hardcore mode the largest bonus is 0.5,
        /// at config 1.
        /// </summary>
        [HarmonyPatch(typeof(Player), "GetRunSpeedFactor")]
        public static class VitalityRunspeed
        {
            static void Postfix(Player __instance, ref float __result)
            {
                if (cfg_Enable_Mod.Value)
                {
                    if (cfg_Enable_RunSpeed.Value)
                    {
                        float factor = __instance.GetSkillFactor(VitalityMod.skill);
                        float runspeed = cfg_FactorRunSpeed.Value;

                        if (runspeed < 0) { runspeed = 0; }
                        if (runspeed > 1) { runspeed = 1; }
                        if (cfg_Hardcore.Value)
                        {
                            __result += (factor * runspeed * Hardcoreskill) / 2;
                        }
                        else
                        {
                            __result += (factor * runspeed) / 2;
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same scheme for the jog factor: the default 0.25 at factor 1 adds 0.125.
        /// </summary>
        [HarmonyPatch(typeof(Player), "GetJogSpeedFactor")]
        public static class VitalityWalkspeed
        {
            static void Postfix(Player __instance, ref float __result)
            {
                if (cfg_Enable_Mod.Value)
                {
                    if (cfg_Enable_WalkSpeed.Value)
                    {
                        float factor = __instance.GetSkillFactor(VitalityMod.skill);
                        float walkspeed = cfg_FactorWalkSpeed.Value;

                        if (walkspeed < 0) { walkspeed = 0; }
                        if (walkspeed > 1) { walkspeed = 1; }
                        if (cfg_Hardcore.Value)
                        {
                            __result += (factor * walkspeed * Hardcoreskill) / 2;
                        }
                        else
                        {
                            __result += (factor * walkspeed) / 2;
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Sets swim speed and swim turn speed of every player character on each physics step, from
        /// fixed bases of 2 and 50. Example: factor 0.5 and the default 1 give a swim speed of 2 +
        /// 0.5 × 1 × 2 = 3 and a turn speed of 50 + 25 × 1 = 75.
        /// </summary>
        [HarmonyPatch(typeof(Character), "FixedUpdate")]
        public static class VitalitySwimmSpeed
        {
            private static void Prefix(Character __instance)
            {
                if (cfg_Enable_Mod.Value)
                {
                    if (__instance.IsPlayer() == true)
                    {
                        Player player = (Player)__instance;
                        float factor = __instance.GetSkillFactor(VitalityMod.skill);

                        if (cfg_Enable_SwimSpeed.Value)
                        {
                            float swimspeed = cfg_FactorSwimSpeed.Value;

                            if (swimspeed < 0) { swimspeed = 0; }
                            if (swimspeed > 2) { swimspeed = 2; }
                            if (cfg_Hardcore.Value)
                            {
                                player.m_swimSpeed = 2f + ((factor * swimspeed) * 2) * Hardcoreskill;
                                player.m_swimTurnSpeed = 50f + (50f * factor) * swimspeed * Hardcoreskill;
                            }
                            else
                            {
                                player.m_swimSpeed = 2f + ((factor * swimspeed) * 2);
                                player.m_swimTurnSpeed = 50f + (50f * factor) * swimspeed;
                            }
                        }
                        
                    }
                }

            }
        }

        /// <summary>
        /// Raises the value passed into SetMaxStamina, as VitalityHealth does for health, but never
        /// refills current stamina. Example: factor 1 and the default 0.5 add 75 × 1 × 0.5 = 37.5.
        /// </summary>
        [HarmonyPatch(typeof(Player), "SetMaxStamina")]
        public static class VitalityStamina
        {
            [HarmonyPrefix]
            static void Prefix(Player __instance, ref float stamina)
            {
                if (VitalityMod.cfg_Enable_Mod.Value)
                {
                    if (cfg_Enable_Stamina.Value)
                    {
                        float factor = __instance.GetSkillFactor(VitalityMod.skill);
                        float value = cfg_FactorStamina.Value;

                        if (value < 0) { value = 0; }
                        if (value > 5) { value = 5; }
                        float vitStamina;
                        if (cfg_Hardcore.Value)
                        {
                            vitStamina = ((75 * factor) * value) * Hardcoreskill;
                        }
                        else
                        {
                            vitStamina = (75 * factor) * value;
                        }
                        stamina += vitStamina;
                        
                        if (VitalityMod.stamina_lvl != factor)
                        {
                            VitalityMod.stamina_lvl = factor;
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the private stamina regeneration field before UpdateStats with 6 plus the
        /// bonus, so the result does not depend on what the field held before. Example: factor 1
        /// and the default 0.12 give 6 + 6 × 0.12 = 6.72.
        /// </summary>
        [HarmonyPatch(typeof(Player), "UpdateStats")]
        public static class VitalityStaminaRegen
        {
            [HarmonyPrefix]
            static void Prefix(Player __instance, ref float ___m_staminaRegen)
            {
                if (VitalityMod.cfg_Enable_Mod.Value)
                {
                    if (cfg_Enable_StaReg.Value)
                    {
                        float factor = __instance.GetSkillFactor(VitalityMod.skill);
                        float value = cfg_FactorStaminaReg.Value;
                        if (value < 0) { value = 0; }
                        if (value > 5) { value = 5; }

                        float vitStaminaReg;
                        if (cfg_Hardcore.Value)
                        {
                            vitStaminaReg = (6 * factor * value) * Hardcoreskill;
                        }
                        else
                        {
                            vitStaminaReg = 6 * factor * value;
                        }
                        
                        ___m_staminaRegen = 6f + vitStaminaReg;
                    }
                }
            }
        }

        /// <summary>
        /// Lowers jump stamina usage from a base of 10. Factor 1 and the default 0.25 give 10 − 2.5
        /// = 7.5, and outside hardcore mode the 0.75 cap keeps it at 2.5 or more.
        /// </summary>
        [HarmonyPatch(typeof(Character), "FixedUpdate")]
        public static class VitalityJumpStaminaDecrease
        {
            private static void Prefix(Character __instance)
            {
                if (cfg_Enable_JumpStaminaDecrease.Value)
                {
                    if (__instance.IsPlayer() == true)
                    {
                        Player player = (Player)__instance;
                        float factor = __instance.GetSkillFactor(VitalityMod.skill);

                        float staminadrain = cfg_FactorJumpStaminaDerease.Value;
                        if (staminadrain < 0) { staminadrain = 0; }
                        if (staminadrain > 0.75f) { staminadrain = 0.75f; }
                        if (cfg_Hardcore.Value)
                        {
                            player.m_jumpStaminaUsage = 10f - ((10f * factor) * staminadrain) * Hardcoreskill;
                        }
                        else
                        {
                            player.m_jumpStaminaUsage = 10f - (10f * factor) * staminadrain;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lowers the stamina regeneration delay from a base of 1. Factor 1 and the default 0.5
        /// give 1 − 0.5 = 0.5.
        /// </summary>
        [HarmonyPatch(typeof(Character), "FixedUpdate")]
        public static class VitalityStaminaRegenDelay
        {
            private static void Prefix(Character __instance)
            {
                if (cfg_Enable_StaminaRegenDelay.Value)
                {
                    if (__instance.IsPlayer() == true)
                    {
                        Player player = (Player)__instance;
                        float factor = __instance.GetSkillFactor(VitalityMod.skill);

                        float regen = cfg_FactorStaminaRegenDelay.Value;
                        if (regen < 0) { regen = 0; }
                        if (regen > 0.75f) { regen = 0.75f; }
                        if (cfg_Hardcore.Value)
                        {
                            player.m_staminaRegenDelay = 1 - (1 * factor * regen) * Hardcoreskill;
                        }
                        else
                        {
                            player.m_staminaRegenDelay = 1 - 1 * factor * regen;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lowers both swim drain bounds, from 3 and 6, by the same fraction. Factor 1 and the
        /// default 0.33 give 2.01 and 4.02.
        /// </summary>
        [HarmonyPatch(typeof(Character), "FixedUpdate")]
        public static class VitalitySwimmingStaminaDrain
        {
            private static void Prefix(Character __instance)
            {
                if (cfg_Enable_SwimStaminaDrain.Value)
                {
                    if (__instance.IsPlayer() == true)
                    {
                        Player player = (Player)__instance;
                        float factor = __instance.GetSkillFactor(VitalityMod.skill);

                        float staminadrain = cfg_FactorSwimStaminaDrain.Value;
                        if (staminadrain < 0) { staminadrain = 0; }
                        if (staminadrain > 0.75f) { staminadrain = 0.75f; }
                        if (cfg_Hardcore.Value)
                        {
                            player.m_swimStaminaDrainMinSkill = 3f - ((3f * factor) * staminadrain) * Hardcoreskill;
                            player.m_swimStaminaDrainMaxSkill = 6f - (6f * factor) * staminadrain * Hardcoreskill;
                        }
                        else
                        {
                            player.m_swimStaminaDrainMinSkill = 3f - ((3f * factor) * staminadrain);
                            player.m_swimStaminaDrainMaxSkill = 6f - (6f * factor) * staminadrain;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the shared vitality state for the local player on each physics step and runs
        /// the auto-raise loop. It runs whether or not hardcore mode is on, so Hardcoreskill stays
        /// current for any patch that reads it in that mode.
        /// </summary>
        [HarmonyPatch(typeof(Character), "FixedUpdate")]
        public static class Hardcore
        {
            private static void Prefix(Character __instance)
            {
                // Only the local player's frames set the shared vit and Hardcoreskill, as every
                // loaded player character runs this patch.
                if (__instance.IsPlayer() == true && __instance == Player.m_localPlayer)
                {
                    Player player = (Player)__instance;

                    // Factors of the three movement skills. Their mean drives both hardcore
                    // scaling and auto-raise.
                    float factorjump = player.GetSkillFactor(Skills.SkillType.Jump);
                    float factorrun = player.GetSkillFactor(Skills.SkillType.Run);
                    float factorswim = player.GetSkillFactor(Skills.SkillType.Swim);

                    vit = player.GetSkillFactor(VitalityMod.skill);

                    // Auto-raise starts only when vitality is below three quarters of the
                    // Jump/Run/Swim mean. It then raises vitality up to the full mean. Example:
                    // 0.3, 0.6 and 0.3 give a trigger at 0.3 and a target of 0.4.
                    // It stays off while the skill is not registered (the mod was disabled at
                    // start): raising it does nothing and the loop below would never end.
                    float maxlevelplayer = (factorjump + factorrun + factorswim) / 4;

                    // Every hardcore bonus is multiplied by this, so hardcore bonuses are 0 while
                    // these three skills are untrained.
                    Hardcoreskill = (factorjump + factorrun + factorswim) / 3;
                    

                    if (vit < maxlevelplayer && cfg_AutoRaise.Value && registered)
                    {
                        // Each pass raises the skill by 1, rereads the factor and logs it, so a
                        // large gap can take many passes within a single physics step.
                        while (vit < ((factorjump + factorrun + factorswim) / 3))
                        {
                            player.RaiseSkill(VitalityMod.skill, 1);
                            vit = player.GetSkillFactor(VitalityMod.skill);
                            Debug.Log(vit);
                        }
                    }

                    // Clamps the work drain setting into 0..0.75 for the tool patches: −1 becomes
                    // 0 and 0.9 becomes 0.75.
                    if (cfg_FactorWorkStaminaDrain.Value < 0) { WorkerFkt = 0; }
                    else if (cfg_FactorWorkStaminaDrain.Value > 0.75) { WorkerFkt = 0.75f; } else { WorkerFkt = cfg_FactorWorkStaminaDrain.Value; }
                }
            }
        }

        /// <summary>
        /// Before a large rock takes area damage from the local player's pickaxe, sets the hit's
        /// damage to damage × (1 + vit), lowers the held item's attack stamina and grants
        /// experience.
        /// </summary>
        [HarmonyPatch(typeof(MineRock5), "DamageArea")]
        public static class Mining_Big_Rocks
        {
            private static void Prefix(
                MineRock5 __instance,
                HitData hit,
                float __state)
            {
                if (cfg_Enable_WorkStaminaDrain.Value)
                {
                    // Hits by any other attacker are left unchanged.
                    if (Player.m_localPlayer.GetZDOID() == hit.m_attacker)
                    {
                        if (hit.m_skill == Skills.SkillType.Pickaxes)
                        {
                            // The player credited is the attacker, the local player.
                            Player player = Player.m_localPlayer;
                            // Example: damage 30 and vit 0.5 give 45. With WorkerFkt 0.33, attack
                            // stamina becomes 5 − 5 × 0.5 × 0.33 = 4.175, and the experience is
                            // 0.1 + 45 × 0.01 = 0.55.
                            float addvit_dmg = hit.m_damage.m_damage + (hit.m_damage.m_damage * vit);
                            hit.m_damage.m_damage = addvit_dmg;

                            // The value is written to the held item's shared attack data and stays
                            // there after the hit. The other tool patches write the same field.
                            player.GetRightItem().m_shared.m_attack.m_attackStamina = BaseAttackStamina - ((BaseAttackStamina * vit) * WorkerFkt);
                            VitalityMod.Increase(player, 0.1f + (addvit_dmg * 0.01f));
                            if (cfg_Debug.Value) { Debug.Log("Player: " + player.GetPlayerName() + " hit on: " + __instance.name + " used Skill: " + hit.m_skill.ToString() + " gained EXP: true"); }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sorts the local player's hits on destructibles into three cases: pickaxe hits on objects
        /// whose name contains rock in any letter case, woodcutting hits on anything, and
        /// everything else.
        /// </summary>
        [HarmonyPatch(typeof(Destructible), "Damage")]
        public static class Destroy_Little_Things
        {
            private static void Prefix(Destructible __instance, HitData hit)
            {
                if (cfg_Enable_WorkStaminaDrain.Value)
                {
                    if (Player.m_localPlayer.GetZDOID() == hit.m_attacker)
                    {
                        Player player = Player.m_localPlayer;
                        if (__instance.name.ToLower().Contains("rock") && hit.m_skill == Skills.SkillType.Pickaxes)
                        {
                            float addvit_dmg = hit.m_damage.m_damage + (hit.m_damage.m_damage * VitalityMod.vit);
                            hit.m_damage.m_damage = addvit_dmg;
                            player.GetRightItem().m_shared.m_attack.m_attackStamina = BaseAttackStamina - ((BaseAttackStamina * vit) * WorkerFkt);
                            VitalityMod.Increase(player, 0.1f + (addvit_dmg * 0.01f));                                
                            if (cfg_Debug.Value) { Debug.Log("Destroy_Little_Things Player: " + player.GetPlayerName() + " hit on: " + __instance.name + " used Skill: " + hit.m_skill.ToString() + " gained EXP: true"); }
                        }
                        else if (hit.m_skill == Skills.SkillType.WoodCutting)
                        {
                            float addvit_dmg = hit.m_damage.m_damage + (hit.m_damage.m_damage * VitalityMod.vit);
                            hit.m_damage.m_damage = addvit_dmg;
                            player.GetRightItem().m_shared.m_attack.m_attackStamina = BaseAttackStamina - ((BaseAttackStamina * vit) * WorkerFkt);
                            VitalityMod.Increase(player, 0.1f + (addvit_dmg * 0.01f));
                            if (cfg_Debug.Value) { Debug.Log("Destroy_Little_Things Player: " + player.GetPlayerName() + " hit on: " + __instance.name + " used Skill: " + hit.m_skill.ToString() + " gained EXP: true"); }
                        }
                        else
                        {

                            // Any other hit restores BaseAttackStamina on the held item, so a
                            // lowered value from an earlier tool hit does not carry over. With no
                            // item held, nothing is reset.
                            if (player.GetRightItem() != null)
                            {
                                player.GetRightItem().m_shared.m_attack.m_attackStamina = BaseAttackStamina;
                                if (cfg_Debug.Value) { Debug.Log("Destroy_Little_Things Player: " + player.GetPlayerName() + " hit on: " + __instance.name + " used Skill: " + hit.m_skill.ToString() + " gained EXP: false"); }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For trees, only the local player's woodcutting hits are handled, split by the tool tier
        /// against the tree's minimum tier.
        /// </summary>
        [HarmonyPatch(typeof(TreeBase), "Damage")]
        public static class WoodCutting
        {
            private static void Prefix(
                TreeBase __instance,
                HitData hit,
                ZNetView ___m_nview)
            {
                if (cfg_Enable_WorkStaminaDrain.Value)
                {
                    if (Player.m_localPlayer.GetZDOID() == hit.m_attacker)
                    {
                        // As for mining, the attacker, the local player, is credited.
                        Player player = Player.m_localPlayer;
                        // A tier at or above the minimum gets the same damage, stamina and
                        // experience treatment as mining.
                        if (hit.m_skill == Skills.SkillType.WoodCutting && hit.m_toolTier >= __instance.m_minToolTier)
                        {
                            float addvit_dmg = hit.m_damage.m_damage + (hit.m_damage.m_damage * VitalityMod.vit);
                            hit.m_damage.m_damage = addvit_dmg;
                            player.GetRightItem().m_shared.m_attack.m_attackStamina = BaseAttackStamina - ((BaseAttackStamina * vit) * WorkerFkt);
                            VitalityMod.Increase(player, 0.1f + (addvit_dmg * 0.01f));
                            if (cfg_Debug.Value) { Debug.Log("WoodCutting Player: " + player.GetPlayerName() + " hit on: " + __instance.name + " used Skill: " + hit.m_skill.ToString() + " gained EXP: true dmg:" + hit.GetTotalPhysicalDamage().ToString()); }
                        }
                        else if (hit.m_skill == Skills.SkillType.WoodCutting && hit.m_toolTier < __instance.m_minToolTier)
                        {
                            // A tier below the minimum restores the base attack stamina, grants no
                            // experience and sends a fixed shout to chat.
                            player.GetRightItem().m_shared.m_attack.m_attackStamina = BaseAttackStamina;
                            if (cfg_Debug.Value) { Debug.Log("WoodCutting Player: " + player.GetPlayerName() + " hit on: " + __instance.name + " used Skill: " + hit.m_skill.ToString() + " gained EXP: false, wrong tier dmg:" + hit.GetTotalPhysicalDamage().ToString()); }
                            Chat.instance.SendText(Talker.Type.Shout, "LOL^^");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For logs, each woodcutting hit by the local player gets the damage bonus, lowered
        /// stamina and experience. Any other hit by that player restores BaseAttackStamina.
        /// </summary>
        [HarmonyPatch(typeof(TreeLog), "Damage")]
        public static class WoodCutting_II
        {
            private static void Prefix(TreeLog __instance, HitData hit)
            {
                if (cfg_Enable_WorkStaminaDrain.Value)
                {
                    Player player = Player.m_localPlayer;
                    // Null checks come first, because the local player and the held item are
                    // dereferenced below.
                    if ((player != null) && (player.GetRightItem() != null))
                    {
                        if (Player.m_localPlayer.GetZDOID() == hit.m_attacker)
                        {
                            if (hit.m_skill == Skills.SkillType.WoodCutting)
                            {
                                float addvit_dmg = hit.m_damage.m_damage + (hit.m_damage.m_damage * VitalityMod.vit);
                                hit.m_damage.m_damage = addvit_dmg;
                                player.GetRightItem().m_shared.m_attack.m_attackStamina = BaseAttackStamina - ((BaseAttackStamina * vit) * WorkerFkt);
                                VitalityMod.Increase(player, 0.1f + (addvit_dmg * 0.01f));
                                if (cfg_Debug.Value) { Debug.Log("WoodCutting_II Player: " + player.GetPlayerName() + " hit on: " + __instance.name + " used Skill: " + hit.m_skill.ToString() + " gained EXP: true dmg:" + hit.GetTotalPhysicalDamage().ToString()); }
                            }
                            else
                            {
                                player.GetRightItem().m_shared.m_attack.m_attackStamina = BaseAttackStamina;
                            }
                        }
                    }
                }
            }
        }
    }
}
