namespace DranoVel.Web.Common.Helper
{
    /// <summary>
    /// This enum is used to set units e.g. KB, MB, PB etc for a size
    /// </summary>
    public enum DigitalSizeUnits
    {
        /// <summary>
        /// Bytes through YB have the values 0 to 8 in ascending order. Byte comes last with 9 and
        /// sits outside that order.
        /// </summary>
        Bytes = 0,
        KB,
        MB,
        GB,
        TB,
        PB,
        EB,
        ZB,
        YB,
        Byte
    }
}
