/*
 * Serial speeds numbered 1 (115200) to 5 (9600); no member has value 0.
 */
namespace PM5000ET.Core.Types
{
    public enum BaudRates
    {
        B115200 = 1,
        B57600 = 2,
        B38400 = 3,
        B19200 = 4,
        B9600 = 5,
    }
}
