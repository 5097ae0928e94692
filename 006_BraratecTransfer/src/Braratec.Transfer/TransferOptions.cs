/*
 * Static process-wide settings. TransferService writes the directory and Wi-Fi name and password,
 * which start empty; the ping address has a default.
 */
namespace Braratec.Transfer
{
    public static class TransferOptions
    {
        public static string TransferDirectory { get; set; } = string.Empty;
        public static string WifiName { get; set; }=string.Empty;
        public static string WifiPassword { get; set; }=string.Empty;
        /// <summary>
        /// 检查是否联网时 ping 的地址（QuickShareModel.CheckNetwork）
        /// </summary>
        public static string InternetCheckAddress { get; set; } = "8.8.8.8";
    }


}
