namespace SimRaceTool.SDK
{
    /// <summary>
    /// USB identity of a device: vendor id, product id and release number.
    /// Plain holder for vendor, product and release numbers. Nothing here checks their range.
    /// </summary>
    public class DeviceProperties
    {
        public int VendorId { get; set; }
        public int ProductId { get; set; }
        public int ReleaseNumber { get; set; }
    }
}
