using System;
using ElbeTor.AllaRo;

namespace ElbeTor.DalriTor.API
{
    /// <summary>
    /// Host hooks of the activation dialog: its product logo (an absolute URI, kept in
    /// AllaRoSettings.ApplicationIcon) and the buy action run when the dialog closes unlicensed
    /// after the trial.
    /// </summary>
    public static class CoreSettings
    {
        public static string ProductLogo
        {
            get { return AllaRoSettings.ApplicationIcon; }
            set { AllaRoSettings.ApplicationIcon = value; }
        }

        public static Action BuyFunction { get; set; }
    }
}
