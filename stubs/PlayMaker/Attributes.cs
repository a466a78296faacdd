// Stand-in for PlayMaker (HutongGames.PlayMaker attributes): the editor hints the game's actions carry.
// They only describe the action's fields and category; the runner does not read them.
using System;

namespace HutongGames.PlayMaker
{
    /// <summary>The action browser's categories the game's actions name.</summary>
    public enum ActionCategory
    {
        AI,
        Animation,
        Audio,
        NPC
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActionCategoryAttribute : Attribute
    {
        public string Category { get; }

        public ActionCategoryAttribute(string category) { Category = category; }
        public ActionCategoryAttribute(ActionCategory category) { Category = category.ToString(); }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class TooltipAttribute : Attribute
    {
        public string Text { get; }

        public TooltipAttribute(string text) { Text = text; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RequiredFieldAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CheckForComponentAttribute : Attribute
    {
        public Type Type { get; }

        public CheckForComponentAttribute(Type type) { Type = type; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class NoteAttribute : Attribute
    {
        public string Text { get; }

        public NoteAttribute(string text) { Text = text; }
    }
}
