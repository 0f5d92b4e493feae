using System.Collections.Generic;

namespace WindowsSelfHealingTool.UIEngine.DisplayData
{
    public class DisplayMessageCollection : IDisplayMessage
    {
        public IEnumerable<IDisplayMessage> MessagesCollection { get; set; }
    }
}
