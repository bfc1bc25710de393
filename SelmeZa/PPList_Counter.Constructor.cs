/*
 * Defines a content page whose layout is loaded from XAML when it is constructed.
 */
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

using MySqlConnector;

namespace SelmeZa
{
    public partial class PPList_Counter : ContentPage
    {
        public PPList_Counter()
        {
            // Must run before any XAML-defined element is used.
            InitializeComponent();
        }
    }
}
