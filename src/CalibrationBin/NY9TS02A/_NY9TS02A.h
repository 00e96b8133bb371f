; _NY9TS02A.h - NY9TS02A options, filled in by Q-Touch before the build
#define DIFF_CNT          %%DiffCnt%%
#define AUTO_CALIBRATION  %%AtCalib%%
#define KEY_FUNCTION      %%KFS%%
#define OUTPUT_ACTION     %%Action%%
#define OUTPUT_ACTIVE     %%Active%%
#define LVR_ENABLE        %%LVR%%
