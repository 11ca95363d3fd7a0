/*
 * Builds a custom message box: the constructor sets the title and message, then adds buttons for
 * the requested MessageBoxButton kind, each made by CreateButton. Affirmative buttons set
 * DialogResult to true and negative ones to false, which ends a window shown with ShowDialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Interrogator
{
    /// <summary>
    /// Interaction logic for MessageBoxWindow.xaml
    /// </summary>
    public partial class MessageBoxWindow : Window
    {
        public MessageBoxWindow()
        {
            //Create the window synchronously
            InitializeComponent();
        }

        public MessageBoxWindow(string title, string message, MessageBoxButton buttonsType)
        {
            //Create the window synchronously
            InitializeComponent();

            // The title gets one leading space; any MessageBoxButton kind other than OK, YesNo and
            // OKCancel adds no buttons.
            Title = " " + title;
            _messageTextBlock.Text = message;

            if (buttonsType == MessageBoxButton.OK)
            {
                //Create and add ok button
                _buttonsStackPanel.Children.Add(CreateButton("OK", this.Ok_Clicked));
            }

            else if (buttonsType == MessageBoxButton.YesNo)
            {
                //Create and add Yes and No buttons
                _buttonsStackPanel.Children.Add(CreateButton("Yes", this.Yes_Clicked));
                _buttonsStackPanel.Children.Add(CreateButton("No", this.No_Clicked));
            }

            // Added for Bug 7177
            else if (buttonsType == MessageBoxButton.OKCancel)
            {
                _buttonsStackPanel.Children.Add(CreateButton("OK", this.Ok_Clicked));
                // Cancel shares the No handler, so it returns false.
                _buttonsStackPanel.Children.Add(CreateButton("Cancel", this.No_Clicked));
            }
        }

        /// <summary>
        /// Every button is 75 by 23.8 with a margin of 10 on the left and right, and the handler is
        /// wrapped in a RoutedEventHandler for Click.
        /// </summary>
        Button CreateButton(string buttonText, ClickHandlerDelegate clickEventHandler)
        {
            Button button = new Button();
            button.Content = buttonText;
            button.Height = 23.8;
            button.Width = 75;
            button.SetValue(Button.MarginProperty, new Thickness(10, 0, 10, 0));
            button.Click += new RoutedEventHandler(clickEventHandler);
            return button;
        }

        private void Ok_Clicked(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Yes_Clicked(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void No_Clicked(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Matches RoutedEventHandler's signature, which lets the private click methods be passed
        /// to CreateButton.
        /// </summary>
        delegate void ClickHandlerDelegate(object sender, RoutedEventArgs e);
    }
}
