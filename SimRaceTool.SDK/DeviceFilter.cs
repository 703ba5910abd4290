/*
 * Holds a vendor id and product id pair, both starting at zero.
 */
namespace SimRaceTool.SDK
{
    public partial class DeviceFilter
    {
        public int vid = 0;
        public int pid = 0;
    }
}
