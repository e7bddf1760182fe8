/*
 * Stand-in for Windows' user32.dll on Linux, which has no user32. Only the two calls that
 * WatermarkInRDP.WindowsServices makes are here: it keeps each window's long values (the extended
 * style among them) as Windows would, and changes no real window. Built into libuser32.so beside
 * each program and the tests, where Mono looks first for "user32.dll".
 */

#define MAX_VALUES 1024

static struct
{
    void *hwnd;
    int index;
    int value;
} values[MAX_VALUES];

static int count;

/* The slot of a window's value, made on first use; a full table gives up its first slot. */
static int *find(void *hwnd, int index)
{
    int i;
    for (i = 0; i < count; i++)
    {
        if (values[i].hwnd == hwnd && values[i].index == index)
            return &values[i].value;
    }
    i = count < MAX_VALUES ? count++ : 0;
    values[i].hwnd = hwnd;
    values[i].index = index;
    values[i].value = 0;
    return &values[i].value;
}

int GetWindowLong(void *hwnd, int index)
{
    return *find(hwnd, index);
}

int SetWindowLong(void *hwnd, int index, int value)
{
    int *slot = find(hwnd, index);
    int old = *slot;
    *slot = value;
    return old;
}
