/*
 * Contract for a transfer window: set the WLAN credentials and directory, then show it modelessly
 * or modally.
 */
using System;

namespace Braratec.Shared.Interfaces
{
    public interface ITransferService
    {
        void SetWlanInfo(string ssid, string password);
        void SetDirectory(string directory);
        void Show(nint? parentId);


        void ShowDialog(nint? parentId);
    }
}
