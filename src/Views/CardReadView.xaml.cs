using System.Windows.Controls;

namespace SydeLix.MultiFamily.Views
{
    /// <summary>
    /// The card-read dialog: the read card's lines (CardReadViewModel.CardInfo) with read, erase,
    /// copy and checkout.
    /// </summary>
    public partial class CardReadView : UserControl
    {
        public CardReadView()
        {
            InitializeComponent();
        }
    }
}
