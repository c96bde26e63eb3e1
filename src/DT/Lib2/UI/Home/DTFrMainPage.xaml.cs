/*
 * Builds a flyout page whose setup runs the same way from both constructors: the XAML loads first,
 * then InitializeComponent1 sets the navigation bar and title. It installs a menu page as the
 * flyout and a home list, wrapped in a navigation page, as the detail. On each Appearing event the
 * bar visibility is applied again from NavigationBarType.
 */
using System;
using GALRALIX.DT.Lib2.Ctrl;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GALRALIX.DT.Lib2.UI.Home
{
	public partial class DTFrMainPage : DTMasterDetailPage
	{
		public DTFrMainPage(IDSContext context) : base(context)
		{
			InitializeComponent();
            InitializeComponent1();
		}

		public DTFrMainPage()
		{
			InitializeComponent();
            InitializeComponent1();
		}


        protected void InitializeComponent1()
        {
            // Hides the bar through the virtual hook first; the next call then sets it from
            // NavigationBarType, so the bar ends up shown only when that type is Show.
            this.ShowNavigationBar(false);
            NavigationPage.SetHasNavigationBar(this, this.NavigationBarType == DTNavigationBarType.Show);

            this.Title = DTHelper.GetPropString(this, "TEXTKEY", "", "AppName", "EllaVik");
            DTPageBase menu = DTPageBase.Create(new UI.Home.DTFrMainMenu());
            menu.IconImageSource = DSEmbeddedResource.GetImagePath(1, "Icons3/icon4_hamburguer.png");
            this.Flyout = menu;
                        
            // The home list copies this page's NavigationBarType so the flyout page and its detail
            // agree on bar visibility.
            DTPageBase page = DTPageBase.Create(
				new UI.Home.DTFrHomeList()
				{
					OnItemSelectMode = DTOnItemSelectMode.GoPage,
                    NavigationBarType = this.NavigationBarType
                });
            this.Detail = new DTNavigationPage(page);
            // The flag is set on the list page only when its bar should not be shown.
            if (page.NavigationBarType != DTNavigationBarType.Show)
                NavigationPage.SetHasNavigationBar(page, page.NavigationBarType == DTNavigationBarType.Show);


            // Applying the flag again on each appearance keeps it in step with NavigationBarType
            // if that changes after construction.
            this.Appearing += this.OnAppearing;
        }

        void OnAppearing(object sender, EventArgs e)
        {
            NavigationPage.SetHasNavigationBar(this, this.NavigationBarType == DTNavigationBarType.Show);
        }

		/// <summary>
		/// Virtual so a subclass can change how visibility is applied; this version only sets the
		/// NavigationPage bar flag on this page.
		/// </summary>
		public virtual void ShowNavigationBar(bool isVisible)
		{
			NavigationPage.SetHasNavigationBar(this, isVisible);
		}

	}
}
