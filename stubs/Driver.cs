// Stand-in for the device driver library, which can't be had here: ServiceLogger only reads the file version of its assembly.
namespace RIE.Easykey.NetManager.Driver
{
    public class RieDriver
    {
    }
}
