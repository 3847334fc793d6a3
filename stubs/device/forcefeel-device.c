/* Stand-in for the ForceFeel vibration device. It makes a pseudo-terminal, links it under the
 * port name it is given in the working directory (where ForceFeel opens that name), and lists
 * itself as a plugged-in Ports-class device in the file that PNP_DEVICES_FILE names, which the
 * WMI stand-in reads. It speaks the device's protocol, lines ending in \r: "P" is answered with
 * "E<intensity>,A<mode>"; "A1" and "A0" set the mode; every line received is printed.
 * SIGINT or SIGTERM withdraw the link and the entry and end it.
 *   forcefeel-device PORT [INTENSITY [MODE]]      e.g. forcefeel-device COM7 5 1 */
#define _GNU_SOURCE
#include <fcntl.h>
#include <poll.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <unistd.h>

#define PORTS_CLASS "{4d36e978-e325-11ce-bfc1-08002be10318}"

static volatile sig_atomic_t stopping = 0;
static void stop(int signal) { (void)signal; stopping = 1; }

/* Rewrites the devices file without the given entry, or with it added at the end. */
static void publish(const char *file, const char *entry, int add)
{
    char text[65536] = "", line[1024];
    FILE *in = fopen(file, "r");
    if (in) {
        while (fgets(line, sizeof line, in))
            if (strcmp(line, entry) != 0 && strlen(text) + strlen(line) < sizeof text) strcat(text, line);
        fclose(in);
    }
    if (add && strlen(text) + strlen(entry) < sizeof text) strcat(text, entry);
    FILE *out = fopen(file, "w");
    if (!out) { perror(file); return; }
    fputs(text, out);
    fclose(out);
}

int main(int argc, char **argv)
{
    if (argc < 2) { fprintf(stderr, "usage: %s PORT [INTENSITY [MODE]]\n", argv[0]); return 2; }
    const char *port = argv[1];
    int intensity = argc > 2 ? atoi(argv[2]) : 5;
    int mode = argc > 3 ? atoi(argv[3]) : 1;
    const char *devices = getenv("PNP_DEVICES_FILE");
    setvbuf(stdout, NULL, _IOLBF, 0);

    int master = posix_openpt(O_RDWR | O_NOCTTY);
    if (master < 0 || grantpt(master) || unlockpt(master)) { perror("pseudo-terminal"); return 1; }
    const char *slave = ptsname(master);
    /* Held open so that the terminal lives on while the library closes and opens the port. */
    int held = open(slave, O_RDWR | O_NOCTTY);
    struct termios raw;
    tcgetattr(held, &raw);
    cfmakeraw(&raw);
    tcsetattr(held, TCSANOW, &raw);
    unlink(port);
    if (symlink(slave, port)) { perror(port); return 1; }

    char entry[512];
    snprintf(entry, sizeof entry, "%s\tUSB Serial Device (%s)\tUSB\\VID_1209&PID_EE96\\FF0001\n", PORTS_CLASS, port);
    if (devices) publish(devices, entry, 1);
    signal(SIGINT, stop);
    signal(SIGTERM, stop);
    printf("device on %s (%s), intensity %d, mode %d\n", port, slave, intensity, mode);

    char line[256];
    size_t length = 0;
    while (!stopping) {
        struct pollfd wait = { master, POLLIN, 0 };
        if (poll(&wait, 1, 200) <= 0) continue;
        char received[256];
        ssize_t count = read(master, received, sizeof received);
        for (ssize_t i = 0; i < count; i++) {
            if (received[i] != '\r') {
                if (length < sizeof line - 1) line[length++] = received[i];
                continue;
            }
            line[length] = '\0';
            length = 0;
            printf("%s\n", line);
            if (strcmp(line, "P") == 0) {
                char reply[32];
                int size = snprintf(reply, sizeof reply, "E%d,A%d\r", intensity, mode);
                if (write(master, reply, size) != size) perror("reply");
            }
            else if (strcmp(line, "A1") == 0) mode = 1;
            else if (strcmp(line, "A0") == 0) mode = 0;
        }
    }
    if (devices) publish(devices, entry, 0);
    unlink(port);
    close(held);
    close(master);
    printf("device withdrawn\n");
    return 0;
}
