using System;

namespace WindowsSelfHealingTool.Composing.Attributes
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ComposerDependencyAttribute : Attribute
    {
        public Type ComponentExplicitType { get; set; }
    }
}
