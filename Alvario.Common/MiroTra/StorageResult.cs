/*
 * Outcome of a counter write; the default value means failure with value 0.
 */
namespace Alvario.Common.MiroTra
{
    public struct StorageResult
    {
        public bool IsSuccessful { get; set; }
        public int CurrentValue { get; set; }
    }
}
