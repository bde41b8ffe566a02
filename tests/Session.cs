using System;
using System.IO;
using System.Linq;
using Codex;
using Example;
using HarmonyLib;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Codex.Tests
{
    /// <summary>A new launch of the game with the Codex: static state reset as a fresh process
    /// would have it, the log captured, and the player's commands sent as the example sends them.</summary>
    internal sealed class Session : IDisposable
    {
        private readonly TextWriter _console = Console.Out;
        public readonly StringWriter Log = new StringWriter();
        public readonly Host Host;

        public Session(bool open = false)
        {
            new Harmony(Plugin.PluginGuid).UnpatchAll(Plugin.PluginGuid);
            CodexData.Invalidate();
            Traverse.Create(typeof(CodexData)).Field("_summaryLogged").SetValue(false);
            CodexState.Level = 1;
            CodexState.Party = 3;
            Console.SetOut(Log);
            Host = Host.Launch();
            if (open) Do("click Codex");
        }

        /// <summary>Runs a command and returns the screen's lines, trimmed.</summary>
        public string[] Do(string command) => Lines(Host.Run(command));
        public string[] Screen => Lines(Host.Screen());
        private static string[] Lines(string s) => s.Split('\n').Select(l => l.Trim()).ToArray();

        public Transform Find(string name) =>
            Host.Options.GetComponentsInChildren<Transform>(true).First(t => t.gameObject.name == name);

        public void Dispose() => Console.SetOut(_console);
    }
}
