// Test shims (not product code): the two WPF calls that the compiled-in Braratec.Transfer protocol
// files make, so they build and run on plain net10.0. Nothing tests these shims.
using System.Collections;

namespace System.Windows.Data
{
    /// <summary>Test shim: WPF's collection synchronisation does nothing without a UI.</summary>
    public static class BindingOperations
    {
        public static void EnableCollectionSynchronization(IEnumerable collection, object lockObject)
        {
        }
    }
}

namespace Braratec.Transfer.Helper
{
    /// <summary>Test shim: the Transfer LanguageHelper lookup returns the key (the Chinese source text).</summary>
    public static class LanguageHelper
    {
        public static string LanguageValue(string key) => key;
    }
}
