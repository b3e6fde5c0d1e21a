/*
 * STAND-IN for the scanner's native driver (DRIVER_DLL_NAME of the scanner class; Sensors.dll.config
 * maps it here), which cannot be had. Written only from its callers under src/Sensors/Scanners, it
 * exports just the s_ functions the class calls. It simulates one device, reachable as Ethernet
 * 127.0.0.1, serial port 3 or FireWire node 1, and touches no network. Per handle it keeps the
 * interface type and address, the connection, the registers of s_GetFeature / s_SetFeature, the
 * resolution and the transfer flag. Calls return 1 on success and a negative code on error.
 *
 * Profile buffer (QUARTER_PROFILE, Resolution * 16 + 16 bytes): one struct point per point, then
 * the resolution as a uint32. s_GetActualProfile makes it from the registers: X spans the X range,
 * Z is a V groove 100 mm away, maximum follows the laser power (no points with the laser off).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define OK 1
#define ERR_HANDLE (-1)           /* no such handle */
#define ERR_NOT_CONNECTED (-2)
#define ERR_NO_DEVICE (-3)        /* no device at the interface address */
#define ERR_VALUE (-4)            /* unknown register, resolution, buffer size or profile layout */
#define ERR_NOT_TRANSFERRING (-5) /* not -104, which the class takes for a lost link */

#define QUARTER_PROFILE 1         /* ProfileConfig.QUARTER_PROFILE */
#define SCANNER_TYPE 1            /* nonzero: the class reads 0 as "not read yet" */
#define DEVICE_NAME "Stand-in laser profile scanner"
#define MAX_HANDLES 32

#define CONVERT_WIDTH 0x100
#define CONVERT_MAXIMUM 0x200
#define CONVERT_X 0x800
#define CONVERT_Z 0x1000

enum { REG_SERIAL, REG_LASER, REG_SHUTTER, REG_IDLE, REG_THRESHOLD, REG_FILTER, REG_PACKET_DELAY, REG_COUNT };
static const uint32_t reg_codes[REG_COUNT] = { 0xF0000410, 0xF0F00824, 0xF0F0081C, 0xF0F00800, 0xF0F00810, 0xF0F00818, 0x00000D08 };
/* Power-on values; the filter register has X range 0, so the class writes its default range. */
static const uint32_t reg_defaults[REG_COUNT] = { 1001, 2, 100, 900, 0x80, 0, 0 };

/* The device's address per InterfaceType: -, serial port, FireWire node, IP (first term in top byte). */
static const uint32_t device_address[4] = { 0, 3, 1, 0x7F000001 };
static const int x_range_mm[8] = { 0, 4, 5, 10, 20, 40, 50, 100 }; /* by XRanges value */

struct point { int32_t x_um, z_um; uint16_t width, maximum; uint32_t unused; };

typedef struct {
    int used, type, connected, transferring;
    uint32_t address, resolution, regs[REG_COUNT];
} device_t;

static device_t devices[MAX_HANDLES];

/* Finds the device of handle h (1-based); with need_connection it must also be connected. */
static int find(uint32_t h, device_t **d, int need_connection)
{
    if (h < 1 || h > MAX_HANDLES || !devices[h - 1].used)
        return ERR_HANDLE;
    *d = &devices[h - 1];
    return need_connection && !(*d)->connected ? ERR_NOT_CONNECTED : OK;
}

static int reg_index(uint32_t code)
{
    int i;
    for (i = 0; i < REG_COUNT; i++)
        if (reg_codes[i] == code)
            return i;
    return -1;
}

uint32_t s_CreateLLTDevice(int type)
{
    int i;
    if (type < 1 || type > 3)
        return 0;
    for (i = 0; i < MAX_HANDLES; i++)
        if (!devices[i].used) {
            memset(&devices[i], 0, sizeof devices[i]);
            devices[i].used = 1;
            devices[i].type = type;
            devices[i].resolution = 640;
            memcpy(devices[i].regs, reg_defaults, sizeof reg_defaults);
            return i + 1;
        }
    return 0;
}

int s_DelDevice(uint32_t h)
{
    device_t *d;
    int r = find(h, &d, 0);
    if (r == OK)
        d->used = 0;
    return r;
}

int s_SetDeviceInterface(uint32_t h, uint32_t iface, int additional)
{
    device_t *d;
    int r = find(h, &d, 0);
    if (r == OK)
        d->address = iface;
    return r;
}

int s_GetInterfaceType(uint32_t h)
{
    device_t *d;
    int r = find(h, &d, 0);
    return r == OK ? d->type : r;
}

int s_GetDeviceInterfaces(uint32_t h, uint32_t *interfaces, int size)
{
    device_t *d;
    int r = find(h, &d, 0);
    if (r != OK)
        return r;
    if (size < 1)
        return ERR_VALUE;
    interfaces[0] = device_address[d->type];
    return 1;
}

int s_Connect(uint32_t h)
{
    device_t *d;
    int r = find(h, &d, 0);
    if (r != OK)
        return r;
    if (d->address != device_address[d->type])
        return ERR_NO_DEVICE;
    d->connected = 1;
    return OK;
}

int s_Disconnect(uint32_t h)
{
    device_t *d;
    int r = find(h, &d, 1);
    if (r == OK)
        d->connected = d->transferring = 0;
    return r;
}

int s_IsTransferingProfiles(uint32_t h)
{
    device_t *d;
    return find(h, &d, 0) == OK && d->transferring;
}

int s_TransferProfiles(uint32_t h, int transfer_type, int enable)
{
    device_t *d;
    int r = find(h, &d, 1);
    if (r == OK)
        d->transferring = enable != 0;
    return r;
}

int s_GetDeviceName(uint32_t h, char *name, int size, char *vendor, int vendor_size)
{
    device_t *d;
    int r = find(h, &d, 1);
    if (r != OK)
        return r;
    return snprintf(name, size, "%s", DEVICE_NAME) < size ? OK : ERR_VALUE;
}

int s_GetLLTType(uint32_t h, int *type)
{
    device_t *d;
    int r = find(h, &d, 1);
    if (r == OK)
        *type = SCANNER_TYPE;
    return r;
}

int s_GetLLTVersions(uint32_t h, uint32_t *dsp, uint32_t *fpga1, uint32_t *fpga2)
{
    device_t *d;
    int r = find(h, &d, 1);
    if (r == OK) {
        *dsp = 1;
        *fpga1 = 2;
        *fpga2 = 3;
    }
    return r;
}

int s_GetFeature(uint32_t h, uint32_t code, uint32_t *value)
{
    device_t *d;
    int r = find(h, &d, 1), i = reg_index(code);
    if (r != OK)
        return r;
    if (i < 0)
        return ERR_VALUE;
    *value = d->regs[i];
    return OK;
}

int s_SetFeature(uint32_t h, uint32_t code, uint32_t value)
{
    device_t *d;
    int r = find(h, &d, 1), i = reg_index(code);
    if (r != OK)
        return r;
    if (i < 0)
        return ERR_VALUE;
    d->regs[i] = value;
    return OK;
}

int s_GetResolution(uint32_t h, uint32_t *value)
{
    device_t *d;
    int r = find(h, &d, 1);
    if (r == OK)
        *value = d->resolution;
    return r;
}

int s_SetResolution(uint32_t h, uint32_t value)
{
    device_t *d;
    int r = find(h, &d, 1);
    if (r != OK)
        return r;
    if (value != 160 && value != 320 && value != 640 && value != 1280)
        return ERR_VALUE;
    d->resolution = value;
    return OK;
}

int s_GetActualProfile(uint32_t h, uint8_t *buffer, uint32_t size, int config, uint32_t *lost)
{
    device_t *d;
    struct point p;
    uint32_t i, laser;
    int64_t range_um;
    int r = find(h, &d, 1);
    if (r != OK)
        return r;
    if (!d->transferring)
        return ERR_NOT_TRANSFERRING;
    if (config != QUARTER_PROFILE || size != d->resolution * sizeof p + 16)
        return ERR_VALUE;
    range_um = x_range_mm[(d->regs[REG_FILTER] >> 4) & 7] * 1000;
    laser = d->regs[REG_LASER];
    memset(buffer, 0, size);
    for (i = 0; i < d->resolution; i++) {
        p.x_um = (int32_t)(-range_um + 2 * range_um * i / (d->resolution - 1));
        p.z_um = laser ? 100000 + abs(p.x_um) / 2 : 0;
        p.width = laser ? 4 : 0;
        p.maximum = (uint16_t)(laser * 500);
        p.unused = 0;
        memcpy(buffer + i * sizeof p, &p, sizeof p);
    }
    memcpy(buffer + d->resolution * sizeof p, &d->resolution, sizeof d->resolution);
    *lost = 0;
    return (int)size;
}

int s_ConvertProfile2Values(uint32_t h, const uint8_t *profile, uint32_t resolution, int config,
                            int scanner_type, uint32_t reflection, int convert_to_mm,
                            uint16_t *width, uint16_t *maximum, uint16_t *threshold,
                            double *x, double *z, uint32_t *m0, uint32_t *m1)
{
    struct point p;
    uint32_t i, stored;
    double scale = convert_to_mm ? 0.001 : 1.0;
    memcpy(&stored, profile + resolution * sizeof p, sizeof stored);
    if (config != QUARTER_PROFILE || stored != resolution)
        return ERR_VALUE;
    for (i = 0; i < resolution; i++) {
        memcpy(&p, profile + i * sizeof p, sizeof p);
        if (width) width[i] = p.width;
        if (maximum) maximum[i] = p.maximum;
        if (x) x[i] = p.x_um * scale;
        if (z) z[i] = p.z_um * scale;
    }
    return (width ? CONVERT_WIDTH : 0) | (maximum ? CONVERT_MAXIMUM : 0) | (x ? CONVERT_X : 0) | (z ? CONVERT_Z : 0);
}
