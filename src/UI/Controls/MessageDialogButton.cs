using System;

namespace WindowsSelfHealingTool.UI.Controls
{
    public class MessageDialogButton
    {
        public string Text { get; set; }

        public Func<bool> Action { get; set; }

        public bool IsCancel { get; set; }

        public bool IsDefault { get; set; }
    }
}
