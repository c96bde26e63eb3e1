/*
 * Ties the Xamarin.Forms app lifecycle to the shared MivoNexContext, logging and usage reporting
 * through DTOnline. Start and resume both run AppInitialising, which reloads settings and works
 * out the CLOUD_ONLINE_MODE attribute from stored properties. Sleep saves settings, properties and
 * context data, reports the event, then closes the log. Every lifecycle method reaches the context
 * through GetAppContext.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GALRALIX.DT.DTMobileApp
{
    public partial class App : GALRALIX.Lib.Ctrl.DSApplication
    {
        public App () : base()
        {
            this.InitializeComponent();
            // The first screen is the welcome page, wrapped in a navigation page so later pages
            // can be pushed on top of it.
            MainPage = new Lib2.Ctrl.DTNavigationPage (new Lib2.UI.Home.DTWelcomePage ());
        }

        protected override void OnStart()
        {
            AppInitialising(1);

            GALRALIX.Lib.Utils.DSLog.Log (1, "DT.exe", "Start", "");
            // The start report (code 1) runs on its own thread, so OnStart returns without waiting
            // for the network call.
            GALRALIX.Lib.Utils.DSAsyncHelper.RunAsyncNewThread ( async () => { await Lib2.Utils.DTOnline.G ().SendAppStat (1);} );
        }

        protected override void OnSleep()
        {
            GetAppContext().Settings.Save ();

            // The three awaits run in sequence: properties are saved first, then context data, and
            // only then is code 4 sent.
            GALRALIX.Lib.Utils.DSAsyncHelper.RunSyncNewThread<Task>(async () => {
                await SavePropertiesAsync();
                await Lib2.Base.MivoNexContext.G(this).DataSave ();
                await Lib2.Utils.DTOnline.G(this).SendAppStat(4);

                GetAppContext().GetPropBool("REGKEY", "", "LOGIN_REMEMBER");
            });

            GALRALIX.Lib.Utils.DSLog.Log (1, "DT.exe", "Close", "");
            GALRALIX.Lib.Utils.DSLog.Close ();
        }

        protected override void OnResume()
        {
            AppInitialising (2);
            GALRALIX.Lib.Utils.DSLog.Log (1, "DT.exe" , "Resume", "");
            GALRALIX.Lib.Utils.DSAsyncHelper.RunAsyncNewThread ( async () => { await Lib2.Utils.DTOnline.G ().SendAppStat (10);} );
        }

        private void AppInitialising (int mode)
        {
             // Only a cold start (mode 1) clears the saved password when remember-login is off; a
             // resume keeps it.
             if ((mode == 1) && (!GetAppContext().GetPropBool("REGKEY", "", "LOGIN_REMEMBER")))
            {
                   GetAppContext().SetPropString("VAL", "", "LOGIN_PASSWORD", "");

            }
     
            
            Proc.DTProc .Set("PROC_KEY_PLACEHOLDER");

            //set log level
            GALRALIX.Lib.Utils.DSLog.SetLogLevel ((int) GetAppContext().GetDTPropDataInt ("OPT_LOG"), "LOG_KEY_PLACEHOLDER");

            GetAppContext().Settings.Load ();
            
                   
            if (GetAppContext().GetPropBool("REGKEY", "", "CLOUD_ONLINE_MODE", ""))
            {
                GetAppContext().SetPropString("ATTR", "", "CLOUD_ONLINE_MODE", "Y");
            }
            else if ((!GetAppContext().GetPropBool("REGKEY", "", "CLOUD_ONLINE_MODE", "")) && 
                (GetAppContext().GetDTPropDataInt("CLOUD_ONLINE_MODE") == 0))
            {
                GetAppContext().SetPropString("ATTR", "", "CLOUD_ONLINE_MODE", "N");
            }



            if (    (GetAppContext().GetPropString("VAL", "", "ONLINEOFFLINE_ENABLED", "Y") != "N") || 
                     (GetAppContext().GetDTPropDataInt("CLOUD_ONLINE_MODE") != 0)  )
            {
                    GetAppContext().SetPropString("ATTR", "", "CLOUD_ONLINE_MODE", "Y");
            }

            if (GetAppContext().GetPropString("Request", "", "online") != null)
            {
                GetAppContext().SetPropString("ATTR", "", "CLOUD_ONLINE_MODE", "Y");
            }
            else if ((GetAppContext().GetPropString("Request", "", "offline") != null) &&
                (GetAppContext().GetDTPropDataInt("CLOUD_ONLINE_MODE") == 0))
            {
                GetAppContext().SetPropString("ATTR", "", "CLOUD_ONLINE_MODE", "N");
            }

        }

        /// <summary>
        /// Virtual, so a derived class can supply a different context for all lifecycle code.
        /// </summary>
        public virtual Lib2.Base.MivoNexContext GetAppContext()
        {
            return (Lib2.Base.MivoNexContext.G ());
        }

    }

}
