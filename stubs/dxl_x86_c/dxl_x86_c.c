/*
 * Replacement for the native DynamixelSDK C library (dxl_x86_c.dll) that Core calls through DllImport, which can't
 * be had here; written from Core's declarations. It speaks Protocol 2.0 only. A port's name is the path of a device
 * file listing the servos on its bus (servo.c): every instruction goes onto that bus as an instruction packet and
 * every answer comes back as a status packet. Nothing waits in real time: a status that isn't there is a timeout.
 * The servos on a device stay as they are for the life of the process, whichever port opens it.
 */
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include "servo.h"

#define COMM_SUCCESS 0
#define COMM_TX_FAIL -1001
#define COMM_RX_FAIL -1002
#define COMM_TX_ERROR -2000
#define COMM_RX_TIMEOUT -3001
#define COMM_RX_CORRUPT -3002
#define COMM_NOT_AVAILABLE -9000

#define RX_MAX 65536

typedef struct
{
    char *name;
    int open;
    int baudrate;
    bus_t *bus;
    uint8_t bus_input[PACKET_MAX];
    int bus_input_length;
    uint8_t rx[RX_MAX];
    int rx_length;
    uint8_t tx_packet[PACKET_MAX];
    int tx_length;
    uint8_t data_write[PACKET_MAX];
    uint8_t data_read[PACKET_MAX];
    int comm_result;
    uint8_t error;
    uint8_t rx_id;
    double timeout_start;
    double timeout;
    uint8_t ping_found[256];
} port_t;

typedef struct
{
    uint8_t id;
    uint16_t address;
    uint16_t length;
    uint8_t *data;
    int received;
} param_t;

typedef struct
{
    int port;
    uint8_t instruction;
    uint16_t address;
    uint16_t length;
    param_t *params;
    int count;
} group_t;

typedef struct
{
    char *name;
    bus_t bus;
} device_t;

/* Ports, groups and devices are numbered from any thread, so their lists are taken under this lock. */
static pthread_mutex_t lists_lock = PTHREAD_MUTEX_INITIALIZER;
static port_t **ports;
static int port_count;
static group_t **groups;
static int group_count;
static device_t **devices;
static int device_count;

static port_t *port_at(int port_num)
{
    pthread_mutex_lock(&lists_lock);
    port_t *port = port_num >= 0 && port_num < port_count ? ports[port_num] : NULL;
    pthread_mutex_unlock(&lists_lock);
    return port;
}

/* Appends item to a list under the lock; returns its number. */
static int append(void ***list, int *count, void *item)
{
    pthread_mutex_lock(&lists_lock);
    *list = realloc(*list, sizeof(void *) * (*count + 1));
    (*list)[*count] = item;
    int number = (*count)++;
    pthread_mutex_unlock(&lists_lock);
    return number;
}

/* The servos of the device file at name: read when it is first opened, NULL when it is no readable file. */
static bus_t *device_bus(const char *name)
{
    bus_t bus;
    if (access(name, R_OK) != 0)
    {
        return NULL;
    }
    pthread_mutex_lock(&lists_lock);
    for (int i = 0; i < device_count; i++)
    {
        if (strcmp(devices[i]->name, name) == 0)
        {
            pthread_mutex_unlock(&lists_lock);
            return &devices[i]->bus;
        }
    }
    pthread_mutex_unlock(&lists_lock);
    if (!bus_load(&bus, name))
    {
        return NULL;
    }
    device_t *device = malloc(sizeof(device_t));
    device->name = strdup(name);
    device->bus = bus;
    append((void ***)&devices, &device_count, device);
    return &device->bus;
}

static double now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000.0 + t.tv_nsec / 1e6;
}

static void put_le(uint8_t *p, uint32_t value, int length)
{
    for (int i = 0; i < length && i < 4; i++)
    {
        p[i] = (uint8_t)(value >> (8 * i));
    }
}

static uint32_t get_le(const uint8_t *p, int length)
{
    uint32_t value = 0;
    for (int i = 0; i < length && i < 4; i++)
    {
        value |= (uint32_t)p[i] << (8 * i);
    }
    return value;
}

/* Drops the first count bytes of a buffer. */
static void consume(uint8_t *buffer, int *length, int count)
{
    memmove(buffer, buffer + count, *length - count);
    *length -= count;
}

/* Drops what comes before the first packet header; returns 1 when a whole packet (of *total bytes) stands first. */
static int whole_packet(uint8_t *buffer, int *length, int *total)
{
    int start = 0;
    while (start + 4 <= *length && memcmp(buffer + start, "\xFF\xFF\xFD\x00", 4) != 0)
    {
        start++;
    }
    consume(buffer, length, start + 4 <= *length ? start : (*length > 3 ? *length - 3 : 0));
    if (*length < 7)
    {
        return 0;
    }
    *total = 7 + (buffer[5] | (buffer[6] << 8));
    return *length >= *total;
}

/* Hands bytes to the servos: each whole instruction packet in them is answered into the port's receive buffer. */
static void to_bus(port_t *port, const uint8_t *bytes, int length)
{
    int total;
    if (length > PACKET_MAX - port->bus_input_length)
    {
        length = PACKET_MAX - port->bus_input_length;
    }
    memcpy(port->bus_input + port->bus_input_length, bytes, length);
    port->bus_input_length += length;
    while (whole_packet(port->bus_input, &port->bus_input_length, &total))
    {
        if (total >= 10)
        {
            bus_process(port->bus, port->baudrate, port->bus_input, total, port->rx, &port->rx_length, RX_MAX);
        }
        consume(port->bus_input, &port->bus_input_length, total < 10 ? 4 : total);
    }
    if (port->bus_input_length == PACKET_MAX)
    {
        port->bus_input_length = 0;
    }
}

/* Sends the port's last instruction packet again, after dropping what was not read. */
static int send_tx_packet(port_t *port)
{
    port->error = 0;
    if (!port->open || port->tx_length == 0)
    {
        return port->comm_result = COMM_TX_FAIL;
    }
    port->rx_length = 0;
    to_bus(port, port->tx_packet, port->tx_length);
    return port->comm_result = COMM_SUCCESS;
}

static int transmit(port_t *port, int protocol_version, uint8_t id, uint8_t instruction, const uint8_t *params, int count)
{
    if (protocol_version != 2)
    {
        return port->comm_result = COMM_NOT_AVAILABLE;
    }
    if (count + 10 > PACKET_MAX)
    {
        return port->comm_result = COMM_TX_ERROR;
    }
    port->tx_length = make_packet(port->tx_packet, id, instruction, params, count);
    return send_tx_packet(port);
}

/* Takes the next status packet from id (from any id for -1); what follows its error byte goes to data. */
static int receive(port_t *port, int id, uint8_t *data, int *data_length)
{
    int total;
    *data_length = 0;
    port->error = 0;
    if (!port->open)
    {
        return port->comm_result = COMM_RX_FAIL;
    }
    while (whole_packet(port->rx, &port->rx_length, &total))
    {
        const uint8_t *packet = port->rx;
        if (total < 11 || packet[7] != INST_STATUS || crc16(packet, total - 2) != get_le(packet + total - 2, 2))
        {
            consume(port->rx, &port->rx_length, total);
            return port->comm_result = COMM_RX_CORRUPT;
        }
        if (id < 0 || packet[4] == id)
        {
            port->rx_id = packet[4];
            port->error = packet[8];
            *data_length = total - 11;
            memcpy(data, packet + 9, *data_length);
            consume(port->rx, &port->rx_length, total);
            return port->comm_result = COMM_SUCCESS;
        }
        consume(port->rx, &port->rx_length, total);
    }
    return port->comm_result = COMM_RX_TIMEOUT;
}

/* The id a status must come from to answer the last instruction packet: any, after a broadcast. */
static int expected_id(port_t *port)
{
    return port->tx_length > 0 && port->tx_packet[4] != BROADCAST_ID ? port->tx_packet[4] : -1;
}

/* Sends an instruction and, unless it was broadcast, takes its status into the port's read buffer. */
static int transmit_receive(port_t *port, int protocol_version, uint8_t id, uint8_t instruction, const uint8_t *params, int count)
{
    int length;
    int result = transmit(port, protocol_version, id, instruction, params, count);
    if (result != COMM_SUCCESS || id == BROADCAST_ID)
    {
        return result;
    }
    return receive(port, id, port->data_read, &length);
}

int portHandler(const char *port_name)
{
    port_t *port = calloc(1, sizeof(port_t));
    port->name = strdup(port_name ? port_name : "");
    port->baudrate = 57600;
    return append((void ***)&ports, &port_count, port);
}

int openPort(int port_num)
{
    port_t *port = port_at(port_num);
    if (!port)
    {
        return 0;
    }
    if (port->open)
    {
        return 1;
    }
    port->bus = device_bus(port->name);
    if (!port->bus)
    {
        return 0;
    }
    port->open = 1;
    port->rx_length = 0;
    port->bus_input_length = 0;
    return 1;
}

void closePort(int port_num)
{
    port_t *port = port_at(port_num);
    if (port && port->open)
    {
        port->open = 0;
        port->rx_length = 0;
        port->bus_input_length = 0;
    }
}

void clearPort(int port_num)
{
    port_t *port = port_at(port_num);
    if (port)
    {
        port->rx_length = 0;
    }
}

void setPortName(int port_num, const char *port_name)
{
    port_t *port = port_at(port_num);
    if (port)
    {
        free(port->name);
        port->name = strdup(port_name ? port_name : "");
    }
}

/* The port's own name buffer: the caller reads it and does not free it. */
char *getPortName(int port_num)
{
    port_t *port = port_at(port_num);
    return port ? port->name : "";
}

int setBaudRate(int port_num, int baudrate)
{
    port_t *port = port_at(port_num);
    if (!port || baud_index(baudrate) < 0)
    {
        return 0;
    }
    port->baudrate = baudrate;
    return 1;
}

int getBaudRate(int port_num)
{
    port_t *port = port_at(port_num);
    return port ? port->baudrate : -1;
}

int readPort(int port_num, uint8_t *packet, int length)
{
    port_t *port = port_at(port_num);
    if (!port || !port->open)
    {
        return -1;
    }
    int count = length < port->rx_length ? length : port->rx_length;
    memcpy(packet, port->rx, count);
    consume(port->rx, &port->rx_length, count);
    return count;
}

int writePort(int port_num, const uint8_t *packet, int length)
{
    port_t *port = port_at(port_num);
    if (!port || !port->open)
    {
        return -1;
    }
    to_bus(port, packet, length);
    return length;
}

void setPacketTimeout(int port_num, uint16_t packet_length)
{
    port_t *port = port_at(port_num);
    if (port)
    {
        /* The time packet_length bytes take on the wire at 10 bits a byte, plus the latency both ways. */
        port->timeout_start = now_ms();
        port->timeout = (1000.0 / port->baudrate) * 10.0 * packet_length + 34.0;
    }
}

void setPacketTimeoutMSec(int port_num, double msec)
{
    port_t *port = port_at(port_num);
    if (port)
    {
        port->timeout_start = now_ms();
        port->timeout = msec;
    }
}

int isPacketTimeout(int port_num)
{
    port_t *port = port_at(port_num);
    return !port || now_ms() - port->timeout_start > port->timeout;
}

/* Each port carries its own packet buffers, so there is nothing more to set up. */
void packetHandler(void)
{
}

const char *getTxRxResult(int protocol_version, int result)
{
    switch (result)
    {
    case COMM_SUCCESS:
        return "[TxRxResult] Communication success.";
    case -1000:
        return "[TxRxResult] Port is in use!";
    case COMM_TX_FAIL:
        return "[TxRxResult] Failed transmit instruction packet!";
    case COMM_RX_FAIL:
        return "[TxRxResult] Failed get status packet from device!";
    case COMM_TX_ERROR:
        return "[TxRxResult] Incorrect instruction packet!";
    case -3000:
        return "[TxRxResult] Now receiving status packet!";
    case COMM_RX_TIMEOUT:
        return "[TxRxResult] There is no status packet!";
    case COMM_RX_CORRUPT:
        return "[TxRxResult] Incorrect status packet!";
    case COMM_NOT_AVAILABLE:
        return "[TxRxResult] Protocol does not support this function!";
    default:
        return "";
    }
}

const char *getRxPacketError(int protocol_version, uint8_t error)
{
    if (error & 0x80)
    {
        return "[RxPacketError] Hardware error occurred. Check the error at Control Table (Hardware Error Status)!";
    }
    switch (error & 0x7F)
    {
    case 0:
        return "";
    case 1:
        return "[RxPacketError] Failed to process the instruction packet!";
    case 2:
        return "[RxPacketError] Undefined instruction or incorrect instruction!";
    case 3:
        return "[RxPacketError] CRC doesn't match!";
    case 4:
        return "[RxPacketError] The data value is out of range!";
    case 5:
        return "[RxPacketError] The data length does not match as expected!";
    case 6:
        return "[RxPacketError] The data value exceeds the limit value!";
    case 7:
        return "[RxPacketError] Writing or Reading is not available to target address!";
    default:
        return "[RxPacketError] Unknown error code!";
    }
}

int getLastTxRxResult(int port_num, int protocol_version)
{
    port_t *port = port_at(port_num);
    return port ? port->comm_result : COMM_NOT_AVAILABLE;
}

uint8_t getLastRxPacketError(int port_num, int protocol_version)
{
    port_t *port = port_at(port_num);
    return port ? port->error : 0;
}

void setDataWrite(int port_num, int protocol_version, uint16_t data_length, uint16_t data_pos, uint32_t data)
{
    port_t *port = port_at(port_num);
    if (port && data_pos + data_length <= PACKET_MAX)
    {
        put_le(port->data_write + data_pos, data, data_length);
    }
}

uint32_t getDataRead(int port_num, int protocol_version, uint16_t data_length, uint16_t data_pos)
{
    port_t *port = port_at(port_num);
    return port && data_pos + data_length <= PACKET_MAX ? get_le(port->data_read + data_pos, data_length) : 0;
}

void txPacket(int port_num, int protocol_version)
{
    port_t *port = port_at(port_num);
    if (port)
    {
        send_tx_packet(port);
    }
}

void rxPacket(int port_num, int protocol_version)
{
    int length;
    port_t *port = port_at(port_num);
    if (port)
    {
        receive(port, -1, port->data_read, &length);
    }
}

void txRxPacket(int port_num, int protocol_version)
{
    int length;
    port_t *port = port_at(port_num);
    if (port && send_tx_packet(port) == COMM_SUCCESS && expected_id(port) >= 0)
    {
        receive(port, expected_id(port), port->data_read, &length);
    }
}

uint16_t pingGetModelNum(int port_num, int protocol_version, uint8_t id)
{
    port_t *port = port_at(port_num);
    if (!port)
    {
        return 0;
    }
    if (id == BROADCAST_ID)
    {
        port->comm_result = COMM_NOT_AVAILABLE;
        return 0;
    }
    if (transmit_receive(port, protocol_version, id, INST_PING, NULL, 0) != COMM_SUCCESS)
    {
        return 0;
    }
    return (uint16_t)get_le(port->data_read, 2);
}

void ping(int port_num, int protocol_version, uint8_t id)
{
    pingGetModelNum(port_num, protocol_version, id);
}

void broadcastPing(int port_num, int protocol_version)
{
    int length;
    int found = 0;
    port_t *port = port_at(port_num);
    if (!port)
    {
        return;
    }
    memset(port->ping_found, 0, sizeof(port->ping_found));
    if (transmit(port, protocol_version, BROADCAST_ID, INST_PING, NULL, 0) != COMM_SUCCESS)
    {
        return;
    }
    while (receive(port, -1, port->data_read, &length) == COMM_SUCCESS)
    {
        port->ping_found[port->rx_id] = 1;
        found = 1;
    }
    port->comm_result = found ? COMM_SUCCESS : COMM_RX_TIMEOUT;
}

int getBroadcastPingResult(int port_num, int protocol_version, int id)
{
    port_t *port = port_at(port_num);
    return port && id >= 0 && id < 256 && port->ping_found[id];
}

void reboot(int port_num, int protocol_version, uint8_t id)
{
    port_t *port = port_at(port_num);
    if (port)
    {
        transmit_receive(port, protocol_version, id, INST_REBOOT, NULL, 0);
    }
}

void factoryReset(int port_num, int protocol_version, uint8_t id, uint8_t option)
{
    port_t *port = port_at(port_num);
    if (port)
    {
        transmit_receive(port, protocol_version, id, INST_FACTORY_RESET, &option, 1);
    }
}

void readTx(int port_num, int protocol_version, uint8_t id, uint16_t address, uint16_t length)
{
    uint8_t params[4];
    port_t *port = port_at(port_num);
    if (!port)
    {
        return;
    }
    if (id == BROADCAST_ID)
    {
        port->comm_result = COMM_NOT_AVAILABLE;
        return;
    }
    put_le(params, address, 2);
    put_le(params + 2, length, 2);
    transmit(port, protocol_version, id, INST_READ, params, 4);
}

void readRx(int port_num, int protocol_version, uint16_t length)
{
    int received;
    port_t *port = port_at(port_num);
    if (port && receive(port, expected_id(port), port->data_read, &received) == COMM_SUCCESS && port->error == 0 && received < length)
    {
        port->comm_result = COMM_RX_CORRUPT;
    }
}

void readTxRx(int port_num, int protocol_version, uint8_t id, uint16_t address, uint16_t length)
{
    readTx(port_num, protocol_version, id, address, length);
    if (getLastTxRxResult(port_num, protocol_version) == COMM_SUCCESS)
    {
        readRx(port_num, protocol_version, length);
    }
}

/* The value a read left in the read buffer, 0 when the read failed. */
static uint32_t read_value(int port_num, int length)
{
    port_t *port = port_at(port_num);
    return port && port->comm_result == COMM_SUCCESS && port->error == 0 ? get_le(port->data_read, length) : 0;
}

void read1ByteTx(int port_num, int protocol_version, uint8_t id, uint16_t address)
{
    readTx(port_num, protocol_version, id, address, 1);
}

uint8_t read1ByteRx(int port_num, int protocol_version)
{
    readRx(port_num, protocol_version, 1);
    return (uint8_t)read_value(port_num, 1);
}

uint8_t read1ByteTxRx(int port_num, int protocol_version, uint8_t id, uint16_t address)
{
    readTxRx(port_num, protocol_version, id, address, 1);
    return (uint8_t)read_value(port_num, 1);
}

void read2ByteTx(int port_num, int protocol_version, uint8_t id, uint16_t address)
{
    readTx(port_num, protocol_version, id, address, 2);
}

uint16_t read2ByteRx(int port_num, int protocol_version)
{
    readRx(port_num, protocol_version, 2);
    return (uint16_t)read_value(port_num, 2);
}

uint16_t read2ByteTxRx(int port_num, int protocol_version, uint8_t id, uint16_t address)
{
    readTxRx(port_num, protocol_version, id, address, 2);
    return (uint16_t)read_value(port_num, 2);
}

void read4ByteTx(int port_num, int protocol_version, uint8_t id, uint16_t address)
{
    readTx(port_num, protocol_version, id, address, 4);
}

uint32_t read4ByteRx(int port_num, int protocol_version)
{
    readRx(port_num, protocol_version, 4);
    return read_value(port_num, 4);
}

uint32_t read4ByteTxRx(int port_num, int protocol_version, uint8_t id, uint16_t address)
{
    readTxRx(port_num, protocol_version, id, address, 4);
    return read_value(port_num, 4);
}

/* A WRITE or REG_WRITE of length bytes of data at address, answered when with_status is set. */
static void write_data(int port_num, int protocol_version, uint8_t instruction, uint8_t id, uint16_t address, const uint8_t *data, int length, int with_status)
{
    uint8_t params[PACKET_MAX];
    port_t *port = port_at(port_num);
    if (!port)
    {
        return;
    }
    if (length + 2 > PACKET_MAX)
    {
        port->comm_result = COMM_TX_ERROR;
        return;
    }
    put_le(params, address, 2);
    memcpy(params + 2, data, length);
    if (with_status)
    {
        transmit_receive(port, protocol_version, id, instruction, params, length + 2);
    }
    else
    {
        transmit(port, protocol_version, id, instruction, params, length + 2);
    }
}

/* A WRITE of the data that setDataWrite put into the write buffer. */
static void write_buffer(int port_num, int protocol_version, uint8_t instruction, uint8_t id, uint16_t address, uint16_t length, int with_status)
{
    port_t *port = port_at(port_num);
    if (port)
    {
        write_data(port_num, protocol_version, instruction, id, address, port->data_write, length, with_status);
    }
}

static void write_value(int port_num, int protocol_version, uint8_t id, uint16_t address, uint32_t value, int length, int with_status)
{
    uint8_t data[4];
    put_le(data, value, length);
    write_data(port_num, protocol_version, INST_WRITE, id, address, data, length, with_status);
}

void writeTxOnly(int port_num, int protocol_version, uint8_t id, uint16_t address, uint16_t length)
{
    write_buffer(port_num, protocol_version, INST_WRITE, id, address, length, 0);
}

void writeTxRx(int port_num, int protocol_version, uint8_t id, uint16_t address, uint16_t length)
{
    write_buffer(port_num, protocol_version, INST_WRITE, id, address, length, 1);
}

void write1ByteTxOnly(int port_num, int protocol_version, uint8_t id, uint16_t address, uint8_t data)
{
    write_value(port_num, protocol_version, id, address, data, 1, 0);
}

void write1ByteTxRx(int port_num, int protocol_version, uint8_t id, uint16_t address, uint8_t data)
{
    write_value(port_num, protocol_version, id, address, data, 1, 1);
}

void write2ByteTxOnly(int port_num, int protocol_version, uint8_t id, uint16_t address, uint16_t data)
{
    write_value(port_num, protocol_version, id, address, data, 2, 0);
}

void write2ByteTxRx(int port_num, int protocol_version, uint8_t id, uint16_t address, uint16_t data)
{
    write_value(port_num, protocol_version, id, address, data, 2, 1);
}

void write4ByteTxOnly(int port_num, int protocol_version, uint8_t id, uint16_t address, uint32_t data)
{
    write_value(port_num, protocol_version, id, address, data, 4, 0);
}

void write4ByteTxRx(int port_num, int protocol_version, uint8_t id, uint16_t address, uint32_t data)
{
    write_value(port_num, protocol_version, id, address, data, 4, 1);
}

void regWriteTxOnly(int port_num, int protocol_version, uint8_t id, uint16_t address, uint16_t length)
{
    write_buffer(port_num, protocol_version, INST_REG_WRITE, id, address, length, 0);
}

void regWriteTxRx(int port_num, int protocol_version, uint8_t id, uint16_t address, uint16_t length)
{
    write_buffer(port_num, protocol_version, INST_REG_WRITE, id, address, length, 1);
}

/* A SYNC packet whose parameters after the start address and data length come from the write buffer. */
static void sync_buffer(int port_num, int protocol_version, uint8_t instruction, uint16_t start_address, uint16_t data_length, uint16_t param_length)
{
    uint8_t params[PACKET_MAX];
    port_t *port = port_at(port_num);
    if (!port)
    {
        return;
    }
    if (param_length + 4 > PACKET_MAX)
    {
        port->comm_result = COMM_TX_ERROR;
        return;
    }
    put_le(params, start_address, 2);
    put_le(params + 2, data_length, 2);
    memcpy(params + 4, port->data_write, param_length);
    transmit(port, protocol_version, BROADCAST_ID, instruction, params, param_length + 4);
}

void syncReadTx(int port_num, int protocol_version, uint16_t start_address, uint16_t data_length, uint16_t param_length)
{
    sync_buffer(port_num, protocol_version, INST_SYNC_READ, start_address, data_length, param_length);
}

void syncWriteTxOnly(int port_num, int protocol_version, uint16_t start_address, uint16_t data_length, uint16_t param_length)
{
    sync_buffer(port_num, protocol_version, INST_SYNC_WRITE, start_address, data_length, param_length);
}

static void bulk_buffer(int port_num, int protocol_version, uint8_t instruction, uint16_t param_length)
{
    port_t *port = port_at(port_num);
    if (port)
    {
        transmit(port, protocol_version, BROADCAST_ID, instruction, port->data_write, param_length);
    }
}

void bulkReadTx(int port_num, int protocol_version, uint16_t param_length)
{
    bulk_buffer(port_num, protocol_version, INST_BULK_READ, param_length);
}

void bulkWriteTxOnly(int port_num, int protocol_version, uint16_t param_length)
{
    bulk_buffer(port_num, protocol_version, INST_BULK_WRITE, param_length);
}

/* Groups: per-id parameters sent as one SYNC or BULK packet, with results per id. */

static int new_group(int port_num, uint8_t instruction, uint16_t address, uint16_t length)
{
    if (!port_at(port_num))
    {
        return -1;
    }
    group_t *group = calloc(1, sizeof(group_t));
    group->port = port_num;
    group->instruction = instruction;
    group->address = address;
    group->length = length;
    return append((void ***)&groups, &group_count, group);
}

static group_t *group_at(int group_num, uint8_t instruction)
{
    pthread_mutex_lock(&lists_lock);
    group_t *group = group_num >= 0 && group_num < group_count ? groups[group_num] : NULL;
    pthread_mutex_unlock(&lists_lock);
    return group && group->instruction == instruction ? group : NULL;
}

static param_t *find_param(group_t *group, uint8_t id)
{
    for (int i = 0; group && i < group->count; i++)
    {
        if (group->params[i].id == id)
        {
            return &group->params[i];
        }
    }
    return NULL;
}

/* A new parameter for id, NULL when the group has one already. */
static param_t *add_param(group_t *group, uint8_t id, uint16_t address, uint16_t length)
{
    if (!group || find_param(group, id))
    {
        return NULL;
    }
    group->params = realloc(group->params, sizeof(param_t) * (group->count + 1));
    param_t *param = &group->params[group->count++];
    param->id = id;
    param->address = address;
    param->length = length;
    param->data = calloc(length + 1, 1);
    param->received = 0;
    return param;
}

static void remove_param(group_t *group, uint8_t id)
{
    param_t *param = find_param(group, id);
    if (param)
    {
        free(param->data);
        int index = (int)(param - group->params);
        memmove(param, param + 1, sizeof(param_t) * (group->count - index - 1));
        group->count--;
    }
}

static void clear_params(group_t *group)
{
    while (group && group->count > 0)
    {
        remove_param(group, group->params[0].id);
    }
}

/* Sends the group's packet: start address and length (SYNC), then per id its id, its range (BULK) and its data (WRITE). */
static void group_tx(group_t *group)
{
    uint8_t params[PACKET_MAX];
    int count = 0;
    int sync = group->instruction == INST_SYNC_READ || group->instruction == INST_SYNC_WRITE;
    int write = group->instruction == INST_SYNC_WRITE || group->instruction == INST_BULK_WRITE;
    if (!group)
    {
        return;
    }
    port_t *port = port_at(group->port);
    if (group->count == 0)
    {
        port->comm_result = COMM_NOT_AVAILABLE;
        return;
    }
    if (sync)
    {
        put_le(params, group->address, 2);
        put_le(params + 2, group->length, 2);
        count = 4;
    }
    for (int i = 0; i < group->count; i++)
    {
        param_t *param = &group->params[i];
        if (count + 5 + param->length > PACKET_MAX - 10)
        {
            port->comm_result = COMM_TX_ERROR;
            return;
        }
        params[count++] = param->id;
        if (!sync)
        {
            put_le(params + count, param->address, 2);
            put_le(params + count + 2, param->length, 2);
            count += 4;
        }
        if (write)
        {
            memcpy(params + count, param->data, param->length);
            count += param->length;
        }
        param->received = 0;
    }
    transmit(port, 2, BROADCAST_ID, group->instruction, params, count);
}

/* Takes each id's status in turn, until one is missing. */
static void group_rx(group_t *group)
{
    uint8_t data[PACKET_MAX];
    int length;
    port_t *port = group ? port_at(group->port) : NULL;
    for (int i = 0; port && i < group->count; i++)
    {
        param_t *param = &group->params[i];
        if (receive(port, param->id, data, &length) != COMM_SUCCESS)
        {
            return;
        }
        if (port->error == 0 && length >= param->length)
        {
            memcpy(param->data, data, param->length);
            param->received = 1;
        }
    }
}

/* Sends the group's packet and, when it went out, takes the statuses. */
static void group_tx_rx(group_t *group)
{
    group_tx(group);
    if (group && port_at(group->port)->comm_result == COMM_SUCCESS)
    {
        group_rx(group);
    }
}

/* The parameter of id when its status held the asked range, else NULL. */
static param_t *read_available(group_t *group, uint8_t id, uint16_t address, uint16_t data_length)
{
    param_t *param = find_param(group, id);
    return param && param->received && address >= param->address && address + data_length <= param->address + param->length ? param : NULL;
}

static uint32_t read_data(group_t *group, uint8_t id, uint16_t address, uint16_t data_length)
{
    param_t *param = read_available(group, id, address, data_length);
    return param ? get_le(param->data + (address - param->address), data_length) : 0;
}

int groupSyncRead(int port_num, int protocol_version, uint16_t start_address, uint16_t data_length)
{
    return new_group(port_num, INST_SYNC_READ, start_address, data_length);
}

int groupSyncReadAddParam(int group_num, uint8_t id)
{
    group_t *group = group_at(group_num, INST_SYNC_READ);
    return group && add_param(group, id, group->address, group->length) != NULL;
}

void groupSyncReadRemoveParam(int group_num, uint8_t id)
{
    remove_param(group_at(group_num, INST_SYNC_READ), id);
}

void groupSyncReadClearParam(int group_num)
{
    clear_params(group_at(group_num, INST_SYNC_READ));
}

void groupSyncReadTxPacket(int group_num)
{
    group_tx(group_at(group_num, INST_SYNC_READ));
}

void groupSyncReadRxPacket(int group_num)
{
    group_rx(group_at(group_num, INST_SYNC_READ));
}

void groupSyncReadTxRxPacket(int group_num)
{
    group_tx_rx(group_at(group_num, INST_SYNC_READ));
}

int groupSyncReadIsAvailable(int group_num, uint8_t id, uint16_t address, uint16_t data_length)
{
    return read_available(group_at(group_num, INST_SYNC_READ), id, address, data_length) != NULL;
}

uint32_t groupSyncReadGetData(int group_num, uint8_t id, uint16_t address, uint16_t data_length)
{
    return read_data(group_at(group_num, INST_SYNC_READ), id, address, data_length);
}

int groupSyncWrite(int port_num, int protocol_version, uint16_t start_address, uint16_t data_length)
{
    return new_group(port_num, INST_SYNC_WRITE, start_address, data_length);
}

int groupSyncWriteAddParam(int group_num, uint8_t id, uint32_t data, uint16_t data_length)
{
    group_t *group = group_at(group_num, INST_SYNC_WRITE);
    if (!group || data_length > group->length)
    {
        return 0;
    }
    param_t *param = add_param(group, id, group->address, group->length);
    if (!param)
    {
        return 0;
    }
    put_le(param->data, data, data_length);
    return 1;
}

void groupSyncWriteRemoveParam(int group_num, uint8_t id)
{
    remove_param(group_at(group_num, INST_SYNC_WRITE), id);
}

int groupSyncWriteChangeParam(int group_num, uint8_t id, uint32_t data, uint16_t data_length, uint16_t data_pos)
{
    param_t *param = find_param(group_at(group_num, INST_SYNC_WRITE), id);
    if (!param || data_pos + data_length > param->length)
    {
        return 0;
    }
    put_le(param->data + data_pos, data, data_length);
    return 1;
}

void groupSyncWriteClearParam(int group_num)
{
    clear_params(group_at(group_num, INST_SYNC_WRITE));
}

void groupSyncWriteTxPacket(int group_num)
{
    group_tx(group_at(group_num, INST_SYNC_WRITE));
}

int groupBulkRead(int port_num, int protocol_version)
{
    return new_group(port_num, INST_BULK_READ, 0, 0);
}

int groupBulkReadAddParam(int group_num, uint8_t id, uint16_t start_address, uint16_t data_length)
{
    return add_param(group_at(group_num, INST_BULK_READ), id, start_address, data_length) != NULL;
}

void groupBulkReadRemoveParam(int group_num, uint8_t id)
{
    remove_param(group_at(group_num, INST_BULK_READ), id);
}

void groupBulkReadClearParam(int group_num)
{
    clear_params(group_at(group_num, INST_BULK_READ));
}

void groupBulkReadTxPacket(int group_num)
{
    group_tx(group_at(group_num, INST_BULK_READ));
}

void groupBulkReadRxPacket(int group_num)
{
    group_rx(group_at(group_num, INST_BULK_READ));
}

void groupBulkReadTxRxPacket(int group_num)
{
    group_tx_rx(group_at(group_num, INST_BULK_READ));
}

int groupBulkReadIsAvailable(int group_num, uint8_t id, uint16_t address, uint16_t data_length)
{
    return read_available(group_at(group_num, INST_BULK_READ), id, address, data_length) != NULL;
}

uint32_t groupBulkReadGetData(int group_num, uint8_t id, uint16_t address, uint16_t data_length)
{
    return read_data(group_at(group_num, INST_BULK_READ), id, address, data_length);
}

int groupBulkWrite(int port_num, int protocol_version)
{
    return new_group(port_num, INST_BULK_WRITE, 0, 0);
}

int groupBulkWriteAddParam(int group_num, uint8_t id, uint16_t start_address, uint16_t data_length, uint32_t data, uint16_t input_length)
{
    if (input_length > data_length)
    {
        return 0;
    }
    param_t *param = add_param(group_at(group_num, INST_BULK_WRITE), id, start_address, data_length);
    if (!param)
    {
        return 0;
    }
    put_le(param->data, data, input_length);
    return 1;
}

void groupBulkWriteRemoveParam(int group_num, uint8_t id)
{
    remove_param(group_at(group_num, INST_BULK_WRITE), id);
}

int groupBulkWriteChangeParam(int group_num, uint8_t id, uint16_t start_address, uint16_t data_length, uint32_t data, uint16_t input_length, uint16_t data_pos)
{
    param_t *param = find_param(group_at(group_num, INST_BULK_WRITE), id);
    if (!param || data_pos + input_length > data_length)
    {
        return 0;
    }
    if (data_length != param->length)
    {
        param->data = realloc(param->data, data_length + 1);
        memset(param->data, 0, data_length + 1);
        param->length = data_length;
    }
    param->address = start_address;
    put_le(param->data + data_pos, data, input_length);
    return 1;
}

void groupBulkWriteClearParam(int group_num)
{
    clear_params(group_at(group_num, INST_BULK_WRITE));
}

void groupBulkWriteTxPacket(int group_num)
{
    group_tx(group_at(group_num, INST_BULK_WRITE));
}
