/*
 * Connects the list control declared in XAML to the DTFrListBase base class. Each constructor
 * first builds the XAML tree. It then calls InitializeComponent1, which exposes the list as
 * ListView and hooks up its refresh and item-tap handlers.
 */
using GALRALIX.Lib.Ctrl;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Converters;

namespace GALRALIX.DT.Lib2.Ctrl
{
  public
  partial class DTFrListBase1 : DTFrListBase
  {
    public DTFrListBase1 (IDSContext context) : base (context)
    {
      InitializeComponent ();
      InitializeComponent1 ();
    }
    public DTFrListBase1 ()
    {
      InitializeComponent ();
      InitializeComponent1 ();
    }

    public virtual void InitializeComponent1 ()
    {
      // listView exists only after InitializeComponent has run, so this method must be called
      // after it.
      ListView = listView;
      ListView.ItemTapped -= OnRefreshing1;
      ListView.Refreshing += OnRefreshing1;
      // Removing the handler before adding it leaves a single subscription even if
      // InitializeComponent1 runs more than once.
      ListView.ItemTapped -= OnItemTapped1;
      ListView.ItemTapped += OnItemTapped1;
    }
  }
}
