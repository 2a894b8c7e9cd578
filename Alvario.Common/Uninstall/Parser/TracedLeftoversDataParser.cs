using Alvario.Common.GZip; 
using Alvario.Common.Uninstall.Data; 
using Alvario.Infrastructure.Uninstall.Leftovers;
using System; 
using System.Collections.Generic; 
using System.Text; 
using System.Threading; 

namespace Alvario.Common.Uninstall.Parser
{
    /// <summary>
    /// Shared state for traced-leftover parsers: the program's stored data and a cancellation token
    /// checked while parsing.
    /// </summary>
    public abstract class TracedLeftoversDataParser
    {
        protected ApplicationDataEntity _applicationDataEntity;

        protected CancellationToken _cancellationToken;

        public TracedLeftoversDataParser(ApplicationDataEntity applicationDataEntity, CancellationToken cancellationToken)
        {
            _applicationDataEntity = applicationDataEntity ; 
            _cancellationToken = cancellationToken; 
        }

        public abstract IEnumerable<ILeftoverItemModel> GetTracedInfo();

        public abstract IEnumerable<ILeftoverItemModel> ValidateItems(IEnumerable<ILeftoverItemModel> source);

        public abstract IEnumerable<ILeftoverItemModel> PopulateTracedChilds(IEnumerable<ILeftoverItemModel> source);

        protected string ConvertToBase64Encode(string source)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(source));
        }

        /// <summary>
        /// Reverses ConvertToBase64Encode. Both use UTF-8, so text round-trips. Invalid Base64
        /// throws FormatException.
        /// </summary>
        protected string ConvertFromBase64Encode(string source)
        {
            var base64EncodedBytes = Convert.FromBase64String(source);
            return Encoding.UTF8.GetString(base64EncodedBytes);
        }
    }
}
