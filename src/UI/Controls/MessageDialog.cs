using System;
using System.Collections.Generic;

namespace WindowsSelfHealingTool.UI.Controls
{
    /// <summary>
    /// The dialog's content, free of WPF types so that the steps that build it also run where WPF
    /// does not; DialogService shows it as a window.
    /// </summary>
    public class MessageDialog
    {
        private readonly List<MessageDialogButton> commandButtons = new List<MessageDialogButton>();

        public string HeaderText { get; set; }

        public string MessageText { get; set; }

        public IEnumerable<MessageDialogButton> CommandButtons
        {
            get
            {
                return commandButtons;
            }
        }

        public void AddCommandButton(string text, Func<bool> action, bool isCancel, bool isDefault)
        {
            commandButtons.Add(new MessageDialogButton { Text = text, Action = action, IsCancel = isCancel, IsDefault = isDefault });
        }
    }
}
