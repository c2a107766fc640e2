using System.Windows;

namespace DalnoLor.View
{
    /// <summary>
    /// The message dialog of CNorbelioMessageWindowViewModel, which is its DataContext.
    /// </summary>
    public partial class MessageWindow : Window
    {
        public MessageWindow()
        {
            InitializeComponent();
        }
    }
}
