// Stand-in for the SkillInjector plugin (not served by any registry): it keeps the registered skills
// and, through a Harmony postfix on Skills.GetSkillDef, makes the game's skills find them.
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Pipakin.SkillInjectorMod
{
    public static class SkillInjector
    {
        public static readonly Dictionary<Skills.SkillType, Skills.SkillDef> RegisteredSkills = new Dictionary<Skills.SkillType, Skills.SkillDef>();

        static SkillInjector()
        {
            new Harmony("com.pipakin.SkillInjectorMod").Patch(AccessTools.Method(typeof(Skills), nameof(Skills.GetSkillDef)),
                postfix: new HarmonyMethod(typeof(SkillInjector), nameof(GetSkillDefPostfix)));
        }

        /// <summary>The last argument is taken as the plugin passes it; the stand-in has no use for it.</summary>
        public static void RegisterNewSkill(int id, string name, string description, float increaseStep, Sprite icon, Skills.SkillType skillType)
        {
            Skills.SkillType type = (Skills.SkillType)id;
            RegisteredSkills[type] = new Skills.SkillDef { m_skill = type, m_name = name, m_description = description, m_increaseStep = increaseStep, m_icon = icon };
        }

        private static void GetSkillDefPostfix(Skills.SkillType type, ref Skills.SkillDef __result)
        {
            if (__result == null)
                RegisteredSkills.TryGetValue(type, out __result);
        }
    }
}
