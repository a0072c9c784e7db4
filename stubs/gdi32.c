/* Stand-in for the three GDI32.dll calls that CustomPaperSize makes off Windows: CreateDC, ResetDC
 * and DeleteDC. There is no Windows GDI here. A DC is opened only for a printer that CUPS knows;
 * ResetDC keeps the paper fields of the DEVMODE it is given and reports them, one line a call, to
 * the file that GDI32_STANDIN_LOG names, else to stderr. Nothing is printed or changed in CUPS.
 * Built into libGDI32.so, where Mono looks for GDI32.dll. */
#include <cups/cups.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define DM_PAPERSIZE 0x00000002
#define DM_PAPERLENGTH 0x00000004
#define DM_PAPERWIDTH 0x00000008

/* The head of DEVMODE as the Unicode CreateDC and ResetDC read it: a device name of 32 UTF-16
 * characters (64 bytes). Paper width and length are in tenths of a millimetre. */
struct devmode {
    unsigned short dmDeviceName[32];
    unsigned short dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
    unsigned int dmFields;
    short dmOrientation, dmPaperSize, dmPaperLength, dmPaperWidth;
};

struct dc {
    char *printer;
    short paper, width, length;
};

struct dc *CreateDC(const char *driver, const char *device, const char *output, const struct devmode *devmode)
{
    cups_dest_t *dest = device ? cupsGetNamedDest(CUPS_HTTP_DEFAULT, device, NULL) : NULL;
    struct dc *dc;

    if (dest == NULL)
        return NULL;
    cupsFreeDests(1, dest);
    dc = calloc(1, sizeof *dc);
    dc->printer = strdup(device);
    return dc;
}

struct dc *ResetDC(struct dc *dc, const struct devmode *devmode)
{
    const char *path = getenv("GDI32_STANDIN_LOG");
    FILE *log = path ? fopen(path, "a") : NULL;

    if (devmode->dmFields & DM_PAPERSIZE)
        dc->paper = devmode->dmPaperSize;
    if (devmode->dmFields & DM_PAPERWIDTH)
        dc->width = devmode->dmPaperWidth;
    if (devmode->dmFields & DM_PAPERLENGTH)
        dc->length = devmode->dmPaperLength;
    fprintf(log ? log : stderr, "ResetDC %s paper %d %g x %g mm\n", dc->printer, dc->paper, dc->width / 10.0, dc->length / 10.0);
    if (log)
        fclose(log);
    return dc;
}

int DeleteDC(struct dc *dc)
{
    free(dc->printer);
    free(dc);
    return 1;
}
