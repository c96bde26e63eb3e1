/*
 * Start screen that shows a landing image chosen from the product settings and the device shape,
 * resets the patient context and pauses briefly. It then either opens the login view (Cloud
 * setting above zero) or checks local registration. OnStart does all of this each time the view
 * starts, and only the offline, registered path sets IsViewLoaded to 2.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GALRALIX.Lib.Drawing;
using static GALRALIX.Lib.Ctrl.DSUIHelper;
using GALRALIX.DT.Lib2.Ctrl;
using static GALRALIX.DT.Lib2.Ctrl.DTUIHelper;
using GALRALIX.DT.Lib2.Base;
using GALRALIX.Lib;
using GALRALIX.DT.Lib2.Base.DB;
using GALRALIX.DT.Lib.DO;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Utils;

namespace GALRALIX.DT.Lib2.UI.Home
{
    public partial class DTFrWelcome : DTViewBase
    {
        #region Construct
        public DTFrWelcome(IDSContext context) : base(context)
        {
            this.InitializeComponent();

            this.InitializeComponent1();
        }

        public DTFrWelcome()
        {
            this.InitializeComponent();

            this.InitializeComponent1();
        }

        protected void InitializeComponent1()
        {
            SetNavigationBarType(DT_NAVIGATIONBAR_TYPE.NONE, 1);
            this.Title = this.GetPropString("TEXTKEY", "", "AppName", "EllaVik");
        }
        #endregion

        #region Event Handlers
        public override async ValueTask OnStart(EventArgs e)
        {
            await base.OnStart(e);
            
            var user = this.GetAppContext().Properties.GetPropString("REGKEY", "", "LOGIN_MUSER", "");

            // Every branch below assigns a path, so imgPath stays null only if GetImagePath
            // returns null.
            string imgPath = null;
            // The first test reads PRODUCT_CODE and the later ones read PRODUCT_TYPE. The first
            // match wins, so a matching PRODUCT_CODE picks this image set whatever PRODUCT_TYPE
            // holds.
            if (GetAppSettingInt("PRODUCT_CODE") == (int)AppProductType.MELAURA)
            {
                // Tablets get a landscape or portrait image chosen from the orientation at this
                // moment; phones get a single image. This code doesn't re-pick on rotation.
                if (DTUIHelper.IsTablet())
                {
                    if (DTUIHelper.IsLandscape(this))
                        imgPath = DSEmbeddedResource.GetImagePath(AppBundleType.APP_RESOURCE, "Branding/DV/DVLanding_Landscape.png");
                    else
                        imgPath = DSEmbeddedResource.GetImagePath(AppBundleType.APP_RESOURCE, "Branding/DV/DVLanding_Portrait.png");
                }
                else
                    imgPath = DSEmbeddedResource.GetImagePath(AppBundleType.APP_RESOURCE, "Branding/DV/DVLanding_2x.png");
            }
            else if (GetAppSettingInt("PRODUCT_TYPE") == (int)AppProductType.ELLAVIK_DUO)
            {
                if (DTUIHelper.IsTablet())
                {
                    if (DTUIHelper.IsLandscape(this))
                        imgPath = DSEmbeddedResource.GetImagePath(AppBundleType.APP_RESOURCE, "Branding/CardioView/CardioViewLanding_Landscape.png");
                    else
                        imgPath = DSEmbeddedResource.GetImagePath(AppBundleType.APP_RESOURCE, "Branding/CardioView/CardioViewLanding_Portrait.png");
                }
                else
                    imgPath = DSEmbeddedResource.GetImagePath(AppBundleType.APP_RESOURCE, "Branding/CardioView/CardioViewLanding_2x.png");
            }
            else if (GetAppSettingInt("PRODUCT_TYPE") == (int)AppProductType.BIOSIGNS || GetAppSettingInt("PRODUCT_TYPE") == (int)AppProductType.OXYLABS)
            {
                // Two product values share one image set.
                if (DTUIHelper.IsTablet())
                {
                    if (DTUIHelper.IsLandscape(this))
                        imgPath = DSEmbeddedResource.GetImagePath(AppBundleType.APP_RESOURCE, "Branding/BioSigns/BioSignsLanding_Landscape.png");
                    else
                        imgPath = DSEmbeddedResource.GetImagePath(AppBundleType.APP_RESOURCE, "Branding/BioSigns/BioSignsLanding_Portrait.png");
                }
                else
                    imgPath = DSEmbeddedResource.GetImagePath(AppBundleType.APP_RESOURCE, "Branding/BioSigns/BioSignsLanding_2x.png");
            }
            else if (GetAppSettingInt("PRODUCT_TYPE") == (int)AppProductType.ELLAVIK)
            {
                if (DTUIHelper.IsTablet())
                {
                    if (DTUIHelper.IsLandscape(this))
                        imgPath = DSEmbeddedResource.GetImagePath(AppBundleType.APP_RESOURCE, "Branding/EllaVik/EllaVikLanding_Landscape.png");
                    else
                        imgPath = DSEmbeddedResource.GetImagePath(AppBundleType.APP_RESOURCE, "Branding/EllaVik/EllaVikLanding_Portrait.png");
                }
                else
                    imgPath = DSEmbeddedResource.GetImagePath(AppBundleType.APP_RESOURCE, "Branding/EllaVik/EllaVikLanding_2x.png");
            }
            else if (GetAppSettingInt("PRODUCT_TYPE") == (int)AppProductType.SLEEP)
            {
                if (DTUIHelper.IsTablet())
                {
                    if (DTUIHelper.IsLandscape(this))
                        imgPath = DSEmbeddedResource.GetImagePath(AppBundleType.APP_RESOURCE, "Branding/SleepStudy/SleepStudyLanding_Landscape.png");
                    else
                        imgPath = DSEmbeddedResource.GetImagePath(AppBundleType.APP_RESOURCE, "Branding/SleepStudy/SleepStudyLanding_Portrait.png");
                }
                else
                    imgPath = DSEmbeddedResource.GetImagePath(AppBundleType.APP_RESOURCE, "Branding/SleepStudy/SleepStudyLanding_2x.png");
            }
            else if (GetAppSettingInt("PRODUCT_TYPE") == (int)AppProductType.BRAINVIEW)
            {
                if (DTUIHelper.IsTablet())
                {
                    if (DTUIHelper.IsLandscape(this))
                        imgPath = DSEmbeddedResource.GetImagePath(AppBundleType.APP_RESOURCE, "Branding/BrainView/BrainViewLanding_Landscape.png");
                    else
                        imgPath = DSEmbeddedResource.GetImagePath(AppBundleType.APP_RESOURCE, "Branding/BrainView/BrainViewLanding_Portrait.png");
                }
                else
                    imgPath = DSEmbeddedResource.GetImagePath(AppBundleType.APP_RESOURCE, "Branding/BrainView/BrainViewLanding_2x.png");
            }
            else
            {
                // Any other product value falls back to this set, which uses .jpg files while the
                // branches above use .png.
                if (DTUIHelper.IsTablet())
                {
                    if (DTUIHelper.IsLandscape(this))
                        imgPath = DSEmbeddedResource.GetImagePath(AppBundleType.APP_RESOURCE, "Branding/QAthlete/QAthleteLanding_Landscape.jpg");
                    else
                        imgPath = DSEmbeddedResource.GetImagePath(AppBundleType.APP_RESOURCE, "Branding/QAthlete/QAthleteLanding_Portrait.jpg");
                }
                else
                    imgPath = DSEmbeddedResource.GetImagePath(AppBundleType.APP_RESOURCE, "Branding/QAthlete/QAthleteLanding_2x.jpg");
            }
            // With no path, the image is hidden instead of left showing an old source.
            if (imgPath != null)
            {
                this.bgImage.Source = imgPath;
                this.bgImage.IsVisible = true;  
            }
            else
            {
                this.bgImage.IsVisible = false;
            }

            // The patient context is cleared and logged out so that the login or main flow starts
            // without an earlier session.
            if (this.GetPatientContext() != null)
            {
                this.GetPatientContext().Clear();
                this.GetPatientContext().IsLogin = false;
            }

            // A 400 ms pause keeps the landing image visible before moving on.
            await DSAsyncHelper.SleepAsync(400);

            // In cloud mode the login view is shown and the method returns before IsViewLoaded is
            // set.
            if (this.GetAppSettingInt("Cloud") > 0)
            {
                await new DTFrLogin().Show(this);
                return;
            }
            else
            {
                // An unregistered offline install shows a message and closes this view.
                if (await this.GetAppContext().IsRegistered() <= 0)
                {
                    await DSMessageBox.Show(this, this.GetText("Software has not been registered."));
                    await this.Close();
                    return;
                }
            }

            // The view is marked loaded only after the registration check has passed.
            this.IsViewLoaded = 2;
        }
        #endregion
    }
}
