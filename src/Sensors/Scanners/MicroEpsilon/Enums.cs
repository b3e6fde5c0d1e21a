namespace Sensors.Scanners.MicroEpsilon
{
    /// <summary>
    /// Typy rozhranní dostupné pro připojení skeneru.
    /// </summary>
    public enum InterfaceType
    {
        /// <summary>
        /// Neznámý typ.
        /// </summary>
        INTF_TYPE_UNKNOWN = 0,

        /// <summary>
        /// Sériové rozhraní RS422.
        /// </summary>
        INTF_TYPE_SERIAL = 1,

        /// <summary>
        /// Rozhraní FireWire.
        /// </summary>
        INTF_TYPE_FIREWIRE = 2,

        /// <summary>
        /// Rozhraní ETHERNET.
        /// </summary>
        INTF_TYPE_ETHERNET = 3,
    }

    /// <summary>
    /// Módy intenzity laserového paprsku.
    /// </summary>
    public enum LaserModes
    {
        /// <summary>
        /// Laser je zhasnutý.
        /// </summary>
        OFF = 0,

        /// <summary>
        /// Laser svítí v polovičním výkonu.
        /// </summary>
        HALF = 1,

        /// <summary>
        /// Laser svítí v plném výkonu.
        /// </summary>
        FULL = 2,
    }

    /// <summary>
    /// Povolené rozsahy naměřených hodnot.
    /// </summary>
    public enum XRanges
    {
        /// <summary>
        /// +/-4 (mm) rozsah.
        /// </summary>
        PLUSMINUS_4 = 1,

        /// <summary>
        /// +/-5 (mm) rozsah.
        /// </summary>
        PLUSMINUS_5 = 2,

        /// <summary>
        /// +/-10 (mm) rozsah.
        /// </summary>
        PLUSMINUS_10 = 3,

        /// <summary>
        /// +/-20 (mm) rozsah.
        /// </summary>
        PLUSMINUS_20 = 4,

        /// <summary>
        /// +/-40 (mm) rozsah.
        /// </summary>
        PLUSMINUS_40 = 5,

        /// <summary>
        /// +/-50 (mm) rozsah.
        /// </summary>
        PLUSMINUS_50 = 6,

        /// <summary>
        /// +/-100 (mm) rozsah.
        /// </summary>
        PLUSMINUS_100 = 7,
    }

    /// <summary>
    /// Typy spuštění měřícího callbacku.
    /// </summary>
    public enum CallbackType
    {
        /// <summary>
        /// Volacní konvence STD_CALL.
        /// </summary>
        STD_CALL = 0,

        /// <summary>
        /// Volací konvence C_DECL.
        /// </summary>
        C_DECL = 1,
    }

    /// <summary>
    /// Typy přenášených profilů na PC.
    /// </summary>
    public enum TransferProfileType
    {
        /// <summary>
        /// Běžný přenos.
        /// </summary>
        NORMAL_TRANSFER = 0,

        /// <summary>
        /// Kompletní profil je odeslán až po uložení - detekci okraje.
        /// </summary>
        SHOT_TRANSFER = 1,

        /// <summary>
        /// Běžný přenos v režimu kontejneru (tj. s profilem jsou odesílány i informace extra).
        /// </summary>
        NORMAL_CONTAINER_MODE = 2,

        /// <summary>
        /// Přenos v režimu SHOT (viz SHOT_TRANSFER), avšak odesílány jsou i informace extra, odeslány jsou až po uložení - detekci okraje.
        /// </summary>
        SHOT_CONTAINER_MODE = 3,

        /// <summary>
        /// Nepřenášet profily (pouze Scan(Time)Available a WAIT).
        /// </summary>
        NONE_TRANSFER = 4,
    }

    /// <summary>
    /// Vybrané filtry pro data profilu.
    /// </summary>
    public enum NumSamples
    {
        /// <summary>
        /// Vypne FIR filter.
        /// </summary>
        DISABLE_FILTER = 0,

        /// <summary>
        /// Použije FIR filter 3. řádu.
        /// </summary>
        SAMPLES_3 = 1,

        /// <summary>
        /// Použije FIR filter 5. řádu.
        /// </summary>
        SAMPLES_5 = 2,

        /// <summary>
        /// Použije FIR filter 7. řádu.
        /// </summary>
        SAMPLES_7 = 3
    }
}
