/*
 * Stand-in for Windows' wsock32.dll (WSAStartup, WSACleanup), built as an ELF file under that
 * name beside the programs: sockets need no start-up here, so both calls only keep the count
 * of started users that Winsock keeps.
 */
#include <string.h>

static int users;

int WSAStartup(short version, void *data)
{
    (void)version;
    (void)data;
    users++;
    return 0;
}

int WSACleanup(void)
{
    if (users == 0) return -1;  /* SOCKET_ERROR: not started */
    users--;
    return 0;
}
