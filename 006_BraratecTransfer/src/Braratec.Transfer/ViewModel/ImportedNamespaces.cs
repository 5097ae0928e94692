// TransferViewModel imports these two namespaces; their former types now live in Braratec.Transfer
// (DeviceService, DiscoveredDevice, QrcodeHelper), so they are declared here empty.
namespace MakaretuDevice { }

namespace Braratec.Transfer.QRCoder { }
