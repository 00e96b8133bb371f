; _NY9T_REG.h - NY9TS02A touch library source, copied as it is into the build folder
