namespace Sensors.Scanners.MicroEpsilon
{
    /// <summary>
    /// Jeden bod profilu: X a Z (mm), maximum jako intenzita a šířka odrazu.
    /// </summary>
    public struct XZpoint
    {
        public readonly double X;
        public readonly double Z;
        public readonly ushort Intensity;
        public readonly ushort Width;

        public XZpoint(double x, double z, ushort maximum, ushort width)
        {
            X = x;
            Z = z;
            Intensity = maximum;
            Width = width;
        }
    }

    /// <summary>
    /// Typ skeneru hlášený ovladačem; LLT25 (0) znamená "ještě nenačteno".
    /// </summary>
    public enum ScannerType
    {
        LLT25 = 0,
    }

    /// <summary>
    /// Formát dat profilu předávaný ovladači.
    /// </summary>
    public enum ProfileConfig
    {
        /// <summary>
        /// Čtvrtinový profil, 16 bajtů na bod.
        /// </summary>
        QUARTER_PROFILE = 1,
    }
}
