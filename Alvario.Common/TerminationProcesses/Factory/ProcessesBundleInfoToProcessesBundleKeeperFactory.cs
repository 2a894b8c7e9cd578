/*
 * Turns a flat list of bundle infos into one keeper per distinct BundleInfoKey, and each keeper
 * receives every info that shares that key. Groups keep the order in which each key first appears,
 * and an empty list yields an empty result.
 */
using System.Collections.Generic;
using System.Linq;
using Alvario.Infrastructure.TerminationProcesses;
using Alvario.Infrastructure.TerminationProcesses.MetaData.Interface;

namespace Alvario.Common.TerminationProcesses.Factory;

public class ProcessesBundleInfoToProcessesBundleKeeperFactory
{
    public IList<IProcessesBundleKeeper> CreateProcessesBundleKeepers(IList<IProcessesBundleInfo> processesBundleInfos)
    {
        var bundleInfoGroups = processesBundleInfos.GroupBy(item => item.BundleInfoKey);

        var processesBundleKeepers = new List<IProcessesBundleKeeper>();

        foreach (var bundleInfoGroup in bundleInfoGroups)
        {
            processesBundleKeepers.Add(new ProcessesBundleKeeper(bundleInfoGroup.ToList()));
        }

        return processesBundleKeepers;
    }
}
