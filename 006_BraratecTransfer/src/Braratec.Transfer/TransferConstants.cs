/*
 * Holds fixed sizes and mode names for transfers; the mode names are plain string constants, not
 * an enum.
 */
namespace Braratec.Transfer
{
    public static class TransferConstants
    {
        public const int MaxConcurrentTransfers = 1;

        /// <summary>
        /// 1,048,576 bytes, which is 64 times BinaryFrameSize.
        /// </summary>
        public const int ChunkSize = 1024 * 1024;

        public const int BinaryFrameSize = 16 * 1024;    // 16KB
        public const int Base64ChunkSize = 64 * 1024;    // 64KB
    }

    public static class TransferMode
    {
        public const string Chunked = "chunked";
        public const string Base64 = "base64";
        public const string Binary = "binary";
    }
}
