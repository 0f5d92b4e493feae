namespace WindowsSelfHealingTool.UIEngine.DisplayData
{
    public static class DisplayMessageBuilder
    {
        public static IDisplayMessage BuildDisplayMessage(string message, bool isBold = false, bool isLink = false, string link = null)
        {
            if (isLink)
            {
                return new LinkMessage { Message = message, IsBold = isBold, Link = link };
            }
            return new TextMessage { Message = message, IsBold = isBold };
        }

        public static IDisplayMessage BuildDisplayMessage(IDisplayMessage[] messages)
        {
            return new DisplayMessageCollection { MessagesCollection = messages };
        }
    }
}
