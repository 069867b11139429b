/*
 * Each command packs four lower-case ASCII letters into an int, with the first letter in the
 * lowest byte, so the value's little-endian bytes spell the name.
 */
namespace Valrolor.ValveAndPumpConfigurationSoftware.Devices.Features.CommandLine
{
    public enum BootLoaderCommandSpecifier
    {
        /// <summary>
        /// 024 is decimal 24, since C# has no octal literals; Init works out to 0x74696E69.
        /// </summary>
        Init = (int)('t' << 024 | 'i' << 016 | 'n' << 008 | 'i'),
        Copy = (int)('y' << 024 | 'p' << 016 | 'o' << 008 | 'c'),
        Save = (int)('e' << 024 | 'v' << 016 | 'a' << 008 | 's'),
        Stop = (int)('p' << 024 | 'o' << 016 | 't' << 008 | 's'),
        Load = (int)('d' << 024 | 'a' << 016 | 'o' << 008 | 'l'),
        Clrd = (int)('d' << 024 | 'r' << 016 | 'l' << 008 | 'c'),
        Clre = (int)('e' << 024 | 'r' << 016 | 'l' << 008 | 'c'),
        Ccus = (int)('s' << 024 | 'u' << 016 | 'c' << 008 | 'c'),
        Rcus = (int)('s' << 024 | 'u' << 016 | 'c' << 008 | 'r'),
    }
}
