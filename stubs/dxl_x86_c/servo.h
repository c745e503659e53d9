/*
 * Servo stand-in for the native DynamixelSDK replacement (dxl_x86_c.c): the servos on a bus, which can't be had
 * here. A bus is read from a device file, one servo a line: "id model_number baud_rate" ('#' starts a comment).
 * Each servo is a plain register memory in the X-series layout that answers Protocol 2.0 instruction packets.
 */
#ifndef SERVO_H
#define SERVO_H

#include <stdint.h>

#define SERVO_MEMORY 1024
#define PACKET_MAX 4096

/* Protocol 2.0: the broadcast ID and the instructions. */
#define BROADCAST_ID 0xFE
#define INST_PING 0x01
#define INST_READ 0x02
#define INST_WRITE 0x03
#define INST_REG_WRITE 0x04
#define INST_ACTION 0x05
#define INST_FACTORY_RESET 0x06
#define INST_REBOOT 0x08
#define INST_STATUS 0x55
#define INST_SYNC_READ 0x82
#define INST_SYNC_WRITE 0x83
#define INST_BULK_READ 0x92
#define INST_BULK_WRITE 0x93

typedef struct
{
    uint8_t mem[SERVO_MEMORY];
    uint8_t reg_data[SERVO_MEMORY];
    uint16_t reg_address;
    uint16_t reg_length;
} servo_t;

typedef struct
{
    servo_t *servos;
    int count;
} bus_t;

/* CRC-16 of Protocol 2.0: polynomial 0x8005, initial value 0, no reflection, no final xor. */
uint16_t crc16(const uint8_t *data, int length);
/* Builds "FF FF FD 00 id LEN_L LEN_H instruction params... CRC_L CRC_H" into out; returns its length. */
int make_packet(uint8_t *out, uint8_t id, uint8_t instruction, const uint8_t *params, int param_count);
/* The baud-rate index a servo keeps at address 8 for a rate in bps, -1 for a rate no servo runs. */
int baud_index(int baudrate);

/* Reads the device file at path; 0 when it can't be read. */
int bus_load(bus_t *bus, const char *path);
/* Hands one whole instruction packet, sent at baudrate, to the servos; their status packets are appended to out. */
void bus_process(bus_t *bus, int baudrate, const uint8_t *packet, int length, uint8_t *out, int *out_length, int out_capacity);

#endif
