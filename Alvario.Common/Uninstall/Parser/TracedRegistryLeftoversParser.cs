/*
 * Turns the compressed registry trace stored on the application data entity into leftover items,
 * checks which of them still exist in the registry, and expands key items into every subkey and
 * value beneath them. GetTracedInfo decompresses the stored text, Base64-decodes it, deserializes
 * it as JSON and maps each record to an item. ValidateItems and PopulateTracedChilds then work on
 * those items using the same cancellation token, which is checked throughout so a long registry
 * walk can stop early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json;
using Alvario.Common.GZip;
using Alvario.Common.RegistryUtilities;
using Alvario.Common.Uninstall.Data;
using Alvario.Common.Uninstall.Leftovers;
using Alvario.Infrastructure.Uninstall.Leftovers;

namespace Alvario.Common.Uninstall.Parser
{
    /// <summary>
    /// Parser for data related with registry trace
    /// </summary>
    public class TracedRegistryLeftoversParser: TracedLeftoversDataParser
    {
        public TracedRegistryLeftoversParser(ApplicationDataEntity applicationDataEntity, CancellationToken cancellationToken):
            base(applicationDataEntity, cancellationToken)
        {
        }

        public override IEnumerable<ILeftoverItemModel> GetTracedInfo()
        {
            _cancellationToken.ThrowIfCancellationRequested();

            // The steps must run in this order because the stored data is compressed text whose
            // content is Base64-encoded JSON.
            string encodedJsonString = _applicationDataEntity.RegestryItemsData.DecompressString();
            
            string decodedJsonString = ConvertFromBase64Encode(encodedJsonString);

            var deserializedData = JsonConvert.DeserializeObject<List<RegistryDataModelBase>>(decodedJsonString);

            _cancellationToken.ThrowIfCancellationRequested();

            // The query is lazy, so records are mapped only when the caller enumerates it, and the
            // per-item cancellation check runs at that point.
            return from deserializedItem in deserializedData 
                select GetLeftoverItemFromRegistryModelBase(deserializedItem);
        }

        private LeftoverItemModel GetLeftoverItemFromRegistryModelBase(RegistryDataModelBase deserializedItem)
        {     
            _cancellationToken.ThrowIfCancellationRequested();

            string modelName = deserializedItem.Value;
            string modelValueName = deserializedItem.Value;
            // A record naming the registry default value gets the Default label as both its name
            // and its value name.
            if (deserializedItem.Value == RegistryStrings.DefaultValueName)
            {
                modelName = LeftoversListingStrings.Default;
                modelValueName = LeftoversListingStrings.Default;
            }
            else
            {
                // A blank value falls back to the last segment of the key path, so
                // "HKEY_CURRENT_USER\Software\Foo" gets the name "Foo".
                if (string.IsNullOrWhiteSpace(modelName))
                {
                    modelName = deserializedItem.Key.Split('\\').Last();
                }
                if (string.IsNullOrWhiteSpace(modelValueName))
                {
                    // A blank value name becomes null, so ValidateItems checks this item as a key.
                    modelValueName = null;
                }
            }

            return new LeftoverItemModel(modelName, deserializedItem.Key, modelValueName);
        }


        public override IEnumerable<ILeftoverItemModel> ValidateItems(IEnumerable<ILeftoverItemModel> source)
        {
            var resultList = new List<ILeftoverItemModel>();
            foreach (var item in source)
            {
                _cancellationToken.ThrowIfCancellationRequested();
                // Items without a path cannot be looked up and are dropped.
                if (string.IsNullOrEmpty(item.Path)) continue;
              
                if (!string.IsNullOrEmpty(item.ValueName))
                {
                        string valueNameToSearch = item.ValueName;

                        // The Default label is matched without regard to case and turned back into
                        // the empty string, the registry's name for a key's default value.
                        if (item.ValueName.Equals(LeftoversListingStrings.Default, System.StringComparison.OrdinalIgnoreCase))
                        {
                            valueNameToSearch = string.Empty;
                        }


                        if (RegistryHelper.RegistryValueExists(item.Path, valueNameToSearch))
                        {
                            resultList.Add(item);
                        }
                }
                else
                {
                    // is a key
                    if (RegistryHelper.RegistryKeyExists(item.Path))
                    {
                        resultList.Add(item);
                    }
                }
            }

            return resultList;
        }


        public override IEnumerable<ILeftoverItemModel> PopulateTracedChilds(IEnumerable<ILeftoverItemModel> source)
        {
            var items = new List<ILeftoverItemModel>();
            foreach (var item in source)
            {
                if (!item.HasValueName)
                {
                    items.AddRange(EnumerateRegistryKeysAndValues(item.Path));
                }
                else
                {
                    items.Add(item);
                }
            }

            // Keys and values can be reached from more than one source item, so duplicates are
            // grouped by Id and the first occurrence is kept.
            items = items.GroupBy(item => item.Id).Select(res => res.First()).ToList();
            return items;
        }

        private IEnumerable<ILeftoverItemModel> EnumerateRegistryKeysAndValues(string keyToSearch)
        {
            // The queue makes the walk breadth-first: each pass handles one key and queues its
            // subkeys.
            Queue<string> keys = new Queue<string>();
            keys.Enqueue(keyToSearch);
            do
            {
                _cancellationToken.ThrowIfCancellationRequested();

                keyToSearch = keys.Dequeue();

                RegistryKey key = null;

                var name = string.Empty;
                try
                {
                    var subkey = keyToSearch;
                    // The helper returns a key and rewrites the path passed by ref, and that
                    // rewritten path is then opened under the returned key.
                    key = RegistryHelper.GetKeyAndSubkey(ref subkey);
                    key = key.OpenSubKey(subkey);

                    var longName = key.ToString();

                    var index = longName.LastIndexOf('\\');

                    // For "HKEY_CURRENT_USER\Software\Foo" the name is "Foo"; a path with no
                    // backslash, or one ending in a backslash, keeps the full text.
                    name = index > 0 && index + 1 < longName.Length ? longName.Substring(index + 1) : longName;
                    if(key == null)
                        continue;
                }
                catch
                {
                    // Any failure while opening skips this path, and the loop moves on while the
                    // queue still holds paths.
                    continue;
                }

                yield return new LeftoverItemModel(name, key.ToString(), hasValueName: true);

                var valueNames = key.GetValueNames();
                foreach (var valueName in valueNames)
                {
                    var localValueName = valueName;
                    if (string.IsNullOrWhiteSpace(localValueName))
                    {
                        // An unnamed value is listed under the Default label, which ValidateItems
                        // later maps back to the empty name.
                        localValueName = LeftoversListingStrings.Default;
                    }

                    yield return new LeftoverItemModel(localValueName, key.ToString(), localValueName);
                }

               

                string[] subkeyNames = null;
                try
                {
                    subkeyNames = key.GetSubKeyNames();
                    if (subkeyNames == null)
                        continue;
                }
                catch
                {
                    // The open key is released before the loop skips to the next queued path.
                    key.Dispose();
                    continue;
                }

                foreach (var subkeyName in subkeyNames)
                {
                    // Child paths are built from the parent's full name, so later passes can open
                    // them the same way.
                    keys.Enqueue(key + "\\" + subkeyName);
                }
                key.Dispose();
                key = null;
            } while (keys.Count > 0);
        }
    }
}
