/*
 * Names three license operations: Activate is 0, Validate 1, Deactivate 2.
 */
using System.Windows;
using ElbeTor.VelvoDor;
using Newtonsoft.Json.Linq;

namespace ElbeTor.DalriTor.InternetHelper
{
    enum DataHelperActions
    {
        Activate,
        Validate,
        Deactivate,
    }
}
