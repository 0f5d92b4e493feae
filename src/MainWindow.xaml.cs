using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using WindowsSelfHealingTool.UIEngine;
using WindowsSelfHealingTool.UIEngine.DisplayData;

namespace WindowsSelfHealingTool
{
    public partial class MainWindow : Window
    {
        private readonly OperationEngine operationEngine;
        private IOperation shownOperation;

        public MainWindow(OperationEngine operationEngine)
        {
            if (operationEngine == null)
            {
                throw new ArgumentNullException("operationEngine");
            }
            this.operationEngine = operationEngine;
            InitializeComponent();
            Title = Properties.Resources.MainWindow_Title;
            ContinueButton.Content = Properties.Resources.MainWindow_ContinueButton;
            RepeatButton.Content = Properties.Resources.MainWindow_RepeatButton;
            DataContext = operationEngine;
            operationEngine.PropertyChanged += (sender, e) => Refresh();
            Refresh();
        }

        private void Refresh()
        {
            ContinueButton.Visibility = operationEngine.IsWaitingForConfirmation ? Visibility.Visible : Visibility.Collapsed;
            RepeatButton.Visibility = operationEngine.CanRepeat ? Visibility.Visible : Visibility.Collapsed;
            CountdownText.Text = operationEngine.Countdown > 0 ? string.Format(Properties.Resources.MainWindow_Countdown, operationEngine.Countdown) : string.Empty;
            if (shownOperation != operationEngine.CurrentOperation)
            {
                shownOperation = operationEngine.CurrentOperation;
                DetailsText.Inlines.Clear();
                AddDetails(shownOperation.DisplayData.OperationDetailsMessage);
            }
        }

        private void AddDetails(IDisplayMessage displayMessage)
        {
            var messages = displayMessage as DisplayMessageCollection;
            if (messages != null)
            {
                foreach (var message in messages.MessagesCollection)
                {
                    AddDetails(message);
                }
                return;
            }
            var textMessage = displayMessage as TextMessage;
            if (textMessage == null)
            {
                return;
            }
            var run = new Run { FontWeight = textMessage.IsBold ? FontWeights.Bold : FontWeights.Normal };
            // Bound rather than copied: an agent may rewrite the message while it is shown.
            run.SetBinding(Run.TextProperty, new Binding("Message") { Source = textMessage });
            var linkMessage = textMessage as LinkMessage;
            if (linkMessage == null)
            {
                DetailsText.Inlines.Add(run);
            }
            else
            {
                var hyperlink = new Hyperlink(run);
                hyperlink.Click += (sender, e) => Process.Start(linkMessage.Link);
                DetailsText.Inlines.Add(hyperlink);
            }
            DetailsText.Inlines.Add(new LineBreak());
        }

        private void OnContinue(object sender, RoutedEventArgs e)
        {
            operationEngine.Confirm();
        }

        private void OnRepeat(object sender, RoutedEventArgs e)
        {
            operationEngine.Repeat();
        }
    }
}
