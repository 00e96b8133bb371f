; _NY9T.asm - NY9TS02A touch library source, copied as it is into the build folder
