/* Stand-in for MSPOS_USB.dll, the USB cash drawer driver, which has no device here. Drawer n
 * exists when the file $MSPOS_USB_DRAWERS/n exists; that file holds "closed" or "open". */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct
{
    char path[4096];
} drawer;

/* A handle that ReleaseDrawerHandle frees, or NULL when drawer n does not exist. */
void *GetDrawerHandle(unsigned char drawer_number)
{
    const char *folder = getenv("MSPOS_USB_DRAWERS");
    drawer *d;
    FILE *f;

    if (folder == NULL)
        return NULL;
    d = malloc(sizeof(drawer));
    snprintf(d->path, sizeof d->path, "%s/%u", folder, drawer_number);
    f = fopen(d->path, "r");
    if (f == NULL)
    {
        free(d);
        return NULL;
    }
    fclose(f);
    return d;
}

/* 1 when the drawer is closed, 2 when it is open, 0 when its state cannot be read. */
int GetDrawerStatus(void *device_handle)
{
    char state[16] = "";
    FILE *f = fopen(((drawer *)device_handle)->path, "r");

    if (f == NULL)
        return 0;
    if (fgets(state, sizeof state, f) == NULL)
        state[0] = '\0';
    fclose(f);
    if (strncmp(state, "closed", 6) == 0)
        return 1;
    if (strncmp(state, "open", 4) == 0)
        return 2;
    return 0;
}

int OpenDrawer(void *device_handle)
{
    FILE *f = fopen(((drawer *)device_handle)->path, "w");

    if (f == NULL)
        return 0;
    fputs("open", f);
    fclose(f);
    return 1;
}

int ReleaseDrawerHandle(void *device_handle)
{
    free(device_handle);
    return 1;
}
