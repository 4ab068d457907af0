/* Stand-in for the configurator program Konfigurator_NVO_VALVANIA.exe that "Конфигуратор" starts:
   a native program, so that its process carries that name, which stays running until it is ended. */
#include <unistd.h>

int main(void)
{
    for (;;)
        pause();
}
