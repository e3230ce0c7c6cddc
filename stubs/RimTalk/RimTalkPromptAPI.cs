// Stand-in for the RimTalk mod's prompt API: registries of pawn variables and pawn sections that its prompts read.
using System;
using System.Collections.Generic;

namespace RimTalk.API
{
    public static class ContextCategories
    {
        public static class Pawn
        {
            public static readonly string Social = "pawn.social";
        }
    }

    public static class ContextHookRegistry
    {
        public enum InjectPosition { Before, After, Replace }

        public class PawnSection
        {
            public string id;
            public string title;
            public string category;
            public InjectPosition position;
            public Func<Verse.Pawn, string> provider;
            public int priority;
        }

        public static readonly List<PawnSection> PawnSections = new List<PawnSection>();
    }

    public static class RimTalkPromptAPI
    {
        public class PawnVariable
        {
            public string name;
            public string description;
            public Func<Verse.Pawn, string> provider;
            public string source;
            public int priority;
        }

        public static readonly Dictionary<string, PawnVariable> PawnVariables = new Dictionary<string, PawnVariable>();

        public static void RegisterPawnVariable(string name, string description, Func<Verse.Pawn, string> provider, string source, int priority) =>
            PawnVariables[name] = new PawnVariable { name = name, description = description, provider = provider, source = source, priority = priority };

        public static void InjectPawnSection(string id, string title, string category, ContextHookRegistry.InjectPosition position, Func<Verse.Pawn, string> provider, int priority) =>
            ContextHookRegistry.PawnSections.Add(new ContextHookRegistry.PawnSection { id = id, title = title, category = category, position = position, provider = provider, priority = priority });
    }
}
