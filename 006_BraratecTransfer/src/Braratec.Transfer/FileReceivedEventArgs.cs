/*
 * Event data carrying the path of a received file.
 */
namespace Braratec.Transfer;

public sealed class FileReceivedEventArgs : EventArgs
{
    public FileReceivedEventArgs(string filePath)
    {
        FilePath = filePath;
    }

    public string FilePath { get; }
}
