/*
 * Tracks download state; None is zero and so the default value.
 */
namespace Braratec.Core.Models;

public enum UpdateDownLoadType
{
    None,
    DownLoading,
    Completed,
    Failed
}
