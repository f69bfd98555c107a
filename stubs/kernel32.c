/*
 * Stand-in for the Windows SCSI port driver and the remote target, for runs on Linux.
 * Built into libkernel32.so beside Pump.exe; Pump.exe.config maps kernel32.dll to it.
 * It has one port, \\.\Scsi0:, with one target behind it that counts the blocks written to
 * it, checks each block's checksum, and reports its counters on an INQUIRY. The counters last
 * for the life of the process, as a target keeps them while it is powered.
 */
#include <stdint.h>
#include <string.h>

#define PORT_HANDLE ((void *)1)
#define INVALID_HANDLE_VALUE ((void *)-1)
#define IOCTL_SCSI_PASS_THROUGH_DIRECT 0x4D014

/* Laid out as Pump.SCSIPassthrough. */
struct scsi_pass_through_direct {
    uint16_t Length;
    uint8_t ScsiStatus, PathId, TargetId, Lun, CdbLength, SenseInfoLength, DataIn;
    uint32_t DataTransferLength, TimeOutValue;
    uint8_t *DataBuffer;
    uint32_t SenseInfoOffset;
    uint8_t Cdb[16];
};

static uint32_t total_packets, good_packets, bad_packets;
static uint64_t total_bytes;

void *CreateFile(const char *name, uint32_t access, uint32_t share, void *security,
                 uint32_t disposition, uint32_t flags, void *template_file)
{
    return strcmp(name, "\\\\.\\Scsi0:") == 0 ? PORT_HANDLE : INVALID_HANDLE_VALUE;
}

static void put_le(uint8_t *p, uint64_t value, int bytes)
{
    while (bytes--) {
        *p++ = (uint8_t)value;
        value >>= 8;
    }
}

/* The form passes one buffer as input and output, so the request is answered in place. */
int DeviceIoControl(void *device, uint32_t code, void *in, uint32_t in_size, void *out,
                    uint32_t out_size, uint32_t *returned, void *overlapped)
{
    struct scsi_pass_through_direct *spt = in;

    *returned = 0;
    if (device != PORT_HANDLE || code != IOCTL_SCSI_PASS_THROUGH_DIRECT)
        return 0;
    if (spt->Cdb[0] == 0x0A) {              /* WRITE(6): a block whose 16-bit words sum to 0 */
        uint16_t sum = 0;
        for (uint32_t i = 0; i + 1 < spt->DataTransferLength; i += 2)
            sum += spt->DataBuffer[i] | spt->DataBuffer[i + 1] << 8;
        total_packets++;
        if (sum == 0)
            good_packets++;
        else
            bad_packets++;
        total_bytes += spt->DataTransferLength;
        spt->ScsiStatus = 0;
    } else if (spt->Cdb[0] == 0x12 && spt->Cdb[3] == 197) {    /* INQUIRY for the counters */
        memset(spt->DataBuffer, 0, spt->Cdb[4]);
        put_le(spt->DataBuffer + 34, total_packets, 4);
        put_le(spt->DataBuffer + 38, good_packets, 4);
        put_le(spt->DataBuffer + 42, bad_packets, 4);
        put_le(spt->DataBuffer + 46, total_bytes, 8);
        spt->DataTransferLength = spt->Cdb[4];
        spt->ScsiStatus = 0;
    } else {
        spt->ScsiStatus = 2;                /* CHECK CONDITION */
        spt->DataTransferLength = 0;
    }
    *returned = out_size;
    return 1;
}
