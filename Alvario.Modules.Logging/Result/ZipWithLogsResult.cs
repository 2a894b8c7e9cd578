/*
 * Pairs a success flag with a path, both set by the constructor.
 */
using System.IO;

namespace Alvario.Modules.Logging.Result
{
	public struct ZipWithLogsResult
	{
		public bool Result;
		public string Path;

		public ZipWithLogsResult(bool result, string path)
		{
			Result = result;
		    Path = path;
		}
	}
}
