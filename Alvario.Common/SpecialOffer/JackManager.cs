/*
 * Reports activation by calling a delegate found in the activation framework; a missing delegate,
 * a result other than 1, or an exception thrown inside the try all count as not activated.
 * GetTotalApplicationLaunches passes through the launch total.
 */
using Alvario.Common;
using System;
using ElbeTor.DalriTor.API;

namespace Alvario.Common.SpecialOffer;

public class JackManager
{
    public virtual bool IsActivated()
    {
        MiroTraCmpc.Current.CheckMiroTra();
        try
        {
            var func = ActivationFramework.Current.FindDelegate(DelegateType.IsActivated) as Func<int>;

            if (func != null && func() == 1)
            {
                return true;
            }
        }
        catch
        {
        }

        return false;
    }

    public virtual int GetTotalApplicationLaunches()
    {
        return MiroTraCmpc.Current.GetAppLaunchTotal();
    }

}
