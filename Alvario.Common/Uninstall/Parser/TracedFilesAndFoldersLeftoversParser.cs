using Newtonsoft.Json;
using Alvario.Common.GZip;
using Alvario.Common.Uninstall.Data;
using Alvario.Common.Uninstall.Leftovers;
using Alvario.Infrastructure.Uninstall.Leftovers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Alvario.Common.Uninstall.Parser
{
    /// <summary>
    /// Reads one program's traced files and folders and turns them into leftover items.
    /// </summary>
    public class TracedFilesAndFoldersLeftoversParser : TracedLeftoversDataParser
    {
        public TracedFilesAndFoldersLeftoversParser(ApplicationDataEntity applicationDataEntity, CancellationToken cancellationToken) : base(applicationDataEntity, cancellationToken)
        { }

        /// <summary>
        /// The stored data is decompressed, then Base64-decoded to UTF-8 JSON. Items are produced
        /// lazily, so aliases resolve and cancellation is checked only while the caller enumerates.
        /// An unknown alias yields an item with an empty path.
        /// </summary>
        public override IEnumerable<ILeftoverItemModel> GetTracedInfo()
        {
            _cancellationToken.ThrowIfCancellationRequested();

            var readyForDeser = StringCompressor.DecompressString(_applicationDataEntity.FileOrFolderItemsData);
            readyForDeser = ConvertFromBase64Encode(readyForDeser);

            var deserializedItems = JsonConvert.DeserializeObject<List<FilesDataModelBase>>(readyForDeser);

            _cancellationToken.ThrowIfCancellationRequested();
            return deserializedItems.Select(deserializedItem => 
            {
                _cancellationToken.ThrowIfCancellationRequested();

                string realPath = TracedAliasMatcher.ReplaceAliasToRealPath(deserializedItem.CutItemPath);
                return new LeftoverItemModel(realPath, realPath, true);
            });
        }


        /// <summary>
        /// Keeps only paths that exist now as a file or folder. Any exception drops just that item.
        /// The result is a list, so source is enumerated once.
        /// </summary>
        public override IEnumerable<ILeftoverItemModel> ValidateItems(IEnumerable<ILeftoverItemModel> source)
        {
            List<ILeftoverItemModel> validItems = new List<ILeftoverItemModel>();
            foreach (var traceItem in source)
            {
                _cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    if (File.Exists(traceItem.Path) || Directory.Exists(traceItem.Path))
                    {
                        validItems.Add(traceItem);
                    }
                }
                catch { }
            }

            return validItems;
        }

        /// <summary>
        /// Each existing folder is replaced by itself plus its whole tree. Other items pass through
        /// unchanged.
        /// </summary>
        public override IEnumerable<ILeftoverItemModel> PopulateTracedChilds(IEnumerable<ILeftoverItemModel> source)
        {
            List<ILeftoverItemModel> items = new List<ILeftoverItemModel>();
            foreach (var traceItem in source)
            {
                if(Directory.Exists(traceItem.Path))
                {
                    items.AddRange(EnumerateDirectoriesAndFilesList(traceItem.Path));
                    continue;
                }

                items.Add(traceItem);
            }

            // Items repeat when traced folders nest. Only the first per Id is kept, and GroupBy
            // keeps first-seen order.
            items = items.GroupBy(item => item.Id)
                .Select(res => res.First()).ToList();

            return items;
        }

        /// <summary>
        /// Walks breadth-first with a queue, so deep trees don't grow the call stack. Results are
        /// lazy, and cancellation is checked once per folder.
        /// </summary>
        private IEnumerable<ILeftoverItemModel> EnumerateDirectoriesAndFilesList(string rootFolderPath)
        {
            Queue<string> directories = new Queue<string>();

            directories.Enqueue(rootFolderPath);

            while (directories.Count > 0)
            {
                _cancellationToken.ThrowIfCancellationRequested();

                DirectoryInfo folder = new DirectoryInfo(directories.Dequeue());
                // A folder is yielded before it is read, so an unreadable folder is still
                // listed, without its contents.
                yield return new LeftoverItemModel(folder.FullName, folder.FullName, true);

                FileInfo[] files;
                try
                {
                    files = folder.GetFiles();
                }
                catch (Exception)
                {
                    continue;
                }

                foreach (FileInfo file in files)
                {
                    yield return new LeftoverItemModel(file.FullName, file.FullName, true);
                }

                // If listing subfolders fails, this folder's files are already yielded and only
                // its subtrees are lost.
                try
                {
                    foreach (DirectoryInfo subFolder in folder.GetDirectories())
                    {
                        directories.Enqueue(subFolder.FullName);
                    }
                }
                catch (Exception)
                {
                    continue;
                }
            }
        }
    }
}
