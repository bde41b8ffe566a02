/*
 * Plain data holders that CodexData fills and the codex pages list and display. Each keeps the
 * game's source object in Info beside its display Name and lowercased Search text, and a SkillTree
 * owns its list of SkillEntry items.
 */
using System;
using System.Collections.Generic;
using Burst2Flame;
using UnityEngine;

namespace Codex
{
    /// <summary>A bestiary row.</summary>
    internal sealed class EnemyEntry
    {
        public CharacterInfo Info;
        public string Name;
        public string Faction;
        public EnemyType Type;
        public bool Special;
        public string Search;
    }

    /// <summary>A weapon template.</summary>
    internal sealed class WeaponEntry
    {
        public WeaponInfo Info;
        public string Name;
        public string Search;
    }

    /// <summary>A skill.</summary>
    internal sealed class SkillEntry
    {
        public SkillInfo Info;
        public string Name;
        public string Search;
        /// <summary>
        /// A skill whose action array is null or empty counts as passive.
        /// </summary>
        public bool Passive { get { return Info.ActionsGranted == null || Info.ActionsGranted.Length == 0; } }
    }

    /// <summary>One of the game's skill trees.</summary>
    internal sealed class SkillTree
    {
        public SkillType Type;
        public string Name;
        public Sprite Icon;
        public List<SkillEntry> Skills = new List<SkillEntry>();
    }
}
