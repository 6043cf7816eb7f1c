/*
 * COM result codes stored as unsigned values: 0 and 1 report success, and codes with the top bit
 * set report failure.
 */
namespace Solveto.Win32 {

    public enum HRESULT : uint {
        S_OK = 0x00000000,
        S_FALSE = 0x00000001,
        E_NOTIMPL = 0x80004001,
        E_FAIL = 0x80004005,
        INET_E_RESOURCE_NOT_FOUND = 0x800C0005,
        INET_E_UNKNOWN_PROTOCOL = 0x800C000D
    }

}
