/*
 * Wraps a native scanner driver library through P/Invoke, holding one native device handle per
 * instance. The handle is created lazily on the first connection, made anew when a connection
 * uses another interface type, and released in Dispose. Every
 * connection path goes through one shared procedure that binds the handle to an Ethernet address,
 * serial port or FireWire node and then connects; the static device search uses its own temporary
 * handle. Most settings are bit fields packed into a few device registers, so each setter reads
 * the whole register, changes only its own bits and writes it back. StartMeas enables profile
 * transfer, after which GetValues pulls the latest raw profile and converts it into points;
 * StopMeas, Disconnect and Dispose unwind in that order.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using System.Diagnostics;

namespace Sensors.Scanners.MicroEpsilon
{
    /// <summary>
    /// Property getters and setters are thin pass-throughs that query or write the device on every
    /// access, with three exceptions: Resolution and DeviceType are cached in fields after the
    /// first successful read, and Connected reports a local flag. Errors are written to the debug
    /// output and turned into neutral return values such as 0, false, an empty string or array, or
    /// null, rather than exceptions.
    /// </summary>
    public class scanCONTROL2750 : IscanCONTROL
    {
        /// <summary>
        /// P/Invoke bindings to the native library named by DRIVER_DLL_NAME, plus the register
        /// codes passed as the Function argument of GetFeature and SetFeature; every call takes the
        /// device handle hDevice as pLLT.
        /// </summary>
        private class dllAPI
        {
            /// <summary>
            /// Bit flags in the value returned by ConvertProfile2Values; GetValues requires all
            /// four of X, Z, WIDTH and MAXIMUM to be set before it trusts the converted arrays.
            /// </summary>
            public const uint CONVERT_X = 0x00000800;
            public const uint CONVERT_Z = 0x00001000;
            public const uint CONVERT_WIDTH = 0x00000100;
            public const uint CONVERT_MAXIMUM = 0x00000200;
            /// <summary>
            /// This class uses the FEATURE_ code of each pair for both reading and writing; the
            /// INQUIRY_ codes are declared alongside.
            /// </summary>
            public const uint FEATURE_FUNCTION_SERIAL = 0xF0000410;

            public const uint FEATURE_FUNCTION_LASERPOWER = 0xF0F00824;
            public const uint INQUIRY_FUNCTION_LASERPOWER = 0xF0F00524;

            public const uint FEATURE_FUNCTION_MEASURINGFIELD = 0xF0F00880;
            public const uint INQUIRY_FUNCTION_MEASURINGFIELD = 0xF0F00580;

            public const uint FEATURE_FUNCTION_TRIGGER = 0xF0F00830;
            public const uint INQUIRY_FUNCTION_TRIGGER = 0xF0F00530;

            /// <summary>
            /// Shutter register as used below: exposure time in bits 0-11 and the automatic shutter
            /// flag in bit 24.
            /// </summary>
            public const uint FEATURE_FUNCTION_SHUTTERTIME = 0xF0F0081C;
            public const uint INQUIRY_FUNCTION_SHUTTERTIME = 0xF0F0051C;

            public const uint FEATURE_FUNCTION_IDLETIME = 0xF0F00800;
            public const uint INQUIRY_FUNCTION_IDLETIME = 0xF0F00500;

            public const uint FEATURE_FUNCTION_PROCESSING_PROFILEDATA = 0xF0F00804;

            public const uint INQUIRY_FUNCTION_PROCESSING_PROFILEDATA = 0xF0F00504;

            /// <summary>
            /// One register holds the reflection threshold in bits 0-9, ambient light suppression
            /// in bit 10 and the video filter in bit 11, as decoded by GetThreshAndFilters and its
            /// callers.
            /// </summary>
            public const uint FEATURE_FUNCTION_THRESHOLD = 0xF0F00810;
            public const uint INQUIRY_FUNCTION_THRESHOLD = 0xF0F00510;

            public const uint FEATURE_FUNCTION_MAINTENANCEFUNCTIONS = 0xF0F0088C;
            public const uint INQUIRY_FUNCTION_MAINTENANCEFUNCTIONS = 0xF0F0058C;

            public const uint FEATURE_FUNCTION_ANALOGFREQUENCY = 0xF0F00828;
            public const uint INQUIRY_FUNCTION_ANALOGFREQUENCY = 0xF0F00528;

            public const uint FEATURE_FUNCTION_ANALOGOUTPUTMODES = 0xF0F00820;
            public const uint INQUIRY_FUNCTION_ANALOGOUTPUTMODES = 0xF0F00520;

            public const uint FEATURE_FUNCTION_CMMTRIGGER = 0xF0F00888;
            public const uint INQUIRY_FUNCTION_CMMTRIGGER = 0xF0F00588;

            public const uint FEATURE_FUNCTION_REARRANGEMENT_PROFILE = 0xF0F0080C;
            public const uint INQUIRY_FUNCTION_REARRANGEMENT_PROFILE = 0xF0F0050C;

            /// <summary>
            /// Holds the average filter in bits 0-1, the median filter in bits 2-3, the X range in
            /// bits 4-6 and the invalid points filter in bit 11, as decoded by the filter accessors
            /// below.
            /// </summary>
            public const uint FEATURE_FUNCTION_PROFILE_FILTER = 0xF0F00818;
            public const uint INQUIRY_FUNCTION_PROFILE_FILTER = 0xF0F00518;

            public const uint FEATURE_FUNCTION_RS422_INTERFACE_FUNCTION = 0xF0F008C0;
            public const uint INQUIRY_FUNCTION_RS422_INTERFACE_FUNCTION = 0xF0F005C0;

            public const uint FEATURE_FUNCTION_SATURATION = 0xF0F00814;
            public const uint INQUIRY_FUNCTION_SATURATION = 0xF0F00514;

            public const uint FEATURE_FUNCTION_TEMPERATURE = 0xF0F0082C;
            public const uint INQUIRY_FUNCTION_TEMPERATURE = 0xF0F0052C;

            public const uint FEATURE_FUNCTION_CAPTURE_QUALITY = 0xF0F008C4;
            public const uint INQUIRY_FUNCTION_CAPTURE_QUALITY = 0xF0F005C4;

            public const uint FEATURE_FUNCTION_SHARPNESS = 0xF0F00808;
            public const uint INQUIRY_FUNCTION_SHARPNESS = 0xF0F00508;

            public const uint FEATURE_FUNCTION_PACKET_DELAY = 0x00000D08;



            //Declaration of functions
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_CreateLLTDevice", CallingConvention = CallingConvention.StdCall)]
            public static extern UInt32 CreateLLTDevice(InterfaceType iInterfaceType);
            /// <summary>
            /// Releases the native object behind a handle; Dispose and GetAvailableDevices call it
            /// once they are done with a handle.
            /// </summary>
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_DelDevice", CallingConvention = CallingConvention.StdCall)]
            public static extern int DelDevice(UInt32 pLLT);
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_Connect", CallingConvention = CallingConvention.StdCall)]
            public static extern int Connect(UInt32 pLLT);
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_Disconnect", CallingConvention = CallingConvention.StdCall)]
            public static extern int Disconnect(UInt32 pLLT);
            /// <summary>
            /// Returns nonzero while profile transfer is enabled; Measuring and the lost-connection
            /// check in GetValues both rely on it.
            /// </summary>
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_IsTransferingProfiles", CallingConvention = CallingConvention.StdCall)]
            public static extern int IsTransferingProfiles(UInt32 pLLT);

            /// <summary>
            /// GetAvailableDevices treats the return value as the count of filled leading entries
            /// in pInterfaces, and a negative value as an error code.
            /// </summary>
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_GetDeviceInterfaces", CallingConvention = CallingConvention.StdCall)]
            public static extern int GetDeviceInterfaces(UInt32 pLLT, UInt32[] pInterfaces, int nSize);
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_GetInterfaceType", CallingConvention = CallingConvention.StdCall)]
            public static extern InterfaceType GetInterfaceType(UInt32 pLLT);
            /// <summary>
            /// Binds the handle to a concrete interface before Connect. nInterface is the IP
            /// address packed into a UInt32, the COM port number or the FireWire node ID;
            /// nAdditional is 115200 for serial and 0 otherwise in this class.
            /// </summary>
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_SetDeviceInterface", CallingConvention = CallingConvention.StdCall)]
            public static extern int SetDeviceInterface(UInt32 pLLT, UInt32 nInterface, int nAdditional);
            /// <summary>
            /// GetDeviceName below passes null and 0 for the vendor buffer and reads only the
            /// device name.
            /// </summary>
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_GetDeviceName", CallingConvention = CallingConvention.StdCall)]
            public static extern int GetDeviceName(UInt32 pLLT, byte[] pDevName, int nDevNameSize, byte[] pVendName, int nVenNameSize);
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_GetLLTType", CallingConvention = CallingConvention.StdCall)]
            public static extern int GetLLTType(UInt32 pLLT, ref ScannerType ScannerType);
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_GetLLTVersions", CallingConvention = CallingConvention.StdCall)]
            public static extern int GetLLTVersions(UInt32 pLLT, ref UInt32 DSP, ref UInt32 FPGA1, ref UInt32 FPGA2);
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_TranslateErrorValue", CallingConvention = CallingConvention.StdCall)]
            public static extern int TranslateErrorValue(UInt32 pLLT, int ErrorValue, byte[] pString, int nStringSize);
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_GetResolutions", CallingConvention = CallingConvention.StdCall)]
            public static extern int GetResolutions(UInt32 pLLT, UInt32[] pValue, int nSize);

            /// <summary>
            /// Reads or writes one whole 32-bit register; every caller in this class treats OK as
            /// success and reports any other value as an error.
            /// </summary>
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_GetFeature", CallingConvention = CallingConvention.StdCall)]
            public static extern int GetFeature(UInt32 pLLT, UInt32 Function, ref UInt32 pValue);
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_SetFeature", CallingConvention = CallingConvention.StdCall)]
            public static extern int SetFeature(UInt32 pLLT, UInt32 Function, UInt32 Value);

            /// <summary>
            /// Changing the resolution changes the number of points per profile, which sizes every
            /// buffer in GetValues, so the cached resolution field has to follow it.
            /// </summary>
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_SetResolution", CallingConvention = CallingConvention.StdCall)]
            public static extern int SetResolution(UInt32 pLLT, UInt32 Value);
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_GetResolution", CallingConvention = CallingConvention.StdCall)]
            public static extern int GetResolution(uint pLLT, ref UInt32 Value);
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_SetProfileConfig", CallingConvention = CallingConvention.StdCall)]
            public static extern int SetProfileConfig(UInt32 pLLT, ProfileConfig Value);
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_TransferProfiles", CallingConvention = CallingConvention.StdCall)]
            public static extern int TransferProfiles(UInt32 pLLT, TransferProfileType TransferProfileType, int nEnable);

            /// <summary>
            /// Decodes a raw profile buffer into per-point arrays; GetValues sizes each non-null
            /// array to Resolution entries and reads the returned CONVERT_ flags to see which
            /// arrays were filled.
            /// </summary>
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_ConvertProfile2Values", CallingConvention = CallingConvention.StdCall)]
            public static extern int ConvertProfile2Values(UInt32 pLLT, Byte[] pProfile, UInt32 nResolution, ProfileConfig ProfileConfig, ScannerType ScannerType, uint nReflection, int nConvertToMM,
                                                                           UInt16[] pWidth, UInt16[] pMaximum,
                                                                           UInt16[] pThreshold, double[] pX, double[] pZ,
                                                                           uint[] pM0, UInt32[] pM1);

            /// <summary>
            /// Copies the newest profile into pBuffer and also fills pLostProfiles; GetValues
            /// treats a return equal to the buffer length as success.
            /// </summary>
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_GetActualProfile", CallingConvention = CallingConvention.StdCall)]
            public static extern int GetActualProfile(UInt32 pLLT, Byte[] pBuffer, UInt32 nBuffersize, ProfileConfig ProfileConfig, ref uint pLostProfiles);
            [DllImport(DRIVER_DLL_NAME, EntryPoint = "s_Timestamp2TimeAndCount", CallingConvention = CallingConvention.StdCall)]
            public static extern int Timestamp2TimeAndCount(byte[] pBuffer, ref double dTimeShutterOpen,
                                                                         ref double dTimeShutterClose, ref uint uiProfileCount);
        }
        /// <summary>
        /// Status codes of the driver. The code compares results against OK, so the other
        /// positive codes are handled as failures too.
        /// </summary>
        public class ReturnValues
        {

            public const int DEVICE_NAME_NOT_SUPPORTED = 4;
            /** The packet size got changed (certain features have been changed; i.e. Resolution) */
            public const int PACKET_SIZE_CHANGED = 3;
            /** The container height got changed; notification not further used, only for backwards compatibility */
            public const int CONTAINER_MODE_HEIGHT_CHANGED = 2;
            /** Call succeeded */
            public const int OK = 1;
            /** Functionality is not available */
            public const int NOT_AVAILABLE = 0;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int SR_FuncCB(IntPtr srCam, uint msg, uint param, string data);

        /// <summary>
        /// Asks the driver on each call; the answer depends on the interface type the handle was
        /// created with.
        /// </summary>
        InterfaceType GetInterfaceType()
        {
            return dllAPI.GetInterfaceType(hDevice);
        }




        // common procedure for all types of connection
        bool ConnectionProcedure(InterfaceType Interface, uint parameter1, Int32 parameter2)
        {
            int retVal = 0;
            // Refuses a second connect without touching the handle, so callers must Disconnect
            // before switching to another address or interface.
            if (Connected)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Already connected");
                return false;
            }

            // The native object is created once per instance and interface type and reused across
            // reconnects over the same interface; a connect over another interface, or after
            // Dispose zeroed hDevice, creates a fresh one.
            if (hDevice != 0 && GetInterfaceType() != Interface)
            {
                dllAPI.DelDevice(hDevice);
                hDevice = 0;
            }
            if (hDevice == 0)
            {
                hDevice = dllAPI.CreateLLTDevice(Interface);
                if (hDevice == 0)
                {
                    System.Diagnostics.Debug.WriteLine("scanCONTROL: Error during creating LLT object");
                    return false;
                }
            }
            // Must come before Connect; parameter1 is the packed IP, COM port or node ID from the
            // public connect methods.
            retVal = dllAPI.SetDeviceInterface(hDevice, parameter1, parameter2);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when applying IP address/Node ID/COM number");
                return false;
            }
            retVal = dllAPI.Connect(hDevice);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when connecting");
                return false;
            }
            // A device reporting X range 0 gets DEFAULT_XRANGE written. A failed filter read also
            // returns 0 and leads to the same write. This runs before isConnected is set, so
            // OnConnected handlers already see the adjusted range.
            if (GetXRange() == 0)
                SetXRange(DEFAULT_XRANGE);
            // Reached only after every step succeeded; on an earlier failure the created handle
            // stays in hDevice for the next attempt.
            isConnected = true;
            OnConnected?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Reads the shared threshold and filter register whole. It returns 0 on failure, so a
        /// setter that follows writes zeros into the bits it did not mean to change.
        /// </summary>
        private UInt32 GetThreshAndFilters()
        {
            int retVal = 0;
            uint threshAndFilters = 0;
            retVal = dllAPI.GetFeature(hDevice, dllAPI.FEATURE_FUNCTION_THRESHOLD, ref threshAndFilters);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when reading Threshold property");
                return 0;
            }
            return threshAndFilters;
        }

        /// <summary>
        /// Bit 10 (0x400) of the threshold register.
        /// </summary>
        bool GetAmbientLight()
        {
            return (GetThreshAndFilters() & 0x00000400) != 0;
        }
        /// <summary>
        /// Read-modify-write that keeps the threshold and video filter bits and changes only bit
        /// 10; 0xFFFFFBFF is the complement of 0x400.
        /// </summary>
        void SetAmbientLight(bool enable)
        {
            int retVal = 0;
            uint data = GetThreshAndFilters();
            if (enable)
                data |= 0x00000400;
            else
                data &= 0xFFFFFBFF;
            retVal = dllAPI.SetFeature(hDevice, dllAPI.FEATURE_FUNCTION_THRESHOLD, data);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when writing Ambient light supression property");
            }
        }

        /// <summary>
        /// Bit 11 (0x800) of the threshold register.
        /// </summary>
        bool GetVideoFilter()
        {
            return (GetThreshAndFilters() & 0x00000800) != 0;
        }
        /// <summary>
        /// Same read-modify-write as SetAmbientLight but on bit 11; 0xFFFFF7FF is the complement of
        /// 0x800.
        /// </summary>
        void SetVideoFilter(bool enable)
        {
            int retVal = 0;
            uint data = GetThreshAndFilters();
            if (enable)
                data |= 0x00000800;
            else
                data &= 0xFFFFF7FF;
            retVal = dllAPI.SetFeature(hDevice, dllAPI.FEATURE_FUNCTION_THRESHOLD, data);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when writing Video filter property");
            }
        }

        /// <summary>
        /// Low 10 bits, so the result ranges from 0 to 1023.
        /// </summary>
        uint GetThreshold()
        {
            return GetThreshAndFilters() & 0x000003FF;
        }
        /// <summary>
        /// Clears bits 0-9 and inserts the new value masked to 10 bits, leaving both filter bits as
        /// read. Example: register 0xC80 and threshold 0x1FF give 0xC00 | 0x1FF = 0xDFF; a
        /// threshold of 1024 (0x400) is masked to 0.
        /// </summary>
        void SetThreshold(uint threshold)
        {
            int retVal = 0;
            uint data = GetThreshAndFilters();
            data &= 0xFFFFFC00;
            data |= (threshold & 0x000003FF);
            retVal = dllAPI.SetFeature(hDevice, dllAPI.FEATURE_FUNCTION_THRESHOLD, data);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when writing Threshold property");
            }
        }
        /// <summary>
        /// Bit 24 (0x01000000) of the shutter register; a failed read reports false.
        /// </summary>
        bool GetAutoShutter()
        {
            int retVal = 0;
            uint autoShutter = 0;
            retVal = dllAPI.GetFeature(hDevice, dllAPI.FEATURE_FUNCTION_SHUTTERTIME, ref autoShutter);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when reading Automatic shutter property");
                return false;
            }
            return (autoShutter & 0x01000000) != 0;
        }

        /// <summary>
        /// Starts from ShutterTime, which holds only bits 0-11, so the written value is the
        /// exposure time plus bit 24, and every other bit of the register goes out as zero.
        /// Example: a time of 100 (0x64) with value true writes 0x01000064. 0xFEFFFFFF is the
        /// complement of bit 24.
        /// </summary>
        void SetAutoShutter(bool value)
        {
            int retVal = 0;
            uint newData = ShutterTime;
            if (value)
                newData |= 0x01000000;
            else
                newData &= 0xFEFFFFFF;
            retVal = dllAPI.SetFeature(hDevice, dllAPI.FEATURE_FUNCTION_SHUTTERTIME, newData);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when writing Automatic shutter property");
            }
        }
        /// <summary>
        /// Masks to bits 0-11, so the reported time ranges from 0 to 4095 and the auto flag in bit
        /// 24 is stripped.
        /// </summary>
        uint GetShutterTime()
        {
            int retVal = 0;
            uint shutterTime = 0;
            retVal = dllAPI.GetFeature(hDevice, dllAPI.FEATURE_FUNCTION_SHUTTERTIME, ref shutterTime);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when reading Shutter time property");
                return 0;
            }
            return shutterTime & 0x00000FFF;
        }

        /// <summary>
        /// Reads AutoShutter from the device first and carries its bit 24 over, so changing the
        /// time does not switch automatic exposure on or off. value itself is not masked to 12 bits
        /// here; only bit 24 is overridden.
        /// </summary>
        void SetShutterTime(uint value)
        {
            int retVal = 0;
            uint newData = value;
            if (AutoShutter)
                newData |= 0x01000000;
            else
                newData &= 0xFEFFFFFF;
            retVal = dllAPI.SetFeature(hDevice, dllAPI.FEATURE_FUNCTION_SHUTTERTIME, newData);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when writing Shutter time property");
            }
        }

        /// <summary>
        /// Masked to bits 0-11 on read, while SetIdleTime writes its value unmasked as the whole
        /// register.
        /// </summary>
        uint GetIdleTime()
        {
            int retVal = 0;
            uint idleTime = 0;
            retVal = dllAPI.GetFeature(hDevice, dllAPI.FEATURE_FUNCTION_IDLETIME, ref idleTime);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when reading Idle time property");
                return 0;
            }
            return idleTime & 0x00000FFF;
        }

        void SetIdleTime(uint value)
        {
            int retVal = 0;
            retVal = dllAPI.SetFeature(hDevice, dllAPI.FEATURE_FUNCTION_IDLETIME, value);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when writing Idle time property");
            }
        }
        /// <summary>
        /// Casts the raw register straight to LaserModes, so a register value with no matching enum
        /// member comes back as that raw number; a failed read reports OFF.
        /// </summary>
        LaserModes GetLaser()
        {
            int retVal = 0;
            uint laserPower = 0;
            retVal = dllAPI.GetFeature(hDevice, dllAPI.FEATURE_FUNCTION_LASERPOWER, ref laserPower);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when reading Laser power property");
                return LaserModes.OFF;
            }

            return (LaserModes)laserPower;
        }

        /// <summary>
        /// Writes the enum's numeric value as the whole register.
        /// </summary>
        void SetLaser(LaserModes mode)
        {
            int retVal = 0;
            retVal = dllAPI.SetFeature(hDevice, dllAPI.FEATURE_FUNCTION_LASERPOWER, (UInt32)mode);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when writing Laser power property");
            }
        }

        /// <summary>
        /// Capacity of the array GetAvailableDevices hands to GetDeviceInterfaces, so at most this
        /// many devices are listed.
        /// </summary>
        public const Int32 MAX_INTERFACE_COUNT = 5;

        /// <summary>
        /// Native device handle. 0 means none has been created or Dispose released it, and
        /// ConnectionProcedure creates one when it sees 0.
        /// </summary>
        UInt32 hDevice = 0;
        /// <summary>
        /// Set only by a successful ConnectionProcedure; cleared by Disconnect, or by GetValues
        /// when transfer has stopped. Connected and IsAlive report it without asking the device.
        /// </summary>
        bool isConnected = false;

        /// <summary>
        /// Cached points per profile; 0 means not yet read, so GetResolution queries the device.
        /// </summary>
        UInt32 resolution = 0;
        /// <summary>
        /// Cached scanner type; GetScannerType queries the driver only when this converts to 0.
        /// </summary>
        ScannerType scannerType = ScannerType.LLT25;

        /// <summary>
        /// Written at connect time when the device reports X range 0.
        /// </summary>
        const XRanges DEFAULT_XRANGE = XRanges.PLUSMINUS_50;
        /// <summary>
        /// Used by Open; it goes through the same parsing as any ConnectETH argument.
        /// </summary>
        const string DEFAULT_IP = "10.0.41.68";
        /// <summary>
        /// Relative path used by every DllImport in dllAPI.
        /// </summary>
        const string DRIVER_DLL_NAME = "Drivers\\ScannerMicroEpsilonSC2750.dll";

        /// <summary>
        /// Returns the cached value when it is nonzero. A failed read returns 0 without caching, so
        /// the next call tries again.
        /// </summary>
        UInt32 GetResolution()
        {
            if (resolution != 0)
                return resolution;
            int retVal = 0;
            UInt32 m_resolution = 0;
            retVal = dllAPI.GetResolution(hDevice, ref m_resolution);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when getting resolution");
                return 0;
            }
            resolution = m_resolution;
            return m_resolution;
        }

        /// <summary>
        /// The cache is updated only when the driver accepts the value, so a rejected value leaves
        /// the old resolution in place for GetValues.
        /// </summary>
        void SetResolution(uint value)
        {
            int retVal = 0;
            retVal = dllAPI.SetResolution(hDevice, value);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when setting resolution");
            }
            else
                resolution = value;
        }

        /// <summary>
        /// On failure it returns LLT25 without caching it, so the query is repeated on the next
        /// call.
        /// </summary>
        ScannerType GetScannerType()
        {
            if ((UInt32)scannerType != 0)
                return scannerType;
            int retVal = 0;
            ScannerType m_scannerType = ScannerType.LLT25;
            retVal = dllAPI.GetLLTType(hDevice, ref m_scannerType);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when getting scanner type");
                return ScannerType.LLT25;
            }
            scannerType = m_scannerType;
            return m_scannerType;
        }

        const int BUFFER_SHORTSTRING_LENGTH = 300; // max length for device name short string and vendor name short string

        /// <summary>
        /// Reads the device name into a BUFFER_SHORTSTRING_LENGTH byte buffer and asks for no
        /// vendor name; returns an empty string on failure.
        /// </summary>
        string GetDeviceName()
        {
            int retVal = 0;
            Byte[] devName = new byte[BUFFER_SHORTSTRING_LENGTH];
            retVal = dllAPI.GetDeviceName(hDevice, devName, BUFFER_SHORTSTRING_LENGTH, null, 0);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when getting scanner name");
                return "";
            }
            // transfrom byte[] to string, ending at the NUL terminator
            int nameLength = Array.IndexOf(devName, (byte)0);
            return System.Text.Encoding.UTF8.GetString(devName, 0, nameLength < 0 ? devName.Length : nameLength);
        }

        /// <summary>
        /// Writes the whole profile filter register, which holds four settings at once; every
        /// filter setter first builds the full value from GetFilterProperty.
        /// </summary>
        bool SetFilterProperty(UInt32 dword)
        {
            int retVal = 0;
            retVal = dllAPI.SetFeature(hDevice, dllAPI.FEATURE_FUNCTION_PROFILE_FILTER, dword);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when writing Profile filter property");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns 0 on failure. 0 decodes as X range 0 with all filters off, so a failed read
        /// looks like an unconfigured device to the getters, and the setters write it back with
        /// only their own bits changed.
        /// </summary>
        UInt32 GetFilterProperty()
        {
            int retVal = 0;
            UInt32 filter = 0;
            retVal = dllAPI.GetFeature(hDevice, dllAPI.FEATURE_FUNCTION_PROFILE_FILTER, ref filter);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when reading Profile filter property");
                return 0;
            }
            return filter;
        }

        /// <summary>
        /// Returns 0 on failure.
        /// </summary>
        private UInt32 GetSerialNumber()
        {
            int retVal = 0;
            UInt32 serNo = 0;
            retVal = dllAPI.GetFeature(hDevice, dllAPI.FEATURE_FUNCTION_SERIAL, ref serNo);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when reading Serial number");
                return 0;
            }
            return serNo;
        }

        /// <summary>
        /// Returns the DSP, FPGA1 and FPGA2 versions in that order, or an empty array on failure,
        /// so callers must check the length before indexing.
        /// </summary>
        private UInt32[] GetLLTVersions()
        {
            int retVal = 0;
            UInt32 DSP = 0, FPGA1 = 0, FPGA2 = 0;
            retVal = dllAPI.GetLLTVersions(hDevice, ref DSP, ref FPGA1, ref FPGA2);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when reading firmware version");
                return new uint[0];
            }
            return new uint[] { DSP, FPGA1, FPGA2 };
        }

        /// <summary>
        /// Bit 11 (0x800) of the filter register; the other filter fields are kept as read.
        /// </summary>
        void SetInvalidPointsFilter(bool enable)
        {
            UInt32 filter = GetFilterProperty();
            if (enable)
                filter |= 0x800;
            else
                filter &= ~0x800U;
            SetFilterProperty(filter);
        }

        bool GetInvalidPointsFilter()
        {
            UInt32 filter = GetFilterProperty();
            return (filter & 0x800) == 0x800;
        }

        /// <summary>
        /// Bits 4-6, giving 0 to 7. Example: register 0x835 gives (0x835 &amp; 0x70) &gt;&gt; 4 =
        /// 3.
        /// </summary>
        XRanges GetXRange()
        {
            UInt32 filter = GetFilterProperty();
            return (XRanges)((filter & 0b1110000) >> 4);
        }

        /// <summary>
        /// Clears bits 4-6 and shifts the range into them. Example: register 0x805 and range 3 give
        /// 0x805 | 0x30 = 0x835.
        /// </summary>
        void SetXRange(XRanges range)
        {
            UInt32 filter = GetFilterProperty();
            filter &= ~0b1110000U;
            filter |= (UInt32)range << 4;
            SetFilterProperty(filter);
        }

        /// <summary>
        /// Bits 2-3. Example: register 0x0E gives (0x0E &amp; 0xC) &gt;&gt; 2 = 3.
        /// </summary>
        NumSamples GetMedianFilter()
        {
            UInt32 filter = GetFilterProperty();
            return (NumSamples)((filter & 0b1100) >> 2);
        }

        /// <summary>
        /// Clears bits 2-3 and ORs in samples shifted left by 2, keeping the average, X range and
        /// invalid points fields.
        /// </summary>
        void SetMedianFilter(NumSamples samples)
        {
            UInt32 filter = GetFilterProperty();
            filter &= ~0b1100U;
            filter |= (UInt32)samples << 2;
            SetFilterProperty(filter);
        }

        /// <summary>
        /// Bits 0-1, read without a shift.
        /// </summary>
        NumSamples GetAverageFilter()
        {
            UInt32 filter = GetFilterProperty();
            return (NumSamples)(filter & 0b11);
        }

        /// <summary>
        /// Clears bits 0-1 and ORs in samples unshifted.
        /// </summary>
        void SetAverageFilter(NumSamples samples)
        {
            UInt32 filter = GetFilterProperty();
            filter &= ~0b11U;
            filter |= (UInt32)samples;
            SetFilterProperty(filter);
        }

        /// <summary>
        /// Packet delay register, read and written whole; returns 0 on failure.
        /// </summary>
        private UInt32 GetPacketDelay()
        {
            int retVal = 0;
            UInt32 packetDelay = 0;
            retVal = dllAPI.GetFeature(hDevice, dllAPI.FEATURE_FUNCTION_PACKET_DELAY, ref packetDelay);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when reading Packet delay property");
                return 0;
            }
            return packetDelay;
        }
        private void SetPacketDelay(UInt32 time)
        {
            int retVal = 0;
            retVal = dllAPI.SetFeature(hDevice, dllAPI.FEATURE_FUNCTION_PACKET_DELAY, time);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when writing Packet delay property");
            }
        }

        /// <summary>
        /// Disconnects first when connected, then deletes the native object and zeroes hDevice, so
        /// a later connect on the same instance creates a new one.
        /// </summary>
        public void Dispose()
        {
            if (Connected)
                Disconnect();
            dllAPI.DelDevice(hDevice);
            hDevice = 0;
        }

        #region OPENING
        /// <summary>
        /// Splits the text on dots and requires exactly four terms; UInt32.Parse throws on a term
        /// that is not a number. Each term is shifted into one byte of the UInt32, with the first
        /// term in the top byte: a first term of 2 contributes 0x02000000 and a last term of 9
        /// contributes 0x09.
        /// </summary>
        public bool ConnectETH(string IPaddress)
        {
            // convert IP address in string "xxx.xxx.xxx.xxx" to UInt32
            string[] addrTerms = IPaddress.Split('.');
            if (addrTerms.Length != 4)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Syntax error in IP address");
                return false;
            }
            UInt32 ipNum = UInt32.Parse(addrTerms[0]) << 24 |
                           UInt32.Parse(addrTerms[1]) << 16 |
                           UInt32.Parse(addrTerms[2]) << 8 |
                           UInt32.Parse(addrTerms[3]);

            return ConnectionProcedure(InterfaceType.INTF_TYPE_ETHERNET, ipNum, 0);
        }

        /// <summary>
        /// Passes the port number and 115200 as the interface parameters.
        /// </summary>
        public bool ConnectSerial(UInt32 portNumber)
        {
            return ConnectionProcedure(InterfaceType.INTF_TYPE_SERIAL, portNumber, 115200);
        }

        /// <summary>
        /// Passes the node ID and 0 as the interface parameters.
        /// </summary>
        public bool ConnectFirewire(UInt32 nodeID)
        {
            return ConnectionProcedure(InterfaceType.INTF_TYPE_FIREWIRE, nodeID, 0);
        }

        /// <summary>
        /// Connects over Ethernet to the ScannerIP setting of the application's config (DEFAULT_IP
        /// when it has none) and discards the result, so callers check Connected afterwards.
        /// </summary>
        public void Open()
        {
            ConnectETH(System.Configuration.ConfigurationManager.AppSettings["ScannerIP"] ?? DEFAULT_IP);
        }

        /// <summary>
        /// Stops an active transfer before checking the connection, so StopMeas runs even when
        /// Connected is already false. Returns false when not connected or when the driver refuses;
        /// isConnected is cleared and OnClosed raised only on success.
        /// </summary>
        public bool Disconnect()
        {
            int retVal = 0;
            if (Measuring)
                StopMeas();
            if (!Connected)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Already disconnected");
                return false;
            }
            retVal = dllAPI.Disconnect(hDevice);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " during disconnect");
                return false;
            }
            isConnected = false;
            OnClosed?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Same as Disconnect, with the result dropped.
        /// </summary>
        public void Close()
        {
            Disconnect();
        }

        /// <summary>
        /// Static, so it needs no connected instance. It creates a temporary handle of the
        /// requested interface type just for the search.
        /// </summary>
        public static string[] GetAvailableDevices(InterfaceType interf)
        {
            UInt32[] interfaces = new UInt32[MAX_INTERFACE_COUNT];

            UInt32 hDummyDevice = dllAPI.CreateLLTDevice(interf);
            if (hDummyDevice == 0)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error when scanning for connected devices (cannot create device)");
                return new string[0];
            }

            // devicesCount is the number of valid leading entries in interfaces.
            int devicesCount = dllAPI.GetDeviceInterfaces(hDummyDevice, interfaces, interfaces.GetLength(0));
            dllAPI.DelDevice(hDummyDevice);
            if (devicesCount < 0)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + devicesCount + " when scanning for connected devices");
                return new string[0];
            }

            // Each Ethernet entry holds an IP address packed the way ConnectETH builds it, so the
            // top byte becomes the first dotted term and the low byte the last. Other interfaces
            // return each found entry as decimal text.
            Array.Resize(ref interfaces, devicesCount);
            if (interf == InterfaceType.INTF_TYPE_ETHERNET)
            {
                // convert interfaces to formatted IP addresses
                string[] ip = new string[devicesCount];
                for (int i = 0; i < devicesCount; i++)
                {
                    ip[i] = (interfaces[i] >> 24) + "." + ((interfaces[i] >> 16) & 0xFF) + "." + ((interfaces[i] >> 8) & 0xFF) + "." + (interfaces[i] & 0xFF);
                }
                return ip;
            }
            else
                return Array.ConvertAll(interfaces, intParameter => intParameter.ToString());
        }
        #endregion

        #region OPERATION

        /// <summary>
        /// Enables normal profile transfer; when the driver accepts, waits 100 ms before raising
        /// OnMeasureStart and returning true.
        /// </summary>
        public bool StartMeas()
        {
            int retVal = 0;
            retVal = dllAPI.TransferProfiles(hDevice, TransferProfileType.NORMAL_TRANSFER, 1);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when starting continuous measure");
                return false;
            }
            System.Threading.Thread.Sleep(100);
            OnMeasureStart?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Disables transfer; OnMeasureStop is raised only when the driver accepts the call.
        /// </summary>
        public bool StopMeas()
        {
            int retVal = 0;
            retVal = dllAPI.TransferProfiles(hDevice, TransferProfileType.NORMAL_TRANSFER, 0);
            if (ReturnValues.OK != retVal)
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when stopping continuous measure");
                return false;
            }
            OnMeasureStop?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Pulls the newest profile, converts it into calibrated values and pairs them into points;
        /// returns null on any failure. Resolution is cached after its first read, so all the
        /// arrays share one size.
        /// </summary>
        public XZpoint[] GetValues()
        {
            int retVal = 0;
            uint lostProfiles = 0;
            // 16 bytes per point plus 16 more; for a resolution of 640 that is 640 * 16 + 16 =
            // 10256 bytes.
            byte[] profileBuffer = new byte[Resolution * 16 + 16];
            double[] valueX = new double[Resolution];
            double[] valueZ = new double[Resolution];
            UInt16[] width = new UInt16[Resolution];
            UInt16[] maximum = new UInt16[Resolution];

            // Requests a QUARTER_PROFILE, and the conversion below uses the same ProfileConfig so
            // the bytes are decoded in the layout they were read in. Success is a return equal to
            // the buffer length.
            retVal = dllAPI.GetActualProfile(hDevice, profileBuffer, (UInt32)profileBuffer.GetLength(0), ProfileConfig.QUARTER_PROFILE, ref lostProfiles);
            if (retVal != profileBuffer.GetLength(0))
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " when reading actual profile");
                // For return code -104 the driver is asked whether transfer is still running. If
                // it is not, the connection is marked lost and OnClosed is raised without calling
                // Disconnect.
                if (retVal == -104)
                {
                    if (dllAPI.IsTransferingProfiles(hDevice) == 0)
                    {
                        isConnected = false;
                        OnClosed?.Invoke(this, EventArgs.Empty);
                    }
                }
                return null;
            }

            // Converts with reflection 0 and nConvertToMM 1. The threshold, M0 and M1 outputs are
            // not requested and are passed as null, and DeviceType supplies the scanner type,
            // cached after its first read.
            retVal = dllAPI.ConvertProfile2Values(hDevice, profileBuffer, Resolution, ProfileConfig.QUARTER_PROFILE, DeviceType, 0, 1, width, maximum, null, valueX, valueZ, null, null);
            // A negative return is an error code; otherwise all four flags must be set, and a
            // missing flag means that output array was not filled.
            if (retVal < 0 || ((retVal & dllAPI.CONVERT_X) == 0) || ((retVal & dllAPI.CONVERT_Z) == 0) || ((retVal & dllAPI.CONVERT_MAXIMUM) == 0) || ((retVal & dllAPI.CONVERT_WIDTH) == 0))
            {
                System.Diagnostics.Debug.WriteLine("scanCONTROL: Error " + retVal.ToString() + " during converting byte data to values");
                return null;
            }

            // Point i takes X, Z, the maximum as intensity and the width from index i of the
            // arrays.
            XZpoint[] points = new XZpoint[Resolution];
            for (int i = 0; i < Resolution; i++)
            {
                points[i] = new XZpoint(valueX[i], valueZ[i], maximum[i], width[i]);
            }
            return points;
        }

        /// <summary>
        /// Reports the local flag only, so a lost link shows here only after GetValues has detected
        /// it.
        /// </summary>
        public bool IsAlive()
        {
            return Connected;
        }

        /// <summary>
        /// Raised synchronously on the calling thread: OnConnected at the end of a successful
        /// connect, OnClosed on Disconnect or when GetValues finds transfer stopped, OnMeasureStart
        /// after the wait in StartMeas, OnMeasureStop after a successful StopMeas.
        /// </summary>
        public event EventHandler OnConnected;
        public event EventHandler OnClosed;
        public event EventHandler OnMeasureStart;
        public event EventHandler OnMeasureStop;

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Asks the driver on every read.
        /// </summary>
        public InterfaceType Interface => GetInterfaceType();

        /// <summary>
        /// Setting it changes the size of every array GetValues allocates.
        /// </summary>
        public uint Resolution
        {
            get => GetResolution();
            set => SetResolution(value);
        }
        public uint PacketDelay
        {
            get => GetPacketDelay();
            set => SetPacketDelay(value);
        }

        public ScannerType DeviceType => GetScannerType();

        /// <summary>
        /// Name and DeviceName both read the device name afresh on every access.
        /// </summary>
        public string DeviceName => GetDeviceName();

        public string Name => GetDeviceName();

        public uint[] FirmwareVersions => GetLLTVersions();

        public uint SerialNumber => GetSerialNumber();

        public uint ShutterTime
        {
            get => GetShutterTime();
            set => SetShutterTime(value);
        }
        public uint IdleTime
        {
            get => GetIdleTime();
            set => SetIdleTime(value);
        }
        public bool AutoShutter
        {
            get => GetAutoShutter();
            set => SetAutoShutter(value);
        }
        public bool AmbientLightSupression
        {
            get => GetAmbientLight();
            set => SetAmbientLight(value);
        }
        public bool VideoFilter
        {
            get => GetVideoFilter();
            set => SetVideoFilter(value);
        }
        public uint ReflectionThreshold
        {
            get => GetThreshold();
            set => SetThreshold(value);
        }
        public bool Connected => isConnected;

        /// <summary>
        /// Queried from the driver on each read, unlike Connected.
        /// </summary>
        public bool Measuring => dllAPI.IsTransferingProfiles(hDevice) != 0;

        public bool InvalidPointsFilter
        {
            get => GetInvalidPointsFilter();
            set => SetInvalidPointsFilter(value);
        }
        public LaserModes LaserPower
        {
            get => GetLaser();
            set => SetLaser(value);
        }
        public XRanges XRange
        {
            get => GetXRange();
            set => SetXRange(value);
        }
        public NumSamples MedianFilter
        {
            get => GetMedianFilter();
            set => SetMedianFilter(value);
        }
        public NumSamples AverageFilter
        {
            get => GetAverageFilter();
            set => SetAverageFilter(value);
        }

        /// <summary>
        /// Snapshot of all settings, taken in the constructor. Each field is filled by a separate
        /// device query, apart from the cached Resolution and DeviceType, so the values are read
        /// one after another and not as a single consistent set.
        /// </summary>
        public class SensorInformation
        {
            public InterfaceType Interface;
            public UInt32 Resolution;
            public UInt32 PacketDelay;
            public ScannerType DeviceType;
            public string DeviceName;
            public UInt32[] FirmwareVersions;
            public UInt32 SerialNumber;
            public UInt32 ShutterTime;
            public UInt32 IdleTime;
            public bool AutoShutter;
            public bool AmbientLightSupression;
            public bool VideoFilter;
            public UInt32 ReflectionThreshold;
            public bool InvalidPointsFilter;
            public LaserModes LaserPower;
            public XRanges XRange;
            public NumSamples MedianFilter;
            public NumSamples AverageFilter;


            public SensorInformation(scanCONTROL2750 scan)
            {
                Interface = scan.Interface;
                Resolution = scan.Resolution;
                PacketDelay = scan.PacketDelay;
                DeviceType = scan.DeviceType;
                DeviceName = scan.DeviceName;
                FirmwareVersions = scan.FirmwareVersions;
                SerialNumber = scan.SerialNumber;
                ShutterTime = scan.ShutterTime;
                IdleTime = scan.IdleTime;
                AutoShutter = scan.AutoShutter;
                AmbientLightSupression = scan.AmbientLightSupression;
                VideoFilter = scan.VideoFilter;
                ReflectionThreshold = scan.ReflectionThreshold;
                InvalidPointsFilter = scan.InvalidPointsFilter;
                LaserPower = scan.LaserPower;
                XRange = scan.XRange;
                MedianFilter = scan.MedianFilter;
                AverageFilter = scan.AverageFilter;
            }
        }

        /// <summary>
        /// Builds a new snapshot on every access, so repeated reads query the device again.
        /// </summary>
        public object Params => new SensorInformation(this);

        #endregion
    }
}
