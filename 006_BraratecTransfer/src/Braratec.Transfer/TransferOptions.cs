namespace Braratec.Transfer
{
    public static class TransferOptions
    {
        public static string TransferDirectory { get; set; } = string.Empty;
        public static string WifiName { get; set; }=string.Empty;
        public static string WifiPassword { get; set; }=string.Empty;
    }


}
