; main.asm - NY9TS02A touch key program, option words filled in by Q-Touch before the build
#include "_NY9TS02A.h"
#include "_NY9T_REG.h"
#include "_NY9T_RAM.h"
#include "_NY9T_COMMAND.m"
#include "_NY9T_FUNCTION.m"
OPTION_LOW   EQU %%LowOptionWord%%
OPTION_HIGH  EQU %%HighOptionWord%%
#include "_NY9T.asm"
#include "_NY9T_CALL.asm"
