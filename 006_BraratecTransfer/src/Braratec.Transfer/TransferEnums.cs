/*
 * Lists the stages a transfer passes through and its direction.
 */
namespace Braratec.Transfer
{
    public enum TransferState
    {
        None,
        Wait,
        Trasferring,
        Complated,
        Cancelled,
        Failed
    }

    public enum TransferType
    {
        Send,
        Receive
    }
}
