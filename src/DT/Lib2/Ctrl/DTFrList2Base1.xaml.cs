/*
 * XAML-backed list control: both constructors build the generated layout and then call
 * InitializeComponent1, which hands the generated listView to the inherited ListView property and
 * attaches refresh and tap handlers, so members that depend on ListView work only after that.
 * Swipe button handlers arrive through async void adapters that await overridable Task methods.
 */
using System;
using System.Threading.Tasks;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using SelectionMode = Telerik.XamarinForms.DataControls.ListView.SelectionMode;

namespace GALRALIX.DT.Lib2.Ctrl
{
    public partial class DTFrList2Base1 : DTFrList2Base
    {
        public DTFrList2Base1(IDSContext context): base(context)
        {
            InitializeComponent();
            InitializeComponent1();
        }

        public DTFrList2Base1()
        {
            InitializeComponent();
            InitializeComponent1();
        }

        /// <summary>
        /// Virtual, so an override must still set ListView and attach the handlers, or ItemsSource,
        /// ItemTemplate and tap handling do nothing.
        /// </summary>
        public virtual void InitializeComponent1()
        {
            ListView = listView;
            
            ListView.ItemTapped -= OnRefreshing1;
            ListView.RefreshRequested += OnRefreshing1;
            
            // Removing before adding keeps OnItemTapped1 attached once even if this method runs
            // more than once.
            ListView.ItemTapped -= OnItemTapped1;
            ListView.ItemTapped += OnItemTapped1;
        }
        

        /// <summary>
        /// async void adapter for the swipe button event; the work sits in the overridable
        /// SwipeLeftClicked.
        /// </summary>
        protected async void SwipeLeftClicked1(object sender, EventArgs e)
        {
            await SwipeLeftClicked(sender, e);
        }

        /// <summary>
        /// Outside multiple-selection mode, closes the open item swipe through EndItemSwipe(false).
        /// </summary>
        protected virtual async Task SwipeLeftClicked(object sender, EventArgs e)
        {
            if (ListView.SelectionMode == SelectionMode.Multiple)
            {
                foreach (var item in ListView.SelectedItems)
                {
                }
            }
            else
                ListView.EndItemSwipe(false);
        }

        protected async void SwipeRightClicked1(object sender, EventArgs e)
        {
            await SwipeRightClicked(sender, e);
        }

        /// <summary>
        /// Same handling as SwipeLeftClicked.
        /// </summary>
        protected virtual async Task SwipeRightClicked(object sender, EventArgs e)
        {
            if (ListView.SelectionMode == SelectionMode.Multiple)
            {
                foreach (var item in ListView.SelectedItems)
                {

                }
            }
            else
                ListView.EndItemSwipe(false);
        }


    }
}
