/*
 * Servo stand-in for the native DynamixelSDK replacement: the servos on a bus, read from a device file, each a plain
 * register memory in the X-series layout (model number at 0, firmware version at 6, ID at 7, baud-rate index at 8)
 * that holds what is written and answers Protocol 2.0 instruction packets. No motion, no timing.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "servo.h"

#define ADDR_MODEL_NUMBER 0
#define ADDR_FIRMWARE_VERSION 6
#define ADDR_ID 7
#define ADDR_BAUD_RATE 8
#define ADDR_REGISTERED_INSTRUCTION 69
#define FIRMWARE_VERSION 46

#define ERR_INSTRUCTION 2
#define ERR_CRC 3
#define ERR_DATA_LENGTH 5
#define ERR_ACCESS 7

static const int baud_rates[] = { 9600, 57600, 115200, 1000000, 2000000, 3000000, 4000000, 4500000 };

uint16_t crc16(const uint8_t *data, int length)
{
    uint16_t crc = 0;
    for (int i = 0; i < length; i++)
    {
        crc ^= (uint16_t)(data[i] << 8);
        for (int bit = 0; bit < 8; bit++)
        {
            crc = (crc & 0x8000) ? (uint16_t)((crc << 1) ^ 0x8005) : (uint16_t)(crc << 1);
        }
    }
    return crc;
}

int make_packet(uint8_t *out, uint8_t id, uint8_t instruction, const uint8_t *params, int param_count)
{
    int length = param_count + 3;
    out[0] = 0xFF;
    out[1] = 0xFF;
    out[2] = 0xFD;
    out[3] = 0x00;
    out[4] = id;
    out[5] = (uint8_t)(length & 0xFF);
    out[6] = (uint8_t)(length >> 8);
    out[7] = instruction;
    if (param_count > 0)
    {
        memcpy(out + 8, params, param_count);
    }
    uint16_t crc = crc16(out, 8 + param_count);
    out[8 + param_count] = (uint8_t)(crc & 0xFF);
    out[9 + param_count] = (uint8_t)(crc >> 8);
    return 10 + param_count;
}

int baud_index(int baudrate)
{
    for (int i = 0; i < (int)(sizeof(baud_rates) / sizeof(baud_rates[0])); i++)
    {
        if (baud_rates[i] == baudrate)
        {
            return i;
        }
    }
    return -1;
}

/* Every register as the factory leaves it: ID 1 at 57600, the servo's model number and firmware version. */
static void factory_values(servo_t *servo, uint8_t option)
{
    uint8_t id = servo->mem[ADDR_ID];
    uint8_t baud = servo->mem[ADDR_BAUD_RATE];
    uint8_t model_low = servo->mem[ADDR_MODEL_NUMBER];
    uint8_t model_high = servo->mem[ADDR_MODEL_NUMBER + 1];
    memset(servo->mem, 0, SERVO_MEMORY);
    servo->reg_length = 0;
    servo->mem[ADDR_MODEL_NUMBER] = model_low;
    servo->mem[ADDR_MODEL_NUMBER + 1] = model_high;
    servo->mem[ADDR_FIRMWARE_VERSION] = FIRMWARE_VERSION;
    servo->mem[ADDR_ID] = (option == 0x01 || option == 0x02) ? id : 1;
    servo->mem[ADDR_BAUD_RATE] = option == 0x02 ? baud : 1;
}

int bus_load(bus_t *bus, const char *path)
{
    FILE *file = path ? fopen(path, "r") : NULL;
    if (!file)
    {
        return 0;
    }
    bus->servos = NULL;
    bus->count = 0;
    char line[256];
    while (fgets(line, sizeof(line), file))
    {
        char *comment = strchr(line, '#');
        if (comment)
        {
            *comment = '\0';
        }
        int id, model, baudrate;
        if (sscanf(line, "%d %d %d", &id, &model, &baudrate) != 3 || id < 0 || id >= BROADCAST_ID || baud_index(baudrate) < 0)
        {
            continue;
        }
        bus->servos = realloc(bus->servos, sizeof(servo_t) * (bus->count + 1));
        servo_t *servo = &bus->servos[bus->count++];
        servo->mem[ADDR_MODEL_NUMBER] = (uint8_t)(model & 0xFF);
        servo->mem[ADDR_MODEL_NUMBER + 1] = (uint8_t)((model >> 8) & 0xFF);
        factory_values(servo, 0xFF);
        servo->mem[ADDR_ID] = (uint8_t)id;
        servo->mem[ADDR_BAUD_RATE] = (uint8_t)baud_index(baudrate);
    }
    fclose(file);
    return 1;
}

/* A servo hears and answers only at its own baud rate. */
static int runs_at(const servo_t *servo, int baudrate)
{
    return servo->mem[ADDR_BAUD_RATE] < 8 && baud_rates[servo->mem[ADDR_BAUD_RATE]] == baudrate;
}

static servo_t *find_servo(bus_t *bus, int baudrate, uint8_t id)
{
    for (int i = 0; i < bus->count; i++)
    {
        if (bus->servos[i].mem[ADDR_ID] == id && runs_at(&bus->servos[i], baudrate))
        {
            return &bus->servos[i];
        }
    }
    return NULL;
}

static uint16_t le16(const uint8_t *p)
{
    return (uint16_t)(p[0] | (p[1] << 8));
}

static void answer(uint8_t id, uint8_t error, const uint8_t *data, int data_length, uint8_t *out, int *out_length, int out_capacity)
{
    uint8_t params[SERVO_MEMORY + 1];
    if (*out_length + data_length + 11 > out_capacity)
    {
        return;
    }
    params[0] = error;
    if (data_length > 0)
    {
        memcpy(params + 1, data, data_length);
    }
    *out_length += make_packet(out + *out_length, id, INST_STATUS, params, data_length + 1);
}

static void answer_read(servo_t *servo, uint16_t address, uint16_t length, uint8_t *out, int *out_length, int out_capacity)
{
    uint8_t id = servo->mem[ADDR_ID];
    if (address + length > SERVO_MEMORY)
    {
        answer(id, ERR_ACCESS, NULL, 0, out, out_length, out_capacity);
        return;
    }
    answer(id, 0, servo->mem + address, length, out, out_length, out_capacity);
}

/* Writes data into the registers; 0 when it runs past the memory. */
static int write_registers(servo_t *servo, uint16_t address, const uint8_t *data, int length)
{
    if (address + length > SERVO_MEMORY)
    {
        return 0;
    }
    memcpy(servo->mem + address, data, length);
    return 1;
}

/* An instruction to one servo (or to all, broadcast) that the servo addressed answers. */
static void single(servo_t *servo, int broadcast, uint8_t instruction, const uint8_t *params, int count, uint8_t *out, int *out_length, int out_capacity)
{
    uint8_t id = servo->mem[ADDR_ID];
    uint8_t error = 0;
    uint8_t data[3];
    int data_length = 0;
    switch (instruction)
    {
    case INST_PING:
        data[0] = servo->mem[ADDR_MODEL_NUMBER];
        data[1] = servo->mem[ADDR_MODEL_NUMBER + 1];
        data[2] = servo->mem[ADDR_FIRMWARE_VERSION];
        data_length = 3;
        break;
    case INST_READ:
        if (broadcast)
        {
            return;
        }
        if (count != 4)
        {
            error = ERR_DATA_LENGTH;
            break;
        }
        answer_read(servo, le16(params), le16(params + 2), out, out_length, out_capacity);
        return;
    case INST_WRITE:
    case INST_REG_WRITE:
        if (count < 3)
        {
            error = ERR_DATA_LENGTH;
        }
        else if (le16(params) + count - 2 > SERVO_MEMORY)
        {
            error = ERR_ACCESS;
        }
        else if (instruction == INST_WRITE)
        {
            write_registers(servo, le16(params), params + 2, count - 2);
        }
        else
        {
            servo->reg_address = le16(params);
            servo->reg_length = (uint16_t)(count - 2);
            memcpy(servo->reg_data, params + 2, count - 2);
            servo->mem[ADDR_REGISTERED_INSTRUCTION] = 1;
        }
        break;
    case INST_ACTION:
        if (servo->reg_length > 0)
        {
            write_registers(servo, servo->reg_address, servo->reg_data, servo->reg_length);
            servo->reg_length = 0;
            servo->mem[ADDR_REGISTERED_INSTRUCTION] = 0;
        }
        break;
    case INST_FACTORY_RESET:
        if (count != 1)
        {
            error = ERR_DATA_LENGTH;
            break;
        }
        if (!broadcast)
        {
            answer(id, 0, NULL, 0, out, out_length, out_capacity);
        }
        factory_values(servo, params[0]);
        return;
    case INST_REBOOT:
        break;
    default:
        error = ERR_INSTRUCTION;
        break;
    }
    if (!broadcast || instruction == INST_PING)
    {
        answer(id, error, data, data_length, out, out_length, out_capacity);
    }
}

void bus_process(bus_t *bus, int baudrate, const uint8_t *packet, int length, uint8_t *out, int *out_length, int out_capacity)
{
    uint8_t id = packet[4];
    uint8_t instruction = packet[7];
    const uint8_t *params = packet + 8;
    int count = length - 10;
    if (crc16(packet, length - 2) != le16(packet + length - 2))
    {
        servo_t *servo = id == BROADCAST_ID ? NULL : find_servo(bus, baudrate, id);
        if (servo)
        {
            answer(id, ERR_CRC, NULL, 0, out, out_length, out_capacity);
        }
        return;
    }
    if (instruction == INST_SYNC_READ || instruction == INST_SYNC_WRITE)
    {
        if (count < 4)
        {
            return;
        }
        uint16_t address = le16(params);
        uint16_t data_length = le16(params + 2);
        int step = instruction == INST_SYNC_READ ? 1 : 1 + data_length;
        for (int i = 4; i + step <= count; i += step)
        {
            servo_t *servo = find_servo(bus, baudrate, params[i]);
            if (!servo)
            {
                continue;
            }
            if (instruction == INST_SYNC_READ)
            {
                answer_read(servo, address, data_length, out, out_length, out_capacity);
            }
            else
            {
                write_registers(servo, address, params + i + 1, data_length);
            }
        }
        return;
    }
    if (instruction == INST_BULK_READ || instruction == INST_BULK_WRITE)
    {
        for (int i = 0; i + 5 <= count;)
        {
            servo_t *servo = find_servo(bus, baudrate, params[i]);
            uint16_t address = le16(params + i + 1);
            uint16_t data_length = le16(params + i + 3);
            if (instruction == INST_BULK_READ)
            {
                if (servo)
                {
                    answer_read(servo, address, data_length, out, out_length, out_capacity);
                }
                i += 5;
            }
            else
            {
                if (i + 5 + data_length > count)
                {
                    break;
                }
                if (servo)
                {
                    write_registers(servo, address, params + i + 5, data_length);
                }
                i += 5 + data_length;
            }
        }
        return;
    }
    if (id == BROADCAST_ID)
    {
        for (int i = 0; i < bus->count; i++)
        {
            if (runs_at(&bus->servos[i], baudrate))
            {
                single(&bus->servos[i], 1, instruction, params, count, out, out_length, out_capacity);
            }
        }
        return;
    }
    servo_t *servo = find_servo(bus, baudrate, id);
    if (servo)
    {
        single(servo, 0, instruction, params, count, out, out_length, out_capacity);
    }
}
