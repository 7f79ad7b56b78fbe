// Starts the plugin as the example does, after undoing the previous start, as a new run of the program
// would; and sets up players with skill levels.
using System;
using System.IO;
using BepInEx;
using HarmonyLib;
using Pipakin.SkillInjectorMod;
using UnityEngine;
using Xunit;
using Plugin = VitalityMod.VitalityMod;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Host
{
    public const Skills.SkillType Vitality = (Skills.SkillType)638;
    public static string ConfigPath => Path.Combine(Paths.ConfigPath, Plugin.PluginGUID + ".cfg");

    /// <summary>Starts on a new config file, or, given an edit, on the edited file of the last start.</summary>
    public static Plugin Start(Func<string, string> edit = null)
    {
        new Harmony(Plugin.PluginGUID).UnpatchAll(Plugin.PluginGUID);
        SkillInjector.RegisteredSkills.Clear();
        Chat.instance.m_chatBuffer.Clear();
        if (edit == null && File.Exists(ConfigPath))
            File.Delete(ConfigPath);
        else if (edit != null)
            File.WriteAllText(ConfigPath, edit(File.ReadAllText(ConfigPath)));
        return new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    public static void Set<T>(this Plugin plugin, string section, string key, T value)
    {
        plugin.Config.Bind(section, key, value).Value = value;
    }

    public static Player NewPlayer(float vitality, float jump = 0, float run = 0, float swim = 0)
    {
        Player player = new GameObject("Player").AddComponent<Player>();
        player.m_rightItem = new ItemDrop.ItemData();
        player.m_skills.SetSkillLevel(Vitality, vitality);
        player.m_skills.SetSkillLevel(Skills.SkillType.Jump, jump);
        player.m_skills.SetSkillLevel(Skills.SkillType.Run, run);
        player.m_skills.SetSkillLevel(Skills.SkillType.Swim, swim);
        Player.m_localPlayer = player;
        return player;
    }

    public static void Frames(this Player player, int count)
    {
        for (int i = 0; i < count; i++)
            player.FixedUpdate();
    }

    public static float Level(this Player player) => player.m_skills.GetSkillLevel(Vitality);
}
