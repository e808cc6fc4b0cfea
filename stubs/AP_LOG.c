/*
 * Stand-in for the vendor's AP_LOG.dll, built as libAP_LOG.so for Mono.
 * Appends each message, with date, time and INFO (1) or ERROR (0), to AP_LOG.log in the working folder.
 * On Windows the vendor's DLL takes its place.
 */
#include <stdio.h>
#include <time.h>

int LOG_Initialize(void)
{
    return 1;
}

int LOG_Uninitialize(void)
{
    return 1;
}

int LOG_Write(int type, const char *text)
{
    FILE *f = fopen("AP_LOG.log", "a");
    if (f == NULL)
        return 0;
    char stamp[32];
    time_t now = time(NULL);
    strftime(stamp, sizeof stamp, "%Y/%m/%d %H:%M:%S", localtime(&now));
    fprintf(f, "%s %s %s\n", stamp, type == 1 ? "INFO" : "ERROR", text != NULL ? text : "");
    fclose(f);
    return 1;
}
