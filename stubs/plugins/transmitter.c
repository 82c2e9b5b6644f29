/*
 * Stand-in for the native transmitter plug-ins (Diagnostics.dll, ProjectCARS.dll, RaceRoomExperience.dll,
 * AssettoCorsa.dll, AssettoCorsaCompetizione.dll, ProjectCARS2.dll, AutoMobilista2.dll, iRacing.dll).
 * Each real one reads a racing game's telemetry and sends it to the dash display over UDP; this file
 * stands for plug-in and game together. It is built once for each name as lib<Name>.so, with
 * -DPLUGIN_NAME='"<Name>"', and with -DRUN_FLAGS for the plug-ins whose run takes runFlags.
 * Every datagram is a line of text sent to ipAddress on UDP port 5700:
 *   "<Name> run <port> <txDelay> <runFlags>", then "<Name> frame <n>" every txDelay ms,
 *   and "<Name> signal <func> <group>" for each signal.
 */
#include <arpa/inet.h>
#include <pthread.h>
#include <stdio.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

#define STUB_PORT 5700

static int sock = -1;
static struct sockaddr_in dash;
static pthread_t frameThread;
static volatile int running = 0;
static int frameDelay;

static void send_line(const char *line)
{
    sendto(sock, line, strlen(line), 0, (struct sockaddr *)&dash, sizeof dash);
}

static void *send_frames(void *unused)
{
    char line[64];
    long frame = 0;
    while (running)
    {
        usleep(frameDelay * 1000);
        if (running)
        {
            snprintf(line, sizeof line, PLUGIN_NAME " frame %ld", ++frame);
            send_line(line);
        }
    }
    return NULL;
}

static int start(const char *ipAddress, unsigned short port, int txDelay, int runFlags)
{
    char line[128];
    int on = 1;

    if (running)
        return 1;
    memset(&dash, 0, sizeof dash);
    dash.sin_family = AF_INET;
    dash.sin_port = htons(STUB_PORT);
    if (inet_pton(AF_INET, ipAddress, &dash.sin_addr) != 1)
        return 2;
    sock = socket(AF_INET, SOCK_DGRAM, 0);
    if (sock < 0)
        return 3;
    setsockopt(sock, SOL_SOCKET, SO_BROADCAST, &on, sizeof on);

    snprintf(line, sizeof line, PLUGIN_NAME " run %u %d %d", port, txDelay, runFlags);
    send_line(line);
    frameDelay = txDelay;
    running = 1;
    if (pthread_create(&frameThread, NULL, send_frames, NULL) != 0)
    {
        running = 0;
        close(sock);
        return 4;
    }
    return 0;
}

#ifdef RUN_FLAGS
int run(char *ipAddress, unsigned short port, int txDelay, int runFlags)
{
    return start(ipAddress, port, txDelay, runFlags);
}
#else
int run(char *ipAddress, unsigned short port, int txDelay)
{
    return start(ipAddress, port, txDelay, 0);
}
#endif

void stop(void)
{
    if (!running)
        return;
    running = 0;
    pthread_join(frameThread, NULL);
    close(sock);
    sock = -1;
}

void signal(int func, int group)
{
    char line[64];
    if (running)
    {
        snprintf(line, sizeof line, PLUGIN_NAME " signal %d %d", func, group);
        send_line(line);
    }
}
