/*
 * A window whose caller sets its position and size before showing it. Its try-again button hides
 * the window, so the same instance can be shown again, and then raises PopUpClosed so the owner
 * can retry.
 */
using System.Windows;

namespace PSX.NET.EFB.Windows
{
    public partial class PopUp : Window
    {
        public delegate void Notify();

        public event Notify PopUpClosed;

        public PopUp()
        {
            this.InitializeComponent();
        }

        public void ShowPopUp(double left, double top, double width, double height)
        {
            this.Left = left;
            this.Top = top;
            this.Width = width;
            this.Height = height;
            this.Show();
        }

        private void TryAgain_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            this.PopUpClosed?.Invoke();
        }
    }
}
