using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WALTR.Controls
{
    /// <summary>
    /// The auto-upgrade popup's content: what the in-app flow is doing after an activation
    /// change, with a button that closes it. Its data context is the ActivationViewModel.
    /// </summary>
    public class AutoupgradeControl : UserControl
    {
        private readonly Button _button;

        public AutoupgradeControl()
        {
            var text = new TextBlock { Margin = new Thickness(0, 0, 0, 8) };
            text.SetBinding(TextBlock.TextProperty, new Binding("InAppFlowState") { StringFormat = "Activation: {0}" });
            _button = new Button { Content = "OK" };
            _button.SetBinding(Button.CommandProperty, new Binding("CloseAutoupgradePopupCommand"));

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(text);
            panel.Children.Add(_button);
            Content = panel;
        }

        public void SetFocusOnButton()
        {
            _button.Focus();
        }
    }
}
