/*
 * Declares the contract the application uses to drive a laser profile scanner: connect over
 * Ethernet, start and stop measurement, read each profile as an array of XZpoint values, and
 * disconnect. Sensor settings are exposed as get/set properties typed with the enums from
 * Enums.cs beside it, and two events signal when the link opens and closes.
 */
using System;

namespace Sensors.Scanners.MicroEpsilon
{
    /// <summary>
    /// Only an Ethernet connect method is declared, even though InterfaceType also lists serial and
    /// FireWire, so an implementation is reached only through ConnectETH.
    /// </summary>
    public interface IscanCONTROL
    {
        /// <summary>
        /// Připojí se na nastavenou IP adresu profilsenzoru a spustí přenos dat na PC.
        /// </summary>
        /// <param name="IPaddress"> IP adresa skeneru, např. "192.168.1.10"</param>
        /// <returns> TRUE při uspěšném připojení</returns>
        bool ConnectETH(string IPaddress);

        /// <summary>
        /// Spustí přenos v nastaveném režimu.
        /// </summary>
        /// <returns> TRUE při uspěšném spuštění.</returns>
        bool StartMeas();

        /// <summary>
        /// Zastaví měření.
        /// </summary>
        bool StopMeas();

        /// <summary>
        /// Ukončí spojení
        /// </summary>
        /// <returns>TRUE when link was closed</returns>
        bool Disconnect();

        /// <summary>
        /// Zachytává profil, případně profil se sadou dat v režimu kontejneru.
        /// </summary>
        XZpoint[] GetValues();

        /// <summary>
        /// Indicates whether the profilesensor is connected.
        /// </summary>
        bool Connected { get; }

        /// <summary>
        /// Intenzita výstupního laserového paprsku skeneru.
        /// </summary>
        LaserModes LaserPower { set; get; }

        /// <summary>
        /// Index rozlišení profilsenzoru.
        /// </summary>
        uint Resolution { set; get; }

        /// <summary>
        /// Doba expozice.
        /// </summary>
        uint ShutterTime { set; get; }

        /// <summary>
        /// Doba nečinnosti mezi profily.
        /// </summary>
        uint IdleTime { set; get; }

        /// <summary>
        /// Práh odrazivosti.
        /// </summary>
        uint ReflectionThreshold { set; get; }

        /// <summary>
        /// Filtr neplatných bodů.
        /// </summary>
        bool InvalidPointsFilter { set; get; }

        /// <summary>
        /// Status of automatic exposure (True = AOS enabled).
        /// </summary>
        bool AutoShutter { set; get; }

        /// <summary>
        /// Rozsah naměřených hodnot.
        /// </summary>
        XRanges XRange { set; get; }

        /// <summary>
        /// Vyhlazování profilu mediánem.
        /// </summary>
        NumSamples MedianFilter { set; get; }

        /// <summary>
        /// Vyhlazování profilu průměrem.
        /// </summary>
        NumSamples AverageFilter { set; get; }
        /// <summary>
        /// Plain EventHandler carries no connection details, so handlers must query Connected or
        /// the properties.
        /// </summary>
        event EventHandler OnConnected;
        event EventHandler OnClosed;
    }
}
