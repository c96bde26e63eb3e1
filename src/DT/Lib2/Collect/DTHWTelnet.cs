/*
 * Telnet negotiation bytes: IAC, the four option verbs, and option code 3 for suppress-go-ahead.
 */
namespace GALRALIX.DT.Lib2.Collect
{
    internal enum DTHWTelnetConnectVerbs
    {
        WILL = 251,
        WONT = 252,
        DO = 253,
        DONT = 254,
        IAC = 255
    }

    internal enum DTHWTelnetConnectOptions
    {
        SGA = 3
    }
}
