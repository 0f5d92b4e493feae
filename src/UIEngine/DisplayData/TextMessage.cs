using System.ComponentModel;

namespace WindowsSelfHealingTool.UIEngine.DisplayData
{
    public class TextMessage : IDisplayMessage, INotifyPropertyChanged
    {
        private string message;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Message"));
            }
        }

        public bool IsBold { get; set; }
    }
}
