/*
 * Stand-in for the HX200 reader and its native driver (HxgcDeviceApi_J10.dll, and DLL_File.dll for
 * the photo), a device that cannot be had here. Built under both names, with only the functions that
 * DranoRa calls.
 *
 * The reader is the folder named by the environment variable HXGC_READER; it is plugged in while that
 * folder exists. Its SAM number is the text of the file "samid" in it. A card lies on the reader while
 * the file "card" is there: 256 bytes of text, then 1024 bytes of photo.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define TEXT_SIZE 256
#define PHOTO_SIZE 1024
#define BMP_WIDTH 102
#define BMP_HEIGHT 126
#define BMP_ROW 308
#define BMP_HEADER 54

/* Reads up to size bytes of the reader's file name into buf; -1 when it cannot be opened. */
static long read_reader_file(const char *name, unsigned char *buf, long size)
{
    const char *dir = getenv("HXGC_READER");
    char path[4096];
    FILE *f;
    long n;
    if (dir == NULL)
        return -1;
    snprintf(path, sizeof path, "%s/%s", dir, name);
    f = fopen(path, "rb");
    if (f == NULL)
        return -1;
    n = (long) fread(buf, 1, (size_t) size, f);
    fclose(f);
    return n;
}

static int plugged_in(void)
{
    const char *dir = getenv("HXGC_READER");
    struct stat st;
    return dir != NULL && stat(dir, &st) == 0 && S_ISDIR(st.st_mode);
}

static int card_present(void)
{
    unsigned char card[TEXT_SIZE + PHOTO_SIZE];
    return plugged_in() && read_reader_file("card", card, sizeof card) == (long) sizeof card;
}

int CarderOpen(int port, int baud)
{
    return plugged_in() ? 0 : -1;
}

int CarderClose(void)
{
    return plugged_in() ? 0 : -1;
}

int SDT_GetSAMIDToStr(int port, char *samId, int ifOpen)
{
    long n;
    if (!plugged_in())
        return 0x01;
    n = read_reader_file("samid", (unsigned char *) samId, 64);
    samId[n < 0 ? 0 : n] = '\0';
    return 0x90;
}

int SDT_StartFindIDCard(int port, unsigned char *manageInfo, int ifOpen)
{
    return card_present() ? 0x9f : 0x80;
}

int SDT_SelectIDCard(int port, unsigned char *manageInfo, int ifOpen)
{
    return card_present() ? 0x90 : 0x81;
}

int SDT_ReadBaseMsg(int port, unsigned char *text, unsigned int *textLen, unsigned char *photo,
                    unsigned int *photoLen, int ifOpen)
{
    unsigned char card[TEXT_SIZE + PHOTO_SIZE];
    if (!plugged_in() || read_reader_file("card", card, sizeof card) != (long) sizeof card)
        return 0x41;
    memcpy(text, card, TEXT_SIZE);
    *textLen = TEXT_SIZE;
    memcpy(photo, card + TEXT_SIZE, PHOTO_SIZE);
    *photoLen = PHOTO_SIZE;
    return 0x90;
}

static void put_le(unsigned char *at, unsigned int value, int size)
{
    int i;
    for (i = 0; i < size; i++)
        at[i] = (unsigned char) (value >> (8 * i));
}

/*
 * The real photo codec cannot be had: this writes a 102x126 24-bit BMP whose grey levels come from
 * the photo bytes.
 */
int unpack(unsigned char *photo, unsigned char *bmp, int type)
{
    int x, y;
    unsigned int pixels = BMP_ROW * BMP_HEIGHT;
    memset(bmp, 0, BMP_HEADER + pixels);
    bmp[0] = 'B';
    bmp[1] = 'M';
    put_le(bmp + 2, BMP_HEADER + pixels, 4);
    put_le(bmp + 10, BMP_HEADER, 4);
    put_le(bmp + 14, 40, 4);
    put_le(bmp + 18, BMP_WIDTH, 4);
    put_le(bmp + 22, BMP_HEIGHT, 4);
    put_le(bmp + 26, 1, 2);
    put_le(bmp + 28, 24, 2);
    put_le(bmp + 34, pixels, 4);
    for (y = 0; y < BMP_HEIGHT; y++)
        for (x = 0; x < BMP_WIDTH; x++)
            memset(bmp + BMP_HEADER + y * BMP_ROW + x * 3, photo[(y * BMP_WIDTH + x) % PHOTO_SIZE], 3);
    return 1;
}
